// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.GameComponents;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.ScreenSystem;

namespace TaleWorlds.MountAndBlade
{
    // A mission on a placeholder scene: behaviours, teams, agents and mission objects are plain state.
    public class Mission : IMission
    {
        private readonly List<MissionBehavior> _behaviors = new List<MissionBehavior>();

        private readonly List<Agent> _agents = new List<Agent>();

        private readonly List<Agent> _allAgents = new List<Agent>();

        private int _nextAgentIndex;

        private int _frameDepth;

        private bool _endRequested;

        public Mission(string sceneName, string sceneLevels = "")
        {
            SceneName = sceneName;
            SceneLevels = sceneLevels;
            Scene = new Scene(sceneName);
            AddUsablePoints();
            // Unlike the game, where mission logic adds teams as it sets up, this mission starts
            // with three teams, and the player's team is the attacker team.
            AttackerTeam = AddTeam(BattleSideEnum.Attacker);
            DefenderTeam = AddTeam(BattleSideEnum.Defender);
            SpectatorTeam = AddTeam(BattleSideEnum.None);
            PlayerTeam = AttackerTeam;
        }

        public static Mission Current { get; private set; }

        public string SceneName { get; }

        public string SceneLevels { get; }

        public Scene Scene { get; }

        public MissionMode Mode { get; private set; } = MissionMode.StartUp;

        public bool IsFieldBattle { get; set; }

        public bool IsSiegeBattle { get; set; }

        public bool IsInventoryAccessible { get; set; } = true;

        public bool IsPartyWindowAccessible { get; set; } = true;

        public bool IsStarted { get; private set; }

        // The screen the mission is shown on; it leaves the screen stack when the mission ends.
        public ScreenBase Screen { get; set; }

        public bool MissionEnded { get; private set; }

        // Seconds of mission time, advanced by Tick.
        public float CurrentTime { get; private set; }

        // Seconds of mission time over every mission so far; it stands still between missions.
        internal static float TotalTime { get; private set; }

        // The damage model that hits go through (the host's default unless a module registers its own).
        public SandboxAgentApplyDamageModel DamageModel { get; set; } = new SandboxAgentApplyDamageModel();

        // Asked when an agent falls: true when it survives, knocked out (the campaign sets it).
        internal Func<Agent, Blow, bool> SurvivesFall { get; set; }

        // Run once the mission has ended and left the screen (the campaign opens the next location).
        internal Action AfterEnd { get; set; }

        public List<Agent> Agents => _agents;

        public List<Agent> AllAgents => _allAgents;

        public Agent MainAgent { get; set; }

        public List<Team> Teams { get; } = new List<Team>();

        public Team AttackerTeam { get; }

        public Team DefenderTeam { get; }

        public Team SpectatorTeam { get; }

        public Team PlayerTeam { get; set; }

        public Team PlayerEnemyTeam => PlayerTeam == AttackerTeam ? DefenderTeam : AttackerTeam;

        public List<MissionObject> MissionObjects { get; } = new List<MissionObject>();

        public List<MissionObject> ActiveMissionObjects => MissionObjects.Where(o => !o.IsDisabled).ToList();

        // The scene's usable points: one machine a tag, 40 m apart and away from the origin
        // (where the player comes in), with a standing point for each agent; a machine that
        // belongs to an object (a throne's seat) is placed on that named object.
        private void AddUsablePoints()
        {
            if (!Scene.UsablePoints.TryGetValue(SceneName ?? "", out List<(string Tag, int Count, string Parent)> points))
            {
                return;
            }
            foreach ((string tag, int count, string parent) in points)
            {
                GameEntity entity = new GameEntity(tag);
                entity.Tags.Add(tag);
                entity.SetLocalPosition(new Vec3(0f, 40f * (Scene.Entities.Count + 1), 0f));
                if (parent != null)
                {
                    GameEntity owner = new GameEntity(parent);
                    owner.SetLocalPosition(entity.Frame.origin);
                    Scene.AddEntity(owner);
                    entity.Frame = MatrixFrame.Identity;
                    entity.Parent = owner;
                }
                Scene.AddEntity(entity);
                UsableMachine machine = new UsableMachine { GameEntity = entity };
                for (int i = 0; i < count; i++)
                {
                    machine.StandingPoints.Add(new StandingPoint { GameEntity = entity });
                }
                AddMissionObject(machine);
            }
        }

