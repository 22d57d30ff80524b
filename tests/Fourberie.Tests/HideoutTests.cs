/*
 * Drives the module's hideout menus through the Launcher host's text commands and checks the
 * campaign state they leave behind. Each test starts a fresh host and sets up bandit support,
 * either through FourbBanditBehavior.BanditsDiploLogic or through the boss's dialogue. It then
 * enters hideout_looters and asserts on menu ids, option text and the static dictionaries of
 * FourberieBehavior. The two helper properties read live game objects, so they only work after
 * Host.Start has loaded the campaign.
 */
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class HideoutTests
    {
        /// <summary>
        /// Looks the clan up on every read, so it always comes from the campaign the current host
        /// started.
        /// </summary>
        private static Clan Looters => MBObjectManager.Instance.GetObject<Clan>("looters");

        /// <summary>
        /// Reads the stored relation with the looters; the dictionary indexer throws
        /// KeyNotFoundException if nothing has written that key yet.
        /// </summary>
        private static int Relation => FourberieBehavior._stringIntDico["looters"];

        // Support won earlier (donations, a joined party) makes the looters neutral: their hideout
        // opens on the module's menu, whose connection list lets the player turn on them.
        [Fact]
        public void NeutralHideoutOpensOnItsFrontMenuUntilThePlayerBetraysItsBandits()
        {
            Host host = Host.Start();
            FourbBanditBehavior.BanditsDiploLogic("looters", "Looters", 0, false, 10, true, false);

            Assert.Contains("[hideout_fourberie]", host.Execute("enter hideout_looters"));
            // The war declaration is option 12 of the connection list, and the next step selects
            // it by that number, so reordering the list changes what is picked.
            Assert.Contains("12. <img src=\"SPGeneral\\MapOverlay\\Encounter\\WarIcon\" extend=\"4\">Declare war", host.Execute("pick hide_visitconnect"));
            string betrayed = host.Execute("select 12");

            // Betrayal leaves the relation at -10 and the clan at war; the hideout then opens on
            // hideout_place with the module's entry disabled.
            Assert.Equal(-10, Relation);
            Assert.True(Looters.IsAtWarWith(Hero.MainHero.MapFaction));
            Assert.Contains("[hideout_place]", betrayed);
            Assert.Contains("[hide_visitfourberie] (disabled) - You are considered a true enemy of Looters.", betrayed);
        }

        // A ruler buys a truce in the boss's tent; breaking it throws him out of the hideout.
        [Fact]
        public void RulersTruceOpensTheHideoutUntilItIsBroken()
        {
            Host host = Host.Start();
            // Making the player's clan the ruler of its kingdom sets up the boss's truce; the two
            // say commands pick the player's lines that buy it.
            Clan.PlayerClan.Kingdom.RulingClan = Clan.PlayerClan;
            host.Execute("enter hideout_looters");
            host.Execute("pick hide_outsideconnect");
            Assert.Contains("Looter Chief: \"Good day to you, Marco Corvo!", host.Execute("select 1"));
            host.Execute("say safe_player_FRec1");
            host.Execute("say safe_player_FRec2");
            host.Execute("leave");

            Assert.Contains("[hideout_fourberie]", host.Execute("enter hideout_looters"));
            host.Execute("pick hide_visitconnect");
            // Option 1 breaks the truce: the FoTrucelooters key is removed, war follows, and the
            // party ends on the map outside any settlement.
            Assert.Contains("(No menu: you are on the map.)", host.Execute("select 1"));
            Assert.False(FourberieBehavior._stringIntDico.ContainsKey("FoTrucelooters"));
            Assert.True(Looters.IsAtWarWith(Hero.MainHero.MapFaction));
            Assert.Null(MobileParty.MainParty.CurrentSettlement);
        }

        [Fact]
        public void HideoutServicesRecruitTakeDonationsHealTradeAndHide()
        {
            Host host = Host.Start();
            // A support of 2000 is the starting figure the donation total below is checked
            // against.
            FourbBanditBehavior.BanditsDiploLogic("looters", "Looters", 2000, false, 10, true, false);
            MobileParty.MainParty.PrisonRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("vlandia_recruit"), 6);
            Hero.MainHero.HitPoints = 50;
            host.Execute("enter hideout_looters");

            host.Execute("pick hideout_visitfourberie");
            host.Execute("select 2");
            // Recruiting five men at arms leaves the hideout_looters entry at 95.
            host.Execute("move looter_man_at_arms_1 5 right");
            host.Execute("done");
            Assert.Equal(5, MobileParty.MainParty.MemberRoster.GetTroopCount(MBObjectManager.Instance.GetObject<CharacterObject>("looter_man_at_arms_1")));
            Assert.Equal(95, FourberieBehavior._stringIntDico["hideout_looters"]);

            host.Execute("pick town_givepriso");
            host.Execute("move vlandia_recruit 6 left prisoners");
            host.Execute("done");
            // Six prisoners are offered but three stay in the roster, and support ends at 2000 -
            // 25 + 24 = 1999.
            Assert.Equal(2000 - 25 + 24, FourberieBehavior._supportedBandits["looters"]);
            Assert.Equal(3, MobileParty.MainParty.PrisonRoster.TotalManCount);

            host.Execute("pick hid_visitwound");
            // Treating wounds at the hideout takes the hero from 50 to 59 hit points.
            Assert.Equal(59, Hero.MainHero.HitPoints);
            Assert.Contains("Inventory: left 'Looters' Den', trading", host.Execute("pick hide_fourberie_trade"));
            host.Execute("done");
            Assert.True(Settlement.CurrentSettlement.ItemRoster.Count > 0);

            // Waiting hides the main party, and wait_leave makes it visible again and goes back to
            // the front menu.
            host.Execute("pick hideout_wait");
            host.Execute("wait 5");
            Assert.False(MobileParty.MainParty.IsVisible);
            Assert.Contains("[hideout_fourberie]", host.Execute("pick wait_leave"));
            Assert.True(MobileParty.MainParty.IsVisible);
        }
    }
}
