/*
 * Tests the player's escapes from captivity. A helper has him surrender to a Vlandian lord and
 * start the camp breakout, which one test follows to freedom and another to being knocked out. The
 * third test robs a townsman, is taken by Vetera and breaks out of its prison. Each test checks
 * that the mission closed, the captivity state and the behaviour's crime values.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;
using static Fourberie.Tests.Play;

namespace Fourberie.Tests
{
    public class EscapeTests
    {
        /// <summary>
        /// Looked up on each use so the checks see the party's current prison roster.
        /// </summary>
        private static MobileParty Captor => MobileParty.All.First(p => p.StringId == "party_lord_vlandia_2");

        // At midnight the player gives up to the hostile lord's party and breaks free: the camp
        // holds the captor's troops, guards and resting men.
        private static Host BreakFreeFromTheLordsParty()
        {
            Host host = Host.Start();
            Run(host, "meet party_lord_vlandia_2", "leave", "pick surrender", "pick fourb_escape_party", "tick", "answer yes");
            return host;
        }

        [Fact]
        public void SlippingAwayFromTheCaptorsCampFreesThePlayer()
        {
            Host host = BreakFreeFromTheLordsParty();
            Assert.Equal("fo_escapecamp", CampaignMission.Current.Location.StringId);
            // In the camp the player carries a pugio in the first weapon slot; once out, his sword
            // is back.
            Assert.Equal("pugio", Hero.MainHero.BattleEquipment.GetEquipmentFromSlot(EquipmentIndex.Weapon0).Item.StringId);
            Assert.Contains(Mission.Current.Agents, a => a.IsEnemyOf(Agent.Main));
            int roguery = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);

            // Behind the last resting soldier, far from the start and unseen, the player is out.
            Run(host, "approach " + Mission.Current.Agents.Last().Index + " behind", "tick");

            Assert.Null(Mission.Current);
            Assert.False(PlayerCaptivity.IsCaptive);
            Assert.False(Captor.PrisonRoster.Contains(Hero.MainHero.CharacterObject));
            Assert.Equal("empire_sword_1_t2", Hero.MainHero.BattleEquipment.GetEquipmentFromSlot(EquipmentIndex.Weapon0).Item.StringId);
            // Getting out adds at least 70 roguery and clears key 400.
            Assert.True(Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) >= roguery + 70);
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(400));
        }

        [Fact]
        public void KnockedOutInTheCampThePlayerIsTakenBackAndMustWait()
        {
            Host host = BreakFreeFromTheLordsParty();
            Agent guard = Mission.Current.Agents.First(a => a.IsEnemyOf(Agent.Main));

            // The guard deals 200 to agent 0, the player, which knocks him out and ends the
            // mission.
            Run(host, "hit 0 200 " + guard.Index, "tick 1 3");

            Assert.Null(Mission.Current);
            Assert.Equal(Captor.Party, PlayerCaptivity.CaptorParty);
            // Being caught leaves key 403 at 3, and the escape option then answers that it is too
            // early.
            Assert.Equal(3, FourberieBehavior._crimeValue[403]);
            Assert.Contains("Too early to try", host.Execute("pick fourb_escape_party"));
        }

        [Fact]
        public void BreakingOutOfTheTownPrisonTakesTheKeysFromAGuard()
        {
            // Knocked out robbing a townsman at night, the player is taken prisoner by the town.
            Host host = Host.Start();
            Run(host, "enter town_vetera", "walk center");
            int townsman = AgentOf("townsman_empire");
            // After the robbery dialogue a 200 blow from the townsman knocks the player out, and
            // the town takes him prisoner.
            Run(host, "talk " + townsman, "say town_or_village_robplay1", "say town_or_village_robplay2", "hit 0 200 " + townsman, "tick 1 3", "pick continue");
            Assert.Equal(Settlement.Find("town_vetera").Party, PlayerCaptivity.CaptorParty);

            Run(host, "pick fourb_escape_set", "tick");
            Assert.Equal("prison", CampaignMission.Current.Location.StringId);
            Assert.Contains("recover the prison keys", host.Execute("leavemission"));
            // The guards are copied to a list first, so the loop does not enumerate the mission's
            // agents while kills change them.
            foreach (Agent guard in Mission.Current.Agents.Where(a => a.Character.StringId == "prison_guard_empire").ToList())
            {
                Run(host, "kill " + guard.Index);
            }
            Assert.True(FourberieBehavior._crimeValue.ContainsKey(404));
            // With the keys taken, walking out ends the mission in the prison-break success menu.
            Run(host, "walk center");

            Assert.Null(Mission.Current);
            Assert.False(PlayerCaptivity.IsCaptive);
            Assert.Equal("fb_prison_break_success", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }
    }
}