        private Team AddTeam(BattleSideEnum side)
        {
            Team team = new Team(this, side);
            Teams.Add(team);
            return team;
        }

        public void AddMissionBehavior(MissionBehavior behavior)
        {
            behavior.Mission = this;
            _behaviors.Add(behavior);
            if (IsStarted)
            {
                behavior.OnBehaviorInitialize();
                behavior.AfterStart();
            }
        }

        public T GetMissionBehavior<T>() where T : class
        {
            return _behaviors.OfType<T>().FirstOrDefault();
        }

        public void AddMissionObject(MissionObject missionObject)
        {
            missionObject.Mission = this;
            MissionObjects.Add(missionObject);
        }

        // Makes this the current mission and starts its behaviours.
        public void Start()
        {
            Current = this;
            IsStarted = true;
            ForEachBehavior(behavior => behavior.OnBehaviorInitialize());
            ForEachBehavior(behavior => behavior.OnMissionScreenInitializeInternal());
            ForEachBehavior(behavior => behavior.AfterStart());
        }

        public void Tick(float dt)
        {
            InFrame(() =>
            {
                CurrentTime += dt;
                TotalTime += dt;
                // The camera looks out of the main agent's eyes: its frame's -u is the view.
                if (MainAgent != null)
                {
                    Scene.LastFinalRenderCameraPosition = MainAgent.Position;
                    Scene.LastFinalRenderCameraFrame = new MatrixFrame(new Mat3(Mat3.Identity.s, Mat3.Identity.f, -MainAgent.LookDirection), MainAgent.Position);
                }
                ForEachBehavior(behavior => behavior.OnMissionTick(dt));
                ForEachBehavior(behavior => behavior.OnMissionScreenTickInternal(dt));
            });
        }

        public void SetMissionMode(MissionMode newMode, bool atStart)
        {
            MissionMode oldMode = Mode;
            Mode = newMode;
            ForEachBehavior(behavior => behavior.OnMissionModeChange(oldMode, atStart));
        }

        // The agent carries the given equipment, or the character's first battle equipment.
        public Agent SpawnAgent(BasicCharacterObject character, Team team, Vec3 position, bool isMainAgent = false, Equipment spawnEquipment = null)
        {
            Agent agent = new Agent(this, _nextAgentIndex++, character, position);
            Equipment equipment = spawnEquipment ?? character?.FirstBattleEquipment;
            if (equipment != null)
            {
                agent.UpdateSpawnEquipmentAndRefreshVisuals(equipment);
            }
            _allAgents.Add(agent);
            _agents.Add(agent);
            if (isMainAgent)
            {
                MainAgent = agent;
            }
            agent.SetTeam(team, false);
            return agent;
        }

        public Agent FindAgentWithIndex(int index)
        {
            return _allAgents.FirstOrDefault(a => a.Index == index);
        }

        public MBList<Agent> GetNearbyAgents(Vec2 center, float radius, MBList<Agent> agents)
        {
            agents.Clear();
            agents.AddRange(_agents.Where(a => a.Position.AsVec2.Distance(center) <= radius));
            return agents;
        }

        // Applies one hit: the damage model sets the damage, behaviours hear the hit, and a blow
        // that empties the victim's health kills it or, when it survives the fall, knocks it out.
        public Blow HitAgent(Agent victim, Agent attacker, float baseDamage, BoneBodyPartType bodyPart = BoneBodyPartType.None, DamageTypes damageType = DamageTypes.Blunt)
        {
            MissionWeapon weapon = attacker != null ? attacker.WieldedWeapon : default(MissionWeapon);
            AttackInformation attackInformation = new AttackInformation(attacker, victim);
            AttackCollisionData collisionData = new AttackCollisionData(bodyPart);
            float damage = DamageModel != null ? DamageModel.CalculateDamage(in attackInformation, in collisionData, in weapon, baseDamage) : baseDamage;
            Blow blow = new Blow(attacker != null ? attacker.Index : -1);
            blow.DamageType = damageType;
            blow.BaseMagnitude = baseDamage;
            blow.InflictedDamage = (int)damage;
            blow.VictimBodyPart = bodyPart;
            blow.GlobalPosition = victim.Position;
            if (DamageModel != null && attacker != null)
            {
                blow.IsKnockedDown = DamageModel.DecideAgentKnockedDownByBlow(attacker, victim, in collisionData, weapon.CurrentUsageItem, in blow);
            }
            victim.Health = Math.Max(0f, victim.Health - blow.InflictedDamage);
            ForEachBehavior(behavior => behavior.OnAgentHit(victim, attacker, in weapon, in blow, in collisionData));
            if (victim.Health <= 0f && victim.IsActive())
            {
                bool survives = SurvivesFall != null && SurvivesFall(victim, blow);
                KillAgent(victim, attacker, survives ? AgentState.Unconscious : AgentState.Killed, blow);
            }
            return blow;
        }

