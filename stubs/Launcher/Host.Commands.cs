// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Library.CommandLineFunctionality;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace Launcher
{
    // The typed commands: one a line; Execute returns what the command printed, then the messages
    // logged meanwhile and whatever opened or closed (menu, conversation, inquiry, screens, mission).
    public sealed partial class Host
    {
        /// <summary>
        /// Maps each command's first usage word to the command, so "list settlements" is found
        /// under "list". Execute lowercases only the word typed, and every key here is lowercase,
        /// so matching ignores the case of the command but not of its arguments.
        /// </summary>
        private readonly Dictionary<string, Command> _commands;

        /// <summary>
        /// Index of the first entry of InformationManager.Messages not yet printed. AppendChanges
        /// moves it to the end of the list after each command, so each logged message is printed
        /// once, after the command that logged it.
        /// </summary>
        private int _seenMessages;

        /// <summary>
        /// The same running index for MBInformationManager.QuickInformations.
        /// </summary>
        private int _seenQuickInformations;

        /// <summary>
        /// Run gets the words after the command word and returns the text to print. Usage is also
        /// shown by help, and its first word is the dictionary key.
        /// </summary>
        private sealed class Command
        {
            public Command(string usage, string help, Func<string[], string> run)
            {
                Usage = usage;
                Help = help;
                Run = run;
            }

            public string Usage { get; }

            public string Help { get; }

            public Func<string[], string> Run { get; }
        }

        /// <summary>
        /// Thrown for wrong arguments. Execute prints its message alone, without the exception type
        /// and stack frames that other exceptions get from Describe.
        /// </summary>
        private sealed class UsageException : Exception
        {
            public UsageException(string message) : base(message)
            {
            }
        }

        /// <summary>
        /// The list's order is the order help prints.
        /// </summary>
        private Dictionary<string, Command> CreateCommands()
        {
            List<Command> list = new List<Command>
            {
                new Command("help", "list the commands", Help),
                new Command("where", "where the player is and what is open", Where),
                new Command("status", "gold, party, time and crime ratings", Status),
                new Command("list settlements|heroes|parties|troops|items [text]", "ids of the world's objects (filtered by text)", ListObjects),
                new Command("menu", "the current menu: its text and numbered options", ShowMenu),
                new Command("pick <n|option id>", "choose a menu option", Pick),
                new Command("troops", "the menu's open troop selection", Troops),
                new Command("choose [<troop id> <count> ...]", "complete the troop selection (from the initial one)", Choose),
                new Command("enter <settlement id> [outside]", "go to a settlement (its gates when hostile, or with 'outside')", Enter),
                new Command("leave", "leave the conversation, else the settlement or encounter", Leave),
                new Command("meet <party id>", "meet a party on the map (encounter menu, talk to its leader)", Meet),
                new Command("talk <hero id|party id|agent#>", "start a conversation", Talk),
                new Command("say <n|line id>", "pick a line in the conversation", Say),
                new Command("inquiry", "show the pending inquiry", ShowInquiry),
                new Command("answer yes|no", "answer the pending inquiry", Answer),
                new Command("select <n,...>", "choose elements of a multi-selection inquiry", Select),
                new Command("party", "the open party screen (or your party)", ShowParty),
                new Command("move <troop id> <count> left|right [prisoners]", "move troops on the party screen to a side", Move),
                new Command("inventory", "the open inventory screen (or your items)", ShowInventory),
                new Command("transfer <item id> <count> left|right", "move items on the inventory screen to a side (right: your party)", Transfer),
                new Command("done", "press done on the party or inventory screen", Done),
                new Command("cancel", "cancel the party screen", Cancel),
                new Command("keys <KEY+KEY...>", "press keys for one map tick (sub-modules' OnApplicationTick)", Keys),
                new Command("screen", "the top screen: each movie's bound values and commands", ShowScreen),
                new Command("click <command>", "click a command the top screen's prefab names", Click),
                new Command("hover <command>", "hover a command the top screen's prefab names", Hover),
                new Command("wait <hours>", "let hours pass (hourly, daily, weekly ticks fire)", Wait),
                new Command("waitdays <n>", "let days pass", WaitDays),
                new Command("seed <n>", "seed the game's random numbers (to replay a run)", Seed),
                new Command("walk [location id]", "into a location (center, tavern, lordshall, prison, arena...) or through a mission's door", Walk),
                new Command("agents [all]", "mission: list the agents", Agents),
                new Command("tick [dt] [count]", "mission: tick the mission (dt seconds, default 0.1)", Tick),
                new Command("hit <agent#> <damage> [attacker#] [head|abdomen] [cut|pierce|blunt]", "mission: hit an agent (attacker: the main agent; a blunt blow to the body)", Hit),
                new Command("kill <agent#>", "mission: kill an agent", Kill),
                new Command("approach <agent#|object> [behind|front]", "mission: walk up to an agent (behind it: unseen by it) or an object (throne)", Approach),
                new Command("goto <x> <y> [z]", "mission: walk to a point of the scene", GoTo),
                new Command("mkeys <KEY+KEY...>", "mission: press keys for one mission tick", MissionKeys),
                new Command("leavemission", "mission: ask to leave and end the mission", LeaveMission),
                new Command("console [group.name [args]]", "run a console command of the loaded modules (none: list them)", RunConsole),
                new Command("save <name>", "save the campaign", Save),
                new Command("load <name>", "load a saved campaign", Load),
                new Command("quit", "end the launcher", Quit)
            };
            // ToDictionary throws on a repeated key, so no two usages may begin with the same
            // word.
            return list.ToDictionary(c => c.Usage.Split(' ')[0], c => c);
        }

        public string Execute(string commandLine)
        {
            // A null separator splits on any whitespace, and RemoveEmptyEntries drops the gaps
            // between repeated spaces. So "pick   2" gives ["pick", "2"], and a null or blank line
            // gives no words.
            string[] words = (commandLine ?? "").Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            if (words.Length == 0)
            {
                return "";
            }
            string name = words[0].ToLowerInvariant();
            if (!_commands.TryGetValue(name, out Command command))
            {
                return "Unknown command '" + words[0] + "'. Type help.";
            }
            // Checked before the snapshot, so a blocked command runs nothing and reports no
            // changes.
            string blocked = Blocked(name);
            if (blocked != null)
            {
                return blocked;
            }
            // Taken before the command runs so that AppendChanges can compare what was open before
            // with what is open after.
            Snapshot before = new Snapshot();
            StringBuilder output = new StringBuilder();
            try
            {
                // Only the arguments are passed on. A null result appends an empty line, which the
                // filtering at the end removes.
                output.AppendLine(command.Run(words.Skip(1).ToArray()));
            }
            catch (UsageException e)
            {
                output.AppendLine(e.Message);
            }
            catch (Exception e)
            {
                // Any other failure is printed, not rethrown, so one bad command does not end the
                // host. The follow-up below still runs.
                output.AppendLine(Describe(e));
            }
            // Runs whether or not the command failed. It has its own try, so an error here is
            // added after the command's output instead of replacing it.
            try
            {
                SandBox.SandBoxMissions.StartOpenedMission();
                ReturnToMap(before);
            }
            catch (Exception e)
            {
                output.AppendLine(Describe(e));
            }
            // Comes after ReturnToMap, so a menu or conversation that ReturnToMap opened is
            // reported with this command.
            AppendChanges(before, name, output);
            // AppendLine ends lines with Environment.NewLine, so splitting on '\n' can leave a
            // '\r'. TrimEnd removes it along with trailing spaces. Blank lines are dropped, and
            // the result is joined with plain '\n'.
            return string.Join("\n", output.ToString().Split('\n').Select(l => l.TrimEnd()).Where(l => l.Length > 0));
        }

        /// <summary>
        /// These commands pass Blocked whatever is open, including the inquiry, party, inventory
        /// and mission states.
        /// </summary>
        private static readonly HashSet<string> ReadOnly = new HashSet<string> { "help", "where", "status", "list", "menu", "troops", "inquiry", "party", "inventory", "screen", "agents", "console", "save", "load", "quit" };

        /// <summary>
        /// The only commands allowed while a mission runs and nothing else is in front. Blocked
        /// also prints this set to the player.
        /// </summary>
        private static readonly HashSet<string> InMission = new HashSet<string> { "talk", "walk", "tick", "hit", "kill", "approach", "goto", "mkeys", "leavemission", "click", "hover" };

        // What is open in front takes the player's input, as in the game: an inquiry, then the
        // party or inventory screen, a troop selection, a conversation, a mission.
        private string Blocked(string name)
        {
            if (ReadOnly.Contains(name))
            {
                return null;
            }
            // The first open thing found decides. For example, with an inquiry and the party
            // screen both open, only answer and select get through, not move.
            if (InformationManager.Inquiries.Count > 0)
            {
                // A mission runs on under an inquiry that does not pause the game.
                bool missionRuns = Mission.Current != null && name == "tick" && !InformationManager.PausingInquiries.Contains(InformationManager.Inquiries[0]);
                // Only the first inquiry is checked. tick passes only during a mission, and only
                // when that inquiry is not in PausingInquiries.
                return name == "answer" || name == "select" || missionRuns ? null : "An inquiry is waiting: answer yes|no or select <n,...> (type inquiry).";
            }
            if (PartyScreenManager.PartyScreenLogic != null)
            {
                // done is accepted here and for the inventory, and it must handle whichever screen
                // is open.
                return name == "move" || name == "done" || name == "cancel" ? null : "The party screen is open: move, done or cancel.";
            }
            if (InventoryManager.IsOpen)
            {
                return name == "transfer" || name == "done" ? null : "The inventory screen is open: transfer or done.";
            }
            if (Campaign.CurrentMenuContext?.TroopSelection != null)
            {
                return name == "choose" ? null : "A troop selection is open: choose [<troop id> <count> ...] (type troops).";
            }
            if (Campaign.ConversationManager.IsConversationActive)
            {
                // leave is allowed because it ends the conversation first.
                return name == "say" || name == "leave" ? null : "You are talking: say <n>, or leave.";
            }
            if (Mission.Current != null)
            {
                return InMission.Contains(name) ? null : "You are in a mission: " + string.Join(", ", InMission) + ".";
            }
            // Nothing is in front, so every known command may run.
            return null;
        }

        /// <summary>
        /// Reflection wraps the thrown exception in TargetInvocationException, for instance when
        /// RunConsole invokes a method. The loop unwraps every such layer so the real type and
        /// message are shown. At most four non-empty stack frames are kept. A null stack trace
        /// gives none.
        /// </summary>
        private static string Describe(Exception e)
        {
            while (e is TargetInvocationException && e.InnerException != null)
            {
                e = e.InnerException;
            }
            IEnumerable<string> frames = (e.StackTrace ?? "").Split('\n').Select(l => l.Trim()).Where(l => l.Length > 0).Take(4);
            return "error: " + e.GetType().Name + ": " + e.Message + "\n  " + string.Join("\n  ", frames);
        }

        /// <summary>
        /// Returns the exception instead of throwing it. Callers write "throw Usage(...)", so the
        /// compiler sees that the path ends, as in the default case of ListObjects' switch.
        /// </summary>
        private static UsageException Usage(string text)
        {
            return new UsageException(text);
        }

        // What the player sees, before a command, to tell what it opened or closed.
        private sealed class Snapshot
        {
            /// <summary>
            /// Every field is read when the Snapshot is built. The later checks compare references,
            /// so they notice a different object even when its text is the same.
            /// </summary>
            public readonly MenuContext MenuContext = Campaign.Current?.CurrentMenuContext;
            public readonly GameMenu Menu = Campaign.Current?.CurrentMenuContext?.GameMenu;
            /// <summary>
            /// "== true" turns the null from a missing campaign into false.
            /// </summary>
            public readonly bool Talking = Campaign.Current?.ConversationManager.IsConversationActive == true;
            public readonly ConversationSentence Sentence = Campaign.Current?.ConversationManager.CurrentSentence;
            /// <summary>
            /// The first player option stands in for the whole option list. If it is a different
            /// object, the options are taken as changed.
            /// </summary>
            public readonly ConversationOption FirstOption = Campaign.Current?.ConversationManager.PlayerOptions.FirstOrDefault();
            public readonly object Inquiry = InformationManager.Inquiries.FirstOrDefault();
            public readonly PartyScreenLogic PartyScreen = PartyScreenManager.PartyScreenLogic;
            public readonly ItemRoster Inventory = InventoryManager.LeftRoster;
            public readonly Mission Mission = Mission.Current;
            public readonly PlayerEncounter Encounter = PlayerEncounter.Current;
            public readonly string Screen = ScreenKey();
        }

        // What the host does when the player is back on the map or in a menu after a command:
        // a new encounter with a party opens its menu and talk, a menu set for later opens (else
        // the menu of a settlement encounter started meanwhile, else, after a mission, the open
        // menu is opened again), a prisoner gets the captivity menu, and the open menu's options
        // are read again.
        private void ReturnToMap(Snapshot before)
        {
            GameMenuManager menus = Campaign.GameMenuManager;
            // Opens the party's encounter only when all of these hold: the encounter is new since
            // the command, it is not at a settlement, it is with a mobile party, there is no
            // battle, and the menu is either gone or unchanged. A menu that the command itself
            // switched to is left alone.
            if (PlayerEncounter.Current != null && PlayerEncounter.Current != before.Encounter && PlayerEncounter.EncounterSettlement == null
                && PlayerEncounter.EncounteredMobileParty != null && PlayerEncounter.Battle == null
                && (Campaign.CurrentMenuContext == null || Campaign.CurrentMenuContext.GameMenu == before.Menu))
            {
                OpenPartyEncounter(PlayerEncounter.EncounteredMobileParty);
            }
            // While a mission or a conversation is in front, the menu steps wait for a later
            // command that ends in neither.
            if (Mission.Current != null || Campaign.ConversationManager.IsConversationActive)
            {
                return;
            }
            // The map's tick ends an encounter that a conversation asked to leave.
            PlayerEncounter.Update();
            // OpenNextMenu's result records whether some menu opened. This keeps the reopen step
            // after a mission from running on top of it.
            bool opened = menus.OpenNextMenu();
            // Activates the encounter menu again while EncounterMenuId is still set. The loop
            // stops after three activations even if an id remains.
            for (int i = 0; i < 3 && menus.EncounterMenuId != null; i++)
            {
                menus.ActivateGameMenu(menus.EncounterMenuId);
                opened = true;
            }
            // Only after a mission ended, when nothing else opened, is the menu that is still
            // current switched to again by its own id.
            if (!opened && before.Mission != null && Campaign.CurrentMenuContext != null)
            {
                menus.SwitchToMenu(Campaign.CurrentMenuContext.GameMenu.StringId);
            }
            if (PlayerCaptivity.IsCaptive && Campaign.CurrentMenuContext == null)
            {
                // A captive with no menu gets settlement_wait when the captor is a settlement, and
                // prisoner_wait otherwise.
                menus.ActivateGameMenu(PlayerCaptivity.CaptorParty.IsSettlement ? "settlement_wait" : "prisoner_wait");
            }
            // Refresh reads the open menu's options again so that they reflect what the command
            // changed.
            Campaign.CurrentMenuContext?.Refresh();
        }

        private void AppendChanges(Snapshot before, string command, StringBuilder output)
        {
            // The loop has no initializer, so it continues from where the last command stopped and
            // prints only messages that are new.
            for (; _seenMessages < InformationManager.Messages.Count; _seenMessages++)
            {
                output.AppendLine("* " + InformationManager.Messages[_seenMessages].Information);
            }
            for (; _seenQuickInformations < MBInformationManager.QuickInformations.Count; _seenQuickInformations++)
            {
                output.AppendLine("* " + MBInformationManager.QuickInformations[_seenQuickInformations]);
            }
            // When one mission replaced another during the command, both lines are printed, ended
            // first.
            if (Mission.Current != before.Mission)
            {
                if (before.Mission != null)
                {
                    output.AppendLine("Mission ended: " + before.Mission.SceneName + ".");
                }
                if (Mission.Current != null)
                {
                    output.AppendLine("Mission started: " + MissionTitle() + " (type agents).");
                }
            }
            ConversationManager conversation = Campaign.ConversationManager;
            // The conversation is printed when it has just started, or when its sentence or first
            // option changed. It is not printed after talk or say.
            if (conversation.IsConversationActive && command != "talk" && command != "say"
                && (!before.Talking || conversation.CurrentSentence != before.Sentence || conversation.PlayerOptions.FirstOrDefault() != before.FirstOption))
            {
                output.AppendLine(ConversationText());
            }
            else if (before.Talking && !conversation.IsConversationActive && command != "talk" && command != "say")
            {
                output.AppendLine("(The conversation ended.)");
            }
            MenuContext context = Campaign.CurrentMenuContext;
            // Either a new MenuContext or a new menu in the same context counts as a change. The
            // menu command is excluded, since it shows the menu anyway.
            if ((context != before.MenuContext || context?.GameMenu != before.Menu) && command != "menu")
            {
                output.AppendLine(context == null ? "(No menu: you are on the map.)" : MenuText(context));
            }
            object inquiry = InformationManager.Inquiries.FirstOrDefault();
            // Compared by reference with the first inquiry before the command. A new inquiry at
            // the front is shown unless the command was inquiry.
            if (inquiry != null && inquiry != before.Inquiry && command != "inquiry")
            {
                output.AppendLine(InquiryText());
            }
            if (PartyScreenManager.PartyScreenLogic != before.PartyScreen)
            {
                output.AppendLine(PartyScreenManager.PartyScreenLogic == null ? "(The party screen closed.)" : PartyText());
            }
            // The inventory screen counts as changed when its left roster is a different object.
            // IsOpen then decides whether it is reported as opened or closed.
            if (InventoryManager.LeftRoster != before.Inventory)
            {
                output.AppendLine(InventoryManager.IsOpen ? InventoryText() : "(The inventory screen closed.)");
            }
            string screen = ScreenKey();
            if (screen != before.Screen && command != "screen")
            {
                // An empty screen key means no movie is shown.
                output.AppendLine(screen.Length == 0 ? "(No movie is shown.)" : "Screen shows: " + screen + " (type screen).");
            }
        }

        private string Help(string[] args)
        {
            StringBuilder text = new StringBuilder("Commands (one a line):\n");
            foreach (Command command in _commands.Values)
            {
                // Pads usages to 52 characters so the help texts line up. A longer usage, such as
                // hit's, pushes its help text further right, after a single space.
                text.AppendLine("  " + command.Usage.PadRight(52) + " " + command.Help);
            }
            return text.ToString();
        }

        private string Quit(string[] args)
        {
            // Only sets the flag and returns; nothing here ends anything.
            HasQuit = true;
            return "Bye.";
        }

        private static string TimeText()
        {
            CampaignTime now = CampaignTime.Now;
            // The 1-based day count since the start of Campaign.StartYear. A time exactly at that
            // start gives Day 1, and 2.5 days later gives Day 3, because the cast truncates.
            int day = (int)now.ToDays - Campaign.StartYear * CampaignTime.SeasonsInYear * CampaignTime.DaysInSeason + 1;
            // The hour is padded to two digits, for example "07:00", and " (night)" is added when
            // it is not daytime.
            return "Day " + day + " (" + now + "), " + now.GetHourOfDay.ToString("00") + ":00" + (now.IsDayTime ? "" : " (night)");
        }

        private string Where(string[] args)
        {
            StringBuilder text = new StringBuilder(TimeText() + ".\n");
            Settlement settlement = Settlement.CurrentSettlement;
            if (Hero.MainHero.IsPrisoner)
            {
                text.AppendLine("You are a prisoner" + (PlayerCaptivity.CaptorParty != null ? " of " + PlayerCaptivity.CaptorParty.Name : "") + ".");
            }
            if (settlement != null)
            {
                // Counts as inside when the main party is in the settlement or the location
                // encounter says so. Any other case with a current settlement is reported as
                // outside.
                bool inside = MobileParty.MainParty.CurrentSettlement == settlement || PlayerEncounter.LocationEncounter?.IsInsideOfASettlement == true;
                text.AppendLine((inside ? "You are in " : "You are outside ") + settlement.Name + " (" + settlement.StringId + ", " + Kind(settlement) + " of " + settlement.MapFaction?.Name + ").");
                Town town = settlement.Town;
                if (town != null)
                {
                    // Each wall section's ratio is multiplied by MaxWallHitPoints. For example,
                    // ratios 1 and 0.5 with 1000 maximum print "1000 and 500 hp". The garrison
                    // counts 0 when there is no garrison party.
                    text.AppendLine("Prosperity " + town.Prosperity.ToString("0.#") + ", security " + town.Security.ToString("0.#") + ", loyalty " + town.Loyalty.ToString("0.#") + ", food " + town.FoodStocks.ToString("0.#") + ", militia " + settlement.Militia.ToString("0.#")
                        + ", garrison " + (town.GarrisonParty?.MemberRoster.TotalManCount ?? 0) + " men, walls " + string.Join(" and ", settlement.SettlementWallSectionHitPointsRatioList.Select(r => (r * settlement.MaxWallHitPoints).ToString("0"))) + " hp.");
                }
                else if (settlement.IsVillage)
                {
                    text.AppendLine("Hearth " + settlement.Village.Hearth.ToString("0.#") + ", militia " + settlement.Militia.ToString("0.#") + ", " + settlement.Village.VillageState + ".");
                }
                text.AppendLine("Notables here: " + string.Join(", ", settlement.Notables.Select(h => h.StringId + " (" + h.Occupation + ")")));
                // Heroes without a party who are not notables, followed by the parties in the
                // settlement other than the main party.
                text.AppendLine("Others here: " + string.Join(", ", settlement.HeroesWithoutParty.Where(h => !h.IsNotable).Select(h => h.StringId)
                    .Concat(settlement.Parties.Where(p => !p.IsMainParty).Select(p => p.StringId))));
            }
            else
            {
                text.AppendLine("You are on the map at " + MobileParty.MainParty.Position2D + ".");
            }
            if (PlayerEncounter.EncounteredMobileParty != null)
            {
                text.AppendLine("Encounter with " + PlayerEncounter.EncounteredMobileParty.StringId + ".");
            }
            text.AppendLine("Menu: " + (Campaign.CurrentMenuContext?.GameMenu.StringId ?? "none") + ".");
            if (Campaign.ConversationManager.IsConversationActive)
            {
                text.AppendLine("Talking with " + Campaign.ConversationManager.OneToOneConversationCharacter?.Name + ".");
            }
            if (Mission.Current != null)
            {
                text.AppendLine("In a mission: " + MissionTitle() + ".");
            }
            if (InformationManager.Inquiries.Count > 0)
            {
                text.AppendLine(InformationManager.Inquiries.Count + " inquiry pending (type inquiry).");
            }
            if (PartyScreenManager.PartyScreenLogic != null)
            {
                text.AppendLine("The party screen is open (type party).");
            }
            if (InventoryManager.IsOpen)
            {
                text.AppendLine("The inventory screen is open (type inventory).");
            }
            string screen = ScreenKey();
            if (screen.Length > 0)
            {
                text.AppendLine("Screen shows: " + screen + ".");
            }
            return text.ToString();
        }

        private static string Kind(Settlement settlement)
        {
            // The first true test wins, and "settlement" is the fallback when none match.
            return settlement.IsTown ? "town" : settlement.IsCastle ? "castle" : settlement.IsVillage ? "village" : settlement.IsHideout ? "hideout" : "settlement";
        }

        private string Status(string[] args)
        {
            Hero hero = Hero.MainHero;
            MobileParty party = MobileParty.MainParty;
            StringBuilder text = new StringBuilder();
            text.AppendLine(hero.Name + " (" + hero.StringId + ") of " + hero.Clan?.Name + " (tier " + hero.Clan?.Tier + "), " + hero.HitPoints + "/" + hero.MaxHitPoints + " hp. " + TimeText() + ".");
            text.AppendLine("Gold: " + hero.Gold + ".");
            text.AppendLine("Skills: " + string.Join(", ", hero.Skills.Select(s => s.Name + " " + hero.GetSkillValue(s) + " (xp " + hero.GetSkillXp(s).ToString("0.#") + ")")) + ".");
            if (party != null)
            {
                text.AppendLine("Party: " + party.MemberRoster.TotalManCount + " men (" + party.MemberRoster.TotalWounded + " wounded), " + party.PrisonRoster.TotalManCount + " prisoners, food " + party.ItemRoster.TotalFood + ", morale " + party.Morale.ToString("0") + ".");
                text.AppendLine(RosterText("  Members", party.MemberRoster));
                text.AppendLine(RosterText("  Prisoners", party.PrisonRoster));
            }
            // Every kingdom is listed, even at a rating of zero. Clans are listed only when the
            // player's rating with them is not zero.
            List<IFaction> factions = Kingdom.All.Cast<IFaction>().Concat(Clan.All.Where(c => c.MainHeroCrimeRating != 0f)).ToList();
            text.AppendLine("Crime ratings: " + string.Join(", ", factions.Select(f => f.StringId + " " + f.MainHeroCrimeRating.ToString("0.#"))) + ".");
            return text.ToString();
        }

        private static string RosterText(string title, TroopRoster roster)
        {
            // Wounded counts and xp are added only when they are above zero, and an empty roster
            // prints "none".
            return title + ": " + (roster.Count == 0 ? "none" : string.Join(", ", roster.GetTroopRoster().Select(e => e.Character.StringId + " x" + e.Number + (e.WoundedNumber > 0 ? " (" + e.WoundedNumber + " wounded)" : "") + (e.Xp > 0 ? " (xp " + e.Xp + ")" : ""))));
        }

        private string ListObjects(string[] args)
        {
            if (args.Length == 0)
            {
                throw Usage("usage: list settlements|heroes|parties|troops|items [text]");
            }
            // With no filter the empty string matches every line, since IndexOf("") returns 0.
            string filter = args.Length > 1 ? args[1] : "";
            IEnumerable<string> lines;
            switch (args[0].ToLowerInvariant())
            {
                case "settlements":
                    lines = Settlement.All.Select(s => s.StringId + " " + Kind(s) + " '" + s.Name + "' of " + s.MapFaction?.StringId);
                    break;
                case "heroes":
                    lines = Hero.AllAliveHeroes.Select(h => h.StringId + " '" + h.Name + "' " + h.Occupation + " of " + h.Clan?.StringId + (h.CurrentSettlement != null ? " in " + h.CurrentSettlement.StringId : "") + ", relation " + h.GetRelationWithPlayer());
                    break;
                case "parties":
                    lines = MobileParty.All.Select(p => p.StringId + " '" + p.Name + "' " + p.MemberRoster.TotalManCount + " men" + (p.CurrentSettlement != null ? " in " + p.CurrentSettlement.StringId : " at " + p.Position2D));
                    break;
                case "troops":
                    lines = CharacterObject.All.Where(c => !c.IsHero).Select(c => c.StringId + " '" + c.Name + "' tier " + c.Tier);
                    break;
                case "items":
                    lines = MBObjectManager.Instance.GetObjectTypeList<ItemObject>().Select(i => i.StringId + " '" + i.Name + "' value " + i.Value);
                    break;
                default:
                    throw Usage("usage: list settlements|heroes|parties|troops|items [text]");
            }
            // The filter is matched, ignoring case, anywhere in the built line. So "list heroes"
            // can match on a name, an occupation or a settlement id, not just the hero's id.
            List<string> found = lines.Where(l => l.IndexOf(filter, StringComparison.OrdinalIgnoreCase) >= 0).ToList();
            return found.Count == 0 ? "Nothing found." : string.Join("\n", found);
        }

        private string Wait(string[] args)
        {
            // Only one whole number of at least 1 is accepted. "wait 0" and "wait 1.5" both give
            // the usage text.
            if (args.Length != 1 || !int.TryParse(args[0], out int hours) || hours < 1)
            {
                throw Usage("usage: wait <hours>");
            }
            return PassHours(hours);
        }

        private string WaitDays(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int days) || days < 1)
            {
                throw Usage("usage: waitdays <n>");
            }
            // The day count is turned into hours, and PassHours can stop early just as it does for
            // wait.
            return PassHours(days * CampaignTime.HoursInDay);
        }

        private string Seed(string[] args)
        {
            if (args.Length != 1 || !int.TryParse(args[0], out int seed))
            {
                throw Usage("usage: seed <n>");
            }
            // Only the seed is set, so replaying a run also needs the same commands in the same
            // order.
            MBRandom.SetSeed(seed);
            return "Random numbers seeded with " + seed + ".";
        }

        // Hour by hour: the clock moves and its ticks fire, a wait menu ticks; waiting stops when
        // something asks for the player.
        private string PassHours(int hours)
        {
            if (Mission.Current != null)
            {
                return "Time does not pass on the map during a mission.";
            }
            // The first inquiry is taken as a baseline. Waiting stops when the inquiry at the
            // front is no longer that one.
            int passed = 0;
            object inquiry = InformationManager.Inquiries.FirstOrDefault();
            while (passed < hours)
            {
                // The length of one hour, found as the difference between one hour from now and
                // now. The open menu's Tick gets it after the clock has moved.
                CampaignTime oneHour = CampaignTime.HoursFromNow(1f) - CampaignTime.Now;
                Campaign.PassOneHour();
                passed++;
                Campaign.CurrentMenuContext?.Tick(oneHour);
                // Checked after each hour, so the hour in which something came up has already been
                // counted in passed.
                if (Mission.Current != null || Campaign.ConversationManager.IsConversationActive || PartyScreenManager.PartyScreenLogic != null
                    || InventoryManager.IsOpen || InformationManager.Inquiries.FirstOrDefault() != inquiry)
                {
                    break;
                }
            }
            // For example, "wait 5" that stops after two hours reads "Waited 2 hours (stopped:
            // something needs you)." followed by the time.
            return "Waited " + passed + " hour" + (passed == 1 ? "" : "s") + (passed < hours ? " (stopped: something needs you)" : "") + ". " + TimeText() + ".";
        }

        // Console commands: [CommandLineArgumentFunction(name, group)] methods of the loaded modules.
        private Dictionary<string, MethodInfo> ConsoleCommands()
        {
            // Keys are "group.name", matched without regard to case. An attribute with the name
            // found and the group homesteads gives the key homesteads.found. A later method with
            // the same key replaces an earlier one. The map is rebuilt by reflection on every
            // call.
            Dictionary<string, MethodInfo> commands = new Dictionary<string, MethodInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (Type type in ModuleAssemblies.SelectMany(a => a.GetTypes()))
            {
                foreach (MethodInfo method in type.GetMethods(BindingFlags.Static | BindingFlags.Public | BindingFlags.NonPublic))
                {
                    CommandLineArgumentFunctionAttribute attribute = method.GetCustomAttribute<CommandLineArgumentFunctionAttribute>();
                    if (attribute != null)
                    {
                        commands[attribute.GroupName + "." + attribute.Name] = method;
                    }
                }
            }
            return commands;
        }

        private string RunConsole(string[] args)
        {
            Dictionary<string, MethodInfo> commands = ConsoleCommands();
            if (args.Length == 0)
            {
                return "Console commands: " + string.Join(", ", commands.Keys.OrderBy(k => k));
            }
            if (!commands.TryGetValue(args[0], out MethodInfo method))
            {
                return "No console command " + args[0] + ".";
            }
            // The method is called as a static method with one argument, a List<string> of the
            // words after the name, and its result is cast to string. Exceptions come back wrapped
            // in TargetInvocationException, which Describe unwraps.
            return (string)method.Invoke(null, new object[] { args.Skip(1).ToList() });
        }

        private static string SavePath(string[] args, string command)
        {
            if (args.Length != 1)
            {
                throw Usage("usage: " + command + " <name>");
            }
            // The saves folder is under the application's base directory, and it is created when
            // it is missing.
            string folder = Path.Combine(AppContext.BaseDirectory, "saves");
            Directory.CreateDirectory(folder);
            // The name is used as typed, plus ".json". For example, "save run1" writes
            // saves/run1.json.
            return Path.Combine(folder, args[0] + ".json");
        }

        private string Save(string[] args)
        {
            string path = SavePath(args, "save");
            SaveStore.Save(path);
            return "Saved to " + path + ".";
        }

        private string Load(string[] args)
        {
            string path = SavePath(args, "load");
            // A missing file is reported as plain output, not as an error.
            if (!File.Exists(path))
            {
                return "No save named " + args[0] + ".";
            }
            SaveStore.Load(path);
            return "Loaded " + path + ".";
        }
    }
}
