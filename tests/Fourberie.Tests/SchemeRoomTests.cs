/*
 * Tests the castle scheme room. ChooseFoodPoisoning clicks through the screen in order: train a
 * spy, wait, assign the emissary, filter by kingdom and clan, pick the target, then pick the
 * scheme. Each test orders it with SchemeAllBut and lets days pass until the outcome. Every select
 * picks by position in its list, so the results depend on the kingdoms, clans and heroes the start
 * creates.
 */
using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using Xunit;

namespace Fourberie.Tests
{
    public class SchemeRoomTests
    {
        // From the castle's scheme room: a spy is trained, Sela stays in the castle as an emissary
        // (the Empire's network), and food poisoning is chosen against Drusa Aurelia.
        private static Host ChooseFoodPoisoning()
        {
            Host host = Host.Start();
            host.Execute("enter castle_corvo");
            host.Execute("pick castleschemeroom");
            host.Execute("click AgentsList");
            host.Execute("select 1");
            host.Execute("move empire_infantry 1 left");
            host.Execute("done");
            // The 24-hour wait falls between the spy's training and the emissary's assignment.
            host.Execute("wait 24");
            host.Execute("click ButAssign1");
            host.Execute("select 1");
            host.Execute("click KingdomFilter");
            host.Execute("select 1");
            host.Execute("click ClanFilter");
            host.Execute("select 1");
            host.Execute("click Schemhero1");
            host.Execute("select 1");
            host.Execute("click Scheme1Sel");
            host.Execute("select 4");
            return host;
        }

        [Fact]
        public void SchemeIsOrderedGivesItsResultByDayAndCompletingItFreesTheSlot()
        {
            Host host = ChooseFoodPoisoning();
            int gold = Hero.MainHero.Gold;
            // The same button orders the scheme now and, once it is done, completes it.
            host.Execute("click SchemeAllBut");

            Assert.Contains("SchemeStatusStr = <img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\"> In progress for 0 days.", host.Execute("screen"));
            Assert.Equal(1, FourberieBehavior._crimeValue[74]);
            Assert.Equal(0, FourberieBehavior._crimeValue[310]);
            // Ordering takes 5000 gold at once.
            Assert.Equal(gold - 5000, Hero.MainHero.Gold);

            // After three days the result is announced and the button changes to Complete.
            Assert.Contains("Check your scheme results!", host.Execute("waitdays 3"));
            Assert.Contains("SchemAllButStr = Complete", host.Execute("screen"));
            host.Execute("click SchemeAllBut");

            // Completing removes the scheme's crime entry and its victim from _stringHeroDico.
            Assert.Contains("blockSchem1 = True", host.Execute("screen"));
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(74));
            Assert.False(FourberieBehavior._stringHeroDico.ContainsKey("victim7"));
        }

        [Fact]
        public void SucceededFoodPoisoningWoundsTheTargetsParty()
        {
            Host host = ChooseFoodPoisoning();
            // The entries below are changed only after ordering, so the order's own roll cannot
            // overwrite them.
            host.Execute("click SchemeAllBut");
            // The success roll is random: this one succeeds.
            FourberieBehavior._crimeValue.Remove(72);
            FourberieBehavior._crimeValue.Remove(73);
            FourberieBehavior._crimeValue[71] = 5;

            host.Execute("waitdays 3");

            Assert.Contains("Your target's party got poisoned!", host.Execute("screen"));
            // party_lord_empire_2 is the target's party; the poisoning shows as wounded members.
            Assert.True(MobileParty.All.First(p => p.StringId == "party_lord_empire_2").MemberRoster.TotalWounded > 0);
        }
    }
}
