// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem
{
    public enum CampaignGameMode
    {
        Campaign,
        Tutorial
    }

    // The running campaign: its clock, models, managers and the player's hero.
    public class Campaign : GameType
    {
        public Campaign(CampaignGameMode gameMode)
        {
            Current = this;
            GameMode = gameMode;
            Models = new GameModels();
            GameMenuManager = new GameMenuManager();
            ConversationManager = new ConversationManager();
            // The host's own text variables, read by every text.
            MBTextManager.SetTextVariable("GOLD_ICON", "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">");
        }

        public static Campaign Current { get; private set; }

        // Hours since time zero, as the host's clock reads them.
        public static float CurrentTime => (float)CampaignTime.Now.ToHours;

        // A new campaign starts this many years after time zero, so that a time never stored
        // (time zero) is long past; whole years keep time zero's weekday, season and hour of day.
        public const int StartYear = 10;

        public CampaignGameMode GameMode { get; }

        internal double HoursNow { get; set; } = StartYear * CampaignTime.SeasonsInYear * CampaignTime.DaysInSeason * CampaignTime.HoursInDay;

        public GameModels Models { get; }

        public GameMenuManager GameMenuManager { get; }

        public ConversationManager ConversationManager { get; }

        public MenuContext CurrentMenuContext { get; set; }

        public CampaignEvents CampaignEvents { get; } = new CampaignEvents();

        public FactionManager FactionManager { get; } = new FactionManager();

        public VisualTrackerManager VisualTrackerManager { get; } = new VisualTrackerManager();

        public QuestManager QuestManager { get; } = new QuestManager();

        public EncyclopediaManager EncyclopediaManager { get; } = new EncyclopediaManager();

        public MapScene MapSceneWrapper { get; } = new MapScene();

        public MBObjectManager ObjectManager => MBObjectManager.Instance;

        public Hero MainHero { get; set; }

        // The starter made for this campaign: it holds the behaviours whose SyncData a save runs.
        public CampaignGameStarter CampaignGameStarter { get; internal set; }

        public HeroTraitDeveloper PlayerTraitDeveloper => MainHero == null ? null : MainHero.TraitDeveloper;

        public bool IsMainHeroDisguised { get; set; }

        public PartyBase CameraFollowParty { get; set; }

        public bool IsDay => CampaignTime.Now.IsDayTime;

        public bool IsNight => !IsDay;

        public List<Clan> Clans => Clan.All;

        public List<Settlement> Settlements => Settlement.All.ToList();

        // Moves the clock by one hour and fires the hourly, daily and weekly ticks the host fires;
        // battles without the player that began earlier are decided first, and parties travel
        // before the hourly tick; once a day the models' results are applied to the world.
        public void PassOneHour()
        {
            foreach (MapEvent mapEvent in MapEvent.All.Where(e => !e.IsPlayerMapEvent && !e.HasWinner).ToList())
            {
                mapEvent.SimulateBattle();
            }
            HoursNow += 1;
            foreach (MobileParty party in MobileParty.All.ToList())
            {
                party.MoveOneHour();
            }
            CampaignEventDispatcher.Instance.OnHourlyTick();
            if ((int)HoursNow % CampaignTime.HoursInDay == 0)
            {
                CampaignEventDispatcher.Instance.OnDailyTick();
                foreach (Hero hero in Hero.AllAliveHeroes)
                {
                    CampaignEventDispatcher.Instance.OnDailyTickHero(hero);
                }
                foreach (MobileParty party in MobileParty.All.ToList())
                {
                    CampaignEventDispatcher.Instance.OnDailyTickParty(party);
                }
                foreach (Settlement settlement in Settlement.All.ToList())
                {
                    CampaignEventDispatcher.Instance.OnDailyTickSettlement(settlement);
                }
                DailyUpdates.Apply();
                if ((int)HoursNow % (CampaignTime.HoursInDay * CampaignTime.DaysInWeek) == 0)
                {
                    CampaignEventDispatcher.Instance.OnWeeklyTick();
                }
            }
        }
    }

    // Models the campaign asks: the last model of each kind that was added wins.
    public class GameModels
    {
        private readonly List<GameModel> _models = new List<GameModel>();

        public IReadOnlyList<GameModel> All => _models;

        public void Add(GameModel model)
        {
            _models.Add(model);
        }

        public T GetModel<T>() where T : GameModel
        {
            return _models.OfType<T>().LastOrDefault();
        }

        public AgeModel AgeModel => GetModel<AgeModel>();

        public BanditDensityModel BanditDensityModel => GetModel<BanditDensityModel>();

        public BattleRewardModel BattleRewardModel => GetModel<BattleRewardModel>();

        public ClanFinanceModel ClanFinanceModel => GetModel<ClanFinanceModel>();

        public CombatXpModel CombatXpModel => GetModel<CombatXpModel>();

        public CrimeModel CrimeModel => GetModel<CrimeModel>();

        public ExecutionRelationModel ExecutionRelationModel => GetModel<ExecutionRelationModel>();

        public ItemDiscardModel ItemDiscardModel => GetModel<ItemDiscardModel>();

        public MapDistanceModel MapDistanceModel => GetModel<MapDistanceModel>();

        public MilitaryPowerModel MilitaryPowerModel => GetModel<MilitaryPowerModel>();

        public MobilePartyFoodConsumptionModel MobilePartyFoodConsumptionModel => GetModel<MobilePartyFoodConsumptionModel>();

        public PartyHealingModel PartyHealingModel => GetModel<PartyHealingModel>();

        public PartyTrainingModel PartyTrainingModel => GetModel<PartyTrainingModel>();

        public PartyTroopUpgradeModel PartyTroopUpgradeModel => GetModel<PartyTroopUpgradeModel>();

        public PartyWageModel PartyWageModel => GetModel<PartyWageModel>();

        public PrisonBreakModel PrisonBreakModel => GetModel<PrisonBreakModel>();

        public RansomValueCalculationModel RansomValueCalculationModel => GetModel<RansomValueCalculationModel>();

        public SettlementAccessModel SettlementAccessModel => GetModel<SettlementAccessModel>();

        public SettlementLoyaltyModel SettlementLoyaltyModel => GetModel<SettlementLoyaltyModel>();

        public SettlementSecurityModel SettlementSecurityModel => GetModel<SettlementSecurityModel>();

        public WorkshopModel WorkshopModel => GetModel<WorkshopModel>();
    }

    public abstract class CampaignBehaviorBase
    {
        public abstract void RegisterEvents();

        public abstract void SyncData(IDataStore dataStore);
    }

    // What a module gets at game start to add its behaviours, models, menus and dialog lines.
    public class CampaignGameStarter : IGameStarter
    {
        private readonly GameModels _models;

        public CampaignGameStarter(GameMenuManager gameMenuManager, ConversationManager conversationManager, GameModels models)
        {
            GameMenuManager = gameMenuManager;
            ConversationManager = conversationManager;
            _models = models;
            if (Campaign.Current != null)
            {
                Campaign.Current.CampaignGameStarter = this;
            }
        }

        public GameMenuManager GameMenuManager { get; }

        public ConversationManager ConversationManager { get; }

        public List<CampaignBehaviorBase> CampaignBehaviors { get; } = new List<CampaignBehaviorBase>();

        public IEnumerable<GameModel> Models => _models.All;

        public void AddBehavior(CampaignBehaviorBase campaignBehavior)
        {
            CampaignBehaviors.Add(campaignBehavior);
        }

        public void AddModel(GameModel model)
        {
            _models.Add(model);
        }

        public GameMenu AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags menuFlags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            return GameMenuManager.AddGameMenu(menuId, menuText, initDelegate, overlay, menuFlags, relatedObject);
        }

        public GameMenu AddWaitGameMenu(string idString, string text, OnInitDelegate initDelegate, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, OnTickDelegate tick, GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, float targetWaitHours = 0f, GameMenu.MenuFlags flags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            return GameMenuManager.AddWaitGameMenu(idString, text, initDelegate, condition, consequence, tick, type, overlay, targetWaitHours, flags, relatedObject);
        }

        public GameMenuOption AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false, object relatedObject = null)
        {
            return GameMenuManager.AddGameMenuOption(menuId, optionId, optionText, condition, consequence, isLeave, index, isRepeatable, relatedObject);
        }

        public ConversationSentence AddDialogLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null)
        {
            return ConversationManager.AddDialogLine(id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate);
        }

        public ConversationSentence AddPlayerLine(string id, string inputToken, string outputToken, string text, ConversationSentence.OnConditionDelegate conditionDelegate, ConversationSentence.OnConsequenceDelegate consequenceDelegate, int priority = 100, ConversationSentence.OnClickableConditionDelegate clickableConditionDelegate = null, ConversationSentence.OnPersuasionOptionDelegate persuasionOptionDelegate = null)
        {
            return ConversationManager.AddPlayerLine(id, inputToken, outputToken, text, conditionDelegate, consequenceDelegate, priority, clickableConditionDelegate, persuasionOptionDelegate);
        }
    }

    public struct CampaignTime : IComparable<CampaignTime>, IEquatable<CampaignTime>
    {
        public const int HoursInDay = 24;
        public const int DaysInWeek = 7;
        public const int DaysInSeason = 21;
        public const int SeasonsInYear = 4;

        private readonly double _hours;

        private CampaignTime(double hours)
        {
            _hours = hours;
        }

        public static CampaignTime Zero => new CampaignTime(0);

        public static CampaignTime Now => new CampaignTime(Campaign.Current == null ? 0 : Campaign.Current.HoursNow);

        public static CampaignTime HoursFromNow(float hours) => new CampaignTime(Now._hours + hours);

        public static CampaignTime DaysFromNow(float days) => new CampaignTime(Now._hours + days * (double)HoursInDay);

        public double ToSeconds => _hours * 3600.0;

        public double ToHours => _hours;

        public double ToDays => _hours / HoursInDay;

        public float ElapsedHoursUntilNow => (float)(Now._hours - _hours);

        public float ElapsedDaysUntilNow => (float)((Now._hours - _hours) / HoursInDay);

        public float ElapsedWeeksUntilNow => ElapsedDaysUntilNow / DaysInWeek;

        public float CurrentHourInDay => (float)(_hours % HoursInDay);

        public int GetHourOfDay => (int)CurrentHourInDay;

        public int GetDayOfWeek => (int)(ToDays % DaysInWeek);

        public int GetDayOfSeason => (int)(ToDays % DaysInSeason);

        public int GetSeasonOfYear => (int)(ToDays / DaysInSeason % SeasonsInYear);

        public bool IsDayTime => GetHourOfDay >= 6 && GetHourOfDay < 20;

        public int CompareTo(CampaignTime other) => _hours.CompareTo(other._hours);

        public bool Equals(CampaignTime other) => _hours == other._hours;

        public override bool Equals(object obj) => obj is CampaignTime other && Equals(other);

        public override int GetHashCode() => _hours.GetHashCode();

        // The date: season, day and year.
        public override string ToString() => GameTexts.FindText("str_season_" + GetSeasonOfYear) + " " + (GetDayOfSeason + 1) + ", year " + (int)(ToDays / (SeasonsInYear * DaysInSeason));

        public static bool operator ==(CampaignTime a, CampaignTime b) => a._hours == b._hours;

        public static bool operator !=(CampaignTime a, CampaignTime b) => a._hours != b._hours;

        public static bool operator <(CampaignTime a, CampaignTime b) => a._hours < b._hours;

        public static bool operator >(CampaignTime a, CampaignTime b) => a._hours > b._hours;

        public static bool operator <=(CampaignTime a, CampaignTime b) => a._hours <= b._hours;

        public static bool operator >=(CampaignTime a, CampaignTime b) => a._hours >= b._hours;

        public static CampaignTime operator +(CampaignTime a, CampaignTime b) => new CampaignTime(a._hours + b._hours);

        public static CampaignTime operator -(CampaignTime a, CampaignTime b) => new CampaignTime(a._hours - b._hours);
    }

    // A number with the lines that explain it (base value, then each addition), within optional limits.
    public struct ExplainedNumber
    {
        private List<(string Name, float Value)> _lines;
        private float _sum;
        private float? _limitMin;
        private float? _limitMax;

        public ExplainedNumber(float baseNumber = 0f, bool includeDescriptions = false, TextObject baseText = null)
        {
            BaseNumber = baseNumber;
            IncludeDescriptions = includeDescriptions;
            _sum = 0f;
            _limitMin = null;
            _limitMax = null;
            _lines = null;
            if (includeDescriptions)
            {
                _lines = new List<(string, float)>();
                if (baseNumber != 0f)
                {
                    _lines.Add(((baseText ?? new TextObject("Base")).ToString(), baseNumber));
                }
            }
        }

        public float BaseNumber { get; }

        public bool IncludeDescriptions { get; }

        public float ResultNumber
        {
            get
            {
                float result = BaseNumber + _sum;
                if (_limitMin.HasValue && result < _limitMin.Value)
                {
                    result = _limitMin.Value;
                }
                if (_limitMax.HasValue && result > _limitMax.Value)
                {
                    result = _limitMax.Value;
                }
                return result;
            }
        }

        public void Add(float value, TextObject description = null, TextObject variable = null)
        {
            if (value == 0f)
            {
                return;
            }
            _sum += value;
            if (_lines != null)
            {
                string name = description == null ? "" : description.ToString();
                if (variable != null)
                {
                    name = name + " " + variable.ToString();
                }
                _lines.Add((name, value));
            }
        }

        public void AddFromExplainedNumber(ExplainedNumber explainedNumber, TextObject description)
        {
            Add(explainedNumber.ResultNumber, description);
        }

        public void LimitMin(float minValue)
        {
            _limitMin = minValue;
        }

        public void LimitMax(float maxValue)
        {
            _limitMax = maxValue;
        }

        public void Clamp(float minValue, float maxValue)
        {
            LimitMin(minValue);
            LimitMax(maxValue);
        }

        public List<(string Name, float Value)> GetLines()
        {
            return _lines == null ? new List<(string, float)>() : new List<(string, float)>(_lines);
        }
    }

    public enum Occupation
    {
        NotAssigned,
        Wanderer,
        Lord,
        Soldier,
        Mercenary,
        Bandit,
        Outlaw,
        Gangster,
        GangLeader,
        Merchant,
        Artisan,
        Preacher,
        Headman,
        RuralNotable,
        Townsfolk,
        Townsman,
        Townswoman,
        Villager,
        Guard,
        PrisonGuard,
        Watchman,
        ManAtArms,
        Bouncer,
        Tavernkeeper,
        Armorer,
        Blacksmith,
        Weaponsmith,
        GoodsTrader,
        HorseTrader
    }

    public static class CampaignOptions
    {
        public enum Difficulty
        {
            VeryEasy,
            Easy,
            Realistic
        }

        public static Difficulty PlayerReceivedDamage { get; set; } = Difficulty.Realistic;

        public static Difficulty BattleDeath { get; set; } = Difficulty.Realistic;

        public static Difficulty ClanMemberDeathChance { get; set; } = Difficulty.Realistic;
    }

    public static class DefaultSkillEffects
    {
        // Loot share from roguery, for the party leader: 0.25% per skill point.
        public static SkillEffect RogueryLootBonus { get; } = new SkillEffect("RogueryLootBonus", DefaultSkills.Roguery, SkillEffect.PerkRole.PartyLeader, 0.0025f);
    }

    public static class PlayerCaptivity
    {
        private static CampaignTime _captivityStartTime;

        public static PartyBase CaptorParty { get; private set; }

        public static bool IsCaptive => CaptorParty != null;

        public static int CaptiveTimeInDays => IsCaptive ? (int)_captivityStartTime.ElapsedDaysUntilNow : 0;

        public static void StartCaptivity(PartyBase captorParty)
        {
            CaptorParty = captorParty;
            _captivityStartTime = CampaignTime.Now;
        }

        // The player is free again: out of the captor's prison roster and no longer a prisoner.
        public static void EndCaptivity()
        {
            Hero hero = Hero.MainHero;
            if (CaptorParty != null && hero != null && CaptorParty.PrisonRoster.Contains(hero.CharacterObject))
            {
                CaptorParty.PrisonRoster.RemoveTroop(hero.CharacterObject);
            }
            if (hero != null && hero.IsPrisoner)
            {
                hero.ChangeState(Hero.CharacterStates.Active);
            }
            CaptorParty = null;
        }
    }

    // The mission the campaign has opened: where it takes place.
    public interface ICampaignMission
    {
        Location Location { get; }

        string SceneName { get; }
    }

    public class CampaignMissionData : ICampaignMission
    {
        public CampaignMissionData(string sceneName, Location location)
        {
            SceneName = sceneName;
            Location = location;
        }

        public Location Location { get; }

        public string SceneName { get; }

        public TroopRoster PlayerSideTroops { get; set; }

        public TroopRoster OtherSideTroops { get; set; }
    }

    // Opens the campaign's missions through the sandbox; the troops of an alley fight go with the mission.
    public static class CampaignMission
    {
        public static ICampaignMission Current { get; set; }

        public static IMission OpenAlleyFightMission(string scene, int upgradeLevel, Location location, TroopRoster playerSideTroops, TroopRoster otherSideTroops)
        {
            IMission mission = SandBoxMissions.OpenMission(scene, "level_" + upgradeLevel, location, null, null);
            SandBoxMissions.WhenStarted(mission, () =>
            {
                if (Current is CampaignMissionData data)
                {
                    data.PlayerSideTroops = playerSideTroops;
                    data.OtherSideTroops = otherSideTroops;
                }
                AlleyFightLogic.Start(mission, playerSideTroops, otherSideTroops);
            });
            return mission;
        }

        // The player's battle: both sides' troops are there, hostile from the start.
        public static IMission OpenBattleMission(string scene, bool usesTownDecalAtlases = true)
        {
            // In this stub usesTownDecalAtlases is ignored, while the game passes it on when it
            // opens the battle scene.
            IMission mission = SandBoxMissions.OpenMission(scene, "", null, null, null);
            SandBoxMissions.WhenStarted(mission, () => BattleLogic.Start(mission, false, true));
            return mission;
        }
    }

    // A search for things around a map position; the finder walks the candidates by index.
    public struct LocatableSearchData<T>
    {
        public LocatableSearchData(Vec2 position, float radius)
        {
            Position = position;
            Radius = radius;
            CurrentIndex = 0;
        }

        public Vec2 Position { get; }

        public float Radius { get; }

        public int CurrentIndex { get; set; }
    }

    // Settlements and parties shown as tracked on the map.
    public class VisualTrackerManager
    {
        public List<object> TrackedObjects { get; } = new List<object>();

        public void RegisterObject(object obj)
        {
            if (!TrackedObjects.Contains(obj))
            {
                TrackedObjects.Add(obj);
            }
        }

        public void RemoveTrackedObject(object obj, bool forceRemove = false)
        {
            TrackedObjects.Remove(obj);
        }
    }

    public class QuestManager
    {
        public List<Issues.QuestBase> Quests { get; } = new List<Issues.QuestBase>();
    }

    // No encyclopedia screen: the last link asked for is kept.
    public class EncyclopediaManager
    {
        public string CurrentLink { get; private set; }

        public void GoToLink(string link)
        {
            CurrentLink = link;
        }
    }

    // Placeholder for the map's navigation mesh: each face (a square of FaceSize map units) has a
    // terrain type.
    public class MapScene
    {
        public const float FaceSize = 10f;

        public Dictionary<PathFaceRecord, TerrainType> FaceTerrainTypes { get; } = new Dictionary<PathFaceRecord, TerrainType>();

        public PathFaceRecord GetFaceAt(Vec2 position)
        {
            return new PathFaceRecord((int)Math.Floor(position.x / FaceSize) * 10000 + (int)Math.Floor(position.y / FaceSize));
        }

        /// <summary>
        /// In this stub a face with no entry in FaceTerrainTypes counts as plain, while the game
        /// reads each face's terrain type from the map's navigation mesh.
        /// </summary>
        public TerrainType GetFaceTerrainType(PathFaceRecord face)
        {
            return FaceTerrainTypes.TryGetValue(face, out TerrainType terrain) ? terrain : TerrainType.Plain;
        }
    }
}
