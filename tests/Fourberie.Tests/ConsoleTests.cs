/*
 * Runs the mod's console commands through the host: the command list, dumps of crime values,
 * nearby settlements and scene positions, an abort that clears scheme keys, and the insurance
 * scam's delete, which must remove the parties the scam spawned.
 */
using Launcher;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.ObjectSystem;
using Xunit;

namespace Fourberie.Tests
{
    public class ConsoleTests
    {
        [Fact]
        public void ConsoleCommandsRunFromTheLauncher()
        {
            Host host = Host.Start();
            // Two keys are seeded so the dump has entries to print and the abort has some to
            // remove.
            FourberieBehavior._crimeValue[71] = 1;
            FourberieBehavior._crimeValue[810] = 2;

            Assert.Contains("fourberie.delete_insuscam, fourberie.dir_crimeValue, fourberie.dir_nearbyset, fourberie.dir_ScenePosition, fourberie.dir_schemeAbort", host.Execute("console"));
            Assert.Contains("Key: 71 - Value: 1", host.Execute("console fourberie.dir_crimeValue"));
            Assert.Contains("* Vetera = ", host.Execute("console fourberie.dir_nearbyset"));
            host.Execute("console fourberie.dir_schemeAbort");
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(71) || FourberieBehavior._crimeValue.ContainsKey(810));
            // Positions are listed only inside a scene: none on the map, some once the player
            // walks into the town centre.
            Assert.DoesNotContain("* (", host.Execute("console fourberie.dir_ScenePosition"));
            host.Execute("enter town_vetera");
            host.Execute("walk center");
            Assert.Contains("* (", host.Execute("console fourberie.dir_ScenePosition"));
        }

        [Fact]
        public void DeleteInsuScamDestroysTheScamsParties()
        {
            Host host = Host.Start();
            ChangeRelationAction.ApplyPlayerRelation(MBObjectManager.Instance.GetObject<Hero>("gl_vetera_rufio"), 20);
            host.Execute("enter town_vetera");
            host.Execute("pick town_visitfourberie");
            host.Execute("pick town_visitinsu");
            host.Execute("answer yes");
            // Held in locals so the parties can still be checked after the delete has run.
            MobileParty caravan = FourberieBehavior._insucaraF;
            MobileParty bandits = FourberieBehavior._insubandF;
            Assert.True(caravan.IsActive && bandits.IsActive && FourberieBehavior._crimeValue.ContainsKey(91));

            Assert.Contains("Insurance Scam delete: success", host.Execute("console fourberie.delete_insuscam"));

            Assert.False(caravan.IsActive || bandits.IsActive);
            Assert.DoesNotContain(caravan, MobileParty.All);
            // The delete also removes key 91 and the scam's merchant entry.
            Assert.False(FourberieBehavior._crimeValue.ContainsKey(91) || FourberieBehavior._stringHeroDico.ContainsKey("insuScamMerchant"));
        }
    }
}
