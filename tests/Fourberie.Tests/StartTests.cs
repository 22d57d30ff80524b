/*
 * Checks what starting a campaign registers: the Main submodule, the two campaign behaviours, the
 * crime and clan finance models, the fourberie menus and a dialog line. It also checks that the
 * Homesteads add-on comes only when asked for.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using Xunit;

namespace Fourberie.Tests
{
    public class StartTests
    {
        [Fact]
        public void StartRegistersTheModulesBehavioursModelsMenusAndDialogs()
        {
            // A new process: the module keeps the Homesteads flag for the whole process.
            Main._homesteadsInstalled = false;
            Host host = Host.Start();

            Assert.Contains(host.SubModules, s => s is Main);
            Assert.Contains(host.Starter.CampaignBehaviors, b => b is FourberieBehavior);
            Assert.Contains(host.Starter.CampaignBehaviors, b => b is FourbBanditBehavior);
            Assert.DoesNotContain(host.Starter.CampaignBehaviors, b => b is HomesSteadsAddOn);
            Assert.IsType<FModelCrime>(Campaign.Current.Models.CrimeModel);
            Assert.IsType<FModelClanFinance>(Campaign.Current.Models.ClanFinanceModel);
            Assert.NotNull(Campaign.Current.GameMenuManager.GetGameMenu("town_fourberie"));
            Assert.Contains(Campaign.Current.GameMenuManager.GetGameMenu("town").MenuOptions, o => o.IdString == "town_visitfourberie");
            Assert.Contains(Campaign.Current.ConversationManager.Sentences, s => s.Id == "gang_player_pick1");
        }

        [Fact]
        public void HomesteadsOptionAddsTheAddOn()
        {
            Host host = Host.Start(homesteads: true);

            Assert.Contains(host.Starter.CampaignBehaviors, b => b is HomesSteadsAddOn);
            // The add-on also adds its own option to the Homesteads main menu.
            Assert.Contains(Campaign.Current.GameMenuManager.GetGameMenu("homestead_menu_main").MenuOptions, o => o.IdString == "homesteadfourb1");
        }
    }
}
