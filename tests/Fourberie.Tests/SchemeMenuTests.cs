/*
 * Plays the crime menu's jobs from start to payout through the launcher host's text commands, each
 * test on a fresh host, and checks gold, relations, party size and the module's static fields at
 * the end. Three helpers do the shared steps: one sets a gang leader's relation before opening
 * Vetera's crime menu, one kills every agent on a team hostile to the player, and one fights a map
 * party through to the end of its encounter. The insurance scam has its own starter because two
 * tests begin from it. Fields such as _crimeValue, _robcastle and _extovillage are read after a
 * job to confirm it was cleared, since the module keeps that state in statics.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class SchemeMenuTests
    {
        // The relation the job asks of Rufio, then the crime menu.
        private static void OpenVeteraCrimeMenu(Host host, int relation)
        {
            // The amount is what the job asks of Rufio. Tests then compare his relation after the
            // job, for example 18 here and 22 when the insurance scam ends.
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_vetera_rufio"), relation);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
        }

        private static void KillEnemies(Host host)
        {
            // Agents with no team are skipped. The hostile ones are copied to a list first, so the
            // loop is not walking the mission's agent collection while the kill commands run.
            foreach (Agent enemy in Mission.Current.Agents.Where(a => a.Team != null && a.Team.IsEnemyOf(Mission.Current.PlayerTeam)).ToList())
            {
                host.Execute("kill " + enemy.Index);
            }
        }

        // Meets the party on the map, beats it and leaves the encounter, whose text is returned.
        private static string AttackOnTheMap(Host host, MobileParty party)
        {
            // The first "leave" closes the meeting's opening screen before the attack is picked.
            Run(host, "meet " + party.StringId, "leave", "pick attack");
            KillEnemies(host);
            host.Execute("leavemission");
            // The text of this final "leave" carries the job's outcome message, which the callers
            // check.
            return host.Execute("leave");
        }

        private static Host TakeTheInsuranceScam()
        {
            Host host = Host.Start();
            OpenVeteraCrimeMenu(host, 18);
            // Relation 18 with Rufio and two yes answers take the scam. Both insurance tests start
            // from here, with _crimeValue[91] at 2.
            Run(host, "pick town_visitinsu", "answer yes", "answer yes");
            return host;
        }

        [Fact]
        public void RobberyContactLeadsToTheLordsHallWhereTheGuardsAreBeatenAndTheChestLooted()
        {
            Host host = Host.Start();
            // The player's first weapon is kept so the end of the test can show the guard disguise
            // handed the original gear back.
            ItemObject weapon = Hero.MainHero.BattleEquipment.GetEquipmentFromSlot(EquipmentIndex.Weapon0).Item;
            OpenVeteraCrimeMenu(host, 14);
            Assert.Contains("has a friend in Ostrel", host.Execute("pick town_visitrob"));
            host.Execute("answer yes");
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitsubfourb");
            host.Execute("pick town_backstreet");
            host.Execute("pick rob_disguise");
            host.Execute("answer yes");
            host.Execute("answer no");
            host.Execute("seed 1");
            Assert.Contains("[town_robattack]", host.Execute("wait 5"));

            Assert.Contains("Mission started: vlandia_lords_hall at lordshall, 3 agents", host.Execute("pick 1"));
            KillEnemies(host);
            Assert.Contains("[castle_robsuccess]", host.Execute("leavemission"));
            int gold = Hero.MainHero.Gold;
            host.Execute("pick 1");
            host.Execute("answer no");
            // Prosperity is cast to int before dividing by 10, so the payout is 4100 plus a tenth
            // of it rounded down.
            Assert.Equal(gold + 4100 + (int)Settlement.Find("town_ostrel").Town.Prosperity / 10, Hero.MainHero.Gold);
            // A finished robbery leaves no target castle behind.
            Assert.Null(FourberieBehavior._robcastle);
            Assert.Same(weapon, Hero.MainHero.BattleEquipment.GetEquipmentFromSlot(EquipmentIndex.Weapon0).Item);
        }

        // Ostrel is at war with the player's kingdom: the player is let in at the gates.
        [Fact]
        public void GrandHeistAmbushIsFoughtInTheTownCentreAndPaysTheEstimatedGain()
        {
            Host host = Host.Start();
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_ostrel_grimald"), 22);
            Run(host, "enter town_ostrel", "pick town_visitsubfourb", "pick town_visitfourberie");
            // The menu quotes 15000 as an estimate, while the payout checked below comes from the
            // town's own numbers.
            Assert.Contains("estimated a possible gain of 15000 denars", host.Execute("pick town_visitcarambush"));
            host.Execute("answer yes");
            host.Execute("answer no");
            Assert.Contains("[town_carambushattack]", host.Execute("wait 1"));
            host.Execute("pick 1");

            Assert.Contains("What do we have here?", host.Execute("choose"));
            host.Execute("say 1");
            KillEnemies(host);
            Assert.Contains("[town_carambushsuccess]", host.Execute("leavemission"));
            // The main party has 24 men after the ambush fight.
            Assert.Equal(24, MobileParty.MainParty.MemberRoster.TotalManCount);
            Town ostrel = Settlement.Find("town_ostrel").Town;
            // The gain is the larger of two figures. With security 50 the second is 16000 - 350 =
            // 15650, and that wins unless prosperity is above 14650.
            int gain = System.Math.Max(1000 + (int)ostrel.Prosperity, 16000 - (int)ostrel.Security * 7);
            int gold = Hero.MainHero.Gold;
            host.Execute("pick 1");
            Assert.Equal(gold + gain, Hero.MainHero.Gold);
            // Grimald's relation goes from the 22 set at the start to 29.
            Assert.Equal(29f, Find("gl_ostrel_grimald").GetRelationWithPlayer());
            Assert.Contains("You leave Ostrel.", host.Execute("leave"));
            // Key 110 is removed once the heist pays out.
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(110));
        }

        [Fact]
        public void InsuranceScamCaravanIsRaidedOnTheRoadAndTheBanditsCutDown()
        {
            Host host = TakeTheInsuranceScam();
            Assert.Equal(2, FourberieBehavior._crimeValue[91]);

            // A 24-hour wait brings the raid. By then the caravan party is no longer active, and
            // only the bandits are left to fight.
            Assert.Contains("Go now and cut down the remaining bandits", host.Execute("wait 24"));
            Assert.False(FourberieBehavior._insucaraF.IsActive);
            host.Execute("answer yes");
            Assert.Contains("Insurance scam completed!", AttackOnTheMap(host, FourberieBehavior._insubandF));
            // Completion removes key 91, takes the bandit party off the map, and raises Rufio from
            // 18 to 22.
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(91));
            Assert.False(FourberieBehavior._insubandF.IsActive);
            Assert.Equal(22f, Find("gl_vetera_rufio").GetRelationWithPlayer());
        }

        [Fact]
        public void InsuranceBanditsBeatenBeforeTheRaidLeaveTheCaravanToDestroy()
        {
            Host host = TakeTheInsuranceScam();
            // Beating the bandits first reverses the order: the caravan is still active and
            // becomes the second map fight.
            Assert.Contains("Now destroy the caravan", AttackOnTheMap(host, FourberieBehavior._insubandF));
            host.Execute("answer yes");

            Assert.Contains("Insurance scam completed!", AttackOnTheMap(host, FourberieBehavior._insucaraF));
        }

        [Fact]
        public void GangTrialDuelWonAtNightLetsThePlayerTakeOverTheTown()
        {
            Host host = Host.Start();
            OpenVeteraCrimeMenu(host, 40);
            Assert.Contains("has accepted the duel", host.Execute("pick town_visitdomi"));
            host.Execute("answer yes");
            Assert.Contains("[town_domiattack]", host.Execute("wait 1"));
            host.Execute("pick 1");
            host.Execute("select 1");
            // The ticks move the duel forward before the prompt is answered and Rufio is struck.
            host.Execute("tick 0.1 20");
            host.Execute("answer yes");

            // Rufio's agent is found by his hero's CharacterObject, and 300 damage is dealt to it.
            host.Execute("hit " + Mission.Current.Agents.First(a => a.Character == Find("gl_vetera_rufio").CharacterObject).Index + " 300");
            host.Execute("tick 0.1 15");
            // The Tab key in the mission brings up the trial result.
            Assert.Contains("Trial passed!", host.Execute("mkeys Tab"));
            Assert.Contains("proposed that you become partners", host.Execute("answer yes"));
            host.Execute("answer no");
            // Winning adds Vetera to the territories and clears the duel's key 92.
            Assert.Contains("town_vetera", FourberieBehavior._territoryList);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(92));
        }

        [Fact]
        public void RebellionPlotSucceedsAndTheRiotAgainstTheGuardsIsWon()
        {
            Host host = Host.Start();
            // Roguery 360 makes the plot's roll succeed whatever it draws.
            Hero.MainHero.SetSkillValue(DefaultSkills.Roguery, 360);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_visitplot");
            host.Execute("answer yes");
            // The plot's result shows after a 13-hour wait.
            Assert.Contains("[town_plotsuccess]", host.Execute("wait 13"));
            host.Execute("pick 1");

            Assert.Contains("Mission started: empire_town_center at center", host.Execute("answer yes"));
            KillEnemies(host);
            Assert.Contains("A tough fight", host.Execute("leavemission"));
            // The won riot leaves Vetera at 0 loyalty.
            Assert.Equal(0f, Settlement.Find("town_vetera").Town.Loyalty);
            // 50000 - 44200 = 5800, plus 21 x 217 = 4557, gives an expected 10357 gold.
            Assert.Equal(50000 - 44200 + 21 * 217, Hero.MainHero.Gold);
            // After the riot the player is sent to the menu that asks them to leave town.
            Assert.Equal("town_TimeToLeave", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
            // The riot's gear stays with the riot: the culture's guards and townsmen get theirs back.
            Assert.True(MBObjectManager.Instance.GetObject<CharacterObject>("guard_empire").FirstBattleEquipment.GetEquipmentFromSlot(EquipmentIndex.Weapon1).IsEmpty);
            // These checks show the riot's gear was taken back off the guard and townsman
            // characters once the mission ended.
            Assert.True(MBObjectManager.Instance.GetObject<CharacterObject>("townsman_empire").FirstBattleEquipment.GetEquipmentFromSlot(EquipmentIndex.WeaponItemBeginSlot).IsEmpty);
        }

        [Fact]
        public void LordScandalEvidenceTakenFromTheThroneCostsTheOwnerClanItsInfluence()
        {
            Host host = Host.Start();
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_ostrel_grimald"), 20);
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitsubfourb");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_disgass");
            host.Execute("answer yes");
            host.Execute("walk lordshall");
            host.Execute("answer yes");
            // Ten ticks let the mission settle before the player moves to the throne.
            host.Execute("tick 0.1 10");

            host.Execute("approach throne");
            // One tick near the throne brings up the F prompt, and pressing F takes the evidence.
            Assert.Contains("Hit F to take the evidences", host.Execute("tick"));
            Assert.Contains("Lord scandal", host.Execute("mkeys F"));
            Assert.Contains("[town_scansuccess]", host.Execute("answer yes"));
            int gold = Hero.MainHero.Gold;
            host.Execute("pick 1");
            // The payout is 4300 / 2 = 2150 gold.
            Assert.Equal(gold + 4300 / 2, Hero.MainHero.Gold);
            // The job costs the scandal's clan all its influence, and key 116 is cleared.
            Assert.Equal(0f, Clan.All.First(c => c.StringId == "clan_brec").Influence);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(116));
        }

        [Fact]
        public void ExtortingAVillageNotableByTalkEndsTheJob()
        {
            Host host = Host.Start();
            OpenVeteraCrimeMenu(host, 45);
            Assert.Contains("nearby village of Pratum", host.Execute("pick town_visitexto"));
            host.Execute("answer yes");
            host.Execute("leave");
            host.Execute("enter village_pratum");
            host.Execute("pick exto_attack");
            // The three "say 1" lines go through the dialogue by talk, with no fight. The third
            // one ends the job.
            host.Execute("say 1");
            host.Execute("say 1");

            int gold = Hero.MainHero.Gold;
            Assert.Contains("Notable extortion completed.", host.Execute("say 1"));
            // Only a gain is checked, not an exact sum.
            Assert.True(Hero.MainHero.Gold > gold);
            // Rufio's relation ends at 43 after the 45 set before the job.
            Assert.Equal(43f, Find("gl_vetera_rufio").GetRelationWithPlayer());
            // The extorted headman ends at a relation of 2.
            Assert.Equal(2f, Find("headman_pratum_gaius").GetRelationWithPlayer());
            // A finished extortion leaves no target village.
            Assert.Null(FourberieBehavior._extovillage);
        }

        [Fact]
        public void ExtortionOfUnfriendlyNotablesIsAFightAtNightWithBribedMilitia()
        {
            Host host = Host.Start();
            // The world has no neutral village: peace makes the foreign one neutral.
            MakePeaceAction.Apply(Kingdom.All.First(k => k.StringId == "kingdom_empire"), Kingdom.All.First(k => k.StringId == "kingdom_vlandia"));
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_ostrel_grimald"), 10);
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_ostrel_hugues"), 10);
            // The negative relation makes Hallow's headman unfriendly, so the job turns into a
            // fight instead of a talk.
            ChangeRelationAction.ApplyPlayerRelation(Find("headman_hallow_audric"), -10);
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_visitexto");
            host.Execute("answer yes");
            host.Execute("enter village_hallow");
            host.Execute("pick exto_attack");
            host.Execute("answer yes");
            Assert.Contains("[village_extoattack]", host.Execute("wait 1"));
            host.Execute("pick 1");

            Assert.Contains("Mission started: vlandia_village", host.Execute("choose"));
            KillEnemies(host);
            Assert.Contains("[village_extosuccess]", host.Execute("leavemission"));
            // Key 93 is 9 after the fight, before the success option is picked.
            Assert.Equal(9, FourberieBehavior._crimeValue[93]);
            Assert.Contains("Notable extortion completed.", host.Execute("pick 1"));
            // As after the heist ambush, the main party has 24 men.
            Assert.Equal(24, MobileParty.MainParty.MemberRoster.TotalManCount);
        }
    }
}
