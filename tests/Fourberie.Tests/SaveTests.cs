using Launcher;
using TaleWorlds.Library;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class SaveTests
    {
        // Save, quit, start again, load: the safe house, its lads, the party, gold, time, crime
        // ratings and the scam's wait come back, and the migration does not run.
        [Fact]
        public void SaveQuitStartAndLoadBringBackTheCampaignAndTheModulesState()
        {
            Host host = Host.Start();
            FourbBanditBehavior.BanditsDiploLogic("forest_bandits", "Forest Bandits", 3000, false, 25, true, false);
            Run(host, "seed 1", "enter town_vetera", "pick town_visitfourberie", "pick town_visitscam", "wait 3", "leave");
            Run(host, "enter hideout_forest", "pick hide_visitfourberie", "pick safe_fourberie", "say safe_player_FRec1", "say safe_player_FRec2");
            Run(host, "click FOpenparty", "move empire_recruit 10 left", "done", "click Close", "waitdays 1", "keys LeftControl+B");
            string screen = host.Execute("screen");
            string status = host.Execute("status");
            host.Execute("save t1_scam");

            host = Host.Start();
            Assert.NotEqual(status, host.Execute("status"));
            string loaded = host.Execute("load t1_scam");

            Assert.Equal(status, host.Execute("status"));
            host.Execute("keys LeftControl+B");
            Assert.Equal(screen, host.Execute("screen"));
            Assert.DoesNotContain("FOURBERIE update", loaded);
            Assert.Empty(InformationManager.Inquiries);
            Assert.Contains("You must wait 1.0 day(s)", host.Execute("enter town_vetera") + host.Execute("pick town_visitfourberie"));
        }

        // Saved in the base town with a paymaster: the load in a new start is there, at its menu,
        // and the paymaster staying in the town still runs the enterprise.
        [Fact]
        public void SavedInTheBaseTownTheGameLoadsThereWithItsPaymaster()
        {
            Host host = Host.Start();
            MakeVeteraTheBase();
            Run(host, "enter town_vetera", "keys LeftControl+B", "click ButAssign1", "select 1");
            string screen = host.Execute("screen");
            host.Execute("save t1_base");

            host = Host.Start();
            Assert.Contains("[town]", host.Execute("load t1_base"));
            host.Execute("keys LeftControl+B");
            Assert.Equal(screen, host.Execute("screen"));
        }

        [Fact]
        public void LoadingASaveWithoutTheMarkersRunsTheMigrationOnce()
        {
            Host host = Host.Start();
            host.Execute("keys RightControl+K");
            host.Execute("answer yes");
            host.Execute("save t1_old");

            string first = host.Execute("load t1_old");
            host.Execute("answer yes");
            string second = host.Execute("save t1_migrated") + host.Execute("load t1_migrated");

            Assert.Contains("FOURBERIE update", first);
            Assert.True(FourberieBehavior._crimeValue.ContainsKey(10000) && FourberieBehavior._crimeValue.ContainsKey(10001));
            Assert.DoesNotContain("FOURBERIE update", second);
        }
    }
}
