// Stand-in for the Homesteads module: only what this project calls.
using System.Collections.Generic;
using System.Linq;
using Homesteads.Models;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Library.CommandLineFunctionality;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Homesteads
{
    public class HomesteadBehavior : CampaignBehaviorBase
    {
        public static HomesteadBehavior Instance { get; private set; }

        public Dictionary<MobileParty, Homestead> HomesteadMobileParties { get; } = new Dictionary<MobileParty, Homestead>();

        /// <summary>
        /// The homestead the player is visiting (the party the player's encounter is with), or null.
        /// </summary>
        public Homestead CurrentHomestead => PlayerEncounter.EncounteredMobileParty != null && HomesteadMobileParties.TryGetValue(PlayerEncounter.EncounteredMobileParty, out Homestead homestead) ? homestead : null;

        public HomesteadBehavior()
        {
            Instance = this;
        }

        public override void RegisterEvents()
        {
            CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, AddMenus);
        }

        private void AddMenus(CampaignGameStarter starter)
        {
            starter.AddGameMenu("homestead_menu_main", "Your homestead.", null);
            starter.AddGameMenuOption("homestead_menu_main", "homestead_leave", "Leave", args =>
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, args =>
            {
                PlayerEncounter.Finish(true);
                Campaign.Current.GameMenuManager.ExitMenu();
            }, true);
        }

        /// <summary>
        /// Console "homesteads.found [tier]": the player founds a homestead where the main party
        /// stands, a party of the player's clan run by a companion who leaves the main party for it.
        /// </summary>
        [CommandLineArgumentFunction("found", "homesteads")]
        public static string Found(List<string> args)
        {
            int tier = 1;
            if (args.Count > 0 && !int.TryParse(args[0], out tier))
            {
                return "usage: homesteads.found [tier]";
            }
            MobileParty main = MobileParty.MainParty;
            Hero companion = main.MemberRoster.GetTroopRoster().Select(e => e.Character.HeroObject).FirstOrDefault(h => h != null && h.IsPlayerCompanion);
            if (companion == null)
            {
                return "A homestead needs a companion of your party to run it.";
            }
            MobileParty party = MobileParty.CreateParty("homestead_" + (Instance.HomesteadMobileParties.Count + 1));
            party.SetCustomName(new TextObject(companion.Name + "'s Homestead"));
            party.ActualClan = Clan.PlayerClan;
            party.Position2D = main.Position2D;
            main.MemberRoster.RemoveTroop(companion.CharacterObject);
            party.MemberRoster.AddToCounts(companion.CharacterObject, 1, true);
            Instance.HomesteadMobileParties.Add(party, new Homestead { Tier = tier });
            return "You found " + party.StringId + " (tier " + tier + "), run by " + companion.Name + ".";
        }

        /// <summary>
        /// Console "homesteads.visit [party id]": the player goes to a homestead of theirs (the
        /// first one, or the one named) and its menu opens.
        /// </summary>
        [CommandLineArgumentFunction("visit", "homesteads")]
        public static string Visit(List<string> args)
        {
            MobileParty party = Instance.HomesteadMobileParties.Keys.FirstOrDefault(p => args.Count == 0 || p.StringId == args[0]);
            if (party == null)
            {
                return "No homestead to visit (homesteads.found makes one).";
            }
            if (Mission.Current != null || Hero.MainHero.IsPrisoner)
            {
                return "You cannot go to your homestead now.";
            }
            if (PlayerEncounter.Current != null)
            {
                PlayerEncounter.Finish(true);
            }
            MobileParty.MainParty.Position2D = party.Position2D;
            PlayerEncounter.Start();
            PlayerEncounter.Current.SetupFields(PartyBase.MainParty, party.Party);
            GameMenu.ActivateGameMenu("homestead_menu_main");
            return "You arrive at " + party.Name + ".";
        }

        /// <summary>
        /// The stand-in keeps its homesteads for the session only.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
