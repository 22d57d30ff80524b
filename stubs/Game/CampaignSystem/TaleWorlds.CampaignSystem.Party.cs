// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Party
{
    public class MobileParty
    {
    }

    public class PartyBase
    {
    }

    public class PartyScreenLogic
    {
    }

    public enum AiBehavior
    {
    }

    public static class PartyScreenManager
    {
    }

    public enum PartyScreenMode
    {
    }

    public class PartyTemplateObject
    {
    }

    public class PartyTemplateStack
    {
    }
}
