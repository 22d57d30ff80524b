// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Roster
{
    public class FlattenedTroopRoster
    {
    }

    public class ItemRoster
    {
    }

    public class TroopRoster
    {
    }

    public struct TroopRosterElement
    {
    }

    public struct FlattenedTroopRosterElement
    {
    }
}
