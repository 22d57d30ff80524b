/*
 * Drives one day in Vetera through the launcher host's text commands. The player takes a wound in
 * the town centre, then uses the backstreet menu's three services one after another. Each step
 * checks the hero's gold against a value read just before it, alongside the static behaviour data
 * such as the stash.
 */
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class BackstreetTests
    {
        // The wound is taken in the town centre by day (the first morning), away from night patrols.
        [Fact]
        public void BackstreetRecruitsMinorFactionTroopsRevealsFortuneAndHealsWounds()
        {
            Host host = Host.Start();
            host.Execute("wait 8");
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            // Agent 0 is the player here; the 40 damage leaves a wound for the last step to heal.
            host.Execute("hit 0 40");
            host.Execute("leavemission");
            host.Execute("pick town_backstreet");
            int gold = Hero.MainHero.Gold;

            host.Execute("pick town_recruitable");
            host.Execute("select 1");
            // Five of the minor faction's troops move to the right side, the player's party, each
            // charged the behaviour's recruit cost.
            host.Execute("move minor_faction_empire_tier_1 5 right");
            host.Execute("done");
            CharacterObject minor = MBObjectManager.Instance.GetObject<CharacterObject>("minor_faction_empire_tier_1");
            Assert.Equal(5, MobileParty.MainParty.MemberRoster.GetTroopRoster().Find(e => e.Character == minor).Number);
            Assert.Equal(gold - 5 * FourbRecruitableBehavior._recruitCost, Hero.MainHero.Gold);
            // Recruiting once locks the option for 24 hours.
            Assert.Contains("[town_recruitable] (disabled) - You must wait 24 hour(s).", host.Execute("menu"));

            gold = Hero.MainHero.Gold;
            // One attempt costs 1495 gold and leaves one item in the stash.
            Assert.Contains("1. 1 attempt(s) for 1495", host.Execute("pick town_fortune"));
            Assert.Contains("Inventory: left 'Stash'", host.Execute("select 1"));
            host.Execute("done");
            Assert.Equal(1, FourberieBehavior._stash.Count);
            Assert.Equal(gold - 1495, Hero.MainHero.Gold);

            gold = Hero.MainHero.Gold;
            host.Execute("pick town_visitwound");
            // The visit costs 1052 gold and brings the player above 60 hit points.
            Assert.True(Hero.MainHero.HitPoints > 60);
            Assert.Equal(gold - 1052, Hero.MainHero.Gold);
        }
    }
}
