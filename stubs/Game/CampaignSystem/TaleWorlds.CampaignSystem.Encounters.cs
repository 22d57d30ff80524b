// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox;
using SandBox.Conversation;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem.Encounters
{
    public enum PlayerEncounterState
    {
        Begin,
        Wait,
        End
    }

    // The player's current meeting with a party or a settlement: who meets whom, the battle it
    // led to, and its end.
    public class PlayerEncounter
    {
        private PartyBase _attackerParty;

        private PartyBase _defenderParty;

        private Settlement _encounterSettlement;

        private MapEvent _battle;

        public static PlayerEncounter Current { get; private set; }

        public static LocationEncounter LocationEncounter { get; set; }

        // Set by a conversation that should end the meeting; Update ends it.
        public static bool LeaveEncounter { get; set; }

        public static bool IsActive => Current != null;

        public static Settlement EncounterSettlement => Current?._encounterSettlement;

        public static PartyBase EncounteredParty => Current == null ? null : (Current._attackerParty == PartyBase.MainParty ? Current._defenderParty : Current._attackerParty);

        public static MobileParty EncounteredMobileParty => EncounteredParty?.MobileParty;

        public static MapEvent Battle => Current?._battle;

        // The player's battle, else the one the encountered party or settlement is in.
        public static MapEvent EncounteredBattle => Current == null ? null : (Current._battle ?? EncounteredMobileParty?.MapEvent ?? (EncounterSettlement == null ? null : MapEvent.All.FirstOrDefault(e => e.MapEventSettlement == EncounterSettlement)));

        public static bool InsideSettlement => Current != null && EncounterSettlement != null && MobileParty.MainParty?.CurrentSettlement == EncounterSettlement;

        public PlayerEncounterState EncounterState { get; set; }

        public bool IsPlayerWaiting { get; set; }

        public static void Start()
        {
            Current = new PlayerEncounter();
            LeaveEncounter = false;
        }

        public void SetupFields(PartyBase attackerParty, PartyBase defenderParty)
        {
            _attackerParty = attackerParty;
            _defenderParty = defenderParty;
            _encounterSettlement = defenderParty?.Settlement ?? attackerParty?.Settlement;
            EncounterState = PlayerEncounterState.Begin;
        }

        // The host's check after a meeting: a LeaveEncounter request ends the encounter.
        public static void Update()
        {
            if (Current != null && LeaveEncounter)
            {
                Finish();
            }
        }

        // The main party goes inside the encountered settlement (out of any other first), and the
        // settlement's locations become reachable.
        public static void EnterSettlement()
        {
            Settlement settlement = EncounterSettlement;
            MobileParty main = MobileParty.MainParty;
            if (settlement == null || main == null)
            {
                return;
            }
            if (main.CurrentSettlement != settlement)
            {
                Settlement previous = main.CurrentSettlement;
                if (previous != null)
                {
                    main.CurrentSettlement = null;
                    CampaignEventDispatcher.Instance.OnSettlementLeft(main, previous);
                }
                EnterSettlementAction.ApplyForParty(main, settlement);
            }
            if (LocationEncounter == null || LocationEncounter.Settlement != settlement)
            {
                LocationEncounter = settlement.IsCastle ? new CastleEncounter(settlement) : settlement.IsTown ? new TownEncounter(settlement) : settlement.IsVillage ? new VillageEncounter(settlement) : null;
            }
        }

        public static void LeaveSettlement()
        {
            MobileParty main = MobileParty.MainParty;
            Settlement settlement = main?.CurrentSettlement;
            if (settlement != null)
            {
                main.CurrentSettlement = null;
                CampaignEventDispatcher.Instance.OnSettlementLeft(main, settlement);
            }
            LocationEncounter = null;
        }

        // The current encounter ends and a new one starts between the two parties.
        public static void RestartPlayerEncounter(PartyBase defenderParty, PartyBase attackerParty, bool forcePlayerOutFromSettlement = true)
        {
            Finish(forcePlayerOutFromSettlement);
            Start();
            Current.SetupFields(attackerParty, defenderParty);
        }

        // The main party and the encountered party fight (in the battle the other party is in, if any).
        public static void StartBattle()
        {
            if (Current._battle != null)
            {
                return;
            }
            MapEvent mapEvent = EncounteredMobileParty?.MapEvent;
            if (mapEvent == null)
            {
                Settlement settlement = EncounterSettlement ?? MobileParty.MainParty.CurrentSettlement;
                MapEvent.BattleTypes type = settlement != null && settlement.IsHideout ? MapEvent.BattleTypes.Hideout : MapEvent.BattleTypes.FieldBattle;
                mapEvent = MapEvent.StartBattle(Current._attackerParty, Current._defenderParty, type, settlement);
            }
            else
            {
                BattleSideEnum otherSide = EncounteredMobileParty.MapEventSide.MissionSide;
                MobileParty.MainParty.MapEventSide = mapEvent.GetMapEventSide(otherSide == BattleSideEnum.Attacker ? BattleSideEnum.Defender : BattleSideEnum.Attacker);
            }
            Current._battle = mapEvent;
            Current.EncounterState = PlayerEncounterState.Wait;
        }

        // The main party joins the battle it came upon, on the given side.
        public static void JoinBattle(BattleSideEnum side)
        {
            MapEvent mapEvent = EncounteredBattle;
            if (mapEvent != null)
            {
                MobileParty.MainParty.MapEventSide = mapEvent.GetMapEventSide(side);
                Current._battle = mapEvent;
                Current.EncounterState = PlayerEncounterState.Wait;
            }
        }

        // The battle ends (its result stays with the map event) and the encounter no longer has one.
        public void FinalizeBattle()
        {
            _battle?.FinalizeEvent();
            _battle = null;
        }

        // The encounter ends: a decided battle is finalized; from an undecided one the main party
        // withdraws, and a battle it leaves without a side to fight is over.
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
            MapEvent battle = Current._battle;
            if (battle != null && battle.HasWinner)
            {
                Current.FinalizeBattle();
            }
            else if (battle != null && MobileParty.MainParty?.MapEvent == battle)
            {
                MobileParty.MainParty.MapEventSide = null;
                if (battle.AttackerSide.Parties.Count == 0 || battle.DefenderSide.Parties.Count == 0)
                {
                    battle.FinalizeEvent();
                }
            }
            Current.EncounterState = PlayerEncounterState.End;
            Current = null;
            // Out of any settlement, the encounter's menu closes: the player is back on the map.
            if (MobileParty.MainParty?.CurrentSettlement == null)
            {
                Campaign.Current?.GameMenuManager.ExitMenu();
            }
        }

        // The player's battle is fought in the town center, in civilian clothes: both sides' troops
        // are there, the other side's man speaks first and the fight starts when asked.
        public static void StartCombatMissionWithDialogueInTownCenter(CharacterObject characterToTalkTo)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            Location center = settlement.LocationComplex.GetLocationWithId("center");
            int wallLevel = settlement.Town != null ? settlement.Town.GetWallLevel() : 1;
            Mission mission = SandBoxMissions.OpenTownCenterMission(center.GetSceneName(wallLevel), wallLevel, center, null, null);
            SandBoxMissions.WhenStarted(mission, () =>
            {
                BattleLogic.Start(mission, true, false);
                mission.AddMissionBehavior(new CombatMissionWithDialogueController());
                Agent talkTo = mission.Agents.FirstOrDefault(a => a.Character == characterToTalkTo);
                if (talkTo != null)
                {
                    ConversationMission.StartConversationWithAgent(talkTo);
                }
            });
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

        private bool _isInsideOfASettlement;

        // A player let in at the gates is inside: the main party enters the settlement.
        public bool IsInsideOfASettlement
        {
            get => _isInsideOfASettlement;
            set
            {
                _isInsideOfASettlement = value;
                if (value && MobileParty.MainParty != null && MobileParty.MainParty.CurrentSettlement != Settlement)
                {
                    EnterSettlementAction.ApplyForParty(MobileParty.MainParty, Settlement);
                }
            }
        }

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
            return Townsfolk.Open(Settlement, nextLocation, () => SandBoxMissions.OpenTownCenterMission(nextLocation.GetSceneName(wallLevel), wallLevel, nextLocation, talkToChar, playerSpecialSpawnTag));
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
            return Townsfolk.Open(Settlement, nextLocation, () => SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(1), nextLocation, talkToChar, playerSpecialSpawnTag));
        }
    }
}
