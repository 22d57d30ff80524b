// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SandBox.GameComponents;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.MountAndBlade.View.Screens;
using TaleWorlds.ScreenSystem;

namespace SandBox
{
    // Opens the sandbox's missions on placeholder scenes.
    public static class SandBoxMissions
    {
        public static Mission OpenVillageMission(string scene, Location location, CharacterObject talkToChar = null, string sceneLevels = null)
        {
            return OpenMission(scene, sceneLevels ?? "", location, talkToChar, null);
        }

        public static Mission OpenTownCenterMission(string scene, int townUpgradeLevel, Location location, CharacterObject talkToChar, string playerSpawnTag)
        {
            return OpenMission(scene, "level_" + townUpgradeLevel, location, talkToChar, playerSpawnTag);
        }

        // Creates the mission with the sandbox's logics, lets every loaded module add its
        // behaviours, adds the default views and starts it; the agent handler spawns the agents.
        public static Mission OpenMission(string scene, string sceneLevels, Location location, CharacterObject talkToChar, string playerSpawnTag)
        {
            Mission mission = new Mission(scene, sceneLevels);
            SandboxAgentApplyDamageModel damageModel = Campaign.Current?.Models.GetModel<SandboxAgentApplyDamageModel>();
            if (damageModel != null)
            {
                mission.DamageModel = damageModel;
            }
            CampaignMissionData campaignMission = new CampaignMissionData(scene, location);
            mission.AddMissionBehavior(new CampaignMissionLogic(campaignMission));
            mission.AddMissionBehavior(new MissionAgentHandler(location, playerSpawnTag, talkToChar));
            mission.AddMissionBehavior(new MissionFightHandler());
            foreach (MBSubModuleBase subModule in MBSubModuleBase.LoadedSubModules)
            {
                subModule.OnMissionBehaviorInitialize(mission);
            }
            MissionScreen screen = new MissionScreen(mission);
            foreach (Type viewType in GetDefaultViewTypes())
            {
                MissionView view = (MissionView)Activator.CreateInstance(viewType);
                view.MissionScreen = screen;
                mission.AddMissionBehavior(view);
            }
            mission.Screen = screen;
            ScreenManager.PushScreen(screen);
            CampaignMission.Current = campaignMission;
            mission.Start();
            return mission;
        }

        private static IEnumerable<Type> GetDefaultViewTypes()
        {
            IEnumerable<Assembly> assemblies = MBSubModuleBase.LoadedSubModules.Select(m => m.GetType().Assembly).Append(typeof(SandBoxMissions).Assembly).Distinct();
            return assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && typeof(MissionView).IsAssignableFrom(t) && t.GetCustomAttribute<DefaultViewAttribute>() != null);
        }
    }

    // The campaign's side of a sandbox mission: it raises the campaign's mission events and, when
    // the mission ends, gives each hero the health its agent was left with.
    public class CampaignMissionLogic : MissionLogic
    {
        public CampaignMissionLogic(ICampaignMission campaignMission)
        {
            CampaignMission = campaignMission;
        }

        public ICampaignMission CampaignMission { get; }

        public override void AfterStart()
        {
            if (Campaign.Current != null)
            {
                CampaignEventDispatcher.Instance.OnAfterMissionStarted(Mission);
            }
        }

        public override void OnEndMissionInternal()
        {
            foreach (Agent agent in Mission.AllAgents)
            {
                Hero hero = (agent.Character as CharacterObject)?.HeroObject;
                if (hero != null)
                {
                    hero.HitPoints = Math.Max(1, (int)agent.Health);
                }
            }
            if (Campaign.Current != null)
            {
                CampaignEventDispatcher.Instance.OnMissionEnded(Mission);
            }
            if (TaleWorlds.CampaignSystem.CampaignMission.Current == CampaignMission)
            {
                TaleWorlds.CampaignSystem.CampaignMission.Current = null;
            }
        }
    }
}
