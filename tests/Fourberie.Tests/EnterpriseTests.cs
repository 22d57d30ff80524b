/*
 * Runs an enterprise in Vetera from setup to abandonment through the CriminalEnt screen's buttons.
 * It upgrades the smugglers, invests, moves recruits into the enterprise's party and grain into
 * its stash. After a day's wait it dismisses the men and finally gives up the base. The checks
 * read the screen's text and the behaviour's static party, base, territory and crime values.
 */
using Launcher;
using TaleWorlds.CampaignSystem;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class EnterpriseTests
    {
        [Fact]
        public void EnterpriseRunsItsBusinessLadsAndWarehouseThenIsAbandoned()
        {
            Host host = Host.Start();
            MakeVeteraTheBase();
            host.Execute("enter town_vetera");
            host.Execute("keys LeftControl+B");
            host.Execute("click ButAssign1");
            host.Execute("select 1");
            host.Execute("click UpSmugglers");
            host.Execute("answer yes");
            host.Execute("click CorruptSelect");
            host.Execute("select 2");
            host.Execute("click UpInvest");
            host.Execute("select 2");
            host.Execute("click FOpenparty");
            host.Execute("move empire_recruit 5 left");
            host.Execute("done");
            host.Execute("click FOpenStash");
            host.Execute("transfer grain 5 left");
            host.Execute("done");
            Assert.Contains("FinventAmStr = 5 / 100", host.Execute("screen"));
            int gold = Hero.MainHero.Gold;
            // A day passes so the enterprise's daily business runs; afterwards the player must be
            // down more than 300 gold.
            host.Execute("wait 24");
            host.Execute("click UpSmugglers");

            string screen = host.Execute("screen");
            Assert.Contains("SmugglersStr = 2 / 3", screen);
            Assert.Contains("LadsCount = Current: 5", screen);
            Assert.Equal(5, FourberieBehavior._crimebprty.MemberRoster.TotalManCount);
            Assert.Equal(1, FourberieBehavior._crimeValue[5]);
            Assert.True(Hero.MainHero.Gold < gold - 300);

            int stash = FourberieBehavior._crimebprty.ItemRoster.TotalFood;
            host.Execute("click FRefrparty");
            host.Execute("answer yes");
            Assert.Equal(0, FourberieBehavior._crimebprty.MemberRoster.TotalManCount);
            // Dismissing the lads empties the party's men but leaves its food untouched.
            Assert.Equal(stash, FourberieBehavior._crimebprty.ItemRoster.TotalFood);

            host.Execute("click ListTributeF");
            host.Execute("select 1");
            host.Execute("answer yes");
            // Abandoning clears the base, the territory list and key 1.
            Assert.Null(FourberieBehavior._crimebase);
            Assert.Empty(FourberieBehavior._territoryList);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(1));
        }
    }
}
