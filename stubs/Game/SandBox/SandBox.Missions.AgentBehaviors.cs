// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.MountAndBlade;

namespace SandBox.Missions.AgentBehaviors
{
    // Base of the host's behaviour-set helpers; a module extends it with its own sets.
    public class BehaviorSets
    {
    }

    public abstract class AgentBehavior
    {
        protected AgentBehavior(AgentBehaviorGroup behaviorGroup)
        {
            BehaviorGroup = behaviorGroup;
        }

        public AgentBehaviorGroup BehaviorGroup { get; }

        public AgentNavigator Navigator => BehaviorGroup.Navigator;

        public Agent OwnerAgent => BehaviorGroup.OwnerAgent;

        /// <summary>
        /// In the game, setting IsActive runs the behaviour's activate or deactivate hooks; here it
        /// is a plain flag that starts true, so every added behaviour counts as active at once.
        /// </summary>
        public bool IsActive { get; set; } = true;
    }

    // A group of behaviours; the scripted one, when set, wins over the others.
    public abstract class AgentBehaviorGroup
    {
        private readonly List<AgentBehavior> _behaviors = new List<AgentBehavior>();

        protected AgentBehaviorGroup(AgentNavigator navigator)
        {
            Navigator = navigator;
        }

        public AgentNavigator Navigator { get; }

        public Agent OwnerAgent => Navigator.OwnerAgent;

        public List<AgentBehavior> Behaviors => _behaviors;

        public AgentBehavior ScriptedBehavior { get; private set; }

        public T AddBehavior<T>() where T : AgentBehavior
        {
            T behavior = GetBehavior<T>();
            if (behavior == null)
            {
                behavior = (T)Activator.CreateInstance(typeof(T), this);
                _behaviors.Add(behavior);
            }
            return behavior;
        }

        public T GetBehavior<T>() where T : AgentBehavior
        {
            return _behaviors.OfType<T>().FirstOrDefault();
        }

        public void SetScriptedBehavior<T>() where T : AgentBehavior
        {
            ScriptedBehavior = GetBehavior<T>();
        }

        /// <summary>
        /// The game's groups turn behaviours on by their availability scores when they think; this
        /// stub does no scoring, so a group always gives its scripted behaviour while that is
        /// active, and otherwise the first active behaviour in the order it was added.
        /// </summary>
        public AgentBehavior GetActiveBehavior()
        {
            if (ScriptedBehavior != null && ScriptedBehavior.IsActive)
            {
                return ScriptedBehavior;
            }
            return _behaviors.FirstOrDefault(b => b.IsActive);
        }
    }

    public class DailyBehaviorGroup : AgentBehaviorGroup
    {
        public DailyBehaviorGroup(AgentNavigator navigator) : base(navigator)
        {
        }
    }

    public class InterruptingBehaviorGroup : AgentBehaviorGroup
    {
        public InterruptingBehaviorGroup(AgentNavigator navigator) : base(navigator)
        {
        }
    }

    public class AlarmedBehaviorGroup : AgentBehaviorGroup
    {
        public AlarmedBehaviorGroup(AgentNavigator navigator) : base(navigator)
        {
        }

        // When set, an alarmed agent never goes back to its daily routine on its own.
        public bool DisableCalmDown { get; set; }
    }

    public class WalkingBehavior : AgentBehavior
    {
        public WalkingBehavior(AgentBehaviorGroup behaviorGroup) : base(behaviorGroup)
        {
        }

        public bool IndoorWandering { get; private set; } = true;

        public bool OutdoorWandering { get; private set; } = true;

        public void SetIndoorWandering(bool isActive)
        {
            IndoorWandering = isActive;
        }

        public void SetOutdoorWandering(bool isActive)
        {
            OutdoorWandering = isActive;
        }
    }

    public class StandGuardBehavior : AgentBehavior
    {
        public StandGuardBehavior(AgentBehaviorGroup behaviorGroup) : base(behaviorGroup)
        {
        }
    }

    public class FightBehavior : AgentBehavior
    {
        public FightBehavior(AgentBehaviorGroup behaviorGroup) : base(behaviorGroup)
        {
        }
    }

    public class FleeBehavior : AgentBehavior
    {
        public FleeBehavior(AgentBehaviorGroup behaviorGroup) : base(behaviorGroup)
        {
        }
    }

    public class FollowAgentBehavior : AgentBehavior
    {
        public FollowAgentBehavior(AgentBehaviorGroup behaviorGroup) : base(behaviorGroup)
        {
        }
    }
}
