/*
 * Hides the main party beside a hideout with LeftControl+T and lets hourly and weekly ticks run.
 * Morale drains, hiding ends within the week and the grudge on clan_varii falls from 30 to 28.
 */
using Launcher;
using TaleWorlds.CampaignSystem.Party;
using Xunit;

namespace Fourberie.Tests
{
    public class TickTests
    {
        [Fact]
        public void HidingDrainsMoraleHourlyUntilItEndsAndGrudgesCoolWeekly()
        {
            Host host = Host.Start();
            // A grudge a failed scheme left, under the threshold of counter-schemes.
            FourberieBehavior._stringClanDico["clan_varii"] = 30;
            host.Execute("enter hideout_forest");
            host.Execute("leave");
            host.Execute("keys LeftControl+T");
            host.Execute("answer yes");
            Assert.False(MobileParty.MainParty.IsVisible);

            host.Execute("wait 10");
            // Ten hours of hiding bring morale under 40.
            Assert.True(MobileParty.MainParty.Morale < 40f);
            Assert.Contains("You are no longer hiding.", host.Execute("waitdays 7"));

            Assert.True(MobileParty.MainParty.IsVisible);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(1100));
            // Seven days bring the grudge from 30 to 28.
            Assert.Equal(28, FourberieBehavior._stringClanDico["clan_varii"]);
        }
    }
}
