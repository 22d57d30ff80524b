// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.MountAndBlade
{
    public class Agent
    {
    }

    public struct AttackCollisionData
    {
    }

    public struct AttackInformation
    {
    }

    public class BasicMissionTimer
    {
    }

    public struct Blow
    {
    }

    public interface IAgent
    {
    }

    public abstract class MBSubModuleBase
    {
    }

    public class Mission
    {
    }

    public abstract class MissionLogic
    {
    }

    public struct MissionWeapon
    {
    }

    public class Team
    {
    }

    public class UsableMachine
    {
    }

    public class ActionIndexCache
    {
    }

    public class AgentNavigator
    {
    }

    public class CampaignAgentComponent
    {
    }

    public static class MBMusicManager
    {
    }

    public static class MissionCombatMechanicsHelper
    {
    }

    public class StandingPoint
    {
    }
}
