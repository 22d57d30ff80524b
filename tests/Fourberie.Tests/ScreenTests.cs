/*
 * Opens the module's Gauntlet screens with the base hotkey LeftControl+B and reads their bound
 * values through the screen command. The first test switches FourberieBehavior._crimebase from
 * none to a town and then to a hideout. It presses the hotkey again to close and reopen, so each
 * screen is built from the new base. The second test loads two HUD movies onto a new layer over a
 * town mission and checks their starting values.
 */
using Launcher;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ScreenSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void EachCriminalScreenOpensFromTheBaseHotkeyAndShowsItsValues()
        {
            Host host = Host.Start();
            host.Execute("keys LeftControl+B");
            Assert.Contains("SchemRoomStr = Scheme Room", host.Execute("screen"));
            // The way back to a base is hidden while there is none.
            Assert.Contains("The top screen has no click command Close2", host.Execute("click Close2"));
            host.Execute("keys LeftControl+B");

            FourberieBehavior._crimebase = Settlement.Find("town_vetera");
            // The party of the base's lads is set along with the town base, before the screen is
            // reopened.
            FourberieBehavior._crimebprty = FourberieBehavior.CreateVirtualParty("fb_crimebase_party", new TextObject("{=FoSafHou23}Your lads"));
            host.Execute("keys LeftControl+B");
            Assert.Contains("SinceDateStr =  in Vetera since", host.Execute("screen"));
            host.Execute("click OpenSub");
            // Close2 from the sub screen leads back to the CriminalEnt screen.
            Assert.Contains("Screen shows: CriminalEnt", host.Execute("click Close2"));
            host.Execute("keys LeftControl+B");

            FourberieBehavior._crimebase = Settlement.Find("hideout_forest");
            host.Execute("keys LeftControl+B");
            // With a hideout as base, the background image is named after that hideout.
            Assert.Contains("SafeBackImg = wait_hideout_forest", host.Execute("screen"));
        }

        [Fact]
        public void HudPrefabsLoadWithTheirViewModels()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            GauntletLayer hud = new GauntletLayer(67);
            hud.LoadMovie("FourbDuelHUD", new FourbSafeHouseDataSourceVM(Mission.Current));
            hud.LoadMovie("FourbStealthHUD", new FourbStealthVM(Mission.Current));
            ScreenManager.TopScreen.AddLayer(hud);

            string screen = host.Execute("screen");

            // The duel HUD starts hidden.
            Assert.Contains("Movie FourbDuelHUD (FourbSafeHouseDataSourceVM):\n  IsVisible = False", screen);
            Assert.Contains("SuspicionGaugeMax = 1000", screen);
        }
    }
}
