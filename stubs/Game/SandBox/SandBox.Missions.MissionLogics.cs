// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Conversation;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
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

        private bool _opponentsBeaten;

        public bool IsThereActiveFight { get; private set; }

        public void StartCustomFight(List<Agent> playerSideAgents, List<Agent> opponentSideAgents, bool dropWeapons, bool isItemUseDisabled, OnFightEndDelegate onFightEndDelegate)
        {
            _playerSideAgents.Clear();
            _playerSideAgents.AddRange(playerSideAgents);
            _opponentSideAgents.Clear();
            _opponentSideAgents.AddRange(opponentSideAgents);
            _onFightEnd = onFightEndDelegate;
            _opponentsBeaten = false;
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

        // The player side has won only when its last opponent fell during the fight; a fight
        // ended otherwise (the player ran off, or fell) is not won.
        public void EndFight()
        {
            if (!IsThereActiveFight)
            {
                return;
            }
            IsThereActiveFight = false;
            bool isPlayerSideWon = _opponentsBeaten && _playerSideAgents.Any(a => a.IsActive());
            Mission.SetMissionMode(MissionMode.StartUp, false);
            OnFightEndDelegate onFightEnd = _onFightEnd;
            _onFightEnd = null;
            onFightEnd?.Invoke(isPlayerSideWon);
        }

        public override void OnAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            if (IsThereActiveFight && (!_playerSideAgents.Any(a => a.IsActive()) || !_opponentSideAgents.Any(a => a.IsActive())))
            {
                _opponentsBeaten = _opponentSideAgents.Contains(affectedAgent) && !_opponentSideAgents.Any(a => a.IsActive());
                EndFight();
            }
        }
    }

    // The sandbox's agent housekeeping: it spawns the player and the location's characters,
    // finds usable points by tag, teleports agents and sends them to their targets.
    public class MissionAgentHandler : MissionLogic
    {
        private const float SpawnPointSpacing = 40f;

        private readonly HashSet<GameEntity> _takenSpawnPoints = new HashSet<GameEntity>();

        private int _addedSpawnPoints;

        public MissionAgentHandler(Location location = null, string playerSpawnTag = null, CharacterObject talkToCharacter = null)
        {
            Location = location;
            PlayerSpawnTag = playerSpawnTag;
            TalkToCharacter = talkToCharacter;
        }

        public Location Location { get; }

        public string PlayerSpawnTag { get; }

        public CharacterObject TalkToCharacter { get; }

        // The player comes first; the campaign then fills the location, and its characters spawn.
        public override void AfterStart()
        {
            Hero mainHero = Hero.MainHero;
            if (mainHero != null)
            {
                SpawnCharacter(mainHero.CharacterObject, Mission.PlayerTeam, PlayerSpawnTag, true, mainHero.CivilianEquipment, null);
            }
            if (Campaign.Current != null && Location != null)
            {
                CampaignEventDispatcher.Instance.OnLocationCharactersAreReadyToSpawn(GetUnusedUsablePointCount());
            }
            if (Location != null)
            {
                foreach (LocationCharacter locationCharacter in Location.GetCharacterList().ToList())
                {
                    if (!locationCharacter.IsHidden)
                    {
                        SpawnLocationCharacter(locationCharacter);
                    }
                }
            }
            Agent talkTo = TalkToCharacter != null ? Mission.Agents.FirstOrDefault(a => a.Character == TalkToCharacter) : null;
            if (talkTo != null)
            {
                ConversationMission.StartConversationWithAgent(talkTo);
            }
        }

        // Friends join the player's team, enemies the enemy team; neutral characters have no team.
        public Agent SpawnLocationCharacter(LocationCharacter locationCharacter)
        {
            Team team = locationCharacter.CharacterRelation == LocationCharacter.CharacterRelations.Friendly ? Mission.PlayerTeam : locationCharacter.CharacterRelation == LocationCharacter.CharacterRelations.Enemy ? Mission.PlayerEnemyTeam : null;
            BasicCharacterObject character = locationCharacter.Character;
            Equipment equipment = locationCharacter.UseCivilianEquipment ? character?.FirstCivilianEquipment : character?.FirstBattleEquipment;
            Agent agent = SpawnCharacter(character, team, locationCharacter.SpawnTag, false, equipment, locationCharacter.ActionSetCode);
            agent.Age = locationCharacter.AgentData.AgentAge;
            CampaignAgentComponent component = new CampaignAgentComponent(agent);
            agent.AddComponent(component);
            component.CreateAgentNavigator();
            locationCharacter.AddBehaviors?.Invoke(agent);
            return agent;
        }

        private Agent SpawnCharacter(BasicCharacterObject character, Team team, string spawnTag, bool isMainAgent, Equipment equipment, string actionSetCode)
        {
            Vec3 position = string.IsNullOrEmpty(spawnTag) ? Vec3.Zero : isMainAgent ? Mission.Scene.FindEntityWithTag(spawnTag).GlobalPosition : TakeSpawnPoint(spawnTag);
            Agent agent = Mission.SpawnAgent(character, team, position, isMainAgent, equipment);
            agent.ActionSet = new MBActionSet(actionSetCode);
            TroopAgents.SetHeroHealth(agent, (character as CharacterObject)?.HeroObject);
            return agent;
        }

        // A character takes a point of its tag that no one took yet; the placeholder scene has as
        // many as are asked for, each further one 40 m along from the last.
        private Vec3 TakeSpawnPoint(string spawnTag)
        {
            GameEntity point = Mission.Scene.Entities.FirstOrDefault(e => e.HasTag(spawnTag) && !_takenSpawnPoints.Contains(e));
            if (point == null)
            {
                point = new GameEntity(spawnTag);
                point.Tags.Add(spawnTag);
                _addedSpawnPoints++;
                point.SetLocalPosition(new Vec3(SpawnPointSpacing * _addedSpawnPoints, 0f, 0f));
                Mission.Scene.AddEntity(point);
            }
            _takenSpawnPoints.Add(point);
            return point.GlobalPosition;
        }

        // Free standing points of the scene's usable machines, by tag.
        private Dictionary<string, int> GetUnusedUsablePointCount()
        {
            Dictionary<string, int> counts = new Dictionary<string, int>();
            foreach (UsableMachine machine in Mission.MissionObjects.FindAllWithType<UsableMachine>())
            {
                if (machine.GameEntity == null)
                {
                    continue;
                }
                foreach (string tag in machine.GameEntity.Tags)
                {
                    counts.TryGetValue(tag, out int count);
                    counts[tag] = count + machine.StandingPoints.Count(p => !p.HasUser);
                }
            }
            return counts;
        }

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
