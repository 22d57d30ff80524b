// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace SandBox.Missions.AgentBehaviors
{
    public class BehaviorSets
    {
    }

    public class AlarmedBehaviorGroup
    {
    }

    public class DailyBehaviorGroup
    {
    }

    public class FightBehavior
    {
    }

    public class FleeBehavior
    {
    }

    public class FollowAgentBehavior
    {
    }

    public class InterruptingBehaviorGroup
    {
    }

    public class StandGuardBehavior
    {
    }

    public class WalkingBehavior
    {
    }
}
