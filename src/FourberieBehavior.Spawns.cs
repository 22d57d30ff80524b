using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// The assassin hunting the player walks the town centre; FourbMissionController finds
        /// him there by his id and his gang leader occupation.
        /// </summary>
        private static LocationCharacter CreateAssLocationCharacter(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            CharacterObject characterObject = MBObjectManager.Instance.GetObject<CharacterObject>("fb_assassin_tier_1");
            Monster monster = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
            return new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "npc_common", true, relation, ActionSetCode.GenerateActionSetNameWithSuffix(monster, characterObject.IsFemale, "_villain"), true, false, null, false, false, true);
        }

        /// <summary>
        /// Messenger job 3: the gang leader's bodyguard sits in the tavern. He is a character whose
        /// id contains "gangleader_bodyguard", of the town's culture when there is one.
        /// </summary>
        private static void SpawnBodyguardInTavern()
        {
            Settlement settlement = Settlement.CurrentSettlement;
            CharacterObject bodyguard = CharacterObject.All.FirstOrDefault(x => x.StringId.Contains("gangleader_bodyguard") && x.Culture == settlement.Culture);
            if (bodyguard == null)
            {
                bodyguard = CharacterObject.All.FirstOrDefault(x => x.StringId.Contains("gangleader_bodyguard"));
            }
            Monster monster = FaceGen.GetMonsterWithSuffix(bodyguard.Race, "_settlement");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(bodyguard, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
            CampaignMission.Current.Location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "npc_common", true, LocationCharacter.CharacterRelations.Neutral, ActionSetCode.GenerateActionSetNameWithSuffix(monster, bodyguard.IsFemale, "_warrior_in_tavern"), true, false, null, false, false, true));
        }

        /// <summary>
        /// Messenger job 0: a horse trader of the town's culture, or any horse trader, is added to
        /// the town centre.
        /// </summary>
        private static void CreateHorseLocationCharacter(Settlement settlement, LocationCharacter.CharacterRelations relation, Location location)
        {
            CharacterObject horseTrader = CharacterObject.All.FirstOrDefault(x => !x.IsHero && x.Occupation == Occupation.HorseTrader && x.Culture == settlement.Culture);
            if (horseTrader == null)
            {
                horseTrader = CharacterObject.All.FirstOrDefault(x => !x.IsHero && x.Occupation == Occupation.HorseTrader);
            }
            Monster monster = FaceGen.GetMonsterWithSuffix(horseTrader.Race, "_settlement");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(horseTrader, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
            location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "sp_horse_merchant", true, relation, null, true, false, null, false, false, true));
        }
    }
}
