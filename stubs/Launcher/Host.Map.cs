// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using SandBox.Conversation;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Launcher
{
    // Menus, settlements, encounters, conversations and inquiries.
    public sealed partial class Host
    {
        private static string MenuText(MenuContext context)
        {
            GameMenu menu = context.GameMenu;
            StringBuilder text = new StringBuilder("[" + menu.StringId + "] " + menu.MenuText);
            if (menu.IsWaitMenu && menu.TargetedWaitingTimeInHours > 0f)
            {
                text.Append(" (waiting: " + (menu.Progress * 100f).ToString("0") + "% of " + menu.TargetedWaitingTimeInHours + " hours)");
            }
            text.AppendLine();
            for (int i = 0; i < context.ShownOptions.Count; i++)
            {
                GameMenuOption option = context.ShownOptions[i];
                MenuCallbackArgs args = context.GetOptionArgs(option);
                string tooltip = args.Tooltip?.ToString();
                text.AppendLine("  " + (i + 1) + ". " + option.Text + "  [" + option.IdString + "]" + (args.IsEnabled ? "" : " (disabled)") + (string.IsNullOrEmpty(tooltip) ? "" : " - " + tooltip));
            }
            if (context.TroopSelection != null)
            {
                text.AppendLine("A troop selection is open (type troops).");
            }
            return text.ToString();
        }

        private string ShowMenu(string[] args)
        {
            MenuContext context = Campaign.CurrentMenuContext;
            if (context == null)
            {
                return "No menu is open: you are on the map.";
            }
            context.Refresh();
            return MenuText(context);
        }

        private string Pick(string[] args)
        {
            MenuContext context = Campaign.CurrentMenuContext;
            if (args.Length != 1)
            {
                throw Usage("usage: pick <n|option id>");
            }
            if (context == null)
            {
                return "No menu is open.";
            }
            GameMenuOption option = int.TryParse(args[0], out int n)
                ? context.ShownOptions.ElementAtOrDefault(n - 1)
                : context.ShownOptions.Where(o => o.IdString == args[0]).OrderBy(o => context.GetOptionArgs(o).IsEnabled ? 0 : 1).FirstOrDefault();
            if (option == null)
            {
                return "No such option in " + context.GameMenu.StringId + ".";
            }
            string text = option.Text.ToString();
            if (!context.ChooseOption(option))
            {
                return "'" + text + "' is disabled" + (context.GetOptionArgs(option)?.Tooltip is TaleWorlds.Localization.TextObject tip ? ": " + tip : ".");
            }
            return "You chose '" + text + "'.";
        }

        private static string TroopSelectionText(MenuTroopSelection selection)
        {
            StringBuilder text = new StringBuilder("Troop selection: pick " + selection.MinSelectableTroopCount + " to " + selection.MaxSelectableTroopCount + " (choose <troop id> <count> ...).\n");
            text.AppendLine(RosterText("  Available", selection.FullRoster));
            text.AppendLine(RosterText("  Selected at first", selection.InitialSelections));
            text.AppendLine("  Fixed: " + string.Join(", ", selection.FullRoster.GetTroopRoster().Concat(selection.InitialSelections.GetTroopRoster()).Select(e => e.Character).Distinct().Where(c => !selection.CanChangeStatusOfTroop(c)).Select(c => c.StringId)));
            return text.ToString();
        }

        private string Troops(string[] args)
        {
            MenuTroopSelection selection = Campaign.CurrentMenuContext?.TroopSelection;
            return selection == null ? "No troop selection is open." : TroopSelectionText(selection);
        }

        // The selection starts from the initial one; each named troop gets the count given.
        private string Choose(string[] args)
        {
            MenuContext context = Campaign.CurrentMenuContext;
            MenuTroopSelection selection = context?.TroopSelection;
            if (selection == null)
            {
                return "No troop selection is open.";
            }
            if (args.Length % 2 != 0)
            {
                throw Usage("usage: choose [<troop id> <count> ...]");
            }
            TroopRoster selected = selection.InitialSelections.CloneRosterData();
            for (int i = 0; i < args.Length; i += 2)
            {
                TroopRosterElement element = selection.FullRoster.GetTroopRoster().FirstOrDefault(e => IsNamed(e.Character, args[i]));
                if (element.Character == null || !int.TryParse(args[i + 1], out int count) || count < 0 || count > element.Number)
                {
                    return "Cannot choose " + args[i + 1] + " of " + args[i] + ".";
                }
                if (!selection.CanChangeStatusOfTroop(element.Character))
                {
                    return element.Character.StringId + " cannot be changed.";
                }
                selected.AddToCounts(element.Character, count - selected.GetTroopCount(element.Character));
            }
            int changeable = selected.GetTroopRoster().Where(e => selection.CanChangeStatusOfTroop(e.Character)).Sum(e => e.Number);
            if (changeable > selection.MaxSelectableTroopCount || selected.TotalManCount < selection.MinSelectableTroopCount)
            {
                return "Pick " + selection.MinSelectableTroopCount + " to " + selection.MaxSelectableTroopCount + " troops.";
            }
            context.CompleteTroopSelection(selected);
            return "Selected: " + RosterText("", selected).TrimStart(':', ' ') + ".";
        }

        private static bool IsNamed(CharacterObject character, string id)
        {
            return character != null && (character.StringId == id || character.HeroObject?.StringId == id);
        }

        private string Enter(string[] args)
        {
            if (args.Length < 1)
            {
                throw Usage("usage: enter <settlement id> [outside]");
            }
            Settlement settlement = Settlement.Find(args[0]);
            if (settlement == null)
            {
                return "No settlement " + args[0] + " (type list settlements).";
            }
            if (Hero.MainHero.IsPrisoner)
            {
                return "You are a prisoner.";
            }
            LeaveEncounter();
            MobileParty main = MobileParty.MainParty;
            main.Position2D = settlement.GatePosition;
            IFaction faction = settlement.MapFaction;
            bool hostile = faction != null && (faction.IsAtWarWith(Hero.MainHero.MapFaction) || Campaign.Models.CrimeModel.IsPlayerCrimeRatingSevere(faction));
            bool outside = settlement.IsFortification && (hostile || args.Skip(1).Contains("outside"));
            if (outside)
            {
                PlayerEncounter.Start();
                PlayerEncounter.Current.SetupFields(main.Party, settlement.Party);
            }
            else
            {
                EncounterManager.StartSettlementEncounter(main, settlement);
            }
            PlayerEncounter.LocationEncounter = settlement.IsCastle ? new CastleEncounter(settlement) : settlement.IsTown ? new TownEncounter(settlement) : settlement.IsVillage ? new VillageEncounter(settlement) : null;
            if (PlayerEncounter.LocationEncounter != null)
            {
                PlayerEncounter.LocationEncounter.IsInsideOfASettlement = !outside;
            }
            string menu = settlement.IsTown ? (outside ? "town_outside" : "town") : settlement.IsCastle ? (outside ? "castle_outside" : "castle") : settlement.IsVillage ? "village" : "hideout_place";
            Campaign.GameMenuManager.ActivateGameMenu(menu);
            return "You arrive at " + settlement.Name + (outside ? ", outside its gates." : ".");
        }

        private void LeaveEncounter()
        {
            if (PlayerEncounter.Current != null || MobileParty.MainParty.CurrentSettlement != null)
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish();
            }
            Campaign.GameMenuManager.ExitMenu();
        }

        private string Leave(string[] args)
        {
            if (Campaign.ConversationManager.IsConversationActive)
            {
                Campaign.ConversationManager.EndConversation();
                return "You walk away from the conversation.";
            }
            if (Mission.Current != null)
            {
                return "You are in a mission: type leavemission.";
            }
            Settlement settlement = Settlement.CurrentSettlement;
            LeaveEncounter();
            return settlement != null ? "You leave " + settlement.Name + "." : "You are on the map.";
        }

        private string Meet(string[] args)
        {
            if (args.Length != 1)
            {
                throw Usage("usage: meet <party id>");
            }
            MobileParty party = MobileParty.All.FirstOrDefault(p => p.StringId == args[0] && !p.IsMainParty);
            if (party == null)
            {
                return "No party " + args[0] + " (type list parties).";
            }
            if (Hero.MainHero.IsPrisoner)
            {
                return "You are a prisoner.";
            }
            LeaveEncounter();
            MobileParty.MainParty.Position2D = party.Position2D;
            EncounterManager.StartPartyEncounter(PartyBase.MainParty, party.Party);
            return "You meet " + party.Name + ".";
        }

        // A party met on the map: its encounter menu opens (joining its battle if it fights one),
        // and its leader speaks first.
        private void OpenPartyEncounter(MobileParty party)
        {
            bool joining = party.MapEvent != null && MobileParty.MainParty.MapEvent == null;
            Campaign.GameMenuManager.ActivateGameMenu(joining ? "join_encounter" : "encounter");
            CharacterObject leader = party.LeaderHero?.CharacterObject ?? party.MemberRoster.GetTroopRoster().Select(e => e.Character).FirstOrDefault();
            if (!joining && leader != null && PlayerEncounter.Current != null)
            {
                CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, PartyBase.MainParty), new ConversationCharacterData(leader, party.Party));
            }
        }

        private static string ConversationText()
        {
            ConversationManager conversation = Campaign.Current.ConversationManager;
            if (!conversation.IsConversationActive)
            {
                return "(The conversation ended.)";
            }
            StringBuilder text = new StringBuilder();
            string speaker = conversation.OneToOneConversationCharacter?.Name?.ToString() ?? "?";
            foreach ((ConversationSentence sentence, string line) in conversation.SpokenLines.Count > 0 ? conversation.SpokenLines.ToList() : new List<(ConversationSentence, string)> { (conversation.CurrentSentence, conversation.CurrentSentenceText) })
            {
                if (line != null)
                {
                    text.AppendLine(speaker + ": \"" + line + "\"  [" + sentence.Id + "]");
                }
            }
            for (int i = 0; i < conversation.PlayerOptions.Count; i++)
            {
                ConversationOption option = conversation.PlayerOptions[i];
                string hint = option.Hint?.ToString();
                text.AppendLine("  " + (i + 1) + ". " + option.Text + "  [" + option.Sentence.Id + "]" + (option.IsClickable ? "" : " (disabled)") + (string.IsNullOrEmpty(hint) ? "" : " - " + hint));
            }
            return text.ToString();
        }

        private string Talk(string[] args)
        {
            if (args.Length != 1)
            {
                throw Usage("usage: talk <hero id|party id|agent#>");
            }
            string id = args[0].TrimStart('#');
            ConversationManager conversation = Campaign.ConversationManager;
            if (conversation.IsConversationActive)
            {
                return "You are already talking (say <n>).";
            }
            Mission mission = Mission.Current;
            if (mission != null)
            {
                Agent agent = int.TryParse(id, out int index) ? mission.FindAgentWithIndex(index) : mission.Agents.FirstOrDefault(a => IsNamed(a.Character as CharacterObject, id));
                if (agent == null || !agent.IsActive() || agent.IsMainAgent)
                {
                    return "No such agent to talk to here (type agents).";
                }
                ConversationMission.StartConversationWithAgent(agent);
                return ConversationText();
            }
            Hero hero = MBObjectManager.Instance.GetObject<Hero>(id);
            if (hero != null)
            {
                conversation.BeginConversation(hero.CharacterObject, hero.PartyBelongedTo, null);
                return ConversationText();
            }
            if (MobileParty.All.Any(p => p.StringId == id))
            {
                return Meet(args);
            }
            return "No hero, party or agent " + id + ".";
        }

        private string Say(string[] args)
        {
            ConversationManager conversation = Campaign.ConversationManager;
            if (args.Length != 1)
            {
                throw Usage("usage: say <n|line id>");
            }
            if (!conversation.IsConversationActive)
            {
                return "You are not talking with anyone.";
            }
            ConversationOption option = int.TryParse(args[0], out int n) ? conversation.PlayerOptions.ElementAtOrDefault(n - 1) : conversation.PlayerOptions.FirstOrDefault(o => o.Sentence.Id == args[0]);
            if (option == null)
            {
                return "No such line.\n" + ConversationText();
            }
            if (!conversation.ChoosePlayerOption(option))
            {
                return "You cannot say that" + (option.Hint != null ? ": " + option.Hint : ".");
            }
            return "You: \"" + option.Text + "\"\n" + ConversationText();
        }

        private static string InquiryText()
        {
            object first = InformationManager.Inquiries.FirstOrDefault();
            StringBuilder text = new StringBuilder();
            if (first is InquiryData inquiry)
            {
                text.AppendLine("Inquiry: " + inquiry.TitleText);
                text.AppendLine("  " + inquiry.Text);
                if (inquiry.IsAffirmativeOptionShown)
                {
                    text.AppendLine("  answer yes: " + inquiry.AffirmativeText + EnabledText(inquiry.IsAffirmativeOptionEnabled));
                }
                if (inquiry.IsNegativeOptionShown)
                {
                    text.AppendLine("  answer no: " + inquiry.NegativeText + EnabledText(inquiry.IsNegativeOptionEnabled));
                }
            }
            else if (first is MultiSelectionInquiryData multi)
            {
                text.AppendLine("Choice: " + multi.TitleText + " (select " + multi.MinSelectableOptionCount + " to " + multi.MaxSelectableOptionCount + ")");
                if (!string.IsNullOrEmpty(multi.DescriptionText))
                {
                    text.AppendLine("  " + multi.DescriptionText);
                }
                for (int i = 0; i < multi.InquiryElements.Count; i++)
                {
                    InquiryElement element = multi.InquiryElements[i];
                    text.AppendLine("  " + (i + 1) + ". " + element.Title + (element.IsEnabled ? "" : " (disabled)") + (string.IsNullOrEmpty(element.Hint) ? "" : " - " + element.Hint));
                }
                text.AppendLine("  select <n,...>: " + multi.AffirmativeText + (multi.IsExitShown ? "; answer no: " + (multi.NegativeText ?? "close") : ""));
            }
            else
            {
                return "No inquiry is pending.";
            }
            if (InformationManager.Inquiries.Count > 1)
            {
                text.AppendLine("  (" + (InformationManager.Inquiries.Count - 1) + " more waiting)");
            }
            return text.ToString();
        }

        private static string EnabledText(Func<(bool, string)> isEnabled)
        {
            if (isEnabled == null)
            {
                return "";
            }
            (bool enabled, string reason) = isEnabled();
            return enabled ? "" : " (disabled" + (string.IsNullOrEmpty(reason) ? "" : ": " + reason) + ")";
        }

        private string ShowInquiry(string[] args)
        {
            return InquiryText();
        }

        // The callback runs while the inquiry is still first (it may hide it), then it goes.
        private static string RunInquiry(object inquiry, Action callback)
        {
            callback?.Invoke();
            InformationManager.Inquiries.Remove(inquiry);
            return "Answered.";
        }

        private string Answer(string[] args)
        {
            object first = InformationManager.Inquiries.FirstOrDefault();
            bool yes = args.Length == 1 && args[0].ToLowerInvariant() == "yes";
            if (args.Length != 1 || (!yes && args[0].ToLowerInvariant() != "no"))
            {
                throw Usage("usage: answer yes|no");
            }
            if (first is InquiryData inquiry)
            {
                if (!(yes ? inquiry.IsAffirmativeOptionShown : inquiry.IsNegativeOptionShown))
                {
                    return "That answer is not offered.";
                }
                Func<(bool, string)> isEnabled = yes ? inquiry.IsAffirmativeOptionEnabled : inquiry.IsNegativeOptionEnabled;
                if (isEnabled != null && !isEnabled().Item1)
                {
                    return "That answer is disabled: " + isEnabled().Item2;
                }
                return RunInquiry(inquiry, yes ? inquiry.AffirmativeAction : inquiry.NegativeAction);
            }
            if (first is MultiSelectionInquiryData multi)
            {
                if (yes)
                {
                    return Select(new string[0]);
                }
                if (!multi.IsExitShown)
                {
                    return "This choice cannot be closed.";
                }
                return RunInquiry(multi, () => multi.NegativeAction?.Invoke(new List<InquiryElement>()));
            }
            return "No inquiry is pending.";
        }

        private string Select(string[] args)
        {
            if (!(InformationManager.Inquiries.FirstOrDefault() is MultiSelectionInquiryData multi))
            {
                return "No multi-selection inquiry is pending.";
            }
            List<InquiryElement> chosen = new List<InquiryElement>();
            foreach (string word in args.SelectMany(a => a.Split(',', StringSplitOptions.RemoveEmptyEntries)))
            {
                InquiryElement element = int.TryParse(word, out int n) ? multi.InquiryElements.ElementAtOrDefault(n - 1) : null;
                if (element == null || !element.IsEnabled)
                {
                    return "Element " + word + " cannot be chosen.";
                }
                if (!chosen.Contains(element))
                {
                    chosen.Add(element);
                }
            }
            if (chosen.Count < multi.MinSelectableOptionCount || chosen.Count > multi.MaxSelectableOptionCount)
            {
                return "Select " + multi.MinSelectableOptionCount + " to " + multi.MaxSelectableOptionCount + " elements.";
            }
            return RunInquiry(multi, () => multi.AffirmativeAction?.Invoke(chosen));
        }
    }
}
