// Stand-in for the Homesteads module: only what this project calls.
using System.Collections.Generic;
using Homesteads.Models;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace Homesteads
{
    public class HomesteadBehavior : CampaignBehaviorBase
    {
        public static HomesteadBehavior Instance { get; private set; }

        public Dictionary<MobileParty, Homestead> HomesteadMobileParties { get; } = new Dictionary<MobileParty, Homestead>();

        /// <summary>
        /// The homestead whose menu the player is in, or null.
        /// </summary>
        public Homestead CurrentHomestead { get; set; }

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
                CurrentHomestead = null;
                PlayerEncounter.Finish(true);
            }, true);
        }

        /// <summary>
        /// The stand-in keeps its homesteads for the session only.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
