// Stand-in for the game host: only what this project calls.
using System.Collections.Generic;
using System.Linq;
using SandBox.Conversation;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SandBox
{
    // The alleys of a town's centre: the player picks a fight with a gang's men in their alley;
    // when they are all down the alley is cleared (the campaign hears it while the alley still has
    // its owner, then it is empty), and the player may take it over.
    internal static class Alleys
    {
        // The one the player talks to is a man of an alley a gang holds.
        public static bool IsGangsterOfHeldAlley()
        {
            return TalkedAlley() != null;
        }

        public static void PickFight()
        {
            Alley alley = TalkedAlley();
            Campaign.Current.ConversationManager.ConversationEndOneShot += () => StartFight(alley);
        }

        private static Alley TalkedAlley()
        {
            Alley alley = ConversationMission.OneToOneConversationAgent?.GetComponent<CampaignAgentComponent>()?.AgentNavigator?.MemberOfAlley;
            return alley != null && alley.State == Alley.AreaState.OccupiedByGangster ? alley : null;
        }

        private static void StartFight(Alley alley)
        {
            Mission mission = Mission.Current;
            List<Agent> gang = mission.Agents.Where(a => a.GetComponent<CampaignAgentComponent>()?.AgentNavigator?.MemberOfAlley == alley).ToList();
            mission.GetMissionBehavior<MissionFightHandler>().StartCustomFight(new List<Agent> { Agent.Main }, gang, false, false, won => OnFightEnd(alley, won));
        }

        private static void OnFightEnd(Alley alley, bool won)
        {
            if (!won)
            {
                return;
            }
            CampaignEventDispatcher.Instance.OnAlleyClearedByPlayer(alley);
            alley.SetOwner(null);
            InformationManager.ShowInquiry(new InquiryData(alley.Name.ToString(), "The alley is cleared. Take it over?", true, true, "Take it over", "Leave it", () => Occupy(alley), null));
        }

        // The player holds the alley (no men are left there in this host).
        private static void Occupy(Alley alley)
        {
            alley.SetOwner(Hero.MainHero);
            CampaignEventDispatcher.Instance.OnAlleyOccupiedByPlayer(alley, TroopRoster.CreateDummyTroopRoster());
        }
    }
}
