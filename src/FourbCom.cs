/*
 * Registers developer console commands in the fourberie group that inspect or reset state held in
 * FourberieBehavior's static fields. Each command ignores its argument list and acts at once on
 * the current campaign or mission. It reports details through on-screen messages and returns a
 * short status string to the console. Two commands change state: one destroys the insurance scam
 * parties and clears their records, and the other aborts two schemes by number.
 */
using System.Collections.Generic;
using System.Linq;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using TaleWorlds.Library.CommandLineFunctionality;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FourbCom
    {
        [CommandLineArgumentFunction("delete_insuscam", "fourberie")]
        public static string ResetInsuScam(List<string> strings)
        {
            // Each party is destroyed only if it exists and is still active. The dictionary
            // removals below run regardless, and Remove does nothing when the entry is missing.
            if (FourberieBehavior._insucaraF != null && FourberieBehavior._insucaraF.IsActive)
            {
                DestroyPartyAction.Apply(FourberieBehavior._insucaraF.Party, FourberieBehavior._insucaraF);
            }

            if (FourberieBehavior._insubandF != null && FourberieBehavior._insubandF.IsActive)
            {
                DestroyPartyAction.Apply(FourberieBehavior._insubandF.Party, FourberieBehavior._insubandF);
            }
            FourberieBehavior._crimeValue.Remove(91);
            FourberieBehavior._stringHeroDico.Remove("insuScamMerchant");
            return "Insurance Scam delete: success";
        }
        [CommandLineArgumentFunction("dir_schemeAbort", "fourberie")]
        public static string DirSchemeAbort(List<string> strings)
        {
            // This command makes no check of its own before asking AbortScheme to abort schemes 7
            // and 8 in that order.
            FourberieBehavior.AbortScheme(7);
            FourberieBehavior.AbortScheme(8);
            return "crimvalue dir: success";
        }

        [CommandLineArgumentFunction("dir_nearbyset", "fourberie")]
        public static string DirNearbySet(List<string> strings)
        {
            foreach (var set in Settlement.All)
            {
                // Distance is measured on the map plane from the main party, with 100 as the
                // radius. Each nearby settlement prints two lines so the track distance and the
                // map distance model's figure can be compared.
                if (set.Position2D.Distance(MobileParty.MainParty.Position2D) <= 100)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{VAL} = {VAL2}").SetTextVariable("VAL", set.EncyclopediaLinkWithName.ToString()).SetTextVariable("VAL2", set.GetTrackDistanceToMainAgent()).ToString()));
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{VAL} = {VAL2}").SetTextVariable("VAL", set.EncyclopediaLinkWithName.ToString()).SetTextVariable("VAL2", Campaign.Current.Models.MapDistanceModel.GetDistance(MobileParty.MainParty, set)).ToString()));
                }
            }
            return "Bandit party dir: success";
        }

        [CommandLineArgumentFunction("dir_crimeValue", "fourberie")]
        public static string DirCrimvalue(List<string> strings)
        {
            if (FourberieBehavior._crimeValue.Any())
            {
                // Keys are copied to an array first, and each value is then read by its key.
                // Nothing prints when the dictionary is empty.
                int[] keyArray = FourberieBehavior._crimeValue.Keys.ToArray();
                foreach (var key in keyArray)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("Key: {KEY} - Value: {VAL}").SetTextVariable("KEY", key).SetTextVariable("VAL", FourberieBehavior._crimeValue[key]).ToString()));
                }
            }
            return "crimvalue dir: success";
        }

        [CommandLineArgumentFunction("dir_ScenePosition", "fourberie")]
        public static string DirScenePosition(List<string> strings)
        {
            // Outside a mission, or without a player agent, nothing prints, but the status string
            // is still returned.
            if (Mission.Current != null && Agent.Main != null)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{VAL}").SetTextVariable("VAL", Agent.Main.Position.ToString()).ToString()));
            }
            return "crimvalue dir: success";
        }
    }
}
