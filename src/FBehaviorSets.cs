/*
 * Sets up navigator behavior groups for campaign mission agents in two profiles. A private helper
 * adds the daily, interrupting and alarmed groups. Each public method calls it first and then
 * fills the daily and alarmed groups it just added. Both profiles fight when alarmed with
 * calm-down disabled, and they differ only in the daily group.
 */
using SandBox.Missions.AgentBehaviors;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FBehaviorSets : BehaviorSets
    {
        /// <summary>
        /// The cast requires the agent to be an Agent carrying a CampaignAgentComponent. This must
        /// run before the GetBehaviorGroup lookups below, since those fetch the groups added here.
        /// </summary>
        private static void AddBehaviorGroups(IAgent agent)
        {
            var agentNavigator = ((Agent)agent).GetComponent<CampaignAgentComponent>().AgentNavigator;
            agentNavigator.AddBehaviorGroup<DailyBehaviorGroup>();
            agentNavigator.AddBehaviorGroup<InterruptingBehaviorGroup>();
            agentNavigator.AddBehaviorGroup<AlarmedBehaviorGroup>();
        }

        public static void FourbAddStandGuardBehaviors(IAgent agent)
        {
            AddBehaviorGroups(agent);
            var agentNavigator = ((Agent)agent).GetComponent<CampaignAgentComponent>().AgentNavigator;
            // The guard profile leaves WalkingBehavior at its defaults and adds StandGuardBehavior
            // beside it in the daily group.
            agentNavigator.GetBehaviorGroup<DailyBehaviorGroup>().AddBehavior<WalkingBehavior>();
            agentNavigator.GetBehaviorGroup<DailyBehaviorGroup>().AddBehavior<StandGuardBehavior>();
            var behaviorGroup = agentNavigator.GetBehaviorGroup<AlarmedBehaviorGroup>();
            behaviorGroup.AddBehavior<FightBehavior>();
            behaviorGroup.DisableCalmDown = true;
        }

        public static void FourbAddFixedCharacterBehaviors(IAgent agent)
        {
            AddBehaviorGroups(agent);
            var agentNavigator = ((Agent)agent).GetComponent<CampaignAgentComponent>().AgentNavigator;
            // The fixed profile keeps the returned WalkingBehavior so it can switch off both
            // indoor and outdoor wandering, and it adds no StandGuardBehavior.
            var behavior = agentNavigator.GetBehaviorGroup<DailyBehaviorGroup>().AddBehavior<WalkingBehavior>();
            behavior.SetIndoorWandering(false);
            behavior.SetOutdoorWandering(false);
            var behaviorGroup = agentNavigator.GetBehaviorGroup<AlarmedBehaviorGroup>();
            behaviorGroup.AddBehavior<FightBehavior>();
            behaviorGroup.DisableCalmDown = true;
        }
    }
}
