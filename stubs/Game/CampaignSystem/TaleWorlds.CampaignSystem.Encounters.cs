// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.Encounters
{
    public class PlayerEncounter
    {
    }

    public enum PlayerEncounterState
    {
    }

    public static class VillageEncounter
    {
    }
}
