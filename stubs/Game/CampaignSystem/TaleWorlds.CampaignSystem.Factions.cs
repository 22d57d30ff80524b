// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public interface IFaction
    {
        string StringId { get; }

        TextObject Name { get; }

        TextObject EncyclopediaLinkWithName { get; }

        CultureObject Culture { get; }

        Banner Banner { get; }

        Hero Leader { get; }

        IFaction MapFaction { get; }

        bool IsKingdomFaction { get; }

        bool IsBanditFaction { get; }

        bool IsEliminated { get; }

        List<Settlement> Settlements { get; }

        List<Town> Fiefs { get; }

        float TotalStrength { get; }

        float MainHeroCrimeRating { get; set; }

        bool IsAtWarWith(IFaction other);

        StanceLink GetStanceWith(IFaction other);
    }

    public enum StanceType
    {
        Neutral = 0,
        War = 1,
        Alliance = 2
    }

    // The stance between two factions. The type is kept as an int field.
    public class StanceLink
    {
        private int _stanceType;

        public StanceLink(StanceType stanceType, IFaction faction1, IFaction faction2)
        {
            _stanceType = (int)stanceType;
            Faction1 = faction1;
            Faction2 = faction2;
        }

        public IFaction Faction1 { get; }

        public IFaction Faction2 { get; }

        public StanceType StanceType
        {
            get => (StanceType)_stanceType;
            set => _stanceType = (int)value;
        }

        public bool IsAtWar => StanceType == StanceType.War;

        public bool IsNeutral => StanceType == StanceType.Neutral;

        public bool IsAllied => StanceType == StanceType.Alliance;
    }

    // The stances of the running campaign, one link per pair of map factions (a clan in a kingdom
    // has its kingdom's stances). Bandits start at war.
    public class FactionManager
    {
        private readonly Dictionary<(IFaction, IFaction), StanceLink> _links = new Dictionary<(IFaction, IFaction), StanceLink>();

        public static FactionManager Instance => Campaign.Current.FactionManager;

        public StanceLink GetStanceLink(IFaction faction1, IFaction faction2)
        {
            faction1 = faction1.MapFaction;
            faction2 = faction2.MapFaction;
            if (_links.TryGetValue((faction1, faction2), out StanceLink link) || _links.TryGetValue((faction2, faction1), out link))
            {
                return link;
            }
            StanceType initial = faction1 != faction2 && (faction1.IsBanditFaction || faction2.IsBanditFaction) ? StanceType.War : StanceType.Neutral;
            link = new StanceLink(initial, faction1, faction2);
            _links.Add((faction1, faction2), link);
            return link;
        }

        public static StanceLink GetStance(IFaction faction1, IFaction faction2)
        {
            return Instance.GetStanceLink(faction1, faction2);
        }

        public static bool IsAtWarAgainstFaction(IFaction faction1, IFaction faction2)
        {
            return faction1 != null && faction2 != null && faction1 != faction2 && GetStance(faction1, faction2).IsAtWar;
        }

        public static bool IsAlliedWithFaction(IFaction faction1, IFaction faction2)
        {
            return faction1 != null && faction2 != null && (faction1 == faction2 || GetStance(faction1, faction2).IsAllied);
        }

        public static void DeclareWar(IFaction faction1, IFaction faction2)
        {
            GetStance(faction1, faction2).StanceType = StanceType.War;
        }

        public static void SetNeutral(IFaction faction1, IFaction faction2)
        {
            GetStance(faction1, faction2).StanceType = StanceType.Neutral;
        }
    }

    public class Clan : MBObjectBase, IFaction
    {
        public Clan()
        {
        }

        public Clan(string stringId) : base(stringId)
        {
        }

        public static List<Clan> All => MBObjectManager.Instance.GetObjectTypeList<Clan>().ToList();

        public static Clan PlayerClan => Hero.MainHero == null ? null : Hero.MainHero.Clan;

        public static IEnumerable<Clan> BanditFactions => All.Where(c => c.IsBanditFaction);

        public static IEnumerable<Clan> NonBanditFactions => All.Where(c => !c.IsBanditFaction);

        public TextObject Name { get; set; }

        public TextObject EncyclopediaLinkWithName => Name;

        public CultureObject Culture { get; set; }

        public Banner Banner { get; set; }

        public Hero Leader { get; set; }

        public Kingdom Kingdom { get; set; }

        public IFaction MapFaction => Kingdom != null ? (IFaction)Kingdom : this;

        public int Tier { get; set; }

        public float Influence { get; set; }

        public float Renown { get; set; }

        public int Gold => Leader == null ? 0 : Leader.Gold;

        public PartyTemplateObject DefaultPartyTemplate { get; set; }

        public bool IsKingdomFaction => false;

        public bool IsBanditFaction { get; set; }

        public bool IsMinorFaction { get; set; }

        public bool IsClanTypeMercenary { get; set; }

        public bool IsUnderMercenaryService { get; set; }

        public bool IsRebelClan { get; set; }

        public bool IsEliminated { get; set; }

        public float MainHeroCrimeRating { get; set; }

        /// <summary>
        /// Each read scans every Hero in the object registry and returns a new list, so adding to
        /// or removing from the result changes nothing in the clan. The game's Clan instead hands
        /// out a read-only list that it keeps itself.
        /// </summary>
        public List<Hero> Heroes => MBObjectManager.Instance.GetObjectTypeList<Hero>().Where(h => h.Clan == this).ToList();

        public List<Hero> Companions => MBObjectManager.Instance.GetObjectTypeList<Hero>().Where(h => h.CompanionOf == this).ToList();

        public List<Settlement> Settlements => Settlement.All.Where(s => s.OwnerClan == this).ToList();

        public List<Town> Fiefs => Settlements.Where(s => s.Town != null).Select(s => s.Town).ToList();

        public List<WarPartyComponent> WarPartyComponents => MobileParty.All.Select(p => p.PartyComponent).OfType<WarPartyComponent>().Where(w => w.Clan == this).ToList();

        // Strength is the healthy men of the clan's war parties.
        public float TotalStrength => WarPartyComponents.Sum(w => w.Party == null ? 0 : w.Party.MemberRoster.TotalHealthyCount);

        public int GetRelationWithClan(Clan other)
        {
            if (other == null || Leader == null || other.Leader == null)
            {
                return 0;
            }
            return Leader.GetRelation(other.Leader);
        }

        public bool IsAtWarWith(IFaction other)
        {
            return other != null && (FactionManager.IsAtWarAgainstFaction(this, other) || FactionManager.IsAtWarAgainstFaction(MapFaction, other.MapFaction));
        }

        public StanceLink GetStanceWith(IFaction other)
        {
            return FactionManager.GetStance(this, other);
        }

        public override string ToString()
        {
            return Name == null ? StringId : Name.ToString();
        }
    }

    public class Kingdom : MBObjectBase, IFaction
    {
        public Kingdom()
        {
        }

        public Kingdom(string stringId) : base(stringId)
        {
        }

        public static List<Kingdom> All => MBObjectManager.Instance.GetObjectTypeList<Kingdom>().ToList();

        public TextObject Name { get; set; }

        public TextObject EncyclopediaLinkWithName => Name;

        public CultureObject Culture { get; set; }

        public Banner Banner { get; set; }

        public Clan RulingClan { get; set; }

        public Hero Leader => RulingClan == null ? null : RulingClan.Leader;

        public IFaction MapFaction => this;

        public bool IsKingdomFaction => true;

        public bool IsBanditFaction => false;

        public bool IsEliminated { get; set; }

        public int PoliticalStagnation { get; set; }

        public float MainHeroCrimeRating { get; set; }

        public List<Army> Armies { get; } = new List<Army>();

        public List<Clan> Clans => Clan.All.Where(c => c.Kingdom == this).ToList();

        public List<Settlement> Settlements => Clans.SelectMany(c => c.Settlements).ToList();

        public List<Town> Fiefs => Clans.SelectMany(c => c.Fiefs).ToList();

        public List<WarPartyComponent> WarPartyComponents => Clans.SelectMany(c => c.WarPartyComponents).ToList();

        public float TotalStrength => Clans.Sum(c => c.TotalStrength);

        public bool IsAtWarWith(IFaction other)
        {
            return other != null && (FactionManager.IsAtWarAgainstFaction(this, other) || FactionManager.IsAtWarAgainstFaction(this, other.MapFaction));
        }

        public StanceLink GetStanceWith(IFaction other)
        {
            return FactionManager.GetStance(this, other);
        }

        public override string ToString()
        {
            return Name == null ? StringId : Name.ToString();
        }
    }

    public class Army
    {
        public Army(Kingdom kingdom, MobileParty leaderParty, TextObject name)
        {
            Kingdom = kingdom;
            LeaderParty = leaderParty;
            Name = name;
            Parties.Add(leaderParty);
            leaderParty.Army = this;
            if (kingdom != null)
            {
                kingdom.Armies.Add(this);
            }
        }

        public TextObject Name { get; set; }

        public Kingdom Kingdom { get; }

        public MobileParty LeaderParty { get; }

        public Hero ArmyOwner => LeaderParty == null ? null : LeaderParty.LeaderHero;

        public List<MobileParty> Parties { get; } = new List<MobileParty>();

        public int TotalHealthyMembers => Parties.Sum(p => p.MemberRoster.TotalHealthyCount);

        public void AddPartyToMergedParties(MobileParty mobileParty)
        {
            if (!Parties.Contains(mobileParty))
            {
                Parties.Add(mobileParty);
            }
            mobileParty.Army = this;
            mobileParty.AttachedTo = LeaderParty;
        }
    }
}
