// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public class ForceSuppliesEventComponent
    {
    }

    public class ForceVolunteersEventComponent
    {
    }

    public class MapEvent
    {
    }

    public class RaidEventComponent
    {
    }

    public class MapEventParty
    {
    }

    public class MapEventSide
    {
    }

    public enum MapEventState
    {
    }
}
