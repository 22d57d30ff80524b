// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public class Hero : MBObjectBase
    {
        public const int FriendThreshold = 10;
        public const int EnemyThreshold = -10;
        public const float SkillXpPerPoint = 100f;

        public enum CharacterStates
        {
            NotSpawned,
            Active,
            Released,
            Fugitive,
            Prisoner,
            Traveling,
            Disabled,
            Dead
        }

        private readonly Dictionary<Hero, int> _relations = new Dictionary<Hero, int>();
        private readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();
        private readonly Dictionary<SkillObject, float> _skillXp = new Dictionary<SkillObject, float>();
        private readonly Dictionary<TraitObject, int> _traits = new Dictionary<TraitObject, int>();
        private Settlement _stayingInSettlement;
        private CultureObject _culture;

        public Hero()
        {
            TraitDeveloper = new HeroTraitDeveloper(this);
        }

        public Hero(string stringId) : base(stringId)
        {
            TraitDeveloper = new HeroTraitDeveloper(this);
        }

        public static Hero MainHero => Campaign.Current == null ? null : Campaign.Current.MainHero;

        public static Hero OneToOneConversationHero => Campaign.Current == null ? null : Campaign.Current.ConversationManager.OneToOneConversationHero;

        public static List<Hero> AllAliveHeroes => MBObjectManager.Instance.GetObjectTypeList<Hero>().Where(h => h.IsAlive).ToList();

        public TextObject Name { get; set; }

        public TextObject EncyclopediaLinkWithName => Name;

        public string EncyclopediaLink => "Hero-" + StringId;

        public CharacterObject CharacterObject { get; set; }

        public CultureObject Culture
        {
            get => _culture ?? (CharacterObject == null ? null : CharacterObject.Culture);
            set => _culture = value;
        }

        public Occupation Occupation { get; private set; }

        public Clan Clan { get; set; }

        public Clan CompanionOf { get; set; }

        public Clan SupporterOf { get; set; }

        public IFaction MapFaction => Clan != null ? Clan.MapFaction : (HomeSettlement == null ? null : HomeSettlement.MapFaction);

        public Banner ClanBanner => Clan == null ? null : Clan.Banner;

        public int Gold { get; set; }

        public float Power { get; set; }

        public float Age { get; set; }

        public bool IsChild => Age < 18f;

        public bool IsFemale => CharacterObject != null && CharacterObject.IsFemale;

        public int Level => CharacterObject == null ? 0 : CharacterObject.Level;

        public int HitPoints { get; set; } = 100;

        public int MaxHitPoints { get; set; } = 100;

        /// <summary>
        /// A fixed 20 here, whereas the game takes the wounded limit from its character stats
        /// model, so IsWounded can differ from the live game.
        /// </summary>
        public int WoundedHealthLimit => 20;

        public bool IsWounded => HitPoints <= WoundedHealthLimit;

        public CharacterStates HeroState { get; private set; } = CharacterStates.Active;

        public bool IsAlive => HeroState != CharacterStates.Dead;

        public bool IsDead => HeroState == CharacterStates.Dead;

        public bool IsActive => HeroState == CharacterStates.Active;

        public bool IsPrisoner => HeroState == CharacterStates.Prisoner;

        public Hero Spouse { get; set; }

        public List<Hero> Children { get; } = new List<Hero>();

        public Settlement HomeSettlement { get; set; }

        public Settlement BornSettlement { get; set; }

        // Where the hero is comes from the rosters that hold it.
        public MobileParty PartyBelongedTo => CharacterObject == null ? null : MobileParty.All.FirstOrDefault(p => p.MemberRoster.Contains(CharacterObject));

        public PartyBase PartyBelongedToAsPrisoner => CharacterObject == null ? null : MobileParty.All.Select(p => p.Party).Concat(Settlement.All.Select(s => s.Party)).FirstOrDefault(p => p != null && p.PrisonRoster.Contains(CharacterObject));

        // In a party: where the party is; held: where the captor is; else where the hero stays.
        public Settlement CurrentSettlement
        {
            get
            {
                MobileParty party = PartyBelongedTo;
                if (party != null)
                {
                    return party.CurrentSettlement;
                }
                PartyBase prison = PartyBelongedToAsPrisoner;
                if (prison != null)
                {
                    return prison.IsSettlement ? prison.Settlement : prison.MobileParty.CurrentSettlement;
                }
                return _stayingInSettlement;
            }
            set => _stayingInSettlement = value;
        }

        public Settlement StayingInSettlement
        {
            get => _stayingInSettlement;
            set => _stayingInSettlement = value;
        }

        public Town GovernorOf { get; set; }

        public IssueBase Issue { get; set; }

        public bool HasMet { get; private set; }

        public bool IsKnownToPlayer { get; set; }

        public CampaignTime LastMeetingTimeWithPlayer { get; set; } = CampaignTime.Zero;

        public Equipment BattleEquipment { get; set; } = new Equipment(false);

        public Equipment CivilianEquipment { get; set; } = new Equipment(true);

        public HeroTraitDeveloper TraitDeveloper { get; }

        public bool IsHumanPlayerCharacter => this == MainHero;

        public bool IsPlayerCompanion => CompanionOf != null && CompanionOf == Clan.PlayerClan;

        public bool IsLord => Occupation == Occupation.Lord;

        public bool IsGangLeader => Occupation == Occupation.GangLeader;

        public bool IsMerchant => Occupation == Occupation.Merchant;

        public bool IsArtisan => Occupation == Occupation.Artisan;

        public bool IsHeadman => Occupation == Occupation.Headman;

        public bool IsNotable => IsGangLeader || IsMerchant || IsArtisan || IsHeadman || Occupation == Occupation.RuralNotable || Occupation == Occupation.Preacher;

        public bool IsFactionLeader => MapFaction != null && MapFaction.Leader == this;

        public bool IsKingdomLeader => MapFaction is Kingdom kingdom && kingdom.Leader == this;

        public bool IsPartyLeader => PartyBelongedTo != null && PartyBelongedTo.LeaderHero == this;

        public List<Alley> OwnedAlleys => Settlement.All.SelectMany(s => s.Alleys).Where(a => a.Owner == this).ToList();

        public List<Workshop> OwnedWorkshops => Settlement.All.Where(s => s.Town != null).SelectMany(s => s.Town.Workshops).Where(w => w.Owner == this).ToList();

        public void SetNewOccupation(Occupation occupation)
        {
            Occupation = occupation;
        }

        public void ChangeState(CharacterStates state)
        {
            HeroState = state;
        }

        public void ChangeHeroGold(int changeAmount)
        {
            Gold = Math.Max(0, Gold + changeAmount);
        }

        public void AddPower(float value)
        {
            Power = Math.Max(0f, Power + value);
        }

        public void SetHasMet()
        {
            HasMet = true;
            IsKnownToPlayer = true;
            LastMeetingTimeWithPlayer = CampaignTime.Now;
        }

        public bool IsHealthFull()
        {
            return HitPoints >= MaxHitPoints;
        }

        public void Heal(int healAmount, bool addXpToTraining = false)
        {
            HitPoints = Math.Min(MaxHitPoints, HitPoints + healAmount);
        }

        public bool CanDie(KillCharacterAction.KillCharacterActionDetail causeOfDeath)
        {
            return IsAlive && !IsHumanPlayerCharacter;
        }

        public bool CanMoveToSettlement()
        {
            return IsActive && !IsWounded;
        }

        public int GetSkillValue(SkillObject skill)
        {
            return _skills.TryGetValue(skill, out int value) ? value : 0;
        }

        public void SetSkillValue(SkillObject skill, int value)
        {
            _skills[skill] = value;
        }

        // The skills the hero has points or xp in, and the xp toward each one's next point.
        internal IEnumerable<SkillObject> Skills => _skills.Keys.Union(_skillXp.Keys);

        internal float GetSkillXp(SkillObject skill)
        {
            return _skillXp.TryGetValue(skill, out float xp) ? xp : 0f;
        }

        internal void SetSkillXp(SkillObject skill, float xp)
        {
            _skillXp[skill] = xp;
        }

        // Every SkillXpPerPoint xp raises the skill by one point.
        public void AddSkillXp(SkillObject skill, float xpAmount)
        {
            // Progression here is flat: every 100 xp gives one point, with no learning-rate
            // factor. So 250 xp on a skill with no stored xp adds two points and keeps 50. In the
            // game, the xp needed grows with the skill level and gains are scaled by the learning
            // rate.
            _skillXp.TryGetValue(skill, out float xp);
            xp += xpAmount;
            while (xp >= SkillXpPerPoint)
            {
                xp -= SkillXpPerPoint;
                SetSkillValue(skill, GetSkillValue(skill) + 1);
            }
            _skillXp[skill] = xp;
        }

        public int GetTraitLevel(TraitObject trait)
        {
            return _traits.TryGetValue(trait, out int level) ? level : 0;
        }

        public void SetTraitLevel(TraitObject trait, int value)
        {
            _traits[trait] = Math.Min(Math.Max(value, trait.MinValue), trait.MaxValue);
        }

        public int GetRelation(Hero otherHero)
        {
            if (otherHero == null || otherHero == this)
            {
                return 0;
            }
            return _relations.TryGetValue(otherHero, out int value) ? value : 0;
        }

        internal IReadOnlyDictionary<Hero, int> Relations => _relations;

        internal void SetRelation(Hero otherHero, int value)
        {
            _relations[otherHero] = value;
        }

        public float GetRelationWithPlayer()
        {
            return GetRelation(MainHero);
        }

        public bool IsFriend(Hero otherHero)
        {
            return GetRelation(otherHero) >= FriendThreshold;
        }

        public bool IsEnemy(Hero otherHero)
        {
            return GetRelation(otherHero) <= EnemyThreshold;
        }

        public override string ToString()
        {
            return Name == null ? StringId : Name.ToString();
        }
    }

    // Relations are kept on both heroes, the same value each way.
    public class CharacterRelationManager
    {
        public static void SetHeroRelation(Hero hero1, Hero hero2, int value)
        {
            if (hero1 == null || hero2 == null || hero1 == hero2)
            {
                return;
            }
            value = Math.Min(Math.Max(value, -100), 100);
            hero1.SetRelation(hero2, value);
            hero2.SetRelation(hero1, value);
        }
    }

    // The player's trait xp: every XpPerLevel xp, one level up or down.
    public class HeroTraitDeveloper
    {
        public const int XpPerLevel = 1000;

        private readonly Dictionary<TraitObject, int> _traitXp = new Dictionary<TraitObject, int>();

        public HeroTraitDeveloper(Hero hero)
        {
            Hero = hero;
        }

        public Hero Hero { get; }

        public int GetTraitXp(TraitObject trait)
        {
            return _traitXp.TryGetValue(trait, out int xp) ? xp : 0;
        }

        public void AddTraitXp(TraitObject trait, int xpAmount)
        {
            int xp = GetTraitXp(trait) + xpAmount;
            _traitXp[trait] = xp;
            Hero.SetTraitLevel(trait, xp / XpPerLevel);
        }
    }

    public class CharacterObject : BasicCharacterObject
    {
        public const int UpgradeXpPerTier = 100;

        private Hero _heroObject;
        private Occupation _occupation;

        public CharacterObject()
        {
        }

        public CharacterObject(string stringId) : base(stringId)
        {
        }

        public static MBList<CharacterObject> All => MBObjectManager.Instance.GetObjectTypeList<CharacterObject>();

        public static CharacterObject PlayerCharacter => Hero.MainHero == null ? null : Hero.MainHero.CharacterObject;

        public static CharacterObject OneToOneConversationCharacter => Campaign.Current == null ? null : Campaign.Current.ConversationManager.OneToOneConversationCharacter;

        public static CharacterObject FindFirst(Predicate<CharacterObject> predicate)
        {
            return All.Find(predicate);
        }

        public Hero HeroObject
        {
            get => _heroObject;
            set
            {
                _heroObject = value;
                IsHero = value != null;
            }
        }

        public override TextObject Name
        {
            get => _heroObject != null ? _heroObject.Name : base.Name;
            set => base.Name = value;
        }

        public override float Age
        {
            get => _heroObject != null ? _heroObject.Age : base.Age;
            set => base.Age = value;
        }

        public override bool IsPlayerCharacter
        {
            get => _heroObject != null && _heroObject == Hero.MainHero;
            set => base.IsPlayerCharacter = value;
        }

        public Occupation Occupation
        {
            get => _heroObject != null ? _heroObject.Occupation : _occupation;
            set => _occupation = value;
        }

        public bool IsRegular => !IsHero;

        public CharacterObject[] UpgradeTargets { get; set; } = new CharacterObject[0];

        // Xp a troop of this kind needs to become UpgradeTargets[index]: more for a higher tier.
        public int GetUpgradeXpCost(PartyBase party, int index)
        {
            CharacterObject target = UpgradeTargets[index];
            return UpgradeXpPerTier * (target.Tier + 1);
        }

        // Troop tier from level: 1-5 is tier 0, 6-10 tier 1, ..., 26-30 tier 5.
        public int Tier => IsHero ? 0 : Math.Min(Math.Max((Level - 1) / 5, 0), 7);

        public bool IsMounted { get; set; }

        public bool IsRanged { get; set; }

        public bool IsInfantry => !IsMounted && !IsRanged;

        public bool IsNotTransferableInHideouts { get; set; }

        // A hero's equipment is the hero's own, whatever type it was last filled with.
        public override Equipment GetFirstEquipment(bool civilianSet)
        {
            return _heroObject != null ? (civilianSet ? _heroObject.CivilianEquipment : _heroObject.BattleEquipment) : base.GetFirstEquipment(civilianSet);
        }

        // A hero's skills are the hero's own.
        public override int GetSkillValue(SkillObject skill)
        {
            return _heroObject != null ? _heroObject.GetSkillValue(skill) : base.GetSkillValue(skill);
        }

        public override void SetSkillValue(SkillObject skill, int value)
        {
            if (_heroObject != null)
            {
                _heroObject.SetSkillValue(skill, value);
            }
            else
            {
                base.SetSkillValue(skill, value);
            }
        }

        public override string ToString()
        {
            return Name == null ? StringId : Name.ToString();
        }
    }

    public class CultureObject : MBObjectBase
    {
        public CultureObject()
        {
        }

        public CultureObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }

        public bool IsBandit { get; set; }

        public bool CanHaveSettlement { get; set; }

        public CharacterObject BasicTroop { get; set; }

        public CharacterObject EliteBasicTroop { get; set; }

        public CharacterObject MeleeMilitiaTroop { get; set; }

        public CharacterObject MeleeEliteMilitiaTroop { get; set; }

        public CharacterObject CaravanMaster { get; set; }

        public CharacterObject Villager { get; set; }

        public CharacterObject Townsman { get; set; }

        public CharacterObject Townswoman { get; set; }

        public CharacterObject Beggar { get; set; }

        public CharacterObject FemaleBeggar { get; set; }

        public CharacterObject Barber { get; set; }

        public CharacterObject RuralNotableNotary { get; set; }

        public string GetCultureCode()
        {
            // Gives the id string here, whereas the game's method returns a CultureCode enum
            // value.
            return StringId;
        }

        public override string ToString()
        {
            return Name == null ? StringId : Name.ToString();
        }
    }
}
