using Launcher;
using TaleWorlds.Library;
using Xunit;

namespace Fourberie.Tests
{
    public class SaveTests
    {
        [Fact]
        public void SaveAndLoadBringBackTheModulesStateWithoutTheMigrationReset()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_visitscam");
            host.Execute("wait 3");
            host.Execute("leave");
            host.Execute("save t1_scam");
            host.Execute("keys RightControl+K");
            host.Execute("answer yes");
            Assert.Empty(FourberieBehavior._townScamTiming);

            string loaded = host.Execute("load t1_scam");

            Assert.True(FourberieBehavior._townScamTiming.ContainsKey("town_vetera"));
            Assert.True(FourberieBehavior._crimeValue.ContainsKey(10000) && FourberieBehavior._crimeValue.ContainsKey(10001));
            Assert.DoesNotContain("FOURBERIE update", loaded);
            Assert.Empty(InformationManager.Inquiries);
            Assert.Contains("You must wait 2.0 day(s)", host.Execute("enter town_vetera") + host.Execute("pick town_visitfourberie"));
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
