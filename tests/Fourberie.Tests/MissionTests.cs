/*
 * Plays short scenes in a mission in Ostrel's centre, reached through the town_visitsubfourb
 * option. The scenes check pickpocketing, looting a guard's body, and how guards react to a seen
 * or an unseen player. InOstrelsCentre builds the scene, and First finds agents by character id.
 * Each test then passes live agents' indices to the host's approach, kill, tick and mkeys
 * commands.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace Fourberie.Tests
{
    public class MissionTests
    {
        // Bribed into the hostile town at night, the player walks its centre.
        private static Host InOstrelsCentre()
        {
            Host host = Host.Start();
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitsubfourb");
            host.Execute("walk center");
            // One tick runs the mission before any agent is looked up.
            host.Execute("tick");
            return host;
        }

        private static Agent First(string characterId)
        {
            // Throws if no agent has that id; with several, the first in the agent list is used.
            return Mission.Current.Agents.First(a => a.Character.StringId == characterId);
        }

        [Fact]
        public void PickpocketingAndLootingAGuardsBodyDisguiseThePlayer()
        {
            Host host = InOstrelsCentre();
            Agent beggar = First("beggar_vlandia");
            // Approached from behind, P robs the beggar once; a second try on the same person is
            // refused.
            host.Execute("approach " + beggar.Index + " behind");
            host.Execute("mkeys P");
            Assert.Contains(beggar, FourberieBehavior._pickvictims);
            Assert.Contains("Already done with this person.", host.Execute("mkeys P"));

            Agent guard = First("guard_vlandia");
            host.Execute("kill " + guard.Index);
            host.Execute("approach " + guard.Index);
            host.Execute("tick 1 1");
            // Looting the dead guard puts its mail_hauberk on the player, sets the disguise flag
            // and records 1 under key 1140.
            host.Execute("mkeys LeftShift+L");

            Assert.True(FourbMissionController._isDisguised);
            Assert.Equal(1, FourberieBehavior._crimeValue[1140]);
            Assert.Equal("mail_hauberk", Hero.MainHero.CivilianEquipment.GetEquipmentFromSlot(EquipmentIndex.Body).Item.StringId);
        }

        [Fact]
        public void ASeenPlayerFillsTheSuspicionGaugeAndAnUnseenOneTakesAGuardDown()
        {
            Host host = InOstrelsCentre();
            Settlement ostrel = Settlement.Find("town_ostrel");
            float security = ostrel.Town.Security;
            int garrison = ostrel.Town.GarrisonParty.MemberRoster.TotalManCount;
            host.Execute("approach " + First("guard_vlandia").Index + " front");
            host.Execute("tick");
            // One tick in front of a guard raises the aggro counter to 102.
            Assert.Contains("GuardCountAggro = 102", host.Execute("screen"));

            Agent guard = Mission.Current.Agents.Last(a => a.Character.StringId == "guard_vlandia");
            host.Execute("approach " + guard.Index + " behind");
            // Three ticks behind the last guard make it vulnerable and leave it at 5 health before
            // the kill.
            Assert.Contains("Target is surprised and vulnerable", host.Execute("tick 1 3"));
            Assert.Equal(5f, guard.Health);
            host.Execute("kill " + guard.Index);

            // Killing a garrison guard lowers the town's security by 1 and the garrison by one
            // man.
            Assert.Equal(security - 1, ostrel.Town.Security);
            Assert.Equal(garrison - 1, ostrel.Town.GarrisonParty.MemberRoster.TotalManCount);
        }
    }
}
