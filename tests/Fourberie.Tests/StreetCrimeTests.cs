/*
 * Robs a lone townsman in Vetera's centre through dialog and a fight, then checks the gold,
 * security, crime rating and the 24-hour wait it leaves.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.MountAndBlade;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class StreetCrimeTests
    {
        [Fact]
        public void RobbingALoneTownsmanAtNightPaysAndCostsTheTown()
        {
            Host host = Host.Start();
            Settlement vetera = Settlement.Find("town_vetera");
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            Agent townsman = Mission.Current.Agents.First(a => a.Character.StringId == "townsman_empire");
            int gold = Hero.MainHero.Gold;
            float security = vetera.Town.Security;

            host.Execute("talk " + townsman.Index);
            host.Execute("say town_or_village_robplay1");
            host.Execute("say town_or_village_robplay2");
            // The two dialog lines turn the townsman hostile, which the kill needs.
            Assert.True(townsman.IsEnemyOf(Agent.Main));
            host.Execute("kill " + townsman.Index);

            // Killing him ends the mission.
            Assert.Null(Mission.Current);
            // The loot is random, between 138 and 333 gold.
            Assert.InRange(Hero.MainHero.Gold - gold, 138, 333);
            Assert.Equal(security - 5, vetera.Town.Security);
            Assert.Equal(1f, vetera.MapFaction.MainHeroCrimeRating);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(100));
            host.Execute("walk center");
            // Coming back the same day, the robbery is refused with a 24-hour wait.
            Assert.Contains("You must wait 24.0 hour(s)", host.Execute("talk " + AgentOf("townsman_empire")));
        }
    }
}
