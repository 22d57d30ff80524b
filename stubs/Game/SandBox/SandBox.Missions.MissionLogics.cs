// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace SandBox.Missions.MissionLogics
{
    // A marked area of the scene that agents can be sent to by its tag.
    public class AreaMarker : MissionObject
    {
        public string Tag { get; set; }

        public int AreaIndex { get; set; }
    }

    // Runs a fight between two sides of agents and reports which side won.
    public class MissionFightHandler : MissionLogic
    {
        public delegate void OnFightEndDelegate(bool isPlayerSideWon);

        private readonly List<Agent> _playerSideAgents = new List<Agent>();

        private readonly List<Agent> _opponentSideAgents = new List<Agent>();

        private OnFightEndDelegate _onFightEnd;

        public bool IsThereActiveFight { get; private set; }

        public IEnumerable<Agent> PlayerSideAgents => _playerSideAgents;

        public IEnumerable<Agent> OpponentSideAgents => _opponentSideAgents;

        public void StartCustomFight(List<Agent> playerSideAgents, List<Agent> opponentSideAgents, bool dropWeapons, bool isItemUseDisabled, OnFightEndDelegate onFightEndDelegate)
        {
            _playerSideAgents.Clear();
            _playerSideAgents.AddRange(playerSideAgents);
            _opponentSideAgents.Clear();
            _opponentSideAgents.AddRange(opponentSideAgents);
            _onFightEnd = onFightEndDelegate;
            IsThereActiveFight = true;
            foreach (Agent agent in _playerSideAgents)
            {
                agent.SetTeam(Mission.PlayerTeam, true);
            }
            foreach (Agent agent in _opponentSideAgents)
            {
                agent.SetTeam(Mission.PlayerEnemyTeam, true);
                agent.SetWatchState(Agent.WatchState.Alarmed);
            }
            Mission.SetMissionMode(MissionMode.Battle, false);
        }

        // The player side wins when no opponent is left standing.
        public void EndFight()
        {
            if (!IsThereActiveFight)
            {
                return;
            }
            IsThereActiveFight = false;
            bool isPlayerSideWon = !_opponentSideAgents.Any(a => a.IsActive()) && _playerSideAgents.Any(a => a.IsActive());
            Mission.SetMissionMode(MissionMode.StartUp, false);
            OnFightEndDelegate onFightEnd = _onFightEnd;
            _onFightEnd = null;
            onFightEnd?.Invoke(isPlayerSideWon);
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (IsThereActiveFight && (!_playerSideAgents.Any(a => a.IsActive()) || !_opponentSideAgents.Any(a => a.IsActive())))
            {
                EndFight();
            }
        }
    }

    // The sandbox's agent housekeeping: usable points by tag, teleports and sending agents to their targets.
    public class MissionAgentHandler : MissionLogic
    {
        public List<UsableMachine> GetAllUsablePointsWithTag(string tag)
        {
            return Mission.MissionObjects.FindAllWithType<UsableMachine>().Where(m => m.GameEntity != null && m.GameEntity.HasTag(tag)).ToList();
        }

        public void TeleportTargetAgentNearReferenceAgent(Agent referenceAgent, Agent teleportAgent, bool teleportFollowers, bool teleportOpposite)
        {
            Vec3 offset = referenceAgent.LookDirection * (teleportOpposite ? -1f : 1f);
            teleportAgent.TeleportToPosition(referenceAgent.Position + offset);
        }

        // Moves the agent straight to where its navigator sends it: its usable machine, or the
        // area marker named by its special target tag.
        public void SimulateAgent(Agent agent)
        {
            AgentNavigator navigator = agent.GetComponent<CampaignAgentComponent>()?.AgentNavigator;
            if (navigator == null)
            {
                return;
            }
            if (navigator.TargetUsableMachine?.GameEntity != null)
            {
                agent.TeleportToPosition(navigator.TargetUsableMachine.GameEntity.GlobalPosition);
                return;
            }
            AreaMarker marker = Mission.MissionObjects.FindAllWithType<AreaMarker>().FirstOrDefault(m => m.Tag == navigator.SpecialTargetTag);
            if (marker?.GameEntity != null)
            {
                agent.TeleportToPosition(marker.GameEntity.GlobalPosition);
            }
        }
    }

    // A mission that opens on a conversation and turns into a fight when asked.
    public class CombatMissionWithDialogueController : MissionLogic
    {
        public bool IsFightStarted { get; private set; }

        public void StartFight(bool hasPlayerChangedSide)
        {
            IsFightStarted = true;
            Agent main = Mission.MainAgent;
            foreach (Agent agent in Mission.Agents.ToList())
            {
                if (agent != main && (main == null || !agent.IsFriendOf(main)))
                {
                    agent.SetTeam(Mission.PlayerEnemyTeam, true);
                    agent.SetWatchState(Agent.WatchState.Alarmed);
                }
            }
            Mission.SetMissionMode(MissionMode.Battle, false);
        }
    }
}
