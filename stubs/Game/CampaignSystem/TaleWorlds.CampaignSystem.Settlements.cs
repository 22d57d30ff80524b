// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Settlements
{
    public class Settlement : MBObjectBase, IMapPoint
    {
        private Clan _ownerClan;

        private SettlementComponent _component;

        public Settlement(string stringId, TextObject name, SettlementComponent component)
            : base(stringId)
        {
            Name = name;
            Party = new PartyBase(this);
            SettlementComponent = component;
            IsVisible = true;
        }

        public static MBList<Settlement> All => MBObjectManager.Instance.GetObjectTypeList<Settlement>();

        // The settlement the player is at: the encounter's, else the main party's or the captor's.
        public static Settlement CurrentSettlement => PlayerEncounter.EncounterSettlement ?? MobileParty.MainParty?.CurrentSettlement ?? PlayerCaptivity.CaptorParty?.Settlement;

        public static Settlement Find(string stringId)
        {
            return MBObjectManager.Instance.GetObject<Settlement>(stringId);
        }

        public static Settlement FindFirst(Func<Settlement, bool> predicate)
        {
            return All.FirstOrDefault(predicate);
        }

        public TextObject Name { get; set; }

        public CultureObject Culture { get; set; }

        public SettlementComponent SettlementComponent
        {
            get => _component;
            private set
            {
                _component = value;
                value?.Attach(this);
            }
        }

        public Town Town => _component as Town;

        public Village Village => _component as Village;

        public Hideout Hideout => _component as Hideout;

        public bool IsTown => Town != null && !Town.IsCastle;

        public bool IsCastle => Town != null && Town.IsCastle;

        public bool IsFortification => Town != null;

        public bool IsVillage => Village != null;

        public bool IsHideout => Hideout != null;

        public Clan OwnerClan
        {
            get => IsVillage && Village.Bound != null ? Village.Bound.OwnerClan : _ownerClan;
            set => _ownerClan = value;
        }

        public Hero Owner => OwnerClan?.Leader;

        public IFaction MapFaction => OwnerClan?.MapFaction;

        public PartyBase Party { get; }

        public ItemRoster ItemRoster => Party.ItemRoster;

        public List<MobileParty> Parties { get; } = new List<MobileParty>();

        public List<Hero> HeroesWithoutParty => Hero.AllAliveHeroes.Where(h => h.PartyBelongedTo == null && h.CurrentSettlement == this).ToList();

        public List<Hero> Notables => HeroesWithoutParty.Where(h => h.IsNotable).ToList();

        public List<Alley> Alleys { get; } = new List<Alley>();

        public LocationComplex LocationComplex { get; set; }

        public Vec2 Position2D { get; set; }

        public Vec2 GetPosition2D => Position2D;

        public Vec2 GatePosition { get; set; }

        public float Militia { get; set; }

        public bool IsVisible { get; set; }

        public SiegeEvent SiegeEvent { get; set; }

        public bool IsUnderSiege => SiegeEvent != null;

        public bool InRebelliousState => Town != null && Town.InRebelliousState;

        public bool IsUnderRaid => IsVillage && Village.VillageState == Village.VillageStates.BeingRaided;

        public List<Village> BoundVillages => All.Where(s => s.IsVillage && s.Village.Bound == this).Select(s => s.Village).ToList();

        /// <summary>
        /// In this stub this is the bare name, while the game wraps the name in an encyclopedia
        /// hyperlink.
        /// </summary>
        public TextObject EncyclopediaLinkWithName => Name;

        public float MaxWallHitPoints { get; set; }

        public List<float> SettlementWallSectionHitPointsRatioList { get; } = new List<float>();

        public void SetWallSectionHitPointsRatioAtIndex(int index, float hitPointsRatio)
        {
            SettlementWallSectionHitPointsRatioList[index] = Math.Max(0f, Math.Min(1f, hitPointsRatio));
        }

        public float GetTrackDistanceToMainAgent()
        {
            return MobileParty.MainParty == null ? float.MaxValue : Position2D.Distance(MobileParty.MainParty.Position2D);
        }

        public override string ToString()
        {
            return Name?.ToString() ?? StringId;
        }
    }

    // What a settlement is (town, castle, village, hideout).
    public abstract class SettlementComponent
    {
        public Settlement Settlement { get; private set; }

        public TextObject Name => Settlement.Name;

        public IFaction MapFaction => Settlement.MapFaction;

        public int Gold { get; private set; }

        public string WaitMeshName { get; set; }

        public void ChangeGold(int changeAmount)
        {
            Gold = Math.Max(0, Gold + changeAmount);
        }

        internal void Attach(Settlement settlement)
        {
            Settlement = settlement;
        }

        // Shown as its settlement's name.
        public override string ToString()
        {
            return Settlement?.ToString() ?? base.ToString();
        }
    }

    public class Town : SettlementComponent
    {
        public Town(bool isCastle)
        {
            IsCastle = isCastle;
        }

        public bool IsCastle { get; }

        public bool IsTown => !IsCastle;

        public Clan OwnerClan
        {
            get => Settlement.OwnerClan;
            set => Settlement.OwnerClan = value;
        }

        public float Prosperity { get; set; }

        public float Loyalty { get; set; }

        public float Security { get; set; }

        public float FoodStocks { get; set; }

        public float Militia
        {
            get => Settlement.Militia;
            set => Settlement.Militia = value;
        }

        public int WallLevel { get; set; } = 1;

        public bool InRebelliousState { get; set; }

        public MobileParty GarrisonParty { get; set; }

        public List<Workshop> Workshops { get; } = new List<Workshop>();

        public int GetWallLevel()
        {
            return WallLevel;
        }

        public List<CharacterObject> GetPrisonerHeroes()
        {
            return Settlement.Party.PrisonRoster.GetTroopRoster().Where(e => e.Character.IsHero).Select(e => e.Character).ToList();
        }
    }

    public class VillageType
    {
        public VillageType(ItemObject primaryProduction)
        {
            PrimaryProduction = primaryProduction;
        }

        public ItemObject PrimaryProduction { get; }
    }

    public class Village : SettlementComponent
    {
        public enum VillageStates
        {
            Normal,
            BeingRaided,
            Looted
        }

        public Settlement Bound { get; set; }

        public VillageType VillageType { get; set; }

        public VillageStates VillageState { get; set; }

        public float Hearth { get; set; }

        public float Militia
        {
            get => Settlement.Militia;
            set => Settlement.Militia = value;
        }
    }

    public class Hideout : SettlementComponent
    {
        public static List<Hideout> All => Settlement.All.Where(s => s.IsHideout).Select(s => s.Hideout).ToList();

        public bool IsSpotted { get; set; }

        /// <summary>
        /// Here a single bandit party is enough. The game instead compares the number of bandit
        /// parties with the bandit density model's minimum for infesting a hideout.
        /// </summary>
        public bool IsInfested => Settlement.Parties.Any(p => p.IsBandit);
    }

    public class Alley
    {
        public enum AreaState
        {
            Empty,
            OccupiedByPlayer,
            OccupiedByGangster
        }

        public Alley(Settlement settlement, TextObject name)
        {
            Settlement = settlement;
            Name = name;
        }

        public Settlement Settlement { get; }

        public TextObject Name { get; }

        public Hero Owner { get; private set; }

        public AreaState State => Owner == null ? AreaState.Empty : (Owner == Hero.MainHero ? AreaState.OccupiedByPlayer : AreaState.OccupiedByGangster);

        public void SetOwner(Hero newOwner)
        {
            Owner = newOwner;
        }
    }
}
