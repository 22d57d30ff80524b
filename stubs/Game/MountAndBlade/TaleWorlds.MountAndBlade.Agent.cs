// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.AgentBehaviors;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public interface IAgent
    {
    }

    // A plain agent: health, position, team, watch state, equipment and alive/dead are real state.
    public class Agent : IAgent
    {
        public enum WatchState
        {
            Patrolling,
            Cautious,
            Alarmed
        }

        public enum KillInfo
        {
            Invalid = -1,
            Hunting
        }

        [Flags]
        public enum StopUsingGameObjectFlags
        {
            None = 0,
            AutoAttachAfterStoppingUsingGameObject = 1
        }

        // How close another agent must be for this one to reach it with a hand.
        public const float ReachDistance = 1.5f;

        public const float EyeHeight = 1.7f;

        private readonly List<AgentComponent> _components = new List<AgentComponent>();

        private readonly ActionIndexCache[] _actions = new ActionIndexCache[2];

        private EquipmentIndex? _wieldedSlot;

        public Agent(Mission mission, int index, BasicCharacterObject character, Vec3 position)
        {
            Mission = mission;
            Index = index;
            Character = character;
            Position = position;
            LookDirection = new Vec3(0f, 1f, 0f);
            Age = character != null ? character.Age : 0f;
        }

        public static Agent Main => Mission.Current?.MainAgent;

        public Mission Mission { get; }

        public int Index { get; }

        public BasicCharacterObject Character { get; }

        // The agent's own name, when one was given: else its character's.
        private TaleWorlds.Localization.TextObject _name;

        public string Name => _name?.ToString() ?? Character?.Name?.ToString() ?? "";

        public bool IsHuman { get; set; } = true;

        public bool IsHero => Character != null && Character.IsHero;

        public bool IsFemale => Character != null && Character.IsFemale;

        public float Age { get; set; }

        public bool IsMainAgent => Mission != null && Mission.MainAgent == this;

        public bool IsAIControlled => !IsMainAgent;

        public AgentState State { get; internal set; } = AgentState.Active;

        public float Health { get; set; } = 100f;

        public float HealthLimit { get; set; } = 100f;

        public float BaseHealthLimit { get; set; } = 100f;

        public int KillCount { get; set; }

        public Vec3 Position { get; private set; }

        public Vec3 LookDirection { get; set; }

        public Team Team { get; private set; }

        public Agent MountAgent { get; set; }

        public bool HasMount => MountAgent != null;

        public WatchState CurrentWatchState { get; private set; } = WatchState.Patrolling;

        public MBActionSet ActionSet { get; set; }

        public MBAgentVisuals AgentVisuals { get; } = new MBAgentVisuals();

        public Equipment SpawnEquipment { get; private set; }

        public MissionEquipment Equipment { get; } = new MissionEquipment();

        public MissionWeapon WieldedWeapon => _wieldedSlot.HasValue ? Equipment[_wieldedSlot.Value] : default(MissionWeapon);

        public StandingPoint CurrentlyUsedGameObject { get; private set; }

        public bool IsUsingGameObject => CurrentlyUsedGameObject != null;

        public bool IsConversationAgent { get; private set; }

        public bool WantsToYell { get; private set; }

        public bool IsActive()
        {
            return State == AgentState.Active;
        }

        public void TeleportToPosition(Vec3 position)
        {
            Position = position;
        }

        public Vec3 GetEyeGlobalPosition()
        {
            return Position + new Vec3(0f, 0f, EyeHeight);
        }

        public float GetTrackDistanceToMainAgent()
        {
            Agent main = Main;
            return main != null ? Position.Distance(main.Position) : float.MaxValue;
        }

        public bool CanReachAgent(Agent otherAgent)
        {
            return otherAgent != null && otherAgent != this && otherAgent.IsActive() && Position.Distance(otherAgent.Position) <= ReachDistance;
        }

        public void SetTeam(Team team, bool sync)
        {
            Team previous = Team;
            if (previous == team)
            {
                return;
            }
            previous?.ActiveAgents.Remove(this);
            Team = team;
            if (team != null && IsActive())
            {
                team.ActiveAgents.Add(this);
            }
            if (previous != null)
            {
                Mission?.OnAgentTeamChanged(previous, team, this);
            }
        }

        public bool IsEnemyOf(Agent otherAgent)
        {
            return otherAgent != null && Team != null && Team.IsEnemyOf(otherAgent.Team);
        }

        public bool IsFriendOf(Agent otherAgent)
        {
            return otherAgent != null && Team != null && Team.IsFriendOf(otherAgent.Team);
        }

        public void SetWatchState(WatchState watchState)
        {
            CurrentWatchState = watchState;
        }

        public void AddComponent(AgentComponent component)
        {
            _components.Add(component);
        }

        public T GetComponent<T>() where T : AgentComponent
        {
            return _components.OfType<T>().FirstOrDefault();
        }

        /// <summary>
        /// Only the action for the channel is kept and it always returns true; every blend, speed
        /// and flag argument is ignored, where the game plays the animation with them.
        /// </summary>
        public bool SetActionChannel(int channelNo, ActionIndexCache actionIndexCache, bool ignorePriority = false, ulong additionalFlags = 0UL, float blendWithNextActionFactor = 0f, float actionSpeed = 1f, float blendInPeriod = -0.2f, float blendOutPeriodToNoAnim = 0.4f, float startProgress = 0f, bool useLinearSmoothing = false, float blendOutPeriod = -0.2f, int actionShift = 0, bool forceFaceMorphRestart = true)
        {
            _actions[channelNo] = actionIndexCache;
            return true;
        }

        public bool IsSitting()
        {
            ActionIndexCache action = _actions[0];
            return action != null && action.Name.Contains("sit");
        }

        /// <summary>
        /// The success flag and the flags are ignored here; only the link between agent and
        /// standing point is cleared.
        /// </summary>
        public void StopUsingGameObject(bool isSuccessful = true, StopUsingGameObjectFlags flags = StopUsingGameObjectFlags.AutoAttachAfterStoppingUsingGameObject)
        {
            if (CurrentlyUsedGameObject != null)
            {
                CurrentlyUsedGameObject.UserAgent = null;
                CurrentlyUsedGameObject = null;
            }
        }

        public void SetAsConversationAgent(bool isConversationAgent)
        {
            IsConversationAgent = isConversationAgent;
        }

        public void SetWantsToYell()
        {
            WantsToYell = true;
        }

        public void UpdateSpawnEquipmentAndRefreshVisuals(Equipment newSpawnEquipment)
        {
            SpawnEquipment = newSpawnEquipment;
            for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++)
            {
                ItemObject item = newSpawnEquipment.GetEquipmentFromSlot(i).Item;
                Equipment[i] = item != null ? new MissionWeapon(item, null, null) : default(MissionWeapon);
            }
            _wieldedSlot = null;
        }

        public bool HasWeapon()
        {
            return Equipment.Slots.Any(slot => !slot.Value.IsEmpty);
        }

        // The extra slot sits right after the weapon slots.
        public void EquipWeaponToExtraSlotAndWield(ref MissionWeapon weapon)
        {
            Equipment[EquipmentIndex.NumAllWeaponSlots] = weapon;
            _wieldedSlot = EquipmentIndex.NumAllWeaponSlots;
        }

        /// <summary>
        /// The weapon only leaves its slot and nothing is spawned on the ground, unlike the game;
        /// the picked-up item type is ignored.
        /// </summary>
        public void DropItem(EquipmentIndex itemIndex, WeaponClass pickedUpItemType = WeaponClass.Undefined)
        {
            RemoveEquippedWeapon(itemIndex);
        }

        public void RemoveEquippedWeapon(EquipmentIndex slotIndex)
        {
            Equipment[slotIndex] = default(MissionWeapon);
            if (_wieldedSlot == slotIndex)
            {
                _wieldedSlot = null;
            }
        }

        // Placeholder agents have no skeleton, so there are no bones to bleed from.
        public (sbyte, sbyte) GetRandomPairOfRealBloodBurstBoneIndices()
        {
            return (-1, -1);
        }

        /// <summary>
        /// An empty body: no blood effect appears, where the game spawns one at the given bone.
        /// </summary>
        public void CreateBloodBurstAtLimb(sbyte realBoneIndex, float scale)
        {
        }

        // The agent leaves the mission at once (there is nothing to fade).
        public void FadeOut(bool hideInstantly, bool hideMount)
        {
            if (IsActive())
            {
                Mission.RemoveAgent(this, AgentState.None);
            }
        }

        public void Die(Blow b, KillInfo overrideKillInfo = KillInfo.Invalid)
        {
            if (IsActive())
            {
                Mission.KillAgent(this, Mission.FindAgentWithIndex(b.OwnerId), AgentState.Killed, b);
            }
        }
    }

    public abstract class AgentComponent
    {
        protected AgentComponent(Agent agent)
        {
            Agent = agent;
        }

        public Agent Agent { get; }
    }

    // The campaign's part of an agent: its navigator and behaviours.
    public class CampaignAgentComponent : AgentComponent
    {
        public CampaignAgentComponent(Agent agent) : base(agent)
        {
        }

        public AgentNavigator AgentNavigator { get; private set; }

        public AgentNavigator CreateAgentNavigator()
        {
            AgentNavigator = new AgentNavigator(Agent);
            return AgentNavigator;
        }
    }

    // Holds an agent's behaviour groups and its current target.
    public class AgentNavigator
    {
        private readonly List<AgentBehaviorGroup> _behaviorGroups = new List<AgentBehaviorGroup>();

        public AgentNavigator(Agent agent)
        {
            OwnerAgent = agent;
        }

        public Agent OwnerAgent { get; }

        public string SpecialTargetTag { get; set; }

        public UsableMachine TargetUsableMachine { get; private set; }

        public Alley MemberOfAlley { get; set; }

        public T AddBehaviorGroup<T>() where T : AgentBehaviorGroup
        {
            T group = GetBehaviorGroup<T>();
            if (group == null)
            {
                group = (T)Activator.CreateInstance(typeof(T), this);
                _behaviorGroups.Add(group);
            }
            return group;
        }

        public T GetBehaviorGroup<T>() where T : AgentBehaviorGroup
        {
            return _behaviorGroups.OfType<T>().FirstOrDefault();
        }

        // An alarmed agent follows its alarmed group; otherwise the first group that has an active behaviour.
        public AgentBehaviorGroup GetActiveBehaviorGroup()
        {
            AlarmedBehaviorGroup alarmed = GetBehaviorGroup<AlarmedBehaviorGroup>();
            if (alarmed != null && OwnerAgent.CurrentWatchState == Agent.WatchState.Alarmed)
            {
                return alarmed;
            }
            return _behaviorGroups.FirstOrDefault(g => !(g is AlarmedBehaviorGroup) && g.GetActiveBehavior() != null);
        }

        public AgentBehavior GetActiveBehavior()
        {
            return GetActiveBehaviorGroup()?.GetActiveBehavior();
        }

        public void SetTarget(UsableMachine usableMachine, bool isInitialTarget = false)
        {
            TargetUsableMachine = usableMachine;
        }
    }

    // Keeps what the agent carries, by slot.
    public class MissionEquipment
    {
        public Dictionary<EquipmentIndex, MissionWeapon> Slots { get; } = new Dictionary<EquipmentIndex, MissionWeapon>();

        public MissionWeapon this[EquipmentIndex index]
        {
            get
            {
                return Slots.TryGetValue(index, out MissionWeapon weapon) ? weapon : default(MissionWeapon);
            }
            set
            {
                Slots[index] = value;
            }
        }
    }

    public struct MBActionSet
    {
        private readonly string _name;

        public MBActionSet(string name)
        {
            _name = name;
        }

        public string GetName()
        {
            return _name ?? "";
        }
    }

    public class ActionIndexCache
    {
        private ActionIndexCache(string name)
        {
            Name = name;
        }

        public string Name { get; }

        public static ActionIndexCache Create(string actionName)
        {
            return new ActionIndexCache(actionName);
        }
    }

    // The outline a renderer would draw around the agent.
    public class MBAgentVisuals
    {
        public uint? ContourColor { get; private set; }

        /// <summary>
        /// The alwaysVisible flag is ignored; only the colour is stored.
        /// </summary>
        public void SetContourColor(uint? color, bool alwaysVisible = true)
        {
            ContourColor = color;
        }
    }
}
