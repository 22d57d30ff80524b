// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Settlements.Locations
{
    public class Location
    {
    }

    public class LocationCharacter
    {
    }

    public class LocationComplex
    {
    }
}
