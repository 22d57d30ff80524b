// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Alley
    {
    }

    public class Settlement
    {
    }

    public class Town
    {
    }

    public class Village
    {
    }

    public class Hideout
    {
    }
}
