/*
 * Covers the contract offer and the hunt on the player. Assigning the enforcer lets a ruler's
 * messenger bring an offer that the player accepts in dialogue. A seeded hunt sends an assassin
 * who walks up to the player and is killed. Both tests end by checking the behaviour's crime
 * values and hero dictionary.
 */
using System.Linq;
using Launcher;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace Fourberie.Tests
{
    public class ContractTests
    {
        [Fact]
        public void RulerSendsAContractOfferThatIsAcceptedInTheMessengersDialog()
        {
            Host host = Host.Start();
            host.Execute("enter castle_corvo");
            host.Execute("pick castleschemeroom");
            // Offers reach the player through the enforcer, who travels with him.
            host.Execute("click ButAssign4");
            host.Execute("select 1");
            host.Execute("click FContractCom");
            host.Execute("answer yes");
            host.Execute("click Close");
            host.Execute("leave");

            // Offers come every five hours to a ruler drawn at random; only the Empire's may offer.
            Assert.Contains("Lucian Aurelius sent a messenger... Your services are needed.", host.Execute("wait 240"));
            Assert.Contains("Let's skip the usual greetings.", host.Execute("answer yes"));
            host.Execute("say player_fdirty_1");
            host.Execute("say player_fdirty_2");
            Assert.Contains("(The conversation ended.)", host.Execute("say player_fdirty_3"));

            // Accepting records the giver and a target hero from clan_brec; key 202 must be absent
            // and key 201 at least 30000.
            Assert.Equal("lord_empire_1", FourberieBehavior._stringHeroDico["contractGiver"].StringId);
            Assert.Equal("clan_brec", FourberieBehavior._stringHeroDico["contractTarget"].Clan.StringId);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(202));
            Assert.True(FourberieBehavior._crimeValue[201] >= 30000);
        }

        [Fact]
        public void HuntedPlayerIsChallengedByAnAssassinInTownAndKillsHim()
        {
            Host host = Host.Start();
            // A grudging clan's weekly murder roll (random) sets the hunt.
            FourberieBehavior._crimeValue[510] = 0;

            Assert.Contains("A fatal encounter", host.Execute("enter town_vetera"));
            host.Execute("answer yes");
            // Single also checks that exactly one assassin is in the mission.
            Agent assassin = Mission.Current.Agents.Single(a => a.Character.StringId == "fb_assassin_tier_1");
            Assert.Contains("Looks like some influential people want you dead, Marco Corvo!", host.Execute("tick"));
            // He walked up to the player to speak.
            Assert.True(assassin.Position.Distance(Agent.Main.Position) < 2f);
            host.Execute("say town_or_village_asswanted1");

            Assert.Contains("Mission ended", host.Execute("kill " + assassin.Index));
            // Killing him clears keys 510 and 512 and sets key 98 to 1.
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(510));
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(512));
            Assert.Equal(1, FourberieBehavior._crimeValue[98]);
        }
    }
}
