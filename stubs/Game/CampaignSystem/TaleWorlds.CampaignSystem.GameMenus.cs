// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameMenus
{
    public delegate void OnInitDelegate(MenuCallbackArgs args);

    public delegate void OnTickDelegate(MenuCallbackArgs args, CampaignTime dt);

    public class MenuCallbackArgs
    {
        public GameMenuOption.LeaveType optionLeaveType;

        public MenuCallbackArgs(MenuContext menuContext)
        {
            MenuContext = menuContext;
            IsEnabled = true;
        }

        public MenuContext MenuContext { get; }

        public bool IsEnabled { get; set; }

        public TextObject Tooltip { get; set; }
    }

    public class GameMenu
    {
        [Flags]
        public enum MenuFlags
        {
            None = 0
        }

        public enum MenuAndOptionType
        {
            RegularMenuOption,
            WaitMenuShowOnlyProgressOption,
            WaitMenuHideProgressAndHoursOption
        }

        private readonly List<GameMenuOption> _menuOptions = new List<GameMenuOption>();

        public GameMenu(string stringId, TextObject menuText, OnInitDelegate onInit, GameOverlays.MenuOverlayType overlay, MenuFlags flags, object relatedObject, MenuAndOptionType type = MenuAndOptionType.RegularMenuOption)
        {
            StringId = stringId;
            MenuText = menuText;
            OnInit = onInit;
            Overlay = overlay;
            Flags = flags;
            RelatedObject = relatedObject;
            Type = type;
        }

        public string StringId { get; }

        public TextObject MenuText { get; }

        public OnInitDelegate OnInit { get; }

        public GameOverlays.MenuOverlayType Overlay { get; }

        public MenuFlags Flags { get; }

        public object RelatedObject { get; }

        public MenuAndOptionType Type { get; }

        public bool IsWaitMenu => Type != MenuAndOptionType.RegularMenuOption;

        // Wait menus: the condition runs before each tick, the consequence once the progress is full.
        public GameMenuOption.OnConditionDelegate OnWaitCondition { get; set; }

        public GameMenuOption.OnConsequenceDelegate OnWaitConsequence { get; set; }

        public OnTickDelegate OnTick { get; set; }

        public float TargetedWaitingTimeInHours { get; private set; }

        public float Progress { get; private set; }

        // A host menu's own way out stays below the options modules add.
        public GameMenuOption ClosingOption { get; internal set; }

        public IReadOnlyList<GameMenuOption> MenuOptions
        {
            get
            {
                List<GameMenuOption> options = new List<GameMenuOption>(_menuOptions);
                if (ClosingOption != null)
                {
                    options.Add(ClosingOption);
                }
                return options;
            }
        }

        public void AddOption(GameMenuOption option, int index)
        {
            if (index >= 0 && index <= _menuOptions.Count)
            {
                _menuOptions.Insert(index, option);
            }
            else
            {
                _menuOptions.Add(option);
            }
        }

        public void SetTargetedWaitingTimeAndInitialProgress(float targetedWaitingTimeInHours, float initialProgress)
        {
            TargetedWaitingTimeInHours = targetedWaitingTimeInHours;
            Progress = initialProgress;
        }

        public void SetProgressOfWaitingInMenu(float progress)
        {
            Progress = progress;
        }

        public static void SwitchToMenu(string menuId)
        {
            Campaign.Current.GameMenuManager.SwitchToMenu(menuId);
        }

        public static void ActivateGameMenu(string menuId)
        {
            Campaign.Current.GameMenuManager.ActivateGameMenu(menuId);
        }
    }

    public class GameMenuOption
    {
        public delegate bool OnConditionDelegate(MenuCallbackArgs args);

        public delegate void OnConsequenceDelegate(MenuCallbackArgs args);

        public enum LeaveType
        {
            Default,
            Bribe,
            Continue,
            Conversation,
            Escape,
            ForceToGiveGoods,
            ForceToGiveTroops,
            HostileAction,
            Leave,
            Manage,
            ManageGarrison,
            Mission,
            Pillage,
            PracticeFight,
            Ransom,
            Recruit,
            ShowMercy,
            Submenu,
            TroopSelection,
            Wait
        }

        public GameMenuOption(string idString, TextObject text, OnConditionDelegate onCondition, OnConsequenceDelegate onConsequence, bool isLeave, bool isRepeatable, object relatedObject)
        {
            IdString = idString;
            Text = text;
            OnCondition = onCondition;
            OnConsequence = onConsequence;
            IsLeave = isLeave;
            IsRepeatable = isRepeatable;
            RelatedObject = relatedObject;
        }

        public string IdString { get; }

        public TextObject Text { get; }

        public OnConditionDelegate OnCondition { get; }

        public OnConsequenceDelegate OnConsequence { get; }

        public bool IsLeave { get; }

        public bool IsRepeatable { get; }

        public object RelatedObject { get; }
    }

    // A troop selection opened from a menu, waiting for the player's answer.
    public class MenuTroopSelection
    {
        public MenuTroopSelection(TroopRoster fullRoster, TroopRoster initialSelections, Func<CharacterObject, bool> canChangeStatusOfTroop, Action<TroopRoster> onDone, int maxSelectableTroopCount, int minSelectableTroopCount)
        {
            FullRoster = fullRoster;
            InitialSelections = initialSelections;
            CanChangeStatusOfTroop = canChangeStatusOfTroop;
            OnDone = onDone;
            MaxSelectableTroopCount = maxSelectableTroopCount;
            MinSelectableTroopCount = minSelectableTroopCount;
        }

        public TroopRoster FullRoster { get; }

        public TroopRoster InitialSelections { get; }

        public Func<CharacterObject, bool> CanChangeStatusOfTroop { get; }

        public Action<TroopRoster> OnDone { get; }

        public int MaxSelectableTroopCount { get; }

        public int MinSelectableTroopCount { get; }
    }

    public class MenuContext
    {
        private readonly List<GameMenuOption> _shownOptions = new List<GameMenuOption>();
        private readonly Dictionary<GameMenuOption, MenuCallbackArgs> _optionArgs = new Dictionary<GameMenuOption, MenuCallbackArgs>();

        public MenuContext(GameMenu gameMenu)
        {
            GameMenu = gameMenu;
        }

        public GameMenu GameMenu { get; internal set; }

        public string BackgroundMeshName { get; private set; }

        public MenuTroopSelection TroopSelection { get; private set; }

        // The options whose condition held at the last refresh, in menu order.
        public IReadOnlyList<GameMenuOption> ShownOptions => _shownOptions;

        public MenuCallbackArgs GetOptionArgs(GameMenuOption option)
        {
            return _optionArgs.TryGetValue(option, out MenuCallbackArgs args) ? args : null;
        }

        public void SetBackgroundMeshName(string meshName)
        {
            BackgroundMeshName = meshName;
        }

        public void OpenTroopSelection(TroopRoster fullRoster, TroopRoster initialSelections, Func<CharacterObject, bool> canChangeStatusOfTroop, Action<TroopRoster> onDone, int maxSelectableTroopCount, int minSelectableTroopCount)
        {
            TroopSelection = new MenuTroopSelection(fullRoster, initialSelections, canChangeStatusOfTroop, onDone, maxSelectableTroopCount, minSelectableTroopCount);
        }

        public void CompleteTroopSelection(TroopRoster selected)
        {
            MenuTroopSelection selection = TroopSelection;
            TroopSelection = null;
            selection?.OnDone?.Invoke(selected);
        }

        public void Refresh()
        {
            _shownOptions.Clear();
            _optionArgs.Clear();
            foreach (GameMenuOption option in GameMenu.MenuOptions)
            {
                MenuCallbackArgs args = new MenuCallbackArgs(this);
                if (option.OnCondition == null || option.OnCondition(args))
                {
                    _shownOptions.Add(option);
                    _optionArgs[option] = args;
                }
            }
        }

        // Runs the consequence of a shown, enabled option; false when it cannot be chosen.
        public bool ChooseOption(GameMenuOption option)
        {
            MenuCallbackArgs args = GetOptionArgs(option);
            if (args == null || !args.IsEnabled)
            {
                return false;
            }
            option.OnConsequence?.Invoke(args);
            if (Campaign.Current.CurrentMenuContext == this)
            {
                Refresh();
            }
            return true;
        }

        // Time passing in a wait menu: tick it and run its consequence once the progress is full.
        public void Tick(CampaignTime dt)
        {
            GameMenu menu = GameMenu;
            if (!menu.IsWaitMenu)
            {
                return;
            }
            MenuCallbackArgs args = new MenuCallbackArgs(this);
            if (menu.OnWaitCondition != null && !menu.OnWaitCondition(args))
            {
                return;
            }
            menu.OnTick?.Invoke(args, dt);
            if (GameMenu == menu && menu.Progress >= 1f)
            {
                menu.OnWaitConsequence?.Invoke(args);
            }
        }
    }

    public class GameMenuManager
    {
        private readonly Dictionary<string, GameMenu> _menus = new Dictionary<string, GameMenu>();
        private readonly Dictionary<string, List<KeyValuePair<GameMenuOption, int>>> _pendingOptions = new Dictionary<string, List<KeyValuePair<GameMenuOption, int>>>();

        public GameMenuManager()
        {
            // Unlike the game, where campaign behaviors add the town, village, encounter and
            // captivity menus through the campaign game starter, this stub's manager builds fixed
            // versions of those menus itself. Each comes with placeholder text and its own closing
            // option.
            AddHostMenus();
        }

        public Location NextLocation { get; set; }

        public Location PreviousLocation { get; set; }

        public string NextGameMenuId { get; private set; }

        // The menu of the settlement where the player's encounter started, until a menu opens:
        // the host opens it when it is back in the menus.
        public string EncounterMenuId { get; set; }

        // The open menu is the campaign's current menu context.
        public MenuContext MenuContext
        {
            get => Campaign.Current.CurrentMenuContext;
            private set => Campaign.Current.CurrentMenuContext = value;
        }

        public IEnumerable<GameMenu> GameMenus => _menus.Values;

        public GameMenu GetGameMenu(string menuId)
        {
            return _menus.TryGetValue(menuId, out GameMenu menu) ? menu : null;
        }

        public void AddGameMenu(GameMenu menu)
        {
            _menus[menu.StringId] = menu;
            if (_pendingOptions.TryGetValue(menu.StringId, out List<KeyValuePair<GameMenuOption, int>> pending))
            {
                _pendingOptions.Remove(menu.StringId);
                foreach (KeyValuePair<GameMenuOption, int> item in pending)
                {
                    menu.AddOption(item.Key, item.Value);
                }
            }
        }

        // An option for a menu not added yet waits until that menu is added.
        public void AddGameMenuOption(string menuId, GameMenuOption option, int index)
        {
            GameMenu menu = GetGameMenu(menuId);
            if (menu != null)
            {
                menu.AddOption(option, index);
                return;
            }
            if (!_pendingOptions.TryGetValue(menuId, out List<KeyValuePair<GameMenuOption, int>> pending))
            {
                pending = new List<KeyValuePair<GameMenuOption, int>>();
                _pendingOptions[menuId] = pending;
            }
            pending.Add(new KeyValuePair<GameMenuOption, int>(option, index));
        }

        // The calls a CampaignGameStarter forwards.
        public GameMenu AddGameMenu(string menuId, string menuText, OnInitDelegate initDelegate, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, GameMenu.MenuFlags menuFlags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            GameMenu menu = new GameMenu(menuId, new TextObject(menuText), initDelegate, overlay, menuFlags, relatedObject);
            AddGameMenu(menu);
            return menu;
        }

        public GameMenu AddWaitGameMenu(string idString, string text, OnInitDelegate initDelegate, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, OnTickDelegate tick, GameMenu.MenuAndOptionType type, GameOverlays.MenuOverlayType overlay = GameOverlays.MenuOverlayType.None, float targetWaitHours = 0f, GameMenu.MenuFlags flags = GameMenu.MenuFlags.None, object relatedObject = null)
        {
            GameMenu menu = new GameMenu(idString, new TextObject(text), initDelegate, overlay, flags, relatedObject, type);
            menu.OnWaitCondition = condition;
            menu.OnWaitConsequence = consequence;
            menu.OnTick = tick;
            menu.SetTargetedWaitingTimeAndInitialProgress(targetWaitHours, 0f);
            AddGameMenu(menu);
            return menu;
        }

        public GameMenuOption AddGameMenuOption(string menuId, string optionId, string optionText, GameMenuOption.OnConditionDelegate condition, GameMenuOption.OnConsequenceDelegate consequence, bool isLeave = false, int index = -1, bool isRepeatable = false, object relatedObject = null)
        {
            GameMenuOption option = new GameMenuOption(optionId, new TextObject(optionText), condition, consequence, isLeave, isRepeatable, relatedObject);
            AddGameMenuOption(menuId, option, index);
            return option;
        }

        public void SetNextMenu(string menuId)
        {
            NextGameMenuId = menuId;
        }

        // Opens the menu set by SetNextMenu, if any (the host does this when it returns to the map).
        public bool OpenNextMenu()
        {
            string menuId = NextGameMenuId;
            NextGameMenuId = null;
            if (menuId == null)
            {
                return false;
            }
            ActivateGameMenu(menuId);
            return true;
        }

        public void ActivateGameMenu(string menuId)
        {
            MenuContext = new MenuContext(_menus[menuId]);
            OpenMenu(MenuContext);
        }

        public void SwitchToMenu(string menuId)
        {
            if (MenuContext == null)
            {
                ActivateGameMenu(menuId);
                return;
            }
            MenuContext.GameMenu = _menus[menuId];
            OpenMenu(MenuContext);
        }

        public void ExitMenu()
        {
            MenuContext = null;
        }

        private void OpenMenu(MenuContext context)
        {
            EncounterMenuId = null;
            GameMenu menu = context.GameMenu;
            MenuCallbackArgs args = new MenuCallbackArgs(context);
            menu.OnInit?.Invoke(args);
            if (MenuContext == context && context.GameMenu == menu)
            {
                CampaignEventDispatcher.Instance.OnGameMenuOpened(args);
                // A listener may have left the menu meanwhile.
                if (MenuContext == context && context.GameMenu == menu)
                {
                    context.Refresh();
                }
            }
        }

        // The host's own menus that modules add options to, each with a way out.
        private void AddHostMenus()
        {
            AddHostMenu("town", "You are in the town.", null, true);
            AddHostMenu("town_outside", "You are outside the town gates.", null, true);
            AddHostMenu("town_backstreet", "You are in the back streets.", "town", false);
            AddHostMenu("town_keep", "You are in the keep.", "town", false);
            AddHostMenu("castle", "You are in the castle.", null, true);
            AddHostMenu("castle_outside", "You are outside the castle gates.", null, true);
            AddHostMenu("village", "You are in the village.{VILLAGE_STATE}", null, true, args =>
            {
                Village.VillageStates state = Settlement.CurrentSettlement.Village.VillageState;
                MBTextManager.SetTextVariable("VILLAGE_STATE", state == Village.VillageStates.Looted ? " It has been looted." : state == Village.VillageStates.BeingRaided ? " It is being raided." : "");
            });
            AddHostMenu("village_hostile_action", "You consider taking hostile action against the village.", "village", false);
            AddHostMenu("village_looted", "The village has been looted.", null, true);
            AddHostMenu("raiding_village", "You are raiding the village.", null, true);
            AddHostMenu("hideout_place", "You are at the hideout.", null, true);
            AddHostMenu("settlement_wait", "You are waiting in the settlement.", null, true);
            AddHostMenu("army_wait", "You are waiting with the army.", null, false);
            AddHostMenu("encounter", "You have an encounter.", null, false);
            AddHostMenu("join_encounter", "You come across a battle.", null, false);
            AddHostMenu("menu_siege_strategies", "You are besieging the settlement.", null, false);
            AddHostMenu("prisoner_wait", "You are a prisoner.", null, false);
            AddSurrenderOption();
            AddAttackOption();
            AddTakenPrisonerMenu();
            AddHostMenu("settlement_player_unconscious", "You are unconscious.", null, true);
            AddHostSubmenuOption("town", "town_backstreet", "Go to the back streets");
            AddHostSubmenuOption("town", "town_keep", "Go to the keep");
            AddHostSubmenuOption("village", "village_hostile_action", "Take a hostile action");
        }

        // Meeting a hostile party, the player may give up: that party takes the player prisoner.
        private void AddSurrenderOption()
        {
            AddGameMenuOption("encounter", "surrender", "Surrender", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Default;
                Party.MobileParty enemy = PlayerEncounter.EncounteredMobileParty;
                return enemy != null && enemy.MapFaction != null && enemy.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
            }, args =>
            {
                Party.PartyBase captor = PlayerEncounter.EncounteredParty;
                PlayerEncounter.Finish();
                ExitMenu();
                TakePrisonerAction.Apply(captor, Hero.MainHero);
            });
        }

        // Meeting a party, the player may attack it: the battle is fought in a mission, and the
        // menu comes back once it is over.
        private void AddAttackOption()
        {
            AddGameMenuOption("encounter", "attack", "Attack", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
                return PlayerEncounter.EncounteredMobileParty != null && PlayerEncounter.Battle == null;
            }, args =>
            {
                PlayerEncounter.StartBattle();
                CampaignMission.OpenBattleMission("battle_terrain");
            });
        }

        // Taken by the settlement the player is in: its party holds the player, who then waits
        // there as a prisoner.
        private void AddTakenPrisonerMenu()
        {
            GameMenu menu = AddGameMenu("menu_captivity_castle_taken_prisoner", "You have been taken prisoner.", args =>
            {
                Settlement settlement = Settlement.CurrentSettlement;
                if (!PlayerCaptivity.IsCaptive && settlement != null)
                {
                    TakePrisonerAction.Apply(settlement.Party, Hero.MainHero);
                }
            });
            menu.ClosingOption = new GameMenuOption("continue", new TextObject("Continue"), args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Continue;
                return true;
            }, args =>
            {
                if (PlayerCaptivity.IsCaptive)
                {
                    SwitchToMenu("settlement_wait");
                    return;
                }
                ExitMenu();
            }, true, false, null);
        }

        private void AddHostSubmenuOption(string menuId, string submenuId, string text)
        {
            AddGameMenuOption(menuId, submenuId, text, args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                return true;
            }, args => SwitchToMenu(submenuId));
        }

        private void AddHostMenu(string menuId, string text, string parentMenuId, bool leavesSettlement, OnInitDelegate init = null)
        {
            GameMenu menu = AddGameMenu(menuId, text, init);
            menu.ClosingOption = new GameMenuOption("leave", new TextObject(parentMenuId == null ? "Leave" : "Back"), args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, args =>
            {
                if (parentMenuId != null)
                {
                    SwitchToMenu(parentMenuId);
                    return;
                }
                if (leavesSettlement)
                {
                    PlayerEncounter.LeaveSettlement();
                }
                PlayerEncounter.Finish();
                ExitMenu();
            }, true, false, null);
        }
    }
}
