// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace SandBox.Conversation
{
    // The mission side of a one-to-one conversation: the campaign's conversation with an agent.
    public static class ConversationMission
    {
        public static Agent OneToOneConversationAgent => Campaign.Current?.ConversationManager.OneToOneConversationAgent as Agent;

        public static CharacterObject OneToOneConversationCharacter => OneToOneConversationAgent?.Character as CharacterObject;

        // The mission switches to conversation mode until the conversation ends (and what the
        // end of the conversation started has run).
        public static void StartConversationWithAgent(Agent agent)
        {
            Mission mission = agent.Mission;
            MissionMode previousMode = mission.Mode;
            ConversationManager conversationManager = Campaign.Current.ConversationManager;
            agent.SetAsConversationAgent(true);
            mission.SetMissionMode(MissionMode.Conversation, false);
            conversationManager.ConversationEnded += delegate
            {
                agent.SetAsConversationAgent(false);
                if (mission.Mode == MissionMode.Conversation && !conversationManager.IsConversationActive)
                {
                    mission.SetMissionMode(previousMode, false);
                }
            };
            conversationManager.BeginConversation(agent.Character as CharacterObject, null, agent);
        }
    }
}
