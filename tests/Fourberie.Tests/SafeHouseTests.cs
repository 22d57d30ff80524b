/*
 * Builds and uses a safe house in the looters' hideout, through Host commands and the Play
 * helpers. Run executes commands in order, and AgentOf gives the agent index that talk and hit
 * take. BuildSafeHouse sets the looters' stance toward the player, runs any commands given first,
 * then enters the hideout and goes through the build dialog. The tests move between the hideout
 * menu, the safe house screen and the safe house mission. They check FourberieBehavior's static
 * fields and the main party's rosters.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class SafeHouseTests
    {
        // The looters like the player enough (25) to let him build in their hideout.
        private static Host BuildSafeHouse(params string[] before)
        {
            Host host = Host.Start();
            FourbBanditBehavior.BanditsDiploLogic("looters", "Looters", 3000, false, 25, true, false);
            Run(host, before);
            // The two say commands pick the player's lines of the build dialog.
            Run(host, "enter hideout_looters", "pick safe_fourberie", "say safe_player_FRec1", "say safe_player_FRec2");
            return host;
        }

        [Fact]
        public void SafeHouseIsBuiltManagedHiddenInAndAbandoned()
        {
            Host host = BuildSafeHouse();
            // The crime base is the hideout settlement object itself.
            Assert.Same(Settlement.Find("hideout_looters"), FourberieBehavior._crimebase);
            // Building opens the safe house screen at once, so it must be closed before the menus
            // can be used.
            Assert.Contains("Movie SafeHouse (CriminalVM)", host.Execute("screen"));
            host.Execute("click Close");

            Assert.Contains("[safehouse_menu]", host.Execute("pick hide_visitsafe"));
            Assert.Contains("Screen shows: SafeHouse", host.Execute("pick hide_managesafe"));
            host.Execute("click Close");
            host.Execute("pick safehouse_wait");
            host.Execute("wait 3");
            Assert.Equal(1, FourberieBehavior._crimeValue[9]);
            Assert.Contains("[safehouse_menu]", host.Execute("pick wait_leave"));
            Assert.Contains("[hideout_fourberie]", host.Execute("pick hide_safehouse_back"));

            host.Execute("pick hide_visitsafe");
            host.Execute("pick hide_managesafe");
            // Puts 5 recruits into the safe house party and 10 grain into its stash, so the
            // rebuild below has something to show.
            Run(host, "click FOpenparty", "move empire_recruit 5 left", "done", "click FOpenStash", "transfer grain 10 left", "done");
            host.Execute("click AbandonSafeClick");
            // Confirming the abandonment returns to the hideout menu, where building is offered
            // again.
            Assert.Contains("1. Build a safe house.  [safe_fourberie]", host.Execute("answer yes"));
            Assert.Null(FourberieBehavior._crimebase);

            // Built again, the safe house keeps the lads and the stash.
            Run(host, "pick safe_fourberie", "say safe_player_FRec1", "say safe_player_FRec2");
            Assert.Contains("Left members: empire_recruit x5", host.Execute("click FOpenparty"));
            host.Execute("cancel");
            Assert.Contains("Left: grain x10", host.Execute("click FOpenStash"));
        }

        // By day, with lads and slaves left in it: the looters' emissary (the forest bandits are
        // too weak to send one), the intendant, the lads and the slaves each have their own words;
        // the player then walks back to the hideout.
        [Fact]
        public void WalkingAroundTheSafeHouseShowsItsResidentsAndTheirDialogs()
        {
            // The 8-hour wait runs before the hideout is entered, so the visit happens by day.
            Host host = BuildSafeHouse("wait 8");
            // Set low so the agent check below finds no forest bandit in the scene.
            FourberieBehavior._supportedBandits["forest_bandits"] = 100;
            // Thirty looters are added as prisoners so that EnslavedClick can move them into the
            // safe house as slaves.
            MobileParty.MainParty.PrisonRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("looter"), 30);
            host.Execute("click FOpenparty");
            host.Execute("move empire_recruit 10 left");
            host.Execute("done");
            host.Execute("click EnslavedClick");
            host.Execute("move looter 30 left prisoners");
            host.Execute("done");
            host.Execute("click Close");
            host.Execute("pick hide_visitsafe");
            // The visit runs as a mission in the safehouse_mountain scene.
            Assert.Contains("Mission started: safehouse_mountain at fo_safehouse", host.Execute("pick hide_safehouse_visit"));

            Assert.DoesNotContain(Mission.Current.Agents, a => a.Character.StringId.StartsWith("forest_bandit"));
            Assert.Contains("They say crime doesn't pay", host.Execute("talk " + AgentOf("looter_man_at_arms_4")));
            host.Execute("leave");
            Assert.Contains("No time to talk boss", host.Execute("talk " + AgentOf("fb_intendant")));
            Assert.Contains("The demand for stone is stable", host.Execute("say intend_talk_p3"));
            host.Execute("leave");
            Assert.Contains("Hey boss, doing my best here!", host.Execute("talk " + AgentOf("empire_recruit")));
            host.Execute("leave");
            // Slaves are found by a character id containing beggar_empire, and the game shows them
            // with the name Slave.
            Agent slave = Mission.Current.Agents.First(a => a.Character.StringId.Contains("beggar_empire"));
            Assert.Equal("Slave", slave.Name);
            Assert.Contains("Am I a slave or am I free?", host.Execute("talk " + slave.Index));
            host.Execute("leave");

            // Leaving the mission brings the player back to the hideout menu, with the main party
            // inside the crime base settlement.
            Assert.Contains("[hideout_fourberie]", host.Execute("leavemission"));
            Assert.Same(FourberieBehavior._crimebase, MobileParty.MainParty.CurrentSettlement);
        }

        // At level 2, five days on, a crooked trader buys a quarter of the slaves, and a companion
        // spars with the player, who wins on points.
        [Fact]
        public void CrookedTraderBuysSlavesAndACompanionDuelsThePlayer()
        {
            Host host = BuildSafeHouse();
            host.Execute("click Close");
            // Five days and eight hours pass before the visit, which gives the daytime scene the
            // existing comment describes.
            host.Execute("waitdays 5");
            host.Execute("wait 8");
            FourberieBehavior._crimeValue[560] = 2;
            FourberieBehavior._crimeValue[1500] = 60;
            host.Execute("pick hide_visitsafe");
            host.Execute("pick hide_safehouse_visit");
            int gold = Hero.MainHero.Gold;

            host.Execute("talk " + AgentOf("fb_crooked_trader"));
            host.Execute("say fb_crooked_talk_p1");
            host.Execute("say fb_crooked_talk_p2");
            host.Execute("leave");
            // A quarter of the 60 was sold: 60 − 15 = 45.
            Assert.Equal(45, FourberieBehavior._crimeValue[1500]);
            Assert.True(Hero.MainHero.Gold > gold);

            int sela = AgentOf("companion_sela");
            // The player is placed in front of the companion before talking to her.
            host.Execute("approach " + sela + " front");
            host.Execute("talk " + sela);
            host.Execute("say fb_assduel_low");
            // Picking the low duel line switches the mission to Battle mode.
            Assert.Equal(MissionMode.Battle, Mission.Current.Mode);
            host.Execute("hit " + sela + " 60");
            host.Execute("hit " + sela + " 50");
            // The win is only reported on the tick after the hits, and the mission then goes back
            // to StartUp mode.
            Assert.Contains("Well done, you won the duel!", host.Execute("tick"));
            Assert.Equal(MissionMode.StartUp, Mission.Current.Mode);
        }

        // The intendant's legend: Bulla's Brand lies at one of four spots of the scene.
        [Fact]
        public void RelicIsFoundWhereTheLegendHidesIt()
        {
            Host host = BuildSafeHouse();
            host.Execute("click Close");
            // Entry 557 is set to 1 before the visit, and after the find it reads 10.
            FourberieBehavior._crimeValue[557] = 1;
            host.Execute("pick hide_visitsafe");
            host.Execute("pick hide_safehouse_visit");
            // One tick runs before the goto and one after it, and the find is reported on the tick
            // after the player reaches the spot.
            host.Execute("tick");
            host.Execute("goto 454.66 237.48 40.73");

            Assert.Contains("Bulla's Brand was added to your inventory.", host.Execute("tick"));
            Assert.Equal(10, FourberieBehavior._crimeValue[557]);
            Assert.Equal(1, MobileParty.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("fb_bulla_brand")));
        }
    }
}
