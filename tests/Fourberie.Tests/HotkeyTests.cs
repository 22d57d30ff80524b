/*
 * Exercises the module's campaign-map shortcuts through the host's keys command: the base menu,
 * the horde and tactics menus, and the data reset. Each test asserts on the text the host returns
 * and then on FourberieBehavior's static fields. The reset test shows what those fields hold until
 * they are cleared. The first test swaps the global Settings.Instance for a temporary config and
 * restores the shipped one in finally, so later tests get the default B binding even if an
 * assertion fails.
 */
using System.IO;
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.Library;
using Xunit;

namespace Fourberie.Tests
{
    public class HotkeyTests
    {
        // The player's own settings may name any key: here N opens the base menu.
        [Fact]
        public void BaseMenuHotkeyRefusesBelowTierTwoThenTogglesTheSchemeRoom()
        {
            // The shipped config is both the source of the temporary copy and the file restored
            // afterwards.
            string shipped = Path.Combine(BasePath.Name, "Modules", "Fourberie", "FourberieConfig.xml");
            string config = Path.GetTempFileName();
            // Only the base-menu key changes, from B to N; every other setting stays as shipped.
            File.WriteAllText(config, File.ReadAllText(shipped).Replace("<BaseMenuButton>B<", "<BaseMenuButton>N<"));
            Settings.Instance = SettingsLoader.LoadSettings(config);
            try
            {
                Host host = Host.Start();
                Clan.PlayerClan.Tier = 1;
                // At tier 1 the key shows a refusal prompt, which is answered before the tier is
                // raised.
                Assert.Contains("You must be a tier 2 clan or higher", host.Execute("keys LeftControl+N"));
                host.Execute("answer yes");
                Clan.PlayerClan.Tier = 2;

                Assert.Contains("Screen shows: SchemeRoom", host.Execute("keys LeftControl+N"));
                // Opening the scheme room leaves 2 under key 500 of _crimeValue.
                Assert.Equal(2, FourberieBehavior._crimeValue[500]);
                // A second press closes the screen and nulls the layer field, so the same key
                // toggles.
                Assert.Contains("(No movie is shown.)", host.Execute("keys LeftControl+N"));
                Assert.Null(FourberieBehavior.layer);
            }
            finally
            {
                Settings.Instance = SettingsLoader.LoadSettings(shipped);
                File.Delete(config);
            }
        }

        [Fact]
        public void HordeMenuCallsNearbyBanditsClaimsTheirPrisonersManagesOneAndReleasesThem()
        {
            Host host = Host.Start();
            // Support of 1000 for the forest bandits; calling a follower takes 90 of it, leaving
            // 910.
            FourbBanditBehavior.BanditsDiploLogic("forest_bandits", "Forest Bandits", 1000, false, 10, true, false);
            MobileParty bandits = MobileParty.All.First(p => p.StringId == "forest_bandits_2");
            // Entering and leaving the forest hideout puts the party next to it, where the horde
            // menu finds forest_bandits_2.
            host.Execute("enter hideout_forest");
            host.Execute("leave");
            host.Execute("keys LeftControl+H");
            host.Execute("select 2");

            Assert.Contains("A Forest Bandits party is following you with 9 men.", host.Execute("select 1"));
            Assert.Equal(new[] { bandits }, FourberieBehavior._banditsFollowers);
            Assert.Equal(910, FourberieBehavior._supportedBandits["forest_bandits"]);
            // Option 3 shows the follower's prisoner count; claiming moves both, so the player's
            // prison roster goes from 3 to 5.
            Assert.Contains("3. Claim all the prisoners: 2", host.Execute("keys LeftControl+H"));
            Assert.Contains("Added 2 prisoners.", host.Execute("select 3"));
            Assert.Equal(0, bandits.PrisonRoster.TotalManCount);
            Assert.Equal(5, MobileParty.MainParty.PrisonRoster.TotalManCount);
            // Option 4 opens an encounter with the follower to manage it; leaving ends it before
            // the menu is opened again.
            Assert.Contains("4. <img", host.Execute("keys LeftControl+H"));
            host.Execute("select 4");
            Assert.Same(bandits, PlayerEncounter.EncounteredMobileParty);
            host.Execute("leave");
            Assert.Contains("5. Release your followers", host.Execute("keys LeftControl+H"));
            host.Execute("select 5");
            Assert.Empty(FourberieBehavior._banditsFollowers);
            // Releasing empties the followers list and gives the party's decisions back to its own
            // AI.
            Assert.False(bandits.Ai.DoNotMakeNewDecisions);
        }

