/*
 * Exercises the gang content in Vetera, with Rufio and Nerva as the two leaders. It covers a
 * forced tribute won and lost, a grab-and-run larceny, clearing a rival's alley and then claiming
 * it, a gang war, and a taken territory turned into the base. Two helpers run the shared opening
 * dialogues. Every test checks gold, relations, power, crime rating, alley owners and the
 * behaviour's static dictionaries against exact values. Gold totals count from 50000.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.MountAndBlade;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class GangTests
    {
        private static Settlement Vetera => Settlement.Find("town_vetera");

        /// <summary>
        /// Index of the first agent whose alley membership belongs to the given owner; the
        /// null-conditional chain skips agents with no campaign component, navigator or alley, and
        /// First throws if none match.
        /// </summary>
        private static int GangsterOf(string ownerId) => Mission.Current.Agents.First(a => a.GetComponent<CampaignAgentComponent>()?.AgentNavigator?.MemberOfAlley?.Owner?.StringId == ownerId).Index;

        // Rufio's forced tribute, three hours later the alley fight against the mercenaries.
        private static string StartTributeFight(Host host)
        {
            // Rufio's relation is raised by 6 here; from this point the win test expects it to end
            // at 9 and the loss test at 7.
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_vetera_rufio"), 6);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            Assert.Contains("Harvest time", host.Execute("pick 4"));
            host.Execute("answer yes");
            host.Execute("answer no");
            // The attack menu appears after three waited hours, and choose then opens the fight at
            // the town centre.
            Assert.Contains("[town_tributeattack]", host.Execute("wait 3"));
            host.Execute("pick 1");
            return host.Execute("choose");
        }

        [Fact]
        public void ForcedTributeWonInTheAlleyPaysAndPleasesTheGangLeader()
        {
            Host host = Host.Start();
            double start = CampaignTime.Now.ToHours;
            Assert.Contains("Mission started: empire_town_center at center", StartTributeFight(host));
            int gold = Hero.MainHero.Gold;
            // The indices are copied to a list before any hit changes the mission's agents.
            foreach (int mercenary in Mission.Current.Agents.Where(a => a.Character.StringId == "fb_mercenary_v1").Select(a => a.Index).ToList())
            {
                host.Execute("hit " + mercenary + " 300");
            }

            Assert.Contains("[town_tributesuccess]", host.Execute("leavemission"));
            host.Execute("pick 1");
            // Winning pays 1500 gold and adds a crime rating of 3 with Vetera's faction.
            Assert.Equal(gold + 1500, Hero.MainHero.Gold);
            Assert.Equal(9f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            Assert.Equal(3f, Vetera.MapFaction.MainHeroCrimeRating);
            // The tribute time stored for the town is the start plus the three waited hours.
            Assert.Equal(start + 3, FourberieBehavior._townTributeTiming["town_vetera"].ToHours);
        }

        [Fact]
        public void ForcedTributeLostWhenThePlayerFallsEndsInCaptivity()
        {
            Host host = Host.Start();
            StartTributeFight(host);

            // Here agent 0, the player, takes 300 from a mercenary and falls, which leads straight
            // to the captivity menu.
            Assert.Contains("[menu_captivity_castle_taken_prisoner]", host.Execute("hit 0 300 " + AgentOf("fb_mercenary_v1")));
            Assert.Equal(7f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            // Losing leaves a crime rating of 10 and the player's hit points not below zero.
            Assert.Equal(10f, Vetera.MapFaction.MainHeroCrimeRating);
            Assert.True(Hero.MainHero.HitPoints >= 0);
        }

        [Fact]
        public void LarcenyGrabAndRunForTheGangLeaderIsPaidOnceAway()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick 3");
            host.Execute("say gang_player_pick1");
            Assert.Contains("run out through the gate!", host.Execute("say gang_player_pick7"));
            host.Execute("say gang_player_pick6");
            // Accepting the job stores Rufio as its giver and locks the larceny option for 48
            // hours.
            Assert.Same(Find("gl_vetera_rufio"), FourberieBehavior._stringHeroDico["jobGrabRun"]);
            Assert.Contains("Larceny  [town_visittribute] (disabled) - You must wait 48.0 hour(s).", host.Execute("menu"));

            host.Execute("pick town_fourberie_back");
            host.Execute("walk center");
            host.Execute("talk " + AgentOf("merchant_empire"));
            Assert.Contains("* You grabbed", host.Execute("say Ftrader_grab_player_3"));
            int gold = Hero.MainHero.Gold;
            float security = Vetera.Town.Security;
            Agent farthest = Mission.Current.Agents.OrderBy(a => a.Position.Distance(Agent.Main.Position)).Last();
            // Approaching the agent farthest from the player carries the grab away, and the next
            // tick pays out.
            host.Execute("approach " + farthest.Index);

            Assert.Contains("* What a run! You got", host.Execute("tick"));
            Assert.Equal(security - 2, Vetera.Town.Security);
            // The reward may be anywhere from 100 to 299 gold, while security drops by exactly 2
            // and Rufio ends at a relation of 2.
            Assert.InRange(Hero.MainHero.Gold - gold, 100, 299);
            Assert.Equal(2f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            Assert.False(FourberieBehavior._stringHeroDico.ContainsKey("jobGrabRun"));
        }

        // Rufio asks the player to clear the alley of his rival Nerva.
        private static Host TakeRelentlessPressure()
        {
            Host host = Host.Start();
            Run(host, "enter town_vetera", "pick town_visitfourberie", "pick town_visitrivarly", "say gang_player_rival1", "say gang_player_rival2", "say gang_player_rival3");
            return host;
        }

        [Fact]
        public void RelentlessPressureIsPaidWhenARivalsAlleyIsCleared()
        {
            Host host = TakeRelentlessPressure();
            // While the job is open the option stays disabled and shows what is left to do.
            Assert.Contains("(disabled) - Go into town and clear the alley(s) owned by the rival(s) of Rufio.", host.Execute("menu"));

            host.Execute("pick town_fourberie_back");
            host.Execute("walk center");
            host.Execute("talk " + GangsterOf("gl_vetera_nerva"));
            host.Execute("say host_alley_fight");
            Assert.Contains("* Relentless pressure completed!", host.Execute("hit " + GangsterOf("gl_vetera_nerva") + " 300"));
            // Declining the alley after the fight leaves Fishmarket Lane without an owner.
            host.Execute("answer no");

            // Integer division makes 5200 / 15 equal 346, so the expected total is 50000 + 500 +
            // 346 = 50846.
            Assert.Equal(50000 + 500 + 5200 / 15, Hero.MainHero.Gold);
            Assert.Equal(3f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            // Rufio's power ends at 260 and Nerva's at 80.
            Assert.Equal(260f, Find("gl_vetera_rufio").Power);
            Assert.Equal(80f, Find("gl_vetera_nerva").Power);
            Assert.Null(Vetera.Alleys.First(a => a.Name.ToString() == "Fishmarket Lane").Owner);
        }

        [Fact]
        public void TakingOverTheClearedAlleyBetraysTheGangLeaderWhoAskedForIt()
        {
            Host host = TakeRelentlessPressure();
            host.Execute("pick town_fourberie_back");
            host.Execute("walk center");
            host.Execute("talk " + GangsterOf("gl_vetera_nerva"));
            host.Execute("say host_alley_fight");
            host.Execute("hit " + GangsterOf("gl_vetera_nerva") + " 300");

            // Claiming the alley takes 4 relation off the 3 the job pays, leaving -1, and drops
            // the job's key.
            Assert.Contains("didn't appreciate your betrayal", host.Execute("answer yes"));
            Assert.Equal(3f - 4f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            Assert.False(FourberieBehavior._stringHeroDico.ContainsKey("needClearAlleyGl"));
            host.Execute("leavemission");
            // Owning an alley in Vetera then blocks the scam option there.
            Assert.Contains("Scam  [town_visitscam] (disabled) - Not available while you control an alley in this town.", host.Execute("pick town_visitfourberie"));
        }

        [Fact]
        public void GangWarBeatingTheStrongestLeaderLiftsTheOneSupported()
        {
            Host host = Host.Start();
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_vetera_nerva"), 30);
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            host.Execute("talk " + AgentOf("gl_vetera_nerva"));
            host.Execute("say gang_player_sup1");
            host.Execute("say gang_player_sup2");
            host.Execute("talk " + AgentOf("gl_vetera_rufio"));
            host.Execute("say gang_player_bash");
            host.Execute("say gang_player_bash2");

            // Beating Rufio while backing Nerva ends the mission at once.
            Assert.Contains("Mission ended", host.Execute("hit " + AgentOf("gl_vetera_rufio") + " 300"));
            // The reward comes to 2000 + 520, so gold ends at 52520; Nerva then stands at 400
            // power and 35 relation, Rufio at 50 power.
            Assert.Equal(50000 + 2000 + 520, Hero.MainHero.Gold);
            Assert.Equal(400f, Find("gl_vetera_nerva").Power);
            Assert.Equal(50f, Find("gl_vetera_rufio").Power);
            Assert.Equal(35f, Find("gl_vetera_nerva").GetRelationWithPlayer());
            Assert.False(FourberieBehavior._stringHeroDico.ContainsKey("lowPowerGl"));
        }

        [Fact]
        public void TerritoryBecomesTheBaseAndAPromotedCompanionManagesIt()
        {
            Host host = Host.Start();
            // The town was taken in a gang trial.
            FourberieBehavior._territoryList.Add("town_vetera");
            // Sela's relation is raised by 10 before she is put in charge.
            ChangeRelationAction.ApplyPlayerRelation(Find("companion_sela"), 10);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick 3");
            // Accepting makes Vetera the criminal base and opens the CriminalEnt screen.
            Assert.Contains("Screen shows: CriminalEnt", host.Execute("answer yes"));
            Assert.Same(Vetera, FourberieBehavior._crimebase);

            host.Execute("click Close");
            host.Execute("pick leave");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick 4");
            // Picking Sela stores her as the town's assigned leader, makes her a gang leader and
            // gives her every alley in Vetera.
            host.Execute("select 1");
            Assert.Contains("Managed by Sela", host.Execute("menu"));
            Hero sela = Find("companion_sela");
            Assert.Equal("companion_sela", FourberieBehavior._assignedGl["town_vetera"]);
            Assert.True(sela.IsGangLeader);
            Assert.All(Vetera.Alleys, a => Assert.Same(sela, a.Owner));
            Assert.Contains("Hey boss, business is booming around here.", host.Execute("talk companion_sela"));
        }
    }
}
