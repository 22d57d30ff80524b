/*
 * Builds the people of a fight club in two ways. FourbCreateNPC adds town commoners to a Location
 * as location characters with tavern animations. FourbGetFighter looks up a fighter template by
 * tier and culture. FourbSpawnFighter turns such a character straight into a live agent of the
 * running mission through its MissionAgentHandler. The class keeps no state, so the methods can be
 * called in any order, but spawning needs a current mission.
 */
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using System;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public class FourbFightClubSpawner
    {
        /// <summary>
        /// Each pass builds a new commoner from the culture's template and adds it to the location,
        /// so a count of zero or less adds nobody.
        /// </summary>
        public static void FourbCreateNPC(CultureObject cultureObject,
             bool isWoman,
             LocationCharacter.CharacterRelations relation,
             LocationCharacter.AddBehaviorsDelegate addBehaviorsDelegate,
             string spawnTag,
             int count,
             Location location)
        {
            for (int i = 0; i < count; i++)
            {
                CharacterObject characterObject = cultureObject.Townsman;
                if (isWoman)
                {
                    // The later IsFemale check reads the chosen template, so the action set
                    // follows this choice.
                    characterObject = cultureObject.Townswoman;
                }
                Monster monster = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement_slow");
                // The culture id is lowercased before comparing, so "Aserai" and "aserai" both
                // match; only aserai and khuzait get the aserai tavern action set, and every other
                // culture gets the plain one.
                var actionSet = (cultureObject.StringId.ToLower() == "aserai" || cultureObject.StringId.ToLower() == "khuzait") ?
                                 ActionSetCode.GenerateActionSetNameWithSuffix(monster, characterObject.IsFemale, "_warrior_in_aserai_tavern") :
                                 ActionSetCode.GenerateActionSetNameWithSuffix(monster, characterObject.IsFemale, "_warrior_in_tavern");
                // Age bounds come from the campaign's age model under the "TavernVisitor" key, and
                // a random age within them is set on the agent data.
                Campaign.Current.Models.AgeModel.GetAgeLimitForLocation(characterObject, out var minAge, out var maxAge, "TavernVisitor");
                AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject)).Monster(monster).Age(MBRandom.RandomInt(minAge, maxAge));
                LocationCharacter tvChar = new LocationCharacter(agentData, addBehaviorsDelegate, spawnTag, true, relation, actionSet, true, false, null, false, false, true);
                location.AddCharacter(tvChar);
            }
        }

        /// <summary>
        /// Fighter ids have the form fb_fighter{tier}_{culture}, for example fb_fighter3_sturgia. A
        /// culture without its own fighters falls back to the empire ones.
        /// </summary>
        public static CharacterObject FourbGetFighter(string culture, int tier)
        {
            // For culture "vlandia" and tier 2 the id is "fb_fighter2_vlandia", with
            // "fb_fighter2_empire" as the fallback; if neither object exists the method returns
            // null.
            CharacterObject characterObject = MBObjectManager.Instance.GetObject<CharacterObject>("fb_fighter" + tier + "_" + culture);
            if (characterObject == null)
            {
                characterObject = MBObjectManager.Instance.GetObject<CharacterObject>("fb_fighter" + tier + "_empire");
            }
            return characterObject;
        }

        /// <summary>
        /// Spawns the character at once in the running mission, at the point with the spawn tag.
        /// The relation decides its side, as for any location character.
        /// </summary>
        public static Agent FourbSpawnFighter(CharacterObject characterObject, string spawnTag, LocationCharacter.CharacterRelations relation)
        {
            Monster monster = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");
            // NoHorses keeps the fighter on foot whatever the template carries.
            AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
            LocationCharacter fighter = new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), spawnTag, true, relation, null, false, false, null, false, false, true);
            // Assumes Mission.Current is set and holds a MissionAgentHandler; the spawned agent is
            // returned so the caller can act on it.
            return Mission.Current.GetMissionBehavior<MissionAgentHandler>().SpawnLocationCharacter(fighter);
        }
    }
}