        [Fact]
        public void HordeMenuTrainsSaboteursFromThePartysTroops()
        {
            Host host = Host.Start();
            // Setting key 300 to 3 and packing agents from the base menu is what makes the horde
            // menu offer saboteur training.
            FourberieBehavior._crimeValue[300] = 3;
            host.Execute("keys LeftControl+B");
            host.Execute("click PackAgents");
            host.Execute("keys LeftControl+B");

            Assert.Contains("4. Train some saboteurs - ", host.Execute("keys LeftControl+H"));
            host.Execute("select 4");
            host.Execute("move empire_recruit 2 left");
            host.Execute("done");

            // Training takes two empire_recruit, leaving eight in the main party, and the agents
            // party ends with five men.
            Assert.Equal(5, FourberieBehavior._agentsParty.MemberRoster.TotalManCount);
            Assert.Equal(8, MobileParty.MainParty.MemberRoster.GetTroopRoster().First(e => e.Character.StringId == "empire_recruit").Number);
        }

        [Fact]
        public void TacticsMenuRefusesPlainTerrainAndHidesInTheForest()
        {
            Host host = Host.Start();
            // The starting position is plain terrain, where hiding is refused; next to the forest
            // hideout the offer appears.
            Assert.Contains("Current terrain type (Plain) is not appropriate for hiding", host.Execute("keys LeftControl+T"));
            host.Execute("enter hideout_forest");
            host.Execute("leave");

            Assert.Contains("Do you want to hide here?", host.Execute("keys LeftControl+T"));
            host.Execute("answer yes");

            // Hiding records 1 under key 1100 and makes the party invisible.
            Assert.Equal(1, FourberieBehavior._crimeValue[1100]);
            Assert.False(MobileParty.MainParty.IsVisible);
        }

        [Fact]
        public void TacticsMenuSendsADiversionAtThePursuer()
        {
            Host host = Host.Start();
            MobileParty pursuer = MobileParty.All.First(p => p.StringId == "party_lord_vlandia_2");
            // Leaving Ostrel puts the party in the path of party_lord_vlandia_2, which the tactics
            // menu reports as the pursuer.
            host.Execute("enter town_ostrel");
            host.Execute("leave");

            Assert.Contains("you are spotted and chased by Berenger de Brec's Party", host.Execute("keys LeftControl+T"));
            host.Execute("select 1");
            host.Execute("move empire_recruit 5 left");
            host.Execute("done");

            // The newest party in MobileParty.All is the one the option just created: a bandit
            // party of the five recruits, engaging the pursuer.
            MobileParty diversion = MobileParty.All.Last();
            Assert.True(diversion.IsBandit);
            Assert.Equal(5, diversion.MemberRoster.TotalManCount);
            Assert.Same(pursuer, diversion.TargetParty);
            Assert.True(diversion.IsEngaging);
        }

        [Fact]
        public void RightCtrlKResetsTheModulesDataAfterConfirmation()
        {
            Host host = Host.Start();
            host.Execute("keys LeftControl+B");
            host.Execute("click PackAgents");

            // Right Control with K only asks. The reset happens on yes: it empties _crimeValue and
            // nulls the agents party and the layer.
            Assert.Contains("This command will RESET key data", host.Execute("keys RightControl+K"));
            host.Execute("answer yes");

            Assert.Empty(FourberieBehavior._crimeValue);
            Assert.Null(FourberieBehavior._agentsParty);
            Assert.Null(FourberieBehavior.layer);
        }
    }
}
