// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using SandBox;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Encounters
{
    public enum PlayerEncounterState
    {
        Begin,
        Wait,
        End
    }

    // The player's current meeting with a party or a settlement.
    public class PlayerEncounter
    {
        private PartyBase _attackerParty;

        private PartyBase _defenderParty;

        public static PlayerEncounter Current { get; private set; }

        public static LocationEncounter LocationEncounter { get; set; }

        public static bool LeaveEncounter { get; set; }

        public static bool IsActive => Current != null;

        public static Settlement EncounterSettlement => Current?.EncounterSettlementInternal;

        public static PartyBase EncounteredParty => Current?._attackerParty == PartyBase.MainParty ? Current?._defenderParty : Current?._attackerParty;

        public static MobileParty EncounteredMobileParty => EncounteredParty?.MobileParty;

        public static MapEvent Battle => Current?.BattleInternal;

        public static MapEvent EncounteredBattle => Current?.BattleInternal ?? EncounteredMobileParty?.MapEvent;

        public static bool InsideSettlement => Current != null && EncounterSettlement != null && MobileParty.MainParty?.CurrentSettlement == EncounterSettlement;

        public PlayerEncounterState EncounterState { get; set; }

        public bool IsPlayerWaiting { get; set; }

        private Settlement EncounterSettlementInternal => _defenderParty?.Settlement ?? _attackerParty?.Settlement;

        private MapEvent BattleInternal { get; set; }

        public static void Start()
        {
            Current = new PlayerEncounter();
            LeaveEncounter = false;
        }

        public void SetupFields(PartyBase attackerParty, PartyBase defenderParty)
        {
            _attackerParty = attackerParty;
            _defenderParty = defenderParty;
            EncounterState = PlayerEncounterState.Begin;
        }

        // The main party goes inside the encountered settlement.
        public static void EnterSettlement()
        {
            Settlement settlement = EncounterSettlement;
            if (settlement != null && MobileParty.MainParty.CurrentSettlement != settlement)
            {
                MobileParty.MainParty.CurrentSettlement = settlement;
                CampaignEventDispatcher.Instance.OnSettlementEntered(MobileParty.MainParty, settlement, Hero.MainHero);
            }
        }

        public static void LeaveSettlement()
        {
            Settlement settlement = MobileParty.MainParty.CurrentSettlement;
            if (settlement != null)
            {
                MobileParty.MainParty.CurrentSettlement = null;
                CampaignEventDispatcher.Instance.OnSettlementLeft(MobileParty.MainParty, settlement);
            }
            LocationEncounter = null;
        }

        public static void RestartPlayerEncounter(PartyBase defenderParty, PartyBase attackerParty, bool forcePlayerOutFromSettlement = true)
        {
            if (forcePlayerOutFromSettlement)
            {
                LeaveSettlement();
            }
            Start();
            Current.SetupFields(attackerParty, defenderParty);
        }

        // The main party and the encountered party fight.
        public static void StartBattle()
        {
            if (Current.BattleInternal != null)
            {
                return;
            }
            MapEvent mapEvent = EncounteredMobileParty?.MapEvent;
            if (mapEvent == null)
            {
                MapEvent.BattleTypes type = EncounteredParty?.Settlement != null && EncounteredParty.Settlement.IsHideout ? MapEvent.BattleTypes.Hideout : MapEvent.BattleTypes.FieldBattle;
                mapEvent = MapEvent.StartBattle(Current._attackerParty, Current._defenderParty, type);
            }
            Current.BattleInternal = mapEvent;
        }

        // The main party joins the battle it came upon, on the given side.
        public static void JoinBattle(BattleSideEnum side)
        {
            MapEvent mapEvent = EncounteredBattle;
            if (mapEvent != null)
            {
                MobileParty.MainParty.MapEventSide = mapEvent.GetMapEventSide(side);
                Current.BattleInternal = mapEvent;
            }
        }

        public void FinalizeBattle()
        {
            BattleInternal?.FinalizeEvent();
            BattleInternal = null;
        }

        public static void Finish(bool forcePlayerOutFromSettlement = true)
        {
            if (Current == null)
            {
                return;
            }
            if (forcePlayerOutFromSettlement)
            {
                LeaveSettlement();
            }
            if (Current.BattleInternal != null && Current.BattleInternal.HasWinner)
            {
                Current.FinalizeBattle();
            }
            else if (MobileParty.MainParty != null)
            {
                MobileParty.MainParty.MapEventSide = null;
            }
            Current.EncounterState = PlayerEncounterState.End;
            Current = null;
        }

        public static void StartCombatMissionWithDialogueInTownCenter(CharacterObject characterToTalkTo)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            Location center = settlement.LocationComplex.GetLocationWithId("center");
            int wallLevel = settlement.Town != null ? settlement.Town.GetWallLevel() : 1;
            SandBoxMissions.OpenTownCenterMission(center.GetSceneName(wallLevel), wallLevel, center, characterToTalkTo, null);
        }
    }

    // How the player is inside a settlement; opens the missions of its locations.
    public abstract class LocationEncounter
    {
        protected LocationEncounter(Settlement settlement)
        {
            Settlement = settlement;
        }

        public Settlement Settlement { get; }

        public bool IsInsideOfASettlement { get; set; }

        public abstract IMission CreateAndOpenMissionController(Location nextLocation, Location previousLocation = null, CharacterObject talkToChar = null, string playerSpecialSpawnTag = null);
    }

    public class TownEncounter : LocationEncounter
    {
        public TownEncounter(Settlement settlement)
            : base(settlement)
        {
        }

        public override IMission CreateAndOpenMissionController(Location nextLocation, Location previousLocation = null, CharacterObject talkToChar = null, string playerSpecialSpawnTag = null)
        {
            int wallLevel = Settlement.Town.GetWallLevel();
            return SandBoxMissions.OpenTownCenterMission(nextLocation.GetSceneName(wallLevel), wallLevel, nextLocation, talkToChar, playerSpecialSpawnTag);
        }
    }

    public class CastleEncounter : TownEncounter
    {
        public CastleEncounter(Settlement settlement)
            : base(settlement)
        {
        }
    }

    public class VillageEncounter : LocationEncounter
    {
        public VillageEncounter(Settlement settlement)
            : base(settlement)
        {
        }

        public override IMission CreateAndOpenMissionController(Location nextLocation, Location previousLocation = null, CharacterObject talkToChar = null, string playerSpecialSpawnTag = null)
        {
            return SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(1), nextLocation, talkToChar, playerSpecialSpawnTag);
        }
    }
}
