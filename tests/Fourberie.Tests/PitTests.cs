/*
 * Plays the fighting pit in Vetera through the host: joining a stable by winning a tavern brawl,
 * ranked duels, training and watching a fight night. JoinRufiosStable builds the shared start. The
 * tests then wait for the pit's night, open town_pit and assert on the spawned fb_fighter agents,
 * the player's gold and counters kept in _crimeValue. Run, imported statically from Play, sends
 * several commands in order without checking their output, so a failing step shows up only at a
 * later assertion.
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
    public class PitTests
    {
        private static Agent AgentStartingWith(string characterPrefix)
        {
            // Matches by prefix because fighter ids carry more after the number; throws when no
            // agent matches.
            return Mission.Current.Agents.First(a => a.Character.StringId.StartsWith(characterPrefix));
        }

        // Day 2 at midnight: the pit's owner sends the player to win a tavern brawl, which makes
        // the player a fighter of his stable.
        private static Host JoinRufiosStable()
        {
            Host host = Host.Start();
            Run(host, "enter town_vetera", "wait 24", "pick town_pit", "pick pit_career", "say pitstart_player_FRec1", "say pitstart_player_FRec2", "walk tavern");
            // Both lookups run when the arguments are built, before any command in this call, so
            // they see the tavern as the walk left it.
            Run(host, "talk " + AgentStartingWith("townsman_").Index, "say town_or_village_fistplay1", "say town_or_village_fistplay3", "kill " + AgentStartingWith("townsman_").Index);
            return host;
        }

        [Fact]
        public void RankedDuelSpawnsAnOpponentOfThePlayersTierAndPaysTheWin()
        {
            Host host = JoinRufiosStable();
            Assert.Equal("gl_vetera_rufio", FourberieBehavior._stringHeroDico["pitProtector"].StringId);
            // Waiting 46 more hours (70 in all) reaches a fight night; option 2 of pit_fight is
            // the ranked duel, confirmed with yes.
            Run(host, "wait 46", "pick town_pit", "pick pit_fight", "select 2", "tick", "answer yes", "tick");
            Agent opponent = AgentStartingWith("fb_fighter1_");
            int gold = Hero.MainHero.Gold;
            int fame = FourberieBehavior._crimeValue[950];

            Assert.True(opponent.IsEnemyOf(Agent.Main));
            Assert.Equal(Agent.WatchState.Alarmed, opponent.CurrentWatchState);
            // Tab after the kill ends the fight, and the last yes closes the mission back to
            // town_fightclub.
            Run(host, "kill " + opponent.Index, "mkeys Tab", "tick 1 2", "answer yes");

            Assert.Null(Mission.Current);
            // A win pays a hundredth of Vetera's prosperity in whole coins, 52 for 5200, adds 30
            // under key 950 and records 1 under 9501.
            Assert.Equal(gold + (int)Settlement.Find("town_vetera").Town.Prosperity / 100, Hero.MainHero.Gold);
            Assert.Equal(fame + 30, FourberieBehavior._crimeValue[950]);
            Assert.Equal(1, FourberieBehavior._crimeValue[9501]);
            Assert.Equal("town_fightclub", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }

        [Fact]
        public void ANightWithNoGuestStillHoldsTheRankedDuel()
        {
            Host host = JoinRufiosStable();
            // With both Ostrel gang leaders dead there is no guest, so pitGuest is null, yet the
            // duel below still spawns.
            KillCharacterAction.ApplyByMurder(Find("gl_ostrel_grimald"));
            KillCharacterAction.ApplyByMurder(Find("gl_ostrel_hugues"));
            Run(host, "wait 46", "pick town_pit");
            Assert.Null(FourberieBehavior._stringHeroDico["pitGuest"]);

            Run(host, "pick pit_fight", "select 2", "tick", "answer yes", "tick");
            Assert.True(AgentStartingWith("fb_fighter1_").IsEnemyOf(Agent.Main));
        }

        [Fact]
        public void RankedDuelLostByFallingCountsAsALoss()
        {
            Host host = JoinRufiosStable();
            Run(host, "wait 46", "pick town_pit", "pick pit_fight", "select 2", "tick", "answer yes", "tick");

            // The opponent hits the player for 300, which downs the player; five ticks later the
            // loss is confirmed.
            Assert.Contains("You are down.", host.Execute("hit " + Agent.Main.Index + " 300 " + AgentStartingWith("fb_fighter1_").Index));
            Run(host, "tick 1 5", "answer yes");

            Assert.Null(Mission.Current);
            // A loss records 1 under key 9502 and returns to the same menu.
            Assert.Equal(1, FourberieBehavior._crimeValue[9502]);
            Assert.Equal("town_fightclub", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }

        [Fact]
        public void TrainingSpawnsATierOneOpponentAndPaysLess()
        {
            Host host = JoinRufiosStable();
            // Training needs no waiting; option 1 of pit_training sets a tier-one empire fighter
            // against the player.
            Run(host, "pick town_pit", "pick pit_training", "select 1", "tick", "answer yes");
            Agent opponent = AgentStartingWith("fb_fighter1_empire");
            int gold = Hero.MainHero.Gold;

            Run(host, "kill " + opponent.Index, "mkeys Tab", "tick 1 2", "answer yes");

            Assert.Null(Mission.Current);
            // Training pays a five-hundredth of prosperity, 10 for 5200, leaves key 950 at 1 + 7 =
            // 8 and records no 9501.
            Assert.Equal(gold + (int)Settlement.Find("town_vetera").Town.Prosperity / 500, Hero.MainHero.Gold);
            Assert.Equal(1 + 7, FourberieBehavior._crimeValue[950]);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(9501));
        }

        [Fact]
        public void WatchingThePitOnAFightNightSetsTwoFightersOnEachOther()
        {
            Host host = Host.Start();
            // Seventy hours in, watching puts the player in the spectator team while two fighters
            // face each other and eight towns-prefixed agents look on.
            Run(host, "enter town_vetera", "wait 70", "pick town_pit", "pick pit_visit", "tick");
            Agent brawler = AgentStartingWith("fb_fighter2_");
            Agent veteran = AgentStartingWith("fb_fighter3_");

            Assert.True(brawler.IsEnemyOf(veteran));
            Assert.Equal(Agent.WatchState.Alarmed, veteran.CurrentWatchState);
            Assert.Equal(350f, veteran.Health);
            Assert.Equal(Mission.Current.SpectatorTeam, Agent.Main.Team);
            Assert.Equal(8, Mission.Current.Agents.Count(a => a.Character.StringId.StartsWith("towns")));
            // The brawler's 350-point hit equals the veteran's full health, so he is taken out.
            Run(host, "hit " + veteran.Index + " 350 " + brawler.Index);
            Assert.False(veteran.IsActive());
        }
    }
}
