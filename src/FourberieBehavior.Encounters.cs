/*
 * Starts scripted fights inside a mission and settles the result of an alley fight. Each start
 * method takes the current one-to-one conversation agent as the opponent. It refills the shared
 * static playerSideAgents and opponentSideAgents lists, putting the main agent first, and picks
 * extra fighters from flags stored as keys in _crimeValue. It then passes both lists and a
 * callback to the mission's MissionFightHandler.StartCustomFight. The methods also leave
 * _missionFightHandler, _fightPosition, _alley and _asstarget as static state, so they must run
 * while a mission and its conversation agent exist.
 */
using SandBox;
using SandBox.Missions;
using SandBox.Missions.AgentBehaviors;
using SandBox.Missions.MissionLogics;
using SandBox.Objects.AnimationPoints;
using SandBox.View.Missions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security;
using System.Xml.Linq;
using System.Xml.Serialization;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Barterables;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.LogEntries;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.MusicAndSound;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.CampaignSystem.Source.MapEvents;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.KillNotification;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Picks one of three setups from _crimeValue. Key 512 gives a lone strengthened opponent.
        /// Key 104 gathers helpers within a radius, and that key is used only once. With neither
        /// key, the whole mission is scanned for outlaw-type fighters.
        /// </summary>
        public static void FstartEncounterGlobal()
        {
            _missionFightHandler = Mission.Current.GetMissionBehavior<MissionFightHandler>();
            _fightPosition = Agent.Main.Position;
            Agent opponent = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            // The lists are reused across fights, so earlier combatants are cleared before the
            // sides are rebuilt.
            if (playerSideAgents != null)
            playerSideAgents.Clear();
            if (opponentSideAgents != null)
            opponentSideAgents.Clear();

            playerSideAgents.Add(Agent.Main);

            // Only the key's presence matters here. Nearby agents and companions are not looked
            // at, and if there is no conversation agent the opponent side stays empty.
            if (_crimeValue.TryGetValue(512, out _))
            {
                if (opponent != null)
                {
                    // Both the limit and the current health are set, so the opponent starts at a
                    // full 200 rather than being capped at its old maximum.
                    opponent.BaseHealthLimit = 200;
                    opponent.Health = 200;
                    opponentSideAgents.Add(opponent);
                }

            }
            else if (_crimeValue.TryGetValue(104, out int neargardrangeap))
            {
                // The value stored under key 104 is the search radius. For example, a value of 15
                // gathers agents within 15 units of the player's 2D position.
                if (opponent != null)
                {
                    opponentSideAgents.Add(opponent);

                    MBList<Agent> nearbyagents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, neargardrangeap, []);
                    foreach (Agent collabo in nearbyagents)
                    {
                        CharacterObject charcollabo = (CharacterObject)collabo.Character;
                        if (collabo != null && charcollabo != null && collabo.IsHuman)
                        {

                            // Bodyguards are drawn in only when the opponent is a hero. An agent
                            // that matches here skips the else-if below, so this test adds it
                            // once.
                            if (opponent.Character.IsHero && charcollabo.StringId.Contains("gangleader_bodyguard"))
                            {
                                opponentSideAgents.Add(collabo);
                            }
                            else if (collabo != opponent && !charcollabo.IsHero && (charcollabo.Occupation == Occupation.Bandit || charcollabo.Occupation == Occupation.Mercenary || charcollabo.Occupation == Occupation.Outlaw))
                            {
                                opponentSideAgents.Add(collabo);
                            }

                            // This test is separate from the opponent tests, so any companion hero
                            // in range fights on the player's side.
                            if (charcollabo.IsHero && charcollabo.HeroObject.IsPlayerCompanion)
                            {
                                playerSideAgents.Add(collabo);
                            }
                        }
                    }
                }
                else
                {
                    // With no conversation agent there is no bodyguard rule, and only nearby
                    // non-hero bandits, mercenaries and outlaws oppose the player.
                    MBList<Agent> nearbyagents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, neargardrangeap, []);
                    foreach (Agent collabo in nearbyagents)
                    {
                        CharacterObject charcollabo = (CharacterObject)collabo.Character;
                        if (collabo != null && charcollabo != null && collabo.IsHuman)
                        {
                            if (!charcollabo.IsHero && (charcollabo.Occupation == Occupation.Bandit || charcollabo.Occupation == Occupation.Mercenary || charcollabo.Occupation == Occupation.Outlaw))
                            {
                                opponentSideAgents.Add(collabo);
                            }

                            if (charcollabo.IsHero && charcollabo.HeroObject.IsPlayerCompanion)
                            {
                                playerSideAgents.Add(collabo);
                            }
                        }
                    }
                }
                // Removing the key makes the radius setup apply once. The next call falls through
                // to another branch unless the key is set again.
                _ = _crimeValue.Remove(104);
            }
            else
            {

                // Companions that will not fight are collected here and faded out after the scan.
                List<Agent> PcompanionsToAdd = [];

                foreach (Agent item in Mission.Current.Agents)
                {
                    CharacterObject charitem = (CharacterObject)item.Character;
                    if (item != null && charitem != null && item.IsHuman)
                    {

                        // The conversation agent is not added on its own in this branch. It joins
                        // only if it passes this same occupation test.
                        if (item.IsActive() && !item.IsMainAgent && !charitem.IsHero && (charitem.Occupation == Occupation.Bandit || charitem.Occupation == Occupation.Mercenary || charitem.Occupation == Occupation.Outlaw))
                        {
                            opponentSideAgents.Add(item);
                        }

                        if (charitem.IsHero && charitem.HeroObject.IsPlayerCompanion)
                        {
                            AgentNavigator agPC = item.GetComponent<CampaignAgentComponent>().AgentNavigator;
                            // While key 102 is present, every companion goes to the hidden list,
                            // including those following the player.
                            if (!_crimeValue.ContainsKey(102) && agPC?.GetActiveBehavior() is FollowAgentBehavior)
                            {
                                playerSideAgents.Add(item);
                            }
                            else
                            {
                                PcompanionsToAdd.Add(item);
                            }
                        }
                    }
                }
                if (PcompanionsToAdd.Any())
                {
                    foreach (Agent companiontohide in PcompanionsToAdd)
                    {
                        companiontohide.FadeOut(true, true);
                    }
                }
            }

            // The handler is fetched again rather than read from _missionFightHandler.
            // AfterMathsFightInside receives whether the player side won.
            Mission.Current.GetMissionBehavior<MissionFightHandler>().StartCustomFight(playerSideAgents, opponentSideAgents, false, false, AfterMathsFightInside);
        }
        /// <summary>
        /// A one-on-one fight between the main agent and the conversation agent. Optional flags set
        /// up a hand-to-hand mode and record the opponent as a target.
        /// </summary>
        public static void FstartEncounterDuel()
        {
            _missionFightHandler = Mission.Current.GetMissionBehavior<MissionFightHandler>();
            Agent opponent = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            if (playerSideAgents != null)
            playerSideAgents.Clear();
            if (opponentSideAgents != null)
            opponentSideAgents.Clear();

            playerSideAgents.Add(Agent.Main);


            // With no conversation agent, the fight starts with an empty opponent side and neither
            // flag is checked.
            if (opponent != null)
            {
                if (_crimeValue.TryGetValue(103, out _))
                {
                    // Key 103 turns on a static damage flag that is not reset in this method. It
                    // also switches off the opponent's flee behaviour so it stays in the duel.
                    FModelDamage._HandToHandBonusActive = true;
                    ((FleeBehavior)(opponent.GetComponent<CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<AlarmedBehaviorGroup>()).GetBehavior<FleeBehavior>()).IsActive = false;
                    // Outside a settlement, allied heroes are left as they are.
                    if (Settlement.CurrentSettlement != null)
                    {
                        List<Agent> PcompanionsToAdd = [];
                        foreach (Agent item in Mission.Current.Agents)
                        {
                            if (item != null && item.IsHuman && item.IsHero && !item.IsMainAgent)
                            {
                                CharacterObject charitem = (CharacterObject)item.Character;
                                Hero hero = charitem.HeroObject;
                                // Covers every hero sharing the main hero's map faction, not only
                                // companions.
                                if (hero.MapFaction != null && hero.MapFaction == Hero.MainHero.MapFaction)
                                {
                                    DailyBehaviorGroup agPC = item.GetComponent<CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<DailyBehaviorGroup>();
                                    // Allies following the player are faded out. Other allies are
                                    // moved to the spectator team.
                                    if (agPC.GetActiveBehavior() != null && agPC.GetActiveBehavior() is FollowAgentBehavior)
                                    {
                                        PcompanionsToAdd.Add(item);
                                    }
                                    else
                                    {
                                        item.SetTeam(Mission.Current.SpectatorTeam, false);
                                    }
                                }
                            }
                        }
                        if (PcompanionsToAdd.Any())
                        {
                            foreach (Agent companiontohide in PcompanionsToAdd)
                            {
                                companiontohide.FadeOut(true, true);
                            }
                        }
                    }
                }
                // With key 551, the fight position becomes the opponent's position and the
                // opponent is stored in _asstarget. Without it, _fightPosition keeps whatever
                // value it already had.
                if (_crimeValue.TryGetValue(551, out _))
                {
                    _fightPosition = opponent.Position;
                    _asstarget = opponent;
                }
                opponentSideAgents.Add(opponent);
            }


            Mission.Current.GetMissionBehavior<MissionFightHandler>().StartCustomFight(playerSideAgents, opponentSideAgents, false, false, AfterMathsFightInside);
        }
        /// <summary>
        /// Fights the members of the opponent's alley within 30 units of the player.
        /// AfterMathsFightAlley then uses the stored _alley.
        /// </summary>
        public static void FstartEncounterAlley()
        {
            _fightPosition = Agent.Main.Position;
            //Setting up the agents and sides
            _missionFightHandler = Mission.Current.GetMissionBehavior<MissionFightHandler>();
            Agent opponent = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            // If the opponent belongs to no alley, _alley is null. In that case any nearby
            // non-hero whose navigator also has no alley matches the member test below.
            _alley = opponent.GetComponent<CampaignAgentComponent>().AgentNavigator.MemberOfAlley;

            if (playerSideAgents != null)
            playerSideAgents.Clear();
            if (opponentSideAgents != null)
            opponentSideAgents.Clear();

            playerSideAgents.Add(Agent.Main);
            List<Agent> PcompanionsToAdd = [];
            // The radius is fixed at 30 here, while the general setup takes its radius from key
            // 104.
            MBList<Agent> nearbyagents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, 30, []);
            foreach (Agent coAgent in nearbyagents)
            {
                CharacterObject charcollabo = (CharacterObject)coAgent.Character;
                AgentNavigator agentnavigator = coAgent.GetComponent<CampaignAgentComponent>()?.AgentNavigator;
                if (coAgent != null && charcollabo != null && coAgent.IsHuman && agentnavigator != null)
                {
                    // Agents without a CampaignAgentComponent have a null navigator and are
                    // skipped entirely. The conversation agent joins only if it passes this test.
                    if (coAgent.IsActive() && !coAgent.IsMainAgent && !charcollabo.IsHero && agentnavigator.MemberOfAlley == _alley)
                    {
                        opponentSideAgents.Add(coAgent);
                    }

                    if (charcollabo.IsHero && charcollabo.HeroObject.IsPlayerCompanion)
                    {
                        // Only companions currently following the player fight. The rest are
                        // hidden below.
                        if (agentnavigator?.GetActiveBehavior() is FollowAgentBehavior)
                        {
                            playerSideAgents.Add(coAgent);
                        }
                        else
                        {
                            PcompanionsToAdd.Add(coAgent);
                        }
                    }
                }
            }
            if (PcompanionsToAdd.Any())
            {
                foreach (Agent companiontohide in PcompanionsToAdd)
                {
                    // The first argument here is false, while the other two methods pass true.
                    companiontohide.FadeOut(false, true);
                }
            }
            Mission.Current.GetMissionBehavior<MissionFightHandler>().StartCustomFight(playerSideAgents, opponentSideAgents, false, false, AfterMathsFightAlley);
        }

        /// <summary>
        /// On a win with a known alley, the alley owner's relation drops and the alley is handed to
        /// an assigned gang leader if one exists. On a loss where the player is down, the
        /// unconscious menu is queued. Every path clears _fightPosition.
        /// </summary>
        private static void AfterMathsFightAlley(bool isPlayerSideWon)
        {
            if (isPlayerSideWon)
            {
                if (_alley != null)
                {
                    // Lowers the player's relation with the alley owner by 5 before any change of
                    // ownership.
                    ChangeRelationAction.ApplyPlayerRelation(_alley.Owner, -5, true, true);
                    SkillLevelingManager.OnAlleyCleared(_alley);
                    // _assignedGl maps a settlement's StringId to a hero's StringId. If there is
                    // no entry, the alley keeps its current owner.
                    if (_assignedGl.TryGetValue(_alley.Settlement.StringId, out string compaGlString))
                    {
                        // Only alive heroes are searched, so an assigned leader who has died
                        // leaves ownership unchanged.
                        Hero gl = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == compaGlString);
                        if (gl != null)
                        {
                            // The new owner gains 5 power along with the alley.
                            _alley.SetOwner(gl);
                            gl.AddPower(5f);
                        }
                    }
                }
            }
            else if (Agent.Main == null || !Agent.Main.IsActive())
            {
                // A loss where the player is still active queues no menu.
                Campaign.Current.GameMenuManager.SetNextMenu("settlement_player_unconscious");
            }
            // Resetting to Vec3.Invalid marks that no alley fight position is in effect any more.
            _fightPosition = Vec3.Invalid;
        }
    }
}
