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
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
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

        // The mission opened during this frame: the game loads it and starts it once the frame's
        // work is done (then what waits for its start runs).
        private static Mission _opening;

        private static readonly List<Action> WaitingForStart = new List<Action>();

        // Creates the mission with the sandbox's logics; it starts with the next frame.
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
            _opening = mission;
            WaitingForStart.Clear();
            return mission;
        }

        // The frame is over: every loaded module adds its behaviours to the opened mission, the
        // default views are added and it starts; the agent handler spawns the agents.
        public static void StartOpenedMission()
        {
            Mission mission = _opening;
            if (mission == null)
            {
                return;
            }
            _opening = null;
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
            CampaignMission.Current = mission.GetMissionBehavior<CampaignMissionLogic>().CampaignMission;
            mission.Start();
            List<Action> waiting = WaitingForStart.ToList();
            WaitingForStart.Clear();
            foreach (Action action in waiting)
            {
                action();
            }
        }

        // A new game drops a mission that was opened but not started.
        public static void DropOpenedMission()
        {
            _opening = null;
            WaitingForStart.Clear();
        }

        // Runs the action once the mission has started (at once when it already has).
        internal static void WhenStarted(IMission mission, Action action)
        {
            if (mission != null && mission == _opening)
            {
                WaitingForStart.Add(action);
            }
            else
            {
                action();
            }
        }

        private static IEnumerable<Type> GetDefaultViewTypes()
        {
            IEnumerable<Assembly> assemblies = MBSubModuleBase.LoadedSubModules.Select(m => m.GetType().Assembly).Append(typeof(SandBoxMissions).Assembly).Distinct();
            return assemblies.SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && typeof(MissionView).IsAssignableFrom(t) && t.GetCustomAttribute<DefaultViewAttribute>() != null);
        }
    }

    // The campaign's side of a sandbox mission: it raises the campaign's mission events, decides
    // who survives a fall, lets the player walk to another location, ends the mission a few
    // seconds after the player falls, and when the mission ends a fallen hero dies and every
    // other hero keeps the health its agent was left with.
    public class CampaignMissionLogic : MissionLogic
    {
        private const float SecondsAfterPlayerFalls = 3f;

        private float _playerFellAt = -1f;

        public CampaignMissionLogic(ICampaignMission campaignMission)
        {
            CampaignMission = campaignMission;
        }

        public ICampaignMission CampaignMission { get; }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if ((affectedAgent.Character as CharacterObject)?.HeroObject == Hero.MainHero && _playerFellAt < 0f)
            {
                _playerFellAt = Mission.CurrentTime;
            }
        }

        public override void OnMissionTick(float dt)
        {
            if (_playerFellAt >= 0f && Mission.MainAgent == null && Mission.CurrentTime - _playerFellAt >= SecondsAfterPlayerFalls)
            {
                Mission.EndMission();
            }
        }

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
            CampaignMission.Location?.RemoveVisitCharacters();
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

    // What the missions' spawns and fights do alike with a troop's agent.
    internal static class TroopAgents
    {
        // A hero's agent has the hero's hit points.
        internal static void SetHeroHealth(Agent agent, Hero hero)
        {
            if (hero != null)
            {
                agent.BaseHealthLimit = hero.MaxHitPoints;
                agent.HealthLimit = hero.MaxHitPoints;
                agent.Health = hero.HitPoints;
            }
        }

        // A troop that falls is taken off its roster, or marked wounded when it is a hero or knocked out.
        internal static void TakeFallen(TroopRoster roster, CharacterObject character, AgentState agentState)
        {
            if (agentState == AgentState.Killed && !character.IsHero)
            {
                roster.AddToCounts(character, -1);
            }
            else
            {
                roster.AddToCounts(character, 0, false, 1);
            }
        }
    }

    // An alley fight: each side's troops spawn against the other (the player is already there),
    // and a troop that falls is taken off its roster, or marked wounded when it is a hero or
    // knocked out. The fight ends when the player falls.
    internal sealed class AlleyFightLogic : MissionLogic
    {
        private readonly Dictionary<Agent, TroopRoster> _rosters = new Dictionary<Agent, TroopRoster>();

        internal static void Start(IMission mission, TroopRoster playerSideTroops, TroopRoster otherSideTroops)
        {
            AlleyFightLogic logic = new AlleyFightLogic();
            Mission current = (Mission)mission;
            if (current.MainAgent != null)
            {
                logic._rosters[current.MainAgent] = playerSideTroops;
            }
            logic.Spawn(current, playerSideTroops, current.PlayerTeam);
            logic.Spawn(current, otherSideTroops, current.PlayerEnemyTeam);
            current.AddMissionBehavior(logic);
        }

        private void Spawn(Mission mission, TroopRoster roster, Team team)
        {
            foreach (TroopRosterElement element in roster.GetTroopRoster())
            {
                Hero hero = element.Character.HeroObject;
                if (hero == Hero.MainHero)
                {
                    continue;
                }
                for (int i = 0; i < element.Number - element.WoundedNumber; i++)
                {
                    Agent agent = mission.SpawnAgent(element.Character, team, Vec3.Zero, false, hero?.BattleEquipment);
                    TroopAgents.SetHeroHealth(agent, hero);
                    _rosters[agent] = roster;
                }
            }
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (!_rosters.TryGetValue(affectedAgent, out TroopRoster roster))
            {
                return;
            }
            CharacterObject character = (CharacterObject)affectedAgent.Character;
            TroopAgents.TakeFallen(roster, character, agentState);
            if (character.IsPlayerCharacter)
            {
                Mission.EndMission();
            }
        }
    }

    // A battle of the player's map event: each side's healthy troops spawn on their team (the
    // player is already there; the other side has no team until a fight starts, when it is not
    // hostile at once). A troop that falls is taken off its party, or marked wounded when it is a
    // hero or knocked out. When the mission ends, a side with nobody left standing has lost.
    internal sealed class BattleLogic : MissionLogic
    {
        private readonly Dictionary<Agent, PartyBase> _parties = new Dictionary<Agent, PartyBase>();

        private readonly Dictionary<Agent, BattleSideEnum> _sides = new Dictionary<Agent, BattleSideEnum>();

        private MapEvent _battle;

        internal static void Start(IMission current, bool civilian, bool hostile)
        {
            Mission mission = (Mission)current;
            MapEvent battle = PlayerEncounter.Battle;
            if (battle == null)
            {
                return;
            }
            BattleLogic logic = new BattleLogic { _battle = battle };
            if (mission.MainAgent != null)
            {
                logic._parties[mission.MainAgent] = PartyBase.MainParty;
                logic._sides[mission.MainAgent] = battle.PlayerSide;
            }
            BattleSideEnum playerSide = battle.PlayerSide;
            foreach (MapEventSide side in new[] { battle.AttackerSide, battle.DefenderSide })
            {
                Team team = side.MissionSide == playerSide ? mission.PlayerTeam : (hostile ? mission.PlayerEnemyTeam : null);
                foreach (PartyBase party in side.Parties.Select(p => p.Party))
                {
                    logic.Spawn(mission, party, side.MissionSide, team, civilian);
                }
            }
            mission.AddMissionBehavior(logic);
        }

        private void Spawn(Mission mission, PartyBase party, BattleSideEnum side, Team team, bool civilian)
        {
            foreach (TroopRosterElement element in party.MemberRoster.GetTroopRoster())
            {
                Hero hero = element.Character.HeroObject;
                if (hero == Hero.MainHero)
                {
                    continue;
                }
                Equipment equipment = hero != null ? (civilian ? hero.CivilianEquipment : hero.BattleEquipment) : (civilian ? element.Character.FirstCivilianEquipment : element.Character.FirstBattleEquipment);
                for (int i = 0; i < element.Number - element.WoundedNumber; i++)
                {
                    Agent agent = mission.SpawnAgent(element.Character, team, Vec3.Zero, false, equipment);
                    agent.AddComponent(new CampaignAgentComponent(agent));
                    TroopAgents.SetHeroHealth(agent, hero);
                    _parties[agent] = party;
                    _sides[agent] = side;
                }
            }
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (!_parties.TryGetValue(affectedAgent, out PartyBase party))
            {
                return;
            }
            TroopAgents.TakeFallen(party.MemberRoster, (CharacterObject)affectedAgent.Character, agentState);
        }

        public override void OnEndMissionInternal()
        {
            if (_battle.HasWinner)
            {
                return;
            }
            BattleSideEnum playerSide = _battle.PlayerSide;
            bool playerStanding = _sides.Any(s => s.Key.IsActive() && s.Value == playerSide);
            bool otherStanding = _sides.Any(s => s.Key.IsActive() && s.Value != playerSide);
            if (!otherStanding)
            {
                _battle.SetWinner(playerSide);
            }
            else if (!playerStanding)
            {
                _battle.SetWinner(playerSide == BattleSideEnum.Attacker ? BattleSideEnum.Defender : BattleSideEnum.Attacker);
            }
        }
    }
}
