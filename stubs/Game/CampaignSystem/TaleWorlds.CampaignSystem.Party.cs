// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.Party
{
    public class MobileParty : IMapPoint
    {
        private static readonly List<MobileParty> _all = new List<MobileParty>();

        private readonly Dictionary<SkillEffect.PerkRole, Hero> _perkRoles = new Dictionary<SkillEffect.PerkRole, Hero>();

        private TextObject _customName;

        private Settlement _customHomeSettlement;

        private Settlement _currentSettlement;

        private MapEventSide _mapEventSide;

        public MobileParty()
        {
            Party = new PartyBase(this);
            Ai = new MobilePartyAi(this);
            IsActive = true;
            IsVisible = true;
        }

        public static List<MobileParty> All => _all;

        public static List<MobileParty> AllBanditParties => _all.Where(p => p.IsBandit).ToList();

        public static List<MobileParty> AllLordParties => _all.Where(p => p.IsLordParty).ToList();

        public static MobileParty MainParty { get; set; }

        public static MobileParty ConversationParty => Campaign.Current?.ConversationManager.ConversationParty;

        public static MobileParty CreateParty(string stringId, PartyComponent component = null, Action<MobileParty> onCreated = null)
        {
            MobileParty party = new MobileParty();
            // Ids stay unique: a taken id gets a number added.
            party.StringId = stringId;
            for (int n = 1; _all.Any(p => p.StringId == party.StringId); n++)
            {
                party.StringId = stringId + "_" + n;
            }
            party.PartyComponent = component;
            component?.Attach(party);
            onCreated?.Invoke(party);
            _all.Add(party);
            return party;
        }

        public static LocatableSearchData<MobileParty> StartFindingLocatablesAroundPosition(Vec2 position, float radius)
        {
            return new LocatableSearchData<MobileParty>(position, radius);
        }

        public static MobileParty FindNextLocatable(ref LocatableSearchData<MobileParty> data)
        {
            while (data.CurrentIndex < _all.Count)
            {
                MobileParty party = _all[data.CurrentIndex];
                data.CurrentIndex++;
                if (party.Position2D.Distance(data.Position) <= data.Radius)
                {
                    return party;
                }
            }
            return null;
        }

        public string StringId { get; set; }

        public TextObject Name => _customName ?? PartyComponent?.Name ?? new TextObject(StringId ?? "");

        public PartyBase Party { get; }

        public PartyComponent PartyComponent { get; private set; }

        public MobilePartyAi Ai { get; }

        public TroopRoster MemberRoster => Party.MemberRoster;

        public TroopRoster PrisonRoster => Party.PrisonRoster;

        public ItemRoster ItemRoster => Party.ItemRoster;

        public Hero LeaderHero => MemberRoster.GetTroopRoster().Select(e => e.Character).FirstOrDefault(c => c.IsHero)?.HeroObject;

        public Clan ActualClan { get; set; }

        public IFaction MapFaction => ActualClan != null ? ActualClan.MapFaction : LeaderHero?.MapFaction;

        public Settlement HomeSettlement => _customHomeSettlement ?? PartyComponent?.HomeSettlement;

        internal TextObject CustomName => _customName;

        public Vec2 Position2D { get; set; }

        public Vec2 GetPosition2D => Position2D;

        public PathFaceRecord CurrentNavigationFace => Campaign.Current.MapSceneWrapper.GetFaceAt(Position2D);

        public bool IsActive { get; private set; }

        public bool IsVisible { get; set; }

        public bool IsMainParty => this == MainParty;

        public bool IsCurrentlyUsedByAQuest { get; private set; }

        public bool IsBandit => PartyComponent is BanditPartyComponent;

        public bool IsBanditBossParty => PartyComponent is BanditPartyComponent bandit && bandit.IsBossParty;

        public bool IsLordParty => PartyComponent is WarPartyComponent && LeaderHero != null;

        public bool IsCaravan => PartyComponent is CaravanPartyComponent;

        public bool IsVillager => PartyComponent is VillagerPartyComponent;

        public bool ShouldJoinPlayerBattles { get; set; }

        public float Aggressiveness { get; set; } = 1f;

        /// <summary>
        /// Here the speed is a plain setting that starts at 5. The game instead works a party's
        /// speed out from its party speed model.
        /// </summary>
        public float Speed { get; set; } = 5f;

        /// <summary>
        /// Here the seeing range is a plain setting that starts at 10. The game instead works it
        /// out from its map visibility model.
        /// </summary>
        public float SeeingRange { get; set; } = 10f;

        // The hit points a day that the party's heroes heal, as the healing model gives them.
        public float HealingRateForHeroes => Campaign.Current.Models.PartyHealingModel.GetDailyHealingHpForHeroes(this).ResultNumber;

        public float RecentEventsMorale { get; set; }

        /// <summary>
        /// Here morale is only 50 plus RecentEventsMorale, held between 0 and 100, so a
        /// RecentEventsMorale of -70 gives 0. The game instead works morale out from its party
        /// morale model.
        /// </summary>
        public float Morale => Math.Max(0f, Math.Min(100f, 50f + RecentEventsMorale));

        public int PartyTradeGold { get; set; }

        public CampaignTime IgnoredUntil { get; private set; }

        public AiBehavior DefaultBehavior { get; set; }

        public MobileParty TargetParty { get; set; }

        public Settlement TargetSettlement { get; set; }

        public Vec2 TargetPosition { get; set; }

        public bool IsMoving => CurrentSettlement == null && DefaultBehavior != AiBehavior.None && DefaultBehavior != AiBehavior.Hold;

        public bool IsEngaging => DefaultBehavior == AiBehavior.EngageParty && TargetParty != null;

        public Army Army { get; set; }

        public MobileParty AttachedTo { get; set; }

        public List<MobileParty> AttachedParties => _all.Where(p => p.AttachedTo == this).ToList();

        public SiegeEvent SiegeEvent { get; set; }

        public Settlement BesiegedSettlement { get; set; }

        public Settlement CurrentSettlement
        {
            get => _currentSettlement;
            set
            {
                _currentSettlement?.Parties.Remove(this);
                _currentSettlement = value;
                if (value != null && !value.Parties.Contains(this))
                {
                    value.Parties.Add(this);
                }
            }
        }

        public MapEventSide MapEventSide
        {
            get => _mapEventSide;
            set
            {
                _mapEventSide?.RemoveParty(Party);
                _mapEventSide = value;
                value?.AddParty(Party);
            }
        }

        public MapEvent MapEvent => _mapEventSide?.MapEvent;

        /// <summary>
        /// Each regular troop costs 2 plus twice its tier here, and heroes cost nothing, so 10
        /// troops of tier 3 cost 10 × (2 + 6) = 80. The game instead asks its party wage model for
        /// the total.
        /// </summary>
        public int TotalWage => MemberRoster.GetTroopRoster().Where(e => !e.Character.IsHero).Sum(e => e.Number * (2 + 2 * e.Character.Tier));

        public int TotalFoodAtInventory => ItemRoster.TotalFood;

        // The part of a food unit eaten but not yet taken from the roster (the daily update carries it).
        internal float UneatenFood { get; set; }

        public float FoodChange
        {
            get
            {
                var model = Campaign.Current.Models.MobilePartyFoodConsumptionModel;
                if (!model.DoesPartyConsumeFood(this))
                {
                    return 0f;
                }
                ExplainedNumber baseConsumption = model.CalculateDailyBaseFoodConsumptionf(this);
                return model.CalculateDailyFoodConsumptionf(this, baseConsumption).ResultNumber;
            }
        }

        public void SetCustomName(TextObject name)
        {
            _customName = name;
        }

        public void SetCustomHomeSettlement(Settlement settlement)
        {
            _customHomeSettlement = settlement;
        }

        public void SetPartyUsedByQuest(bool isActivelyUsed)
        {
            IsCurrentlyUsedByAQuest = isActivelyUsed;
        }

        public void IgnoreByOtherPartiesTill(CampaignTime time)
        {
            IgnoredUntil = time;
        }

        public void ResetTargetParty()
        {
            TargetParty = null;
            if (DefaultBehavior == AiBehavior.EngageParty || DefaultBehavior == AiBehavior.GoAroundParty || DefaultBehavior == AiBehavior.EscortParty)
            {
                DefaultBehavior = AiBehavior.Hold;
            }
        }

        public float GetTrackDistanceToMainAgent()
        {
            return MainParty == null ? float.MaxValue : Position2D.Distance(MainParty.Position2D);
        }

        public void InitializeMobilePartyAroundPosition(TroopRoster memberRoster, TroopRoster prisonRoster, Vec2 position, float spawnRadius = 0f, float minSpawnRadius = 0f)
        {
            MemberRoster.Add(memberRoster);
            PrisonRoster.Add(prisonRoster);
            Position2D = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(position, spawnRadius, minSpawnRadius);
        }

        public void InitializeMobilePartyAroundPosition(PartyTemplateObject template, Vec2 position, float spawnRadius, float minSpawnRadius = 0f, int troopNumberLimit = -1)
        {
            foreach (PartyTemplateStack stack in template.Stacks)
            {
                int count = MBRandom.RandomInt(stack.MinValue, stack.MaxValue + 1);
                if (troopNumberLimit >= 0)
                {
                    count = Math.Min(count, troopNumberLimit - MemberRoster.TotalManCount);
                }
                if (count > 0)
                {
                    MemberRoster.AddToCounts(stack.Character, count);
                }
            }
            Position2D = Helpers.MobilePartyHelper.FindReachablePointAroundPosition(position, spawnRadius, minSpawnRadius);
        }

        public void InitializePartyTrade(int initialGold)
        {
            PartyTradeGold = initialGold;
        }

        public void AddElementToMemberRoster(CharacterObject element, int numberToAdd, bool insertAtFront = false)
        {
            MemberRoster.AddToCounts(element, numberToAdd, insertAtFront);
        }

        public void SetHeroPerkRole(Hero hero, SkillEffect.PerkRole perkRole)
        {
            _perkRoles[perkRole] = hero;
        }

        public Hero EffectiveEngineer => GetEffectiveRoleHolder(SkillEffect.PerkRole.Engineer);

        public Hero GetEffectiveRoleHolder(SkillEffect.PerkRole perkRole)
        {
            return _perkRoles.TryGetValue(perkRole, out Hero hero) && hero != null ? hero : LeaderHero;
        }

        // An hour of travel where the party's orders send it, at its speed: toward the party it
        // engages or escorts, or to the point or settlement it goes to (a settlement reached is
        // entered, a village it is sent to raid is raided unless it was already). The main party
        // moves by the player; a stopped or fighting party stays.
        internal void MoveOneHour()
        {
            if (IsMainParty || !IsActive || !IsMoving || MapEvent != null || Ai.IsDisabled || CampaignTime.Now < Ai.DisabledUntil)
            {
                return;
            }
            bool followsParty = TargetParty != null && (DefaultBehavior == AiBehavior.EngageParty || DefaultBehavior == AiBehavior.EscortParty || DefaultBehavior == AiBehavior.GoAroundParty);
            Vec2 target = followsParty ? TargetParty.Position2D : TargetPosition;
            float distance = Position2D.Distance(target);
            Position2D = distance <= Speed ? target : Position2D + (target - Position2D) * (Speed / distance);
            if (DefaultBehavior == AiBehavior.GoToSettlement && TargetSettlement != null && Position2D == TargetSettlement.GatePosition)
            {
                EnterSettlementAction.ApplyForParty(this, TargetSettlement);
            }
            else if (DefaultBehavior == AiBehavior.RaidSettlement && Position2D == TargetSettlement.GatePosition && TargetSettlement.Village.VillageState == Village.VillageStates.Normal)
            {
                MapEvents.MapEvent.StartBattle(Party, TargetSettlement.Party, MapEvents.MapEvent.BattleTypes.Raid, TargetSettlement);
            }
        }

        public void RemoveParty()
        {
            IsActive = false;
            CurrentSettlement = null;
            MapEventSide = null;
            _all.Remove(this);
            if (MainParty == this)
            {
                MainParty = null;
            }
        }
    }

    public class MobilePartyAi
    {
        private readonly MobileParty _party;

        public MobilePartyAi(MobileParty party)
        {
            _party = party;
        }

        public bool DoNotMakeNewDecisions { get; private set; }

        public bool IsDisabled { get; internal set; }

        public CampaignTime DisabledUntil { get; internal set; }

        public CampaignTime DoNotAttackMainPartyUntil { get; internal set; }

        public void SetDoNotMakeNewDecisions(bool doNotMakeNewDecisions)
        {
            DoNotMakeNewDecisions = doNotMakeNewDecisions;
        }

        public void DisableAi()
        {
            IsDisabled = true;
        }

        public void DisableForHours(int hours)
        {
            DisabledUntil = CampaignTime.HoursFromNow(hours);
        }

        public void SetDoNotAttackMainParty(int hours)
        {
            DoNotAttackMainPartyUntil = CampaignTime.HoursFromNow(hours);
        }

        public void RecalculateShortTermAi()
        {
            if (_party.TargetParty != null && !_party.TargetParty.IsActive)
            {
                _party.ResetTargetParty();
            }
        }

        public void SetMoveModeHold()
        {
            SetMove(AiBehavior.Hold, null, null, _party.Position2D);
        }

        public void SetMoveGoToSettlement(Settlement settlement)
        {
            SetMove(AiBehavior.GoToSettlement, null, settlement, settlement.GatePosition);
        }

        public void SetMoveRaidSettlement(Settlement settlement)
        {
            SetMove(AiBehavior.RaidSettlement, null, settlement, settlement.GatePosition);
        }

        public void SetMovePatrolAroundSettlement(Settlement settlement)
        {
            SetMove(AiBehavior.PatrolAroundPoint, null, settlement, settlement.GatePosition);
        }

        public void SetMovePatrolAroundPoint(Vec2 point)
        {
            SetMove(AiBehavior.PatrolAroundPoint, null, null, point);
        }

        public void SetMoveEngageParty(MobileParty party)
        {
            SetMove(AiBehavior.EngageParty, party, null, party.Position2D);
        }

        public void SetMoveEscortParty(MobileParty party)
        {
            SetMove(AiBehavior.EscortParty, party, null, party.Position2D);
        }

        private void SetMove(AiBehavior behavior, MobileParty targetParty, Settlement targetSettlement, Vec2 targetPosition)
        {
            _party.DefaultBehavior = behavior;
            _party.TargetParty = targetParty;
            _party.TargetSettlement = targetSettlement;
            _party.TargetPosition = targetPosition;
        }
    }

    public class PartyBase
    {
        public PartyBase(MobileParty mobileParty)
        {
            MobileParty = mobileParty;
            MemberRoster = new TroopRoster(this);
            PrisonRoster = new TroopRoster(this);
            ItemRoster = new ItemRoster();
        }

        public PartyBase(Settlement settlement)
            : this((MobileParty)null)
        {
            Settlement = settlement;
        }

        public static PartyBase MainParty => MobileParty.MainParty?.Party;

        public MobileParty MobileParty { get; }

        public Settlement Settlement { get; }

        public bool IsMobile => MobileParty != null;

        public bool IsSettlement => Settlement != null;

        public TroopRoster MemberRoster { get; }

        public TroopRoster PrisonRoster { get; }

        public ItemRoster ItemRoster { get; }

        /// <summary>
        /// Here the limit is a plain setting that starts at 100 for every party. The game instead
        /// works it out from its party size limit model. CanPressDone passes this value to the
        /// done-button condition as the right side's limit.
        /// </summary>
        public int PartySizeLimit { get; set; } = 100;

        public int NumberOfHealthyMembers => MemberRoster.TotalHealthyCount;

        public bool IsStarving => IsMobile && ItemRoster.TotalFood <= 0 && MobileParty.FoodChange < 0f;

        public TextObject Name => IsMobile ? MobileParty.Name : Settlement.Name;

        public Hero LeaderHero => MobileParty?.LeaderHero;

        public Hero Owner => IsMobile ? (MobileParty.PartyComponent?.PartyOwner ?? MobileParty.LeaderHero) : Settlement.Owner;

        public IFaction MapFaction => IsMobile ? MobileParty.MapFaction : Settlement.MapFaction;

        public CultureObject Culture => IsMobile ? (MobileParty.ActualClan?.Culture ?? LeaderHero?.Culture) : Settlement.Culture;

        public Vec2 Position2D => IsMobile ? MobileParty.Position2D : Settlement.Position2D;

        public MapEventSide MapEventSide => MobileParty?.MapEventSide;

        public MapEvent MapEvent => MobileParty?.MapEvent;

        // Map visuals are not drawn by the stand-in.
        public void SetVisualAsDirty()
        {
        }
    }

    public enum AiBehavior
    {
        None,
        Hold,
        GoToSettlement,
        PatrolAroundPoint,
        EngageParty,
        GoAroundParty,
        EscortParty,
        RaidSettlement
    }

    public delegate bool IsTroopTransferableDelegate(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty);

    public delegate Tuple<bool, TextObject> PartyPresentationDoneButtonConditionDelegate(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum);

    public delegate bool PartyPresentationDoneButtonDelegate(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty);

    public enum PartyScreenMode
    {
        Normal,
        TroopsManage,
        QuestTroopManage,
        PrisonerManage
    }

    // The state of an open party screen: the working rosters of both sides and its callbacks.
    public class PartyScreenLogic
    {
        public enum TroopType
        {
            Member,
            Prisoner,
            None
        }

        public enum PartyRosterSide
        {
            None = -1,
            Left,
            Right
        }

        public enum TransferState
        {
            NotTransferable,
            Transferable
        }

        private readonly TroopRoster _initialRightPrisoners;

        // The rosters given for the left side: done hands them the left side's result.
        private readonly TroopRoster _leftMembersGiven;

        private readonly TroopRoster _leftPrisonersGiven;

        public PartyScreenLogic(PartyScreenMode mode, TextObject leftPartyName, int leftLimit, TroopRoster leftMembers, TroopRoster leftPrisoners, PartyBase rightParty, TransferState memberTransferState, TransferState prisonerTransferState, IsTroopTransferableDelegate isTroopTransferable, PartyPresentationDoneButtonConditionDelegate doneButtonCondition, PartyPresentationDoneButtonDelegate onDoneClicked, Action onCancelClicked)
        {
            Mode = mode;
            LeftPartyName = leftPartyName;
            LeftLimit = leftLimit;
            RightParty = rightParty;
            LeftMemberRoster = leftMembers != null ? leftMembers.CloneRosterData() : TroopRoster.CreateDummyTroopRoster();
            LeftPrisonRoster = leftPrisoners != null ? leftPrisoners.CloneRosterData() : TroopRoster.CreateDummyTroopRoster();
            RightMemberRoster = rightParty.MemberRoster.CloneRosterData();
            RightPrisonRoster = rightParty.PrisonRoster.CloneRosterData();
            _initialRightPrisoners = rightParty.PrisonRoster.CloneRosterData();
            _leftMembersGiven = leftMembers;
            _leftPrisonersGiven = leftPrisoners;
            MemberTransferState = memberTransferState;
            PrisonerTransferState = prisonerTransferState;
            IsTroopTransferableHandler = isTroopTransferable;
            DoneButtonCondition = doneButtonCondition;
            OnDoneClicked = onDoneClicked;
            OnCancelClicked = onCancelClicked;
        }

        public PartyScreenMode Mode { get; }

        public TextObject LeftPartyName { get; }

        public int LeftLimit { get; }

        public PartyBase LeftParty => null;

        public PartyBase RightParty { get; }

        public TroopRoster LeftMemberRoster { get; }

        public TroopRoster LeftPrisonRoster { get; }

        public TroopRoster RightMemberRoster { get; }

        public TroopRoster RightPrisonRoster { get; }

        public TransferState MemberTransferState { get; }

        public TransferState PrisonerTransferState { get; }

        public IsTroopTransferableDelegate IsTroopTransferableHandler { get; }

        public PartyPresentationDoneButtonConditionDelegate DoneButtonCondition { get; }

        public PartyPresentationDoneButtonDelegate OnDoneClicked { get; }

        public Action OnCancelClicked { get; }

        public bool IsTroopTransferable(CharacterObject character, TroopType type, PartyRosterSide side)
        {
            TransferState state = type == TroopType.Prisoner ? PrisonerTransferState : MemberTransferState;
            if (state == TransferState.NotTransferable)
            {
                return false;
            }
            return IsTroopTransferableHandler == null || IsTroopTransferableHandler(character, type, side, LeftParty);
        }

        // Moves up to count troops of one kind from the given side to the other; returns how many moved.
        public int MoveTroop(CharacterObject character, int count, TroopType type, PartyRosterSide fromSide)
        {
            if (!IsTroopTransferable(character, type, fromSide))
            {
                return 0;
            }
            TroopRoster from = GetRoster(fromSide, type);
            TroopRoster to = GetRoster(fromSide == PartyRosterSide.Left ? PartyRosterSide.Right : PartyRosterSide.Left, type);
            int index = from.FindIndexOfTroop(character);
            if (index < 0)
            {
                return 0;
            }
            TroopRosterElement element = from.GetElementCopyAtIndex(index);
            int moved = Math.Min(count, element.Number);
            int wounded = Math.Max(0, moved - (element.Number - element.WoundedNumber));
            from.AddToCounts(character, -moved, false, -wounded);
            to.AddToCounts(character, moved, false, wounded);
            return moved;
        }

        public TroopRoster GetRoster(PartyRosterSide side, TroopType type)
        {
            if (side == PartyRosterSide.Left)
            {
                return type == TroopType.Prisoner ? LeftPrisonRoster : LeftMemberRoster;
            }
            return type == TroopType.Prisoner ? RightPrisonRoster : RightMemberRoster;
        }

        public Tuple<bool, TextObject> CanPressDone()
        {
            if (DoneButtonCondition == null)
            {
                return new Tuple<bool, TextObject>(true, null);
            }
            return DoneButtonCondition(LeftMemberRoster, LeftPrisonRoster, RightMemberRoster, RightPrisonRoster, LeftLimit, RightParty.PartySizeLimit);
        }

        // Runs the on-done callback and, when it accepts, gives the right side's rosters to the right party.
        public bool DoneLogic(bool isForced)
        {
            if (!isForced && !CanPressDone().Item1)
            {
                return false;
            }
            FlattenedTroopRoster taken = new FlattenedTroopRoster();
            FlattenedTroopRoster released = new FlattenedTroopRoster();
            foreach (TroopRosterElement element in RightPrisonRoster.GetTroopRoster())
            {
                int difference = element.Number - _initialRightPrisoners.GetTroopCount(element.Character);
                for (int i = 0; i < difference; i++)
                {
                    taken.Add(element.Character);
                }
            }
            foreach (TroopRosterElement element in _initialRightPrisoners.GetTroopRoster())
            {
                int difference = element.Number - RightPrisonRoster.GetTroopCount(element.Character);
                for (int i = 0; i < difference; i++)
                {
                    released.Add(element.Character);
                }
            }
            if (OnDoneClicked != null && !OnDoneClicked(LeftMemberRoster, LeftPrisonRoster, RightMemberRoster, RightPrisonRoster, taken, released, isForced, LeftParty, RightParty))
            {
                return false;
            }
            RightParty.MemberRoster.Clear();
            RightParty.MemberRoster.Add(RightMemberRoster);
            RightParty.PrisonRoster.Clear();
            RightParty.PrisonRoster.Add(RightPrisonRoster);
            if (_leftMembersGiven != null)
            {
                _leftMembersGiven.Clear();
                _leftMembersGiven.Add(LeftMemberRoster);
            }
            if (_leftPrisonersGiven != null)
            {
                _leftPrisonersGiven.Clear();
                _leftPrisonersGiven.Add(LeftPrisonRoster);
            }
            return true;
        }
    }

    public static class PartyScreenManager
    {
        public static PartyScreenLogic PartyScreenLogic { get; private set; }

        /// <summary>
        /// This only builds the screen logic, with the main party on the right. The game also opens
        /// a party screen for the player. afterAutoTransfer and showValuesDifferences are taken but
        /// not used here.
        /// </summary>
        public static void OpenScreenWithCondition(IsTroopTransferableDelegate isTroopTransferable, PartyPresentationDoneButtonConditionDelegate doneButtonCondition, PartyPresentationDoneButtonDelegate onDoneClicked, Action onCancelClicked, PartyScreenLogic.TransferState memberTransferState, PartyScreenLogic.TransferState prisonerTransferState, TextObject leftPartyName, int limit, bool afterAutoTransfer = false, bool showValuesDifferences = false, PartyScreenMode partyScreenMode = PartyScreenMode.Normal, TroopRoster memberRosterLeft = null, TroopRoster prisonerRosterLeft = null)
        {
            PartyScreenLogic = new PartyScreenLogic(partyScreenMode, leftPartyName, limit, memberRosterLeft, prisonerRosterLeft, PartyBase.MainParty, memberTransferState, prisonerTransferState, isTroopTransferable, doneButtonCondition, onDoneClicked, onCancelClicked);
        }

        // Presses done: closes the screen when the done logic accepts.
        public static bool PressDone()
        {
            if (PartyScreenLogic == null || !PartyScreenLogic.DoneLogic(false))
            {
                return false;
            }
            PartyScreenLogic = null;
            return true;
        }

        public static void Cancel()
        {
            Action onCancel = PartyScreenLogic?.OnCancelClicked;
            PartyScreenLogic = null;
            onCancel?.Invoke();
        }
    }

    public class PartyTemplateStack
    {
        public PartyTemplateStack(CharacterObject character, int minValue, int maxValue)
        {
            Character = character;
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public CharacterObject Character { get; }

        public int MinValue { get; }

        public int MaxValue { get; }
    }

    public class PartyTemplateObject : MBObjectBase
    {
        public MBList<PartyTemplateStack> Stacks { get; set; } = new MBList<PartyTemplateStack>();
    }
}
