/*
 * Exercises Vetera's crime menu and the ways into hostile Ostrel: a bribe, friends inside, and the
 * guard and pilgrim disguises. It then runs the scam in a town and a village. Every test starts
 * from the same gold, so the gold checks are exact: 45700 + 4300 = 50000 and 43070 + 6930 = 50000.
 * The scam outcome is random, so that test checks whichever branch happened.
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
    public class TownCrimeTests
    {
        [Fact]
        public void CrimeMenuShowsItsOptionsWithEnabledStateAndTooltips()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");

            string menu = host.Execute("pick town_visitfourberie");
            Assert.Contains("Choose a fourberie.", menu);
            // The line ending right after the id means this option has no tooltip.
            Assert.Contains("1. Scam  [town_visitscam]\n", menu);
            Assert.Contains("2. Relentless pressure  [town_visitrivarly] - Attack a rival gang leader's territory for a relation increase and denars.", menu);
            Assert.Contains("3. Larceny  [town_visittribute]\n", menu);
            // Both options use the id town_visittribute, so each is matched with its number.
            Assert.Contains("4. Forced tribute  [town_visittribute] (disabled) - You need a relation of 6+ with Rufio.", menu);
            Assert.Contains("Incite a rebellion  [town_visitplot] - Will cost you 44200<img", menu);
            // No disguise is offered in the player's own faction's town.
            Assert.DoesNotContain("town_disgass", menu);
        }

        [Fact]
        public void BribingTheGuardsGetsIntoAHostileTown()
        {
            Host host = Host.Start();
            // Entering a town hostile to the player offers the bribe instead of entry.
            Assert.Contains("Bribe the guards to let you in.  [town_visitsubfourb] - Pay 4300", host.Execute("enter town_ostrel"));

            Assert.Contains("[town] You are in the town.", host.Execute("pick town_visitsubfourb"));
            Assert.Equal(45700, Hero.MainHero.Gold);
            Assert.Equal(1, FourberieBehavior._crimeValue[110]);
            Assert.Contains("Disguise yourself as a guard  [town_disgass] (disabled) - You need a positive relation", host.Execute("pick town_visitfourberie"));
        }

        [Fact]
        public void FriendsInsideLetYouInAndLendAGuardOutfit()
        {
            Host host = Host.Start();
            // A relation of 20 with Ostrel's gang leader replaces the bribe with friends inside,
            // who let the player in for nothing, since only the outfit's 6930 is taken.
            ChangeRelationAction.ApplyPlayerRelation(Find("gl_ostrel_grimald"), 20);
            Assert.Contains("Call some lads to get you in.  [town_visitsubfourb] - You have some friends inside.", host.Execute("enter town_ostrel"));
            host.Execute("pick town_visitsubfourb");
            host.Execute("pick town_visitfourberie");

            Assert.Contains("You can borrow it for 6930", host.Execute("pick town_disgass"));
            // Taking the outfit starts the tavern mission at once.
            Assert.Contains("Mission started: vlandia_tavern at tavern", host.Execute("answer yes"));
            Assert.Equal(43070, Hero.MainHero.Gold);
            Assert.Equal(1, FourberieBehavior._crimeValue[1140]);
            // The hero's civilian body item becomes that of the Vlandian guard.
            Assert.Equal(CharacterObject.All.First(c => c.StringId == "guard_vlandia").FirstCivilianEquipment.GetEquipmentFromSlot(EquipmentIndex.Body).Item, Hero.MainHero.CivilianEquipment.GetEquipmentFromSlot(EquipmentIndex.Body).Item);
        }

        [Fact]
        public void PilgrimDisguiseInANeutralTownOpensItsTavern()
        {
            Host host = Host.Start();
            // The world has no neutral town: peace makes the foreign one neutral.
            MakePeaceAction.Apply(Kingdom.All.First(k => k.StringId == "kingdom_empire"), Kingdom.All.First(k => k.StringId == "kingdom_vlandia"));
            host.Execute("enter town_ostrel");
            host.Execute("pick town_visitfourberie");

            // The pilgrim option's id is town_disgasss, not the guard's town_disgass.
            Assert.Contains("Mission started: vlandia_tavern at tavern", host.Execute("pick town_disgasss"));
            Assert.True(Campaign.Current.IsMainHeroDisguised);
            // The disguised player is left in the town_backstreet menu.
            Assert.Equal("town_backstreet", Campaign.Current.CurrentMenuContext.GameMenu.StringId);
        }

        [Fact]
        public void ScammingATownAndAVillagePaysOrRaisesCrimeAndStartsTheWait()
        {
            Host host = Host.Start();
            // The seed fixes the roll, but both outcomes are still accepted.
            MBRandom.SetSeed(7);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_visitscam");
            int gold = Hero.MainHero.Gold;
            float security = Settlement.Find("town_vetera").Town.Security;
            double start = CampaignTime.Now.ToHours;
            // With Roguery 50 and Charm 30, for example, the gain would be 13 + 52 + 10 + 6 = 81.
            int gain = 13 + 52 + Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) / 5 + Hero.MainHero.GetSkillValue(DefaultSkills.Charm) / 5;

            string result = host.Execute("wait 3");
            if (result.Contains("[town_scamsuccess]"))
            {
                Assert.Equal(gold + gain, Hero.MainHero.Gold);
                Assert.Equal(security - 1f, Settlement.Find("town_vetera").Town.Security);
            }
            else
            {
                Assert.Contains("[town_scamfailed]", result);
                // A failure sets the faction's crime rating to 3.
                Assert.Equal(3f, Settlement.Find("town_vetera").MapFaction.MainHeroCrimeRating);
            }
            // The stored timing is the scam's end, three hours after it began.
            Assert.Equal(start + 3, FourberieBehavior._townScamTiming["town_vetera"].ToHours);
            // The scam then has a 2.0-day wait.
            Assert.Contains("Scam  [town_visitscam] (disabled) - You must wait 2.0 day(s).", host.Execute("pick town_fb_back"));

            host.Execute("pick town_fourberie_back");
            host.Execute("leave");
            host.Execute("enter village_pratum");
            host.Execute("pick town_visitscam");
            int grain = MobileParty.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("grain"));
            // In a village, success adds one grain and failure costs a point of relation with the
            // headman.
            if (host.Execute("wait 3").Contains("[town_scamsuccess]"))
            {
                Assert.Equal(grain + 1, MobileParty.MainParty.ItemRoster.GetItemNumber(MBObjectManager.Instance.GetObject<ItemObject>("grain")));
            }
            else
            {
                Assert.Equal(-1f, Find("headman_pratum_gaius").GetRelationWithPlayer());
            }
            // Going back leads to the village menu, and the village gets its own scam timing.
            Assert.Contains("[village]", host.Execute("pick town_fb_back"));
            Assert.True(FourberieBehavior._townScamTiming.ContainsKey("village_pratum"));
        }
    }
}
