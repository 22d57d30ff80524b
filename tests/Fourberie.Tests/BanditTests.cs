/*
 * Tests the player's dealings with bandit factions. On the map a looter party is talked into
 * taking him in, following him and being managed. In a second test a faction set up directly
 * solves a notable's hideout quest, sends out parties and lets a grudge fade over waited days.
 * Both tests read the behaviour's static dictionaries and follower list between commands.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class BanditTests
    {
        /// <summary>
        /// Looked up anew on every use, so each read sees the party's current roster.
        /// </summary>
        private static MobileParty Looters2 => MobileParty.All.First(p => p.StringId == "looters_2");

        // A notable's quest to clear a hideout, as the game's own quests keep it.
        private sealed class ClearHideoutQuest : QuestBase
        {
            private readonly Settlement _questHideout;

            /// <summary>
            /// Cassia of Vetera gives it, it runs for 20 days and pays 700, the sum the test later
            /// finds added to the player's gold.
            /// </summary>
            public ClearHideoutQuest(Settlement hideout) : base("clear_hideout", MBObjectManager.Instance.GetObject<Hero>("merchant_vetera_cassia"), CampaignTime.DaysFromNow(20f), 700)
            {
                _questHideout = hideout;
            }

            public override TextObject Title => new TextObject("{=AtHjW2lY}Clear the bandits' hideout");
        }

        // Outside any kingdom the player joins the looters; their party then follows him and
        // lets him manage it until he sends it away.
        [Fact]
        public void MapBanditsTakeInThePlayerFollowHimAndAreManaged()
        {
            Host host = Host.Start();
            ChangeKingdomAction.ApplyByLeaveKingdom(Clan.PlayerClan);
            host.Execute("meet looters_2");
            host.Execute("say bandit_player_def");
            Assert.Contains("(No menu: you are on the map.)", host.Execute("say bandit_player_join"));
            // Joining leaves a standing of 10 with the looters and a crime rating of 100 with the
            // Empire.
            Assert.Equal(10, FourberieBehavior._stringIntDico["looters"]);
            Assert.Equal(100f, Kingdom.All.First(k => k.StringId == "kingdom_empire").MainHeroCrimeRating);

            Assert.Contains("The enemy of our enemy is our friend.", host.Execute("meet looters_2"));
            host.Execute("say player_evilPact2");
            Assert.Contains("A Looters party is following you with 9 men.", host.Execute("select 1"));
            Assert.Contains(Looters2, FourberieBehavior._banditsFollowers);

            Assert.Contains("So, what's the plan?", host.Execute("meet looters_2"));
            host.Execute("say player_followers");
            host.Execute("move looter 2 right");
            host.Execute("done");
            // Nine men follow; after 2 are moved to the player's side in the management screen, 7
            // remain.
            Assert.Equal(7, Looters2.MemberRoster.TotalManCount);
            host.Execute("meet looters_2");
            host.Execute("say player_followers1");
            Assert.Empty(FourberieBehavior._banditsFollowers);
        }

        // Neutral bandits solve the hideout quest for the player; strong ones send new parties out
        // of their hideout; a grudge fades week by week.
        [Fact]
        public void BanditEconomyRunsOnTicksAndNeutralitySolvesQuests()
        {
            Host host = Host.Start();
            Settlement hideout = Settlement.Find("hideout_looters");
            // Sets up the looters faction directly through the behaviour rather than through
            // dialogue.
            FourbBanditBehavior.BanditsDiploLogic("looters", "Looters", 7000, false, 10, true, false);
            Campaign.Current.QuestManager.Quests.Add(new ClearHideoutQuest(hideout));
            int gold = Hero.MainHero.Gold;

            // Entering the hideout with the quest active completes it at once: the quest list
            // empties and its 700 is paid.
            Assert.Contains("You solved the problem by leveraging your relationship with the bandit faction, Looters.", host.Execute("enter hideout_looters"));
            Assert.Empty(Campaign.Current.QuestManager.Quests);
            Assert.Equal(gold + 700, Hero.MainHero.Gold);

            host.Execute("leave");
            int parties = MobileParty.AllBanditParties.Count(p => p.HomeSettlement == hideout);
            host.Execute("waitdays 1");
            // One waited day adds exactly two parties tied to the hideout.
            Assert.Equal(parties + 2, MobileParty.AllBanditParties.Count(p => p.HomeSettlement == hideout));

            FourberieBehavior._stringIntDico["forest_bandits"] = -14;
            host.Execute("waitdays 7");
            // Over seven days a grudge of -14 rises to -12.
            Assert.Equal(-12, FourberieBehavior._stringIntDico["forest_bandits"]);
        }
    }
}
