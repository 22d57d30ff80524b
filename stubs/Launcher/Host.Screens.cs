// Stand-in for the game host: only what this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace Launcher
{
    // The party and inventory screens, keys on the map, and the movies on the top screen.
    public sealed partial class Host
    {
        private static string PartyText()
        {
            PartyScreenLogic logic = PartyScreenManager.PartyScreenLogic;
            StringBuilder text = new StringBuilder("Party screen: left '" + logic.LeftPartyName + "' (limit " + logic.LeftLimit + "), right: your party.\n");
            text.AppendLine(RosterText("  Left members", logic.LeftMemberRoster));
            text.AppendLine(RosterText("  Left prisoners", logic.LeftPrisonRoster));
            text.AppendLine(RosterText("  Right members", logic.RightMemberRoster));
            text.AppendLine(RosterText("  Right prisoners", logic.RightPrisonRoster));
            Tuple<bool, TaleWorlds.Localization.TextObject> done = logic.CanPressDone();
            text.AppendLine("  done: " + (done.Item1 ? "allowed" : "refused" + (done.Item2 != null ? ": " + done.Item2 : "")));
            return text.ToString();
        }

        private string ShowParty(string[] args)
        {
            if (PartyScreenManager.PartyScreenLogic != null)
            {
                return PartyText();
            }
            return "No party screen is open. Your party:\n" + RosterText("  Members", MobileParty.MainParty.MemberRoster) + "\n" + RosterText("  Prisoners", MobileParty.MainParty.PrisonRoster);
        }

        private string Move(string[] args)
        {
            PartyScreenLogic logic = PartyScreenManager.PartyScreenLogic;
            if (args.Length < 3 || !int.TryParse(args[1], out int count) || (args[2] != "left" && args[2] != "right"))
            {
                throw Usage("usage: move <troop id> <count> left|right [prisoners]");
            }
            if (logic == null)
            {
                return "No party screen is open.";
            }
            PartyScreenLogic.PartyRosterSide from = args[2] == "left" ? PartyScreenLogic.PartyRosterSide.Right : PartyScreenLogic.PartyRosterSide.Left;
            PartyScreenLogic.TroopType type = args.Length > 3 && args[3].StartsWith("prisoner") ? PartyScreenLogic.TroopType.Prisoner : PartyScreenLogic.TroopType.Member;
            CharacterObject character = FindInRoster(logic.GetRoster(from, type), args[0]);
            if (character == null && args.Length == 3)
            {
                type = PartyScreenLogic.TroopType.Prisoner;
                character = FindInRoster(logic.GetRoster(from, type), args[0]);
            }
            if (character == null)
            {
                return "No " + args[0] + " on the " + (from == PartyScreenLogic.PartyRosterSide.Left ? "left" : "right") + ".";
            }
            int moved = logic.MoveTroop(character, count, type, from);
            return moved == 0 ? character.StringId + " cannot be moved." : "Moved " + moved + " " + character.StringId + " to the " + args[2] + ".";
        }

        private static CharacterObject FindInRoster(TroopRoster roster, string id)
        {
            return roster.GetTroopRoster().Select(e => e.Character).FirstOrDefault(c => IsNamed(c, id));
        }

        private static string ItemsText(ItemRoster roster)
        {
            return roster.Count == 0 ? "none" : string.Join(", ", roster.Where(e => e.EquipmentElement.Item != null).Select(e => e.EquipmentElement.Item.StringId + " x" + e.Amount + " (" + e.EquipmentElement.Item.Value + ")"));
        }

        private static string InventoryText()
        {
            StringBuilder text = new StringBuilder("Inventory: left '" + InventoryManager.LeftRosterName + "'" + (InventoryManager.IsTrading ? ", trading (its gold " + InventoryManager.Merchant.Gold + ")" : "") + ", right: your party.\n");
            text.AppendLine("  Left: " + ItemsText(InventoryManager.LeftRoster));
            text.AppendLine("  Right: " + ItemsText(MobileParty.MainParty.ItemRoster));
            text.AppendLine("  Your gold: " + Hero.MainHero.Gold);
            return text.ToString();
        }

        private string ShowInventory(string[] args)
        {
            return InventoryManager.IsOpen ? InventoryText() : "No inventory screen is open. Your items: " + ItemsText(MobileParty.MainParty.ItemRoster);
        }

        private string Transfer(string[] args)
        {
            if (args.Length != 3 || !int.TryParse(args[1], out int count) || (args[2] != "left" && args[2] != "right"))
            {
                throw Usage("usage: transfer <item id> <count> left|right");
            }
            if (!InventoryManager.IsOpen)
            {
                return "No inventory screen is open.";
            }
            ItemObject item = MBObjectManager.Instance.GetObject<ItemObject>(args[0]);
            if (item == null)
            {
                return "No item " + args[0] + ".";
            }
            int moved = InventoryManager.TransferItem(item, count, args[2] == "right");
            return "Moved " + moved + " " + item.StringId + " to the " + args[2] + ".";
        }

        private string Done(string[] args)
        {
            PartyScreenLogic logic = PartyScreenManager.PartyScreenLogic;
            if (logic != null)
            {
                Tuple<bool, TaleWorlds.Localization.TextObject> can = logic.CanPressDone();
                if (!can.Item1)
                {
                    return "Done is refused" + (can.Item2 != null ? ": " + can.Item2 : ".");
                }
                return PartyScreenManager.PressDone() ? "Done." : "Done was not accepted.";
            }
            if (InventoryManager.IsOpen)
            {
                InventoryManager.Done();
                return "Done.";
            }
            return "No party or inventory screen is open.";
        }

        private string Cancel(string[] args)
        {
            if (PartyScreenManager.PartyScreenLogic == null)
            {
                return "No party screen is open.";
            }
            PartyScreenManager.Cancel();
            return "Cancelled.";
        }

        private static List<InputKey> ParseKeys(string[] args, string command)
        {
            List<InputKey> keys = new List<InputKey>();
            foreach (string word in args.SelectMany(a => a.Split('+', StringSplitOptions.RemoveEmptyEntries)))
            {
                if (!Enum.TryParse(word, true, out InputKey key) || !Enum.IsDefined(typeof(InputKey), key))
                {
                    throw Usage("Unknown key " + word + ". Keys: " + string.Join(", ", Enum.GetNames(typeof(InputKey))));
                }
                keys.Add(key);
            }
            if (keys.Count == 0)
            {
                throw Usage("usage: " + command + " <KEY+KEY...>");
            }
            return keys;
        }

        private string Keys(string[] args)
        {
            List<InputKey> keys = ParseKeys(args, "keys");
            Input.PressKeys(keys);
            try
            {
                // Each key press runs one application frame with a fixed step of 0.1 seconds, and
                // the keys are released right after it. The game instead calls OnApplicationTick
                // every frame with that frame's own elapsed time.
                ApplicationTick(0.1f);
            }
            finally
            {
                Input.EndTick();
            }
            return "Pressed " + string.Join("+", keys) + ".";
        }

        private static IEnumerable<GauntletMovie> Movies()
        {
            ScreenBase screen = ScreenManager.TopScreen;
            return screen == null ? Enumerable.Empty<GauntletMovie>() : screen.Layers.OfType<GauntletLayer>().SelectMany(l => l.Movies).ToList();
        }

        private static string ScreenKey()
        {
            return string.Join(", ", Movies().Select(m => m.MovieName));
        }

        private string ShowScreen(string[] args)
        {
            ScreenBase screen = ScreenManager.TopScreen;
            StringBuilder text = new StringBuilder("Top screen: " + (screen == null ? "none" : screen.GetType().Name) + "\n");
            foreach (GauntletMovie movie in Movies())
            {
                text.AppendLine("Movie " + movie.MovieName + " (" + movie.DataSource.GetType().Name + "):");
                Type type = movie.DataSource.GetType();
                foreach (string name in movie.BoundProperties.Distinct())
                {
                    text.AppendLine("  " + name + " = " + ValueText(type.GetProperty(name)?.GetValue(movie.DataSource)));
                }
                text.AppendLine("  click: " + string.Join(" ", PrefabCommands(movie, "Command.Click")));
                text.AppendLine("  hover: " + string.Join(" ", PrefabCommands(movie, "Command.HoverBegin")));
            }
            return text.ToString();
        }

        private static string ValueText(object value)
        {
            if (value == null)
            {
                return "(null)";
            }
            if (value is string || !(value is IEnumerable list))
            {
                return value.ToString().Replace("\n", " | ");
            }
            return "[" + string.Join("; ", list.Cast<object>().Select(v => v?.ToString())) + "]";
        }

        // The commands of shown widgets: a widget is hidden when it, or one around it, binds
        // IsVisible to a false value.
        private static IEnumerable<string> PrefabCommands(GauntletMovie movie, string attribute)
        {
            return movie.Prefab.Descendants().Where(w => w.AncestorsAndSelf().All(a => Shown(movie, a))).Attributes(attribute).Select(a => a.Value).Distinct();
        }

        private static bool Shown(GauntletMovie movie, XElement widget)
        {
            string visible = (string)widget.Attribute("IsVisible");
            return visible == null || !visible.StartsWith("@") || (bool)movie.DataSource.GetType().GetProperty(visible.Substring(1)).GetValue(movie.DataSource);
        }

        // Calls a command the prefab shows (as that kind of command) on the movie's view model.
        private static string InvokeCommand(string[] args, string attribute, string verb)
        {
            if (args.Length != 1)
            {
                throw Usage("usage: " + verb + " <command>");
            }
            GauntletMovie movie = Movies().FirstOrDefault(m => PrefabCommands(m, attribute).Contains(args[0]));
            if (movie == null)
            {
                return "The top screen has no " + verb + " command " + args[0] + " (type screen).";
            }
            movie.DataSource.GetType().GetMethod(args[0], Type.EmptyTypes).Invoke(movie.DataSource, null);
            string newHint = MBInformationManager.CurrentHint;
            return "You " + verb + " " + args[0] + "." + (verb == "hover" && newHint != null ? "\nHint: " + newHint : "");
        }

        private string Click(string[] args)
        {
            return InvokeCommand(args, "Command.Click", "click");
        }

        private string Hover(string[] args)
        {
            return InvokeCommand(args, "Command.HoverBegin", "hover");
        }
    }
}