        public void KillAgent(Agent victim, Agent attacker, AgentState state, Blow blow)
        {
            InFrame(() =>
            {
                victim.Health = 0f;
                RemoveAgent(victim, state, () =>
                {
                    if (attacker != null && state == AgentState.Killed)
                    {
                        attacker.KillCount++;
                    }
                    // Behaviours get an empty KillingBlow, unlike the game, which fills it from
                    // the blow that removed the agent.
                    KillingBlow killingBlow = default(KillingBlow);
                    ForEachBehavior(behavior => behavior.OnEarlyAgentRemoved(victim, attacker, state, killingBlow));
                    ForEachBehavior(behavior => behavior.OnAgentRemoved(victim, attacker, state, killingBlow));
                });
            });
        }

        // The player's agent stays the main agent while its removal is reported.
        internal void RemoveAgent(Agent agent, AgentState state, Action report = null)
        {
            agent.State = state;
            agent.StopUsingGameObject(false);
            _agents.Remove(agent);
            agent.Team?.ActiveAgents.Remove(agent);
            report?.Invoke();
            if (MainAgent == agent)
            {
                MainAgent = null;
            }
        }

        internal void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent)
        {
            ForEachBehavior(behavior => behavior.OnAgentTeamChanged(prevTeam, newTeam, agent));
        }

        public void ClearCorpses(bool isMissionReset)
        {
            _allAgents.RemoveAll(a => a.State == AgentState.Killed || a.State == AgentState.Unconscious);
        }

        // Asks every behaviour whether the player may leave; the first refusal wins.
        public bool CanPlayerLeave(out InquiryData inquiry)
        {
            inquiry = null;
            foreach (MissionBehavior behavior in _behaviors.ToList())
            {
                InquiryData data = behavior.OnEndMissionRequest(out bool canLeave);
                if (!canLeave)
                {
                    inquiry = data;
                    return false;
                }
            }
            return true;
        }

        // Calls every behaviour, over a copy: a behaviour may add or remove behaviours meanwhile.
        private void ForEachBehavior(Action<MissionBehavior> call)
        {
            foreach (MissionBehavior behavior in _behaviors.ToList())
            {
                call(behavior);
            }
        }

        // As in the game, a mission asked to end during one of its frames (a tick, an agent
        // falling) ends once that frame is done, so the frame's callers still find it current.
        private void InFrame(Action frame)
        {
            _frameDepth++;
            try
            {
                frame();
            }
            finally
            {
                _frameDepth--;
            }
            if (_frameDepth == 0 && _endRequested)
            {
                EndMission();
            }
        }

