using System.Linq;
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using Xunit;

namespace Fourberie.Tests
{
    public class ModelTests
    {
        [Fact]
        public void ADayMovesThePlayersGoldByTheClanFinanceModelAndCrimeByFModelCrime()
        {
            Host host = Host.Start();
            // Vetera held as a territory through its gang leader Rufio (what the territory job leaves).
            FourberieBehavior._territoryList.Add("town_vetera");
            FourberieBehavior._assignedGl["town_vetera"] = "gl_vetera_rufio";
            int gold = Hero.MainHero.Gold;
            int wrapped = (int)new DefaultClanFinanceModel().CalculateClanGoldChange(Clan.PlayerClan).ResultNumber;

            string status = host.Execute("waitdays 1") + host.Execute("status");

            // Territory income: prosperity 5200 / 60 = 86 a unit, two flat units plus Rufio's three holdings.
            Assert.Equal(gold + wrapped + 430, Hero.MainHero.Gold);
            // The territory adds 0.5 a day to the rating with the realm that owns the town.
            Assert.Contains("kingdom_empire 0.5, kingdom_vlandia 0.", status);
        }

        [Fact]
        public void AFistToTheHeadInATavernFistFightDoesTheHandToHandBonusAndKnocksDown()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            host.Execute("walk tavern");
            host.Execute("talk townsman_empire");
            host.Execute("say town_or_village_fistplay1");
            host.Execute("say town_or_village_fistplay3");
            Agent townsman = Mission.Current.Agents.First(a => a.Character.StringId == "townsman_empire");

            string text = host.Execute("hit " + townsman.Index + " 10 head");

            // 10 x 3.5, plus a tenth of the player's 40 Athletics for a head hit.
            Assert.Contains("hits Imperial Townsman for 39, knocked down", text);
        }

        [Fact]
        public void ThePlayerFallingToACutInABanditryMissionSurvivesKnockedOut()
        {
            Host host = Host.Start();
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            FourberieBehavior._isBanditryMission = true;

            host.Execute("hit 0 500 cut");

            Assert.Equal(AgentState.Unconscious, Mission.Current.FindAgentWithIndex(0).State);
        }
    }
}
