// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.MapEvents
{
    public enum MapEventState
    {
        Wait,
        WaitingRemoval
    }

    // A battle (or raid, or forcing a village) on the map between the parties of two sides.
    // It waits until a winner is set, then FinalizeEvent ends it and its parties leave it.
    public class MapEvent
    {
        public enum BattleTypes
        {
            FieldBattle,
            Raid,
            Hideout,
            Siege,
            SallyOut,
            SiegeOutside,
            IsForcingVolunteers,
            IsForcingSupplies
        }

        private static readonly List<MapEvent> _all = new List<MapEvent>();

        public MapEvent(BattleTypes battleType, Vec2 position, Settlement mapEventSettlement)
        {
            EventType = battleType;
            Position = position;
            MapEventSettlement = mapEventSettlement;
            AttackerSide = new MapEventSide(this, BattleSideEnum.Attacker);
            DefenderSide = new MapEventSide(this, BattleSideEnum.Defender);
            WinningSide = BattleSideEnum.None;
            State = MapEventState.Wait;
        }

        // The map events under way.
        public static IReadOnlyList<MapEvent> All => _all;

        // A new start (the launcher's) has none.
        internal static void ClearAll()
        {
            _all.Clear();
        }

        public static MapEvent PlayerMapEvent => MobileParty.MainParty?.MapEvent;

        // Starts a map event: each party joins its side. A raid or a forcing gets its component,
        // and a raided village is marked as being raided.
        public static MapEvent StartBattle(PartyBase attackerParty, PartyBase defenderParty, BattleTypes battleType, Settlement mapEventSettlement = null)
        {
            MapEvent mapEvent = new MapEvent(battleType, defenderParty.Position2D, mapEventSettlement ?? defenderParty.Settlement);
            switch (battleType)
            {
                case BattleTypes.Raid:
                    new RaidEventComponent(mapEvent);
                    if (mapEvent.MapEventSettlement?.Village != null)
                    {
                        mapEvent.MapEventSettlement.Village.VillageState = Village.VillageStates.BeingRaided;
                    }
                    break;
                case BattleTypes.IsForcingVolunteers:
                    new ForceVolunteersEventComponent(mapEvent);
                    break;
                case BattleTypes.IsForcingSupplies:
                    new ForceSuppliesEventComponent(mapEvent);
                    break;
            }
            mapEvent.Join(attackerParty, mapEvent.AttackerSide);
            mapEvent.Join(defenderParty, mapEvent.DefenderSide);
            _all.Add(mapEvent);
            CampaignEventDispatcher.Instance.OnMapEventStarted(mapEvent, attackerParty, defenderParty);
            return mapEvent;
        }

        public BattleTypes EventType { get; }

        public Vec2 Position { get; }

        public Settlement MapEventSettlement { get; }

        public MapEventComponent Component { get; set; }

        public MapEventState State { get; private set; }

        public MapEventSide AttackerSide { get; }

        public MapEventSide DefenderSide { get; }

        public BattleSideEnum WinningSide { get; private set; }

        public BattleSideEnum DefeatedSide => WinningSide == BattleSideEnum.None ? BattleSideEnum.None : GetOtherSide(WinningSide);

        public bool HasWinner => WinningSide != BattleSideEnum.None;

        public MapEventSide Winner => HasWinner ? GetMapEventSide(WinningSide) : null;

        // Null until the battle has a result.
        public List<TextObject> BattleResultExplainers { get; private set; }

        public bool IsFieldBattle => EventType == BattleTypes.FieldBattle;

        public bool IsRaid => EventType == BattleTypes.Raid;

        public bool IsHideoutBattle => EventType == BattleTypes.Hideout;

        public bool IsSiegeAssault => EventType == BattleTypes.Siege;

        public bool IsSallyOut => EventType == BattleTypes.SallyOut;

        public bool IsSiegeOutside => EventType == BattleTypes.SiegeOutside;

        public BattleSideEnum PlayerSide => AttackerSide.IsMainPartyAmongParties() ? BattleSideEnum.Attacker : (DefenderSide.IsMainPartyAmongParties() ? BattleSideEnum.Defender : BattleSideEnum.None);

        public bool IsPlayerMapEvent => PlayerSide != BattleSideEnum.None;

        public IEnumerable<PartyBase> InvolvedParties => AttackerSide.Parties.Concat(DefenderSide.Parties).Select(p => p.Party);

        public MapEventSide GetMapEventSide(BattleSideEnum side)
        {
            return side == BattleSideEnum.Attacker ? AttackerSide : (side == BattleSideEnum.Defender ? DefenderSide : null);
        }

        public PartyBase GetLeaderParty(BattleSideEnum side)
        {
            return GetMapEventSide(side)?.LeaderParty;
        }

        // The battle is decided for one side; each party's contribution is the men it had standing.
        public void SetWinner(BattleSideEnum side)
        {
            WinningSide = side;
            BattleResultExplainers = new List<TextObject>();
            foreach (MapEventParty party in AttackerSide.Parties.Concat(DefenderSide.Parties))
            {
                if (party.ContributionToBattle == 0)
                {
                    party.ContributionToBattle = party.Party.NumberOfHealthyMembers;
                }
            }
        }

        // A battle fought without the player: the side with more men standing wins (the defender
        // on a tie), and the event ends. Raiders fight the village's militia, men of its culture's
        // militia troop, by strength: each man standing counts his tier squared (at least 1).
        public void SimulateBattle()
        {
            bool attackerWins = IsRaid
                ? Strength(AttackerSide) > Strength(DefenderSide) + (int)MapEventSettlement.Militia * Strength(MapEventSettlement.Culture.MeleeMilitiaTroop)
                : AttackerSide.TroopCount > DefenderSide.TroopCount;
            SetWinner(attackerWins ? BattleSideEnum.Attacker : BattleSideEnum.Defender);
            FinalizeEvent();
        }

        private static int Strength(CharacterObject troop)
        {
            return Math.Max(troop.Tier * troop.Tier, 1);
        }

        private static int Strength(MapEventSide side)
        {
            return side.Parties.SelectMany(p => p.Party.MemberRoster.GetTroopRoster()).Sum(e => (e.Number - e.WoundedNumber) * Strength(e.Character));
        }

        // The event is over: a raided village is looted (or spared), the completion events and
        // MapEventEnded are raised while the parties are still on their sides, then they leave and
        // the winner's leading party destroys the beaten mobile parties (the player's is taken
        // prisoner instead, elsewhere).
        public void FinalizeEvent()
        {
            if (State == MapEventState.WaitingRemoval)
            {
                return;
            }
            State = MapEventState.WaitingRemoval;
            if (IsRaid && MapEventSettlement?.Village != null)
            {
                MapEventSettlement.Village.VillageState = WinningSide == BattleSideEnum.Attacker ? Village.VillageStates.Looted : Village.VillageStates.Normal;
            }
            if (HasWinner)
            {
                if (Component is RaidEventComponent raid)
                {
                    CampaignEventDispatcher.Instance.OnRaidCompleted(WinningSide, raid);
                }
                else if (Component is ForceVolunteersEventComponent volunteers)
                {
                    CampaignEventDispatcher.Instance.OnForceVolunteersCompleted(WinningSide, volunteers);
                }
                else if (Component is ForceSuppliesEventComponent supplies)
                {
                    CampaignEventDispatcher.Instance.OnForceSuppliesCompleted(WinningSide, supplies);
                }
            }
            CampaignEventDispatcher.Instance.OnMapEventEnded(this);
            PartyBase winner = HasWinner ? GetLeaderParty(WinningSide) : null;
            List<MobileParty> beaten = HasWinner ? GetMapEventSide(DefeatedSide).Parties.Select(p => p.Party.MobileParty).Where(p => p != null && !p.IsMainParty).ToList() : new List<MobileParty>();
            foreach (PartyBase party in InvolvedParties.ToList())
            {
                if (party.MobileParty != null && party.MobileParty.MapEventSide?.MapEvent == this)
                {
                    party.MobileParty.MapEventSide = null;
                }
                AttackerSide.RemoveParty(party);
                DefenderSide.RemoveParty(party);
            }
            _all.Remove(this);
            foreach (MobileParty party in beaten.Where(p => p.IsActive))
            {
                DestroyPartyAction.Apply(winner, party);
            }
        }

        // A mobile party joins through its own side link; a settlement's party is listed directly.
        private void Join(PartyBase party, MapEventSide side)
        {
            if (party.MobileParty != null)
            {
                party.MobileParty.MapEventSide = side;
            }
            else
            {
                side.AddParty(party);
            }
        }

        private static BattleSideEnum GetOtherSide(BattleSideEnum side)
        {
            return side == BattleSideEnum.Attacker ? BattleSideEnum.Defender : BattleSideEnum.Attacker;
        }
    }

    public class MapEventSide
    {
        public MapEventSide(MapEvent mapEvent, BattleSideEnum missionSide)
        {
            MapEvent = mapEvent;
            MissionSide = missionSide;
        }

        public MapEvent MapEvent { get; }

        public BattleSideEnum MissionSide { get; }

        public List<MapEventParty> Parties { get; } = new List<MapEventParty>();

        public PartyBase LeaderParty => Parties.FirstOrDefault()?.Party;

        public int TroopCount => Parties.Sum(p => p.Party.NumberOfHealthyMembers);

        public bool IsMainPartyAmongParties()
        {
            return PartyBase.MainParty != null && Parties.Any(p => p.Party == PartyBase.MainParty);
        }

        internal void AddParty(PartyBase party)
        {
            if (!Parties.Any(p => p.Party == party))
            {
                Parties.Add(new MapEventParty(party));
            }
        }

        internal void RemoveParty(PartyBase party)
        {
            Parties.RemoveAll(p => p.Party == party);
        }
    }

    public class MapEventParty
    {
        public MapEventParty(PartyBase party)
        {
            Party = party;
        }

        public PartyBase Party { get; }

        public int ContributionToBattle { get; set; }
    }

    // What a map event is about besides the fight (a raid, forced volunteers or supplies).
    public abstract class MapEventComponent
    {
        protected MapEventComponent(MapEvent mapEvent)
        {
            MapEvent = mapEvent;
            mapEvent.Component = this;
        }

        public MapEvent MapEvent { get; }

        public Settlement MapEventSettlement => MapEvent.MapEventSettlement;
    }

    public class RaidEventComponent : MapEventComponent
    {
        public RaidEventComponent(MapEvent mapEvent)
            : base(mapEvent)
        {
        }
    }

    public class ForceVolunteersEventComponent : MapEventComponent
    {
        public ForceVolunteersEventComponent(MapEvent mapEvent)
            : base(mapEvent)
        {
        }
    }

    public class ForceSuppliesEventComponent : MapEventComponent
    {
        public ForceSuppliesEventComponent(MapEvent mapEvent)
            : base(mapEvent)
        {
        }
    }
}
