/*
 * Drives the sabotage menus with the Launcher Host's text commands and checks the campaign state
 * each sabotage changes. The saboteur tests put 20 tier-1 saboteurs into FourberieBehavior's
 * static agents party and raise Roguery. They then pick a sabotage from a camp menu, confirm it,
 * wait the hours it announced and read settlement values. The raider test only sets bandit
 * support. FourberieBehavior's static fields are shared state, so each test sets what it relies on
 * after Host.Start.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class SabotageTests
    {
        /// <summary>
        /// Looked up on each read, so it gives the settlement of whichever campaign the current
        /// host started.
        /// </summary>
        private static Settlement Ostrel => Settlement.Find("town_ostrel");

        /// <summary>
        /// Counts the saboteur troop in the static agents party on each read, so it must be read
        /// after StartWithSaboteurs has replaced that party.
        /// </summary>
        private static int Saboteurs => FourberieBehavior._agentsParty.MemberRoster.GetTroopCount(MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1"));

        // Trained saboteurs take days of the enterprise's training: the party is made as the
        // enterprise screen makes it. Roguery 325 makes every sabotage roll succeed.
        private static Host StartWithSaboteurs()
        {
            Host host = Host.Start();
            // Created after Host.Start, so it replaces whatever the start left in the static
            // field.
            FourberieBehavior._agentsParty = FourberieBehavior.CreateVirtualParty("fb_saboteurs_party", new TextObject("Saboteurs"));
            FourberieBehavior._agentsParty.MemberRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1"), 20);
            Hero.MainHero.SetSkillValue(DefaultSkills.Roguery, 325);
            return host;
        }

        [Fact]
        public void FoodstockSabotageFromTheCampOutsideEmptiesTheTownsStocks()
        {
            Host host = StartWithSaboteurs();
            Assert.Contains("Sabotage tactics  [town_visitcamp]", host.Execute("enter town_ostrel"));
            Assert.Contains("Foodstock sabotage  [castle_foodsabotage] - Needs 4 saboteur(s) and 10.0 hour(s) against Ostrel.", host.Execute("pick town_visitcamp"));
            Assert.Contains("you have 20", host.Execute("pick castle_foodsabotage"));
            host.Execute("answer yes");
            // 20 minus the 4 the menu asked for leaves 16, so the saboteurs leave the party as
            // soon as the order is confirmed, not when it finishes.
            Assert.Equal(16, Saboteurs);

            // Waits exactly the 10.0 hours the menu announced.
            Assert.Contains("[castle_sabotagesuccess]", host.Execute("wait 10"));
            Assert.Equal(0f, Ostrel.Town.FoodStocks);
            // After success the option stays listed but disabled, with the reason shown after it.
            Assert.Contains("Foodstock sabotage  [castle_foodsabotage] (disabled) - The food stocks of Ostrel are already empty.", host.Execute("pick castle_fb_back"));
        }

        [Fact]
        public void SappingAWallAndPoisoningTheWaterFromAVillageWorkOnItsTown()
        {
            Host host = StartWithSaboteurs();
            host.Execute("enter village_hallow");
            host.Execute("pick village_visitcamp");
            Assert.Contains("you have 20", host.Execute("pick castle_sapwall"));
            host.Execute("answer yes");
            Assert.Contains("[castle_sabotagesuccess]", host.Execute("wait 24"));
            // Sapping leaves the first wall section whole and brings the second to zero hit
            // points.
            Assert.Equal(new[] { 1f, 0f }, Ostrel.SettlementWallSectionHitPointsRatioList);

            host.Execute("pick castle_fb_back");
            // Picks the third option by position; it is the water poisoning checked further down.
            host.Execute("pick 3");
            host.Execute("answer yes");
            float militia = Ostrel.Militia;
            float prosperity = Ostrel.Town.Prosperity;
            Assert.Contains("[castle_sabotagesuccess]", host.Execute("wait 16"));
            // Militia falls by 30% and prosperity by 20%: a militia of 100 would become 70.
            Assert.Equal(militia * 0.7f, Ostrel.Militia);
            Assert.Equal(prosperity * 0.8f, Ostrel.Town.Prosperity);
            // The two sabotages together used 13 of the 20 saboteurs.
            Assert.Equal(7, Saboteurs);
            // The water poisoning then has a 7.0-day wait before it can be chosen again.
            Assert.Contains("Poison the water  [castle_poiswater] (disabled) - You must wait 7.0 day(s).", host.Execute("pick castle_fb_back"));
        }

        [Fact]
        public void SendingRaidersNeedsAStrongBanditFactionNearby()
        {
            // No saboteurs are added here; this option depends only on bandit strength.
            Host host = Host.Start();
            host.Execute("enter village_hallow");
            Assert.Contains("Send raiders  [castle_poiswater] - A nearby bandit faction with a strength above 850 can raid this village.", host.Execute("pick village_visitcamp"));
            Assert.Contains("Bandits are too weak.", host.Execute("pick 4"));
            host.Execute("answer yes");

            // Raised by supporting their hideout over time.
            FourberieBehavior._supportedBandits["forest_bandits"] = 1000;
            // At 1000, above the 850 the tooltip names, the raid is launched and the menu closes
            // onto the map.
            Assert.Contains("(No menu: you are on the map.)", host.Execute("pick 4"));
            // The raiding party is the last one added to MobileParty.All.
            MobileParty raiders = MobileParty.All.Last();
            Assert.Equal("forest_bandits", raiders.ActualClan.StringId);
            Assert.Equal(Settlement.Find("village_hallow"), raiders.TargetSettlement);
            Assert.Equal(10f, Settlement.Find("village_hallow").Militia);
            // Launching took 850 from the faction's support: 1000 − 850 = 150.
            Assert.Equal(150, FourberieBehavior._supportedBandits["forest_bandits"]);

            // Held back for two days, the raiders then beat the militia and loot the village.
            host.Execute("wait 50");
            Assert.Contains("It has been looted.", host.Execute("enter village_hallow"));
            Assert.Contains("Send raiders  [castle_poiswater] (disabled) - This village has already been raided.", host.Execute("pick village_visitcamp"));
        }
    }
}
