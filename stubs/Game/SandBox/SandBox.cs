// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using SandBox.GameComponents;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;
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
            mission.SurvivesFall = CampaignMissionLogic.SurvivesFall;
            mission.AfterEnd = CampaignMissionLogic.OpenNextLocation;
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

    // The campaign's side of a sandbox mission: it raises the campaign's mission events, decides
    // who survives a fall, lets the player walk to another location, and when the mission ends a
    // fallen hero dies and every other hero keeps the health its agent was left with.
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
                if (hero == null)
                {
                    continue;
                }
                if (agent.State == AgentState.Killed && hero.CanDie(KillCharacterAction.KillCharacterActionDetail.DiedInBattle))
                {
                    KillCharacterAction.ApplyByBattle(hero);
                }
                else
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

        // The player walks through a door to another location of the settlement: the access model
        // decides; when it lets the player in, the mission ends and the location's mission opens.
        public bool GoToLocation(string locationId, out TextObject disabledText)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            disabledText = TextObject.Empty;
            Location location = settlement?.LocationComplex?.GetLocationWithId(locationId);
            if (location == null || !Campaign.Current.Models.SettlementAccessModel.CanMainHeroAccessLocation(settlement, locationId, out bool disableOption, out disabledText))
            {
                return false;
            }
            Campaign.Current.GameMenuManager.NextLocation = location;
            Campaign.Current.GameMenuManager.PreviousLocation = CampaignMission.Location;
            Mission.EndMission();
            return true;
        }

        // A campaign character who falls survives, knocked out, with the chance the healing model gives.
        internal static bool SurvivesFall(Agent agent, Blow blow)
        {
            CharacterObject character = agent.Character as CharacterObject;
            if (Campaign.Current == null || character == null)
            {
                return false;
            }
            PartyBase party = character.HeroObject?.PartyBelongedTo?.Party;
            float chance = Campaign.Current.Models.PartyHealingModel.GetSurvivalChance(party, character, blow.DamageType, false);
            return MBRandom.RandomFloat < chance;
        }

        // A mission that ended with a next location set is followed by that location's mission.
        internal static void OpenNextLocation()
        {
            GameMenuManager menuManager = Campaign.Current?.GameMenuManager;
            Location next = menuManager?.NextLocation;
            if (next == null || PlayerEncounter.LocationEncounter == null)
            {
                return;
            }
            Location previous = menuManager.PreviousLocation;
            menuManager.NextLocation = null;
            menuManager.PreviousLocation = null;
            PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(next, previous);
        }
    }
}
