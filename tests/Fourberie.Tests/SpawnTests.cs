/*
 * Checks which agents the town missions spawn. Count and Guards scan Mission.Current's agents,
 * Count by character id and Guards by the Guard occupation. TakeTheMessengerJob fixes the job's
 * kind, then runs Rufio's dialog. The job's target then appears when the player walks into the
 * matching scene.
 */
using System.Linq;
using Launcher;
using SandBox.Missions.AgentBehaviors;
using TaleWorlds.CampaignSystem;
using TaleWorlds.MountAndBlade;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class SpawnTests
    {
        private static int Count(string characterId)
        {
            return Mission.Current.Agents.Count(a => a.Character.StringId == characterId);
        }

        private static int Guards()
        {
            // The cast needs every agent's character to be a campaign CharacterObject; any other
            // type throws InvalidCastException.
            return Mission.Current.Agents.Count(a => ((CharacterObject)a.Character).Occupation == Occupation.Guard);
        }

        // Rufio gives the messenger job of the given kind.
        private static Host TakeTheMessengerJob(int kind)
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            // The job's kind is a random roll, drawn only when none is pending.
            FourberieBehavior._crimeValue[105] = kind;
            // The dialog lines pick the career, then the messenger job.
            Run(host, "pick town_pit", "pick pit_career", "say gang_player_pick1", "say gang_player_pick9", "say gang_player_pick6");
            return host;
        }

        [Fact]
        public void TheMessengersTargetBodyguardDrinksInTheTavern()
        {
            Host host = TakeTheMessengerJob(3);
            host.Execute("walk tavern");

            Assert.Equal(1, Count("fb_gangleader_bodyguard_empire"));
            Assert.Contains("Your boss was right", host.Execute("talk " + AgentOf("fb_gangleader_bodyguard_empire")));
        }

        [Fact]
        public void TheMessengersTargetHorseTraderStandsInTheTownCentre()
        {
            Host host = TakeTheMessengerJob(0);
            host.Execute("walk center");

            Assert.Equal(1, Count("horse_trader_empire"));
            Assert.Contains("It looks like you messed with the wrong person", host.Execute("talk " + AgentOf("horse_trader_empire")));
        }

        [Fact]
        public void NightPatrolsWalkTheTownCentre()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            // The two visits to the centre are twelve hours apart, so the first is by day and the
            // second by night.
            host.Execute("wait 12");
            host.Execute("walk center");
            int byDay = Guards();
            host.Execute("leavemission");
            host.Execute("wait 12");
            host.Execute("walk center");

            // The patrol is drawn from the module's garrison list, which keeps what earlier visits
            // to other towns put in it: any guard may walk.
            Assert.Equal(byDay + 5, Guards());
            Agent patrol = Mission.Current.Agents.Last(a => ((CharacterObject)a.Character).Occupation == Occupation.Guard);
            // The last guard is taken as the patrol, and it must carry a WalkingBehavior in its
            // daily behavior group.
            Assert.NotNull(patrol.GetComponent<CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<DailyBehaviorGroup>().GetBehavior<WalkingBehavior>());
        }
    }
}
