// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Party.PartyComponents
{
    public class BanditPartyComponent
    {
    }

    public class CaravanPartyComponent
    {
    }

    public class WarPartyComponent
    {
    }
}
