/*
 * Checks that a founded homestead counts toward its kingdom in the scheme room. The host starts
 * with homesteads on, and console commands found one at tier 2 and visit it. The kingdom filter
 * and list then show its strength and entry.
 */
using Launcher;
using Xunit;

namespace Fourberie.Tests
{
    public class HomesteadsTests
    {
        [Fact]
        public void TheHomesteadMenuOpensTheSchemeRoomWhichCountsTheHomesteadForTheKingdom()
        {
            Host host = Host.Start(homesteads: true);
            host.Execute("console homesteads.found 2");
            host.Execute("console homesteads.visit");

            Assert.Contains("Screen shows: SchemeRoom", host.Execute("pick homesteadfourb1"));
            host.Execute("click KingdomFilter");
            host.Execute("select 1");

            // The homestead stands nearest to Vetera, an Empire town: it counts 5, plus 10 a tier.
            Assert.Contains("TotKingHomesteadStr = +25%", host.Execute("screen"));
            Assert.Contains("1. Sela    Tier: 2", host.Execute("click ListKingHomestead"));
        }
    }
}