        public void EndMission()
        {
            if (MissionEnded)
            {
                return;
            }
            if (_frameDepth > 0)
            {
                _endRequested = true;
                return;
            }
            MissionEnded = true;
            ForEachBehavior(behavior => behavior.OnEndMissionInternal());
            ForEachBehavior(behavior => behavior.OnMissionScreenFinalizeInternal());
            ForEachBehavior(behavior => behavior.OnRemoveBehavior());
            if (Screen != null && ScreenManager.TopScreen == Screen)
            {
                ScreenManager.PopScreen();
            }
            if (Current == this)
            {
                Current = null;
            }
            AfterEnd?.Invoke();
        }
    }

    public abstract class MissionBehavior
    {
        public Mission Mission { get; internal set; }

        public virtual void OnBehaviorInitialize()
        {
        }

        public virtual void AfterStart()
        {
        }

        public virtual void OnMissionTick(float dt)
        {
        }

        public virtual void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
        }

        public virtual void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }

        public virtual void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
        }

        public virtual void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent)
        {
        }

        public virtual void OnMissionModeChange(MissionMode oldMissionMode, bool atStart)
        {
        }

        public virtual InquiryData OnEndMissionRequest(out bool canPlayerLeave)
        {
            canPlayerLeave = true;
            return null;
        }

        public virtual void OnEndMissionInternal()
        {
        }

        public virtual void OnRemoveBehavior()
        {
        }

        // Screen hooks: only mission views answer them.
        internal virtual void OnMissionScreenInitializeInternal()
        {
        }

        internal virtual void OnMissionScreenTickInternal(float dt)
        {
        }

        internal virtual void OnMissionScreenFinalizeInternal()
        {
        }
    }

    public abstract class MissionLogic : MissionBehavior
    {
    }

    public class Team
    {
        public Team(Mission mission, BattleSideEnum side)
        {
            Mission = mission;
            Side = side;
        }

        public Mission Mission { get; }

        public BattleSideEnum Side { get; }

        public List<Agent> ActiveAgents { get; } = new List<Agent>();

        public bool IsPlayerTeam => Mission.PlayerTeam == this;

        public bool IsEnemyOf(Team other)
        {
            return other != null && other != this && Side != BattleSideEnum.None && other.Side != BattleSideEnum.None && Side != other.Side;
        }

        public bool IsFriendOf(Team other)
        {
            return other != null && (other == this || (Side != BattleSideEnum.None && Side == other.Side));
        }
    }

    // Counts mission time from its creation or last reset.
    public class BasicMissionTimer
    {
        private float _startTime;

        public BasicMissionTimer()
        {
            Reset();
        }

        public float ElapsedTime => Mission.TotalTime - _startTime;

        public void Reset()
        {
            _startTime = Mission.TotalTime;
        }
    }

    public abstract class MBSubModuleBase
    {
        // The sub-modules the host has loaded, in load order.
        public static List<MBSubModuleBase> LoadedSubModules { get; } = new List<MBSubModuleBase>();

        protected virtual void OnSubModuleLoad()
        {
        }

        protected virtual void OnGameStart(Game game, IGameStarter gameStarterObject)
        {
        }

        protected virtual void OnApplicationTick(float dt)
        {
        }

        public virtual void OnMissionBehaviorInitialize(Mission mission)
        {
        }
    }

    // A scene object the mission knows about; its entity is a placeholder.
    public abstract class MissionObject
    {
        public Mission Mission { get; internal set; }

        public GameEntity GameEntity { get; set; }

        public bool IsDisabled { get; set; }
    }

    public static class MissionObjectExtensions
    {
        public static IEnumerable<T> FindAllWithType<T>(this IEnumerable<MissionObject> missionObjects) where T : MissionObject
        {
            return missionObjects.OfType<T>();
        }
    }

    public class StandingPoint : MissionObject
    {
        public Agent UserAgent { get; internal set; }

        public bool HasUser => UserAgent != null;

        public bool HasAIUser => UserAgent != null && UserAgent.IsAIControlled;

        public bool IsDeactivated { get; set; }
    }

    public class UsableMachine : MissionObject
    {
        public List<StandingPoint> StandingPoints { get; } = new List<StandingPoint>();

        public bool IsDestroyed { get; set; }

        public bool IsStandingPointAvailableForAgent(Agent agent)
        {
            return StandingPoints.Any(p => !p.IsDisabled && !p.IsDeactivated && (p.UserAgent == null || p.UserAgent == agent));
        }
    }

    public class MusicTheme
    {
        public MusicTheme(string cultureCode, bool isDark, bool isWarMode)
        {
            CultureCode = cultureCode;
            IsDark = isDark;
            IsWarMode = isWarMode;
        }

        public string CultureCode { get; }

        public bool IsDark { get; }

        public bool IsWarMode { get; }
    }

    // The music state: whether the campaign drives it and which theme plays. Nothing is heard.
    public class MBMusicManager
    {
        public static MBMusicManager Current { get; } = new MBMusicManager();

        public bool IsCampaignMode { get; private set; } = true;

        public bool IsCampaignMusicHandlerActive { get; private set; } = true;

        public MusicTheme CurrentTheme { get; private set; }

        public void DeactivateCampaignMode()
        {
            IsCampaignMode = false;
        }

        public void OnCampaignMusicHandlerFinalize()
        {
            IsCampaignMusicHandlerActive = false;
        }

        public MusicTheme GetCampaignMusicTheme(string cultureCode, bool isDark, bool isWarMode)
        {
            return new MusicTheme(cultureCode, isDark, isWarMode);
        }

        public void ForceStopThemeWithFadeOut()
        {
            CurrentTheme = null;
        }

        public void StartThemeWithConstantIntensity(MusicTheme theme, bool queueEndSegment = false)
        {
            CurrentTheme = theme;
        }
    }
}
