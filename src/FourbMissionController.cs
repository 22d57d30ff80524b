/*
 * Runs stealth and crime gameplay inside settlement missions. AfterStart records whether the scene
 * is a non-battle settlement location other than the arena, and that flag gates the tick. The tick
 * handles a scripted conversation trigger and quick or menu-driven pickpocketing of the nearest
 * eligible agent, and in battle mode it ends a fight once a flagged condition holds. Static
 * helpers test guard line of sight, move a shared suspicion gauge, spread alarms, set up stealth
 * kills, swap the player's gear with a looted corpse and outline evidence objects. Shared state
 * lives in static fields and in the integer-keyed FourberieBehavior._crimeValue dictionary, so it
 * outlives any one instance. _alertTimer and _actionTimer are used by the alarm helpers without
 * null checks, so they must be assigned before those helpers run.
 */
using SandBox;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Core;
using TaleWorlds.DotNet;
using TaleWorlds.Engine;
using TaleWorlds.InputSystem;
using TaleWorlds.Library;
using MathF = TaleWorlds.Library.MathF;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using static TaleWorlds.Core.ItemObject;
using SandBox.Conversation;
using SandBox.Missions.AgentBehaviors;
using SandBox.Missions.MissionLogics;
using SandBox.View.Missions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.QuestBase;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.SceneInformationPopupTypes;
using TaleWorlds.CampaignSystem.Issues.IssueQuestTasks;
using TaleWorlds.CampaignSystem.Conversation.Tags;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Engine.Screens;
using TaleWorlds.ScreenSystem;
using TaleWorlds.CampaignSystem.Quests;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using SandBox.Objects.Usables;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem.Encounters.SiegeEncounterProcess;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.MountAndBlade.View.MissionViews;
using System.Data;

namespace Fourberie
{
    /// <summary>
    /// The engine drives the override methods. Static members can be used without an instance and
    /// are shared by all instances, so values such as the gauge, the agent lists and
    /// _agentSpecialAtck carry over unless something clears them.
    /// </summary>
    public class FourbMissionController : MissionLogic
    {
        /// <summary>
        /// _alertTimer is reset whenever the suspicion gauge is raised and when a fight ends.
        /// _actionTimer spaces stealth-kill setups: AlarmCheck only calls StealthKillRoutine once
        /// more than 2 seconds have elapsed, then resets it.
        /// </summary>
        public static BasicMissionTimer _basicTimer, _alertTimer, _actionTimer;
        /// <summary>
        /// Holds the latest health of friendly heroes, written by OnAgentHit in banditry missions.
        /// The key is removed before Add, so a character hit twice keeps one entry with the newer
        /// value and Add never meets a duplicate key.
        /// </summary>
        public static Dictionary<BasicCharacterObject, int> _agentHealthCounter = new Dictionary<BasicCharacterObject, int>();
        /// <summary>
        /// Agent currently set up for a stealth kill by StealthKillRoutine. When another agent is
        /// chosen, this one gets 95 health back if it is still active and alive. AfterStart clears
        /// it.
        /// </summary>
        public static Agent _agentSpecialAtck;
        /// <summary>
        /// When the pickpocket target is this agent, a success writes 1 under key 404, and the hold
        /// menu offers an extra keys option.
        /// </summary>
        public static Agent _agentAction;
        /// <summary>
        /// Computed once in AfterStart by conditionsCheck. While it is false, OnMissionTick does
        /// nothing beyond the base call.
        /// </summary>
        private bool _isInitialMissionChecked;
        /// <summary>
        /// Suspicion gauge. Raising it clamps at _suspicionGaugeMax, and lowering it clamps at
        /// _witnessMalus, so witness penalties form a floor. A full gauge makes SetAlarmedRoutine
        /// alarm the agent it is called for.
        /// </summary>
        public static int _guardCountAggroRefresh;
        /// <summary>
        /// Grows by 50 each time a failed pickpocket on a non-soldier target is noticed. Example:
        /// two noticed failures give 100, and from then on AlarmJauge never lowers the gauge below
        /// 100.
        /// </summary>
        public static int _witnessMalus;
        /// <summary>
        /// Guards examined by AlarmCheck when one guard's alarm spreads to others within
        /// alarmZoneRadius of it.
        /// </summary>
        public static List<Agent> _missionGuardAgents = new List<Agent>();
        /// <summary>
        /// Extra agents alarmed within 10 units of a guard when the alarm triggers in the
        /// fo_escapecamp location.
        /// </summary>
        public static List<Agent> _missionSubAgents = new List<Agent>();
        /// <summary>
        /// Bodies that LootCorpse may take equipment from. An entry is removed once looted, so it
        /// cannot be used twice.
        /// </summary>
        public static List<Agent> _missionLootAgents = new List<Agent>();
        public static readonly float _sightRange = 30f;
        /// <summary>
        /// Upper bound of the suspicion gauge. SetAlarmedRoutine also pins the gauge here whenever
        /// it alarms an agent.
        /// </summary>
        public static readonly int _suspicionGaugeMax = 1000;
        /// <summary>
        /// Counts bandit agents that joined the player team during this instance. The inspiration
        /// message is shown whenever the team-change handler runs with this count at exactly one.
        /// </summary>
        private int _countCheck = 0;

        /// <summary>
        /// Set once LootCorpse has put a corpse's equipment on the player.
        /// </summary>
        public static bool _isDisguised = false;

        /// <summary>
        /// Entity currently outlined by RogueInstinct. Pressing F only opens the evidence inquiry
        /// while this is set.
        /// </summary>
        public static GameEntity _gameEntity;

        /// <summary>
        /// Static readonly key settings are read from Settings.Instance once, when the type is
        /// initialised, so later settings changes do not reach them. The two instance fields below
        /// are read each time a controller is constructed.
        /// </summary>
        public static readonly InputKey _lootCorpsesHoldButton = Settings.Instance.LootCorpsesHoldButton;
        public static readonly bool _lootCorpsesOneButton = Settings.Instance.LootCorpsesOneButton;
        public static readonly InputKey _lootCorpsesButton = Settings.Instance.LootCorpsesButton;
        private readonly InputKey _pickPocketQuickButton = Settings.Instance.PickPocketQuickButton;
        private readonly InputKey _pickPocketHoldButton = Settings.Instance.PickPocketHoldButton;

        /// <summary>
        /// Cleanup when the logic leaves the mission. The hand-to-hand damage flag and the banditry
        /// flag are turned off, and key 5560 is dropped so a later AfterStart no longer hides the
        /// tagged entities.
        /// </summary>
        public override void OnRemoveBehavior()
        {
            FModelDamage._HandToHandBonusActive = false;
            // Any exception from removing pit fight characters is discarded, so the flag resets
            // after it still run.
            try
            {
                if (FourbFightClubBehavior._pitFight != null)
                {
                    FourbFightClubBehavior._pitFight.RemoveAllCharacters();
                }
            }
            catch 
            { }
            FourberieBehavior._isBanditryMission = false;
            FourberieBehavior._crimeValue.Remove(5560);
            base.OnRemoveBehavior();
        }

        /// <summary>
        /// Only acts while key 557 holds 10. A non-hero human bandit joining the player team gets
        /// its base health limit raised by a fifth. The base handler is called only for agents
        /// joining the player team in that state.
        /// </summary>
        public override void OnAgentTeamChanged(Team prevTeam, Team newTeam, Agent agent)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(557, out var activedaytimer) && activedaytimer == 10)
            {
                if (Mission.PlayerTeam != null && newTeam == Mission.PlayerTeam)
                {
                    base.OnAgentTeamChanged(prevTeam, newTeam, agent);
                    if (agent.IsHuman && !agent.IsHero)
                    {
                        if (agent.Character != null)
                        {
                            if (agent.Character is CharacterObject character && character.Occupation == Occupation.Bandit)
                            {
                                _countCheck++;
                                // Multiplying by 1.2 matches the 20 percent shown in the message:
                                // a limit of 100 becomes 120.
                                agent.BaseHealthLimit = agent.BaseHealthLimit * 1.2f;
                            }
                        }
                    }
                }
                if (_countCheck == 1)
                {
                    var bonushealth = 20;
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x77}Bandit type troops are inspired by the Bulla's Brand (Base health +{VAL}%).").SetTextVariable("VAL", bonushealth).ToString(), Colors.Green));
                }
            }
        }

        /// <summary>
        /// Clears the stealth-kill target and evaluates the mission gate once. While key 5560 is
        /// present, it also hides every scene entity tagged lvl_1 or lvl_2 through FadeOut.
        /// </summary>
        public override void AfterStart()
        {
            base.AfterStart();
            _agentSpecialAtck = null;
            // Evaluated here rather than on every tick, so the tick logic follows the state of the
            // mission at its start.
            _isInitialMissionChecked = conditionsCheck();
            if (FourberieBehavior._crimeValue.ContainsKey(5560))
            {
                List<GameEntity> scene_list_ga = new List<GameEntity>();
                Mission.Current.Scene.GetEntities(ref scene_list_ga);
                foreach (GameEntity item_ga in scene_list_ga)
                {
                    if (item_ga != null && item_ga != null && ((item_ga.HasTag("lvl_1")) || (item_ga.HasTag("lvl_2"))))
                    {
                        item_ga.FadeOut(0f, false);
                    }
                }
            }
        }

        /// <summary>
        /// True only outside field and siege battles, inside a settlement, with a campaign location
        /// whose id is not arena. Because of short-circuit order, the location's StringId is only
        /// read after the location is known to be non-null.
        /// </summary>
        private bool conditionsCheck()
        {
            return !Mission.Current.IsFieldBattle && !Mission.Current.IsSiegeBattle && Settlement.CurrentSettlement != null && CampaignMission.Current.Location != null && CampaignMission.Current.Location.StringId != "arena";
        }

        /// <summary>
        /// During banditry missions, stores the health of a hero that is the player or a friend of
        /// the player each time it is hit. The value is truncated to int, so 57.8 is stored as 57.
        /// Nothing is recorded when there is no main agent.
        /// </summary>
        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            base.OnAgentHit(affectedAgent, affectorAgent, in affectorWeapon, in blow, in attackCollisionData);
            if (Agent.Main != null)
            {
                if (FourberieBehavior._isBanditryMission)
                {
                    if (affectedAgent.IsHero && (affectedAgent.IsMainAgent || affectedAgent.IsFriendOf(Agent.Main)))
                    {
                        _agentHealthCounter.Remove(affectedAgent.Character);
                        _agentHealthCounter.Add(affectedAgent.Character, (int)affectedAgent.Health);
                    }
                }
            }
        }

        /// <summary>
        /// On the configured key press, takes the equipment of one nearby downed loot agent and
        /// dresses the player in it, marking them disguised. In single-button mode only the loot
        /// key is needed; otherwise the hold key must be down while the loot key is pressed.
        /// </summary>
        public static void LootCorpse()
        {
            bool flag = _lootCorpsesOneButton ? Input.IsKeyPressed(_lootCorpsesButton) : (Input.IsKeyDown(_lootCorpsesHoldButton) && Input.IsKeyPressed(_lootCorpsesButton));
            if (flag)
            {
                List<Agent> LootAgents = new List<Agent>();
                // A track distance below 2 and a killed or unconscious state select bodies next to
                // the player. The first one whose character is a CharacterObject is used.
                foreach (Agent item in _missionLootAgents.Where(x => x != null && x.GetTrackDistanceToMainAgent() < 2f && (x.State == AgentState.Killed || x.State == AgentState.Unconscious)))
                {
                    if (item != null)
                    {
                        if (item.Character is CharacterObject character)
                        {
                            var location = CampaignMission.Current.Location;
                            // Only in the center or prison locations does the swap also change the
                            // hero's stored civilian equipment and record the disguise state.
                            if (location != null && (location.StringId == "center" || location.StringId == "prison"))
                            {
                                // Key 1140 is written only if absent, so repeated looting keeps
                                // the state from before the first loot. A value of 0 means the
                                // campaign disguise flag was on (it is now cleared), and 1 means
                                // it was off. RogueInstinct reads this back when evidence is
                                // taken: it restores equipment from _equipbckup and turns the flag
                                // back on for 0.
                                if (!FourberieBehavior._crimeValue.ContainsKey(1140))
                                {
                                    if (Campaign.Current.IsMainHeroDisguised)
                                    {
                                        FourberieBehavior._crimeValue.Remove(1140);
                                        FourberieBehavior._crimeValue.Add(1140, 0);
                                        Campaign.Current.IsMainHeroDisguised = false;
                                    }
                                    else
                                    {
                                        FourberieBehavior._crimeValue.Remove(1140);
                                        FourberieBehavior._crimeValue.Add(1140, 1);
                                    }
                                }

                                // Armor comes from the corpse's first battle equipment. The loop
                                // then puts the weapon slots back from
                                // FourberieBehavior._equipbckup, so only non-weapon slots take the
                                // corpse's items.
                                Hero.MainHero.CivilianEquipment.FillFrom(character.FirstBattleEquipment);
                                for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; ++i)
                                {
                                    Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(i, FourberieBehavior._equipbckup.GetEquipmentFromSlot(i));
                                }
                            }

                            // Items in the player's occupied weapon slots are dropped before the
                            // spawn equipment is swapped.
                            for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; ++i)
                            {
                                if (Agent.Main.Equipment[i].CurrentUsageItem != null)
                                {
                                    Agent.Main.DropItem(i);
                                }
                            }

                            // The player agent is re-equipped and redrawn with the corpse's battle
                            // equipment.
                            Agent.Main.UpdateSpawnEquipmentAndRefreshVisuals(character.FirstBattleEquipment);

                            // Weapons that came with that equipment are removed again, leaving the
                            // agent with the corpse's armor and empty weapon slots.
                            for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; ++i)
                            {
                                if (Agent.Main.Equipment[i].CurrentUsageItem != null)
                                {
                                    Agent.Main.RemoveEquippedWeapon(i);
                                }
                            }

                            LootAgents.Add(item);
                            _isDisguised = true;
                            // Only one body is looted per key press.
                            break;
                        }
                    }
                }

                // Removal happens after the loop, because removing from _missionLootAgents while
                // enumerating it through Where would throw an InvalidOperationException.
                if (LootAgents.Any())
                {
                    foreach (Agent item in LootAgents)
                    {
                        _missionLootAgents.Remove(item);
                    }
                }
            }
        }

        /// <summary>
        /// Per-frame entry point that runs only with a main agent and a passed start check. Outside
        /// battle and conversation it handles a scripted meeting and pickpocketing; in battle it
        /// checks whether the current fight should end.
        /// </summary>
        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            if (Agent.Main != null && _isInitialMissionChecked)
            {
                if (Mission.Current.Mode != MissionMode.Battle && Mission.Current.Mode != MissionMode.Conversation)
                {
                    // While key 511 exists in a town, the tick only looks for the meeting. In the
                    // center location, the first male human gang leader with id fb_assassin_tier_1
                    // is teleported together with the player through MissionAgentHandler, and a
                    // conversation starts. Key 511 is swapped for 512 = 0 first, so this runs
                    // once. The return skips pickpocketing on every tick while 511 remains, even
                    // outside the center.
                    if (FourberieBehavior._crimeValue.TryGetValue(511, out _) && Settlement.CurrentSettlement.IsTown)
                    {
                        var location = CampaignMission.Current.Location;
                        if (location != null && location.StringId == "center")
                        {
                            foreach (var agent in Mission.Current.Agents.Where(x => !x.IsMainAgent && x.IsHuman && !x.IsFemale))
                            {
                                if (agent != null)
                                {
                                    if (agent.Character is CharacterObject character)
                                    {
                                        if (character.Occupation == Occupation.GangLeader && character.StringId == "fb_assassin_tier_1")
                                        {
                                            FourberieBehavior._crimeValue.Remove(511);
                                            FourberieBehavior._crimeValue.Remove(512);
                                            FourberieBehavior._crimeValue.Add(512, 0);

                                            Mission.Current.GetMissionBehavior<MissionAgentHandler>().TeleportTargetAgentNearReferenceAgent(Agent.Main, agent, true, false);
                                            ConversationMission.StartConversationWithAgent(agent);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        return;
                    }

                    // Pickpocketing is available only while key 550 is absent.
                    if (!FourberieBehavior._crimeValue.TryGetValue(550, out var pickpocketing))
                    {
                        if (Input.IsKeyPressed(_pickPocketQuickButton))
                        {
                            // A guard within 20 units that faces the player with a clear line of
                            // sight blocks the attempt.
                            if (Canseeya(20f))
                            {
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm41}A guard is watching you...").ToString()));
                            }
                            else
                            {
                                // Candidates are reachable, active, non-main humans that cannot
                                // see the player within 5 units, and that are non-heroes older
                                // than 16 with a villager, townsfolk, gang leader or headman
                                // occupation. Each is keyed to its track distance, and Remove
                                // before Add keeps one entry per agent.
                                Dictionary<Agent, float> closesttargets = new Dictionary<Agent, float>();
                                foreach (var agent in Mission.Current.Agents.Where(x => Agent.Main.CanReachAgent(x)))
                                {
                                    if (agent != null && agent.IsActive())
                                    {
                                        CharacterObject agentchar = (CharacterObject)agent.Character;
                                        if (agent.IsHuman && !agent.IsMainAgent && !CanseeyaAgent(agent, Agent.Main, 5f))
                                        {
                                            if (agentchar != null && !agentchar.IsHero && agentchar.Age > 16f)
                                            {
                                                if (agentchar.Occupation == Occupation.Villager || agentchar.Occupation == Occupation.Townsfolk || agentchar.Occupation == Occupation.GangLeader || agentchar.Occupation == Occupation.Headman)
                                                {
                                                    closesttargets.Remove(agent);
                                                    closesttargets.Add(agent, agent.GetTrackDistanceToMainAgent());
                                                }
                                            }
                                        }
                                    }
                                }

                                // Picks the first entry whose distance equals the minimum. With no
                                // candidates the predicate never runs, so Min is never called on
                                // an empty set, and FirstOrDefault yields a null key that skips
                                // the rest.
                                var target = closesttargets.FirstOrDefault(x => x.Value == closesttargets.Values.Min()).Key;
                                if (target != null)
                                {
                                    CharacterObject targetCharacter = (CharacterObject)target.Character;
                                    bool isVillain = targetCharacter.Occupation == Occupation.Villager;
                                    bool isTownsman = targetCharacter.Occupation == Occupation.Townsfolk;
                                    // Of the occupations admitted above, only GangLeader sets this
                                    // flag. It decides whether a noticed failure starts trouble
                                    // with guards and whether the weapon option is offered.
                                    bool isSoldier = targetCharacter.Occupation == Occupation.Soldier || targetCharacter.Occupation == Occupation.GangLeader || targetCharacter.Occupation == Occupation.Guard;
                                    int rogseeker = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                                    // The roguery bonus is a fifth of the skill, capped at 40: a
                                    // skill of 150 gives 30, and anything from 200 up gives 40. It
                                    // lowers the thresholds shown in the menu and makes being
                                    // noticed less likely.
                                    int rogbonus = Math.Min((rogseeker / 5), 40);
                                    // Each agent can be targeted only once while it remains in
                                    // _pickvictims.
                                    if (FourberieBehavior._pickvictims.Any() && FourberieBehavior._pickvictims.Contains(target))
                                    {
                                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm39}Already done with this person.").ToString()));
                                    }
                                    else
                                    {
                                        // Without the hold key, a quick attempt is made at once;
                                        // with it, a menu of choices is shown.
                                        if (!Input.IsKeyDown(_pickPocketHoldButton))
                                        {
                                            string generalAction = "act_pickup_middle_begin";
                                            ActionIndexCache generalActionCache = ActionIndexCache.Create(generalAction);
                                            // Plays the pickup animation on action channel 0, as
                                            // the menu path also does.
                                            Agent.Main.SetActionChannel(0, generalActionCache, true, 0UL, 0f, 1.3f, -0.2f, 0.4f, 0f, false, -0.2f, 0, true);
                                            // The target is marked before the roll, so a failure
                                            // also uses up the attempt.
                                            FourberieBehavior._pickvictims.Add(target);
                                            int rolld100 = FourberieBehavior.PickDiceRog();
                                            // The quick attempt is compared against a fixed 45,
                                            // the same value as the smallest menu choice. A
                                            // success is passed to PickAction as choice 1.
                                            if (rolld100 >= 45)
                                            {
                                                FourberieBehavior.PickAction(target, 1);
                                                // If the target is _agentAction, a success also
                                                // writes 1 under key 404.
                                                if (_agentAction != null && target == _agentAction)
                                                {
                                                    FourberieBehavior._crimeValue.Remove(404);
                                                    FourberieBehavior._crimeValue.Add(404, 1);
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx49}You recovered the keys!").ToString(), Colors.Green));
                                                }
                                            }
                                            else
                                            {
                                                if (_agentAction != null && target == _agentAction)
                                                {
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx50}You found the keys but couldn't take them...").ToString(), Colors.Green));
                                                }

                                                // A failure is noticed when RandomInt(0, 3 +
                                                // rogbonus / 10) returns 0. Integer division means
                                                // the bonus only counts in steps of 10: a bonus of
                                                // 30 gives RandomInt(0, 6), and 29 gives
                                                // RandomInt(0, 5).
                                                if (MBRandom.RandomInt(0, 3 + rogbonus / 10) == 0)
                                                {
                                                    if (isSoldier)
                                                    {
                                                        // If key 110 or 400 exists, the target is alarmed at
                                                        // once. Otherwise 101 = 1 and 104 = 30 are written
                                                        // and FstartEncounterGlobal is called. While 101
                                                        // holds 1, the battle branch below ends the fight
                                                        // once the player is 65 or more units from
                                                        // FourberieBehavior._fightPosition.
                                                        if (FourberieBehavior._crimeValue.ContainsKey(110) || FourberieBehavior._crimeValue.ContainsKey(400))
                                                        {
                                                            if (target != null)
                                                            {
                                                                SetAlarmedRoutine(target, 0, true);
                                                            }
                                                        }
                                                        else
                                                        {
                                                            FourberieBehavior._crimeValue.Remove(101);
                                                            FourberieBehavior._crimeValue.Add(101, 1);
                                                            FourberieBehavior._crimeValue.Remove(104);
                                                            FourberieBehavior._crimeValue.Add(104, 30);
                                                            FourberieBehavior.FstartEncounterGlobal();
                                                        }
                                                    }
                                                    else
                                                    {
                                                        // A noticed failure on anyone else adds 1 crime
                                                        // rating with the settlement's faction, unless the
                                                        // hero is disguised, the owner clan is rebel, or the
                                                        // hero leads that faction. It also raises the
                                                        // witness floor by 50.
                                                        var settlement = Settlement.CurrentSettlement;
                                                        if (!Campaign.Current.IsMainHeroDisguised && !settlement.OwnerClan.IsRebelClan && settlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                                                        {
                                                            ChangeCrimeRatingAction.Apply(settlement.MapFaction, 1f);
                                                        }
                                                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm115}You failed, but are not caught in the act... ").ToString() + new TextObject("{=FoDiagm116}You are drawing attention to yourself...").ToString(), Colors.Red));
                                                        _witnessMalus += 50;
                                                    }
                                                }
                                                else
                                                {
                                                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm115}You failed, but are not caught in the act... ").ToString(), Colors.Red));
                                                }

                                                // Every failed quick attempt grants 25 roguery
                                                // experience, whether noticed or not.
                                                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25f);
                                            }
                                        }
                                        else
                                        {
                                            // Menu thresholds before rogbonus is subtracted are:
                                            // coins 45, handful 55, purse 65, weapon 75
                                            // (soldier-type targets only) and keys 45 (only for
                                            // _agentAction). With rogbonus 20 the text shows 25,
                                            // 35, 45, 55 and 25.
                                            List<InquiryElement> list = new List<InquiryElement>();
                                            string askfordice = new TextObject("{=FoDiagm109}need a roll of min.").ToString();
                                            list.Add(new InquiryElement("1", new TextObject("{=FoDiagm110}A few coins.").ToString() + "     " + askfordice + (45 - rogbonus) + " %", null, true, ""));
                                            list.Add(new InquiryElement("2", new TextObject("{=FoDiagm111}A handful of coins.").ToString() + "     " + askfordice + (55 - rogbonus) + " %", null, true, ""));
                                            list.Add(new InquiryElement("3", new TextObject("{=FoDiagm112}The purse.").ToString() + "     " + askfordice + (65 - rogbonus) + " %", null, true, ""));
                                            if (isSoldier)
                                            {
                                                list.Add(new InquiryElement("4", new TextObject("{=FoDiagm113}The weapon.").ToString() + "     " + askfordice + (75 - rogbonus) + " %", null, true, ""));
                                            }
                                            if (_agentAction != null && target == _agentAction)
                                            {
                                                list.Add(new InquiryElement("5", new TextObject("{=Fov12xx51}Prison keys").ToString() + "     " + askfordice + (45 - rogbonus) + " %", null, true, ""));
                                            }
                                            string title = new TextObject("{=FoDiagm72}Pickpocket").ToString();
                                            string affirmative = new TextObject("{=FoCom29}Let's do it!").ToString();
                                            // Exactly one element must be chosen. The callback
                                            // runs later, on confirmation, using target,
                                            // targetCharacter and rogbonus as captured here. No
                                            // negative action is given, so cancelling does nothing
                                            // and the target stays eligible.
                                            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, new TextObject("{=FoDiagm114}You feel confident enough to try and grab...").ToString(), list, true, 1, 1, affirmative, null, delegate (List<InquiryElement> args)
                                            {
                                                if (args != null && args.Any())
                                                {
                                                    string generalAction = "act_pickup_middle_begin";
                                                    ActionIndexCache generalActionCache = ActionIndexCache.Create(generalAction);
                                                    Agent.Main.SetActionChannel(0, generalActionCache, true, 0UL, 0f, 1.3f, -0.2f, 0.4f, 0f, false, -0.2f, 0, true);
                                                    var elem = args.Select(element => element.Identifier as string).First();
                                                    // Identifiers are the strings 1 to 5 set on the
                                                    // elements above, so parsing always succeeds.
                                                    int identifier = int.Parse(elem);
                                                    int rolld100 = FourberieBehavior.PickDiceRog();
                                                    // Threshold per choice: 1 or 5 gives 45, 2 gives 55,
                                                    // 3 gives 65, and 4 or any other value gives 75.
                                                    int dicetoroll = identifier == 1 ? 45 : identifier == 2 ? 55 : identifier == 3 ? 65 : identifier == 5 ? 45 : 75;
                                                    // The target is marked only after a choice is
                                                    // confirmed, whether the roll then succeeds or
                                                    // fails.
                                                    FourberieBehavior._pickvictims.Add(target);
                                                    if (rolld100 >= dicetoroll)
                                                    {
                                                        if (identifier == 4) //weapon
                                                        {
                                                            // The weapon comes from the character template's
                                                            // first civilian weapon slot, not from the agent's
                                                            // wielded item. It is added to the party inventory
                                                            // only when that slot is not empty.
                                                            EquipmentElement actualItemWeaponSlot0 = targetCharacter.FirstCivilianEquipment.GetEquipmentFromSlot(EquipmentIndex.WeaponItemBeginSlot);
                                                            if (!actualItemWeaponSlot0.IsEmpty)
                                                            {
                                                                MobileParty.MainParty.ItemRoster.AddToCounts(actualItemWeaponSlot0, 1);
                                                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm32}You grabbed {GRAB}.").SetTextVariable("GRAB", targetCharacter.FirstCivilianEquipment.GetEquipmentFromSlot(EquipmentIndex.WeaponItemBeginSlot).Item.Name).ToString(), Colors.Green));
                                                            }
                                                        }
                                                        // Choice 5 writes 1 under key 404 before PickAction
                                                        // runs with the same identifier.
                                                        if (identifier == 5) //keys
                                                        {
                                                            FourberieBehavior._crimeValue.Remove(404);
                                                            FourberieBehavior._crimeValue.Add(404, 1);
                                                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx49}You recovered the keys!").ToString(), Colors.Green));
                                                        }
                                                        FourberieBehavior.PickAction(target, identifier);
                                                        // Experience scales with the choice at 25 per step,
                                                        // so the purse gives 75 and the keys give 125.
                                                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, identifier * 25f);
                                                    }
                                                    else
                                                    {
                                                        // The notice chance and outcomes match the quick
                                                        // attempt, except that the crime rating added below
                                                        // depends on the choice.
                                                        if (MBRandom.RandomInt(0, 3 + rogbonus / 10) == 0)
                                                        {
                                                            if (isSoldier)
                                                            {
                                                                if (FourberieBehavior._crimeValue.ContainsKey(110) || FourberieBehavior._crimeValue.ContainsKey(400))
                                                                {
                                                                    if (target != null)
                                                                    {
                                                                        SetAlarmedRoutine(target, 0, true);
                                                                    }
                                                                }
                                                                else
                                                                {
                                                                    FourberieBehavior._crimeValue.Remove(101);
                                                                    FourberieBehavior._crimeValue.Add(101, 1);
                                                                    FourberieBehavior._crimeValue.Remove(104);
                                                                    FourberieBehavior._crimeValue.Add(104, 30);
                                                                    FourberieBehavior.FstartEncounterGlobal();
                                                                }
                                                            }
                                                            else
                                                            {
                                                                var settlement = Settlement.CurrentSettlement;
                                                                // The crime rating equals the choice, capped at 4: a
                                                                // handful gives 2, and the keys (choice 5) give 4.
                                                                int crimerating = Math.Min(4, identifier);
                                                                if (!Campaign.Current.IsMainHeroDisguised && !settlement.OwnerClan.IsRebelClan && settlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                                                                {
                                                                    ChangeCrimeRatingAction.Apply(settlement.MapFaction, crimerating);
                                                                }
                                                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm115}You failed, but are not caught in the act... ").ToString() + new TextObject("{=FoDiagm116}You are drawing attention to yourself...").ToString(), Colors.Red));
                                                                _witnessMalus += 50;
                                                            }
                                                        }
                                                        else
                                                        {
                                                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm115}You failed, but are not caught in the act... ").ToString(), Colors.Red));
                                                        }

                                                        // Any failed menu attempt gives a flat 25
                                                        // experience, whatever the choice.
                                                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25f);
                                                    }
                                                }
                                            }, null), true, false);
                                        }
                                    }
                                }
                            }
                        }
                    }
                }

                // Fight-ending checks, in order of priority. If key 101 holds 1, the fight ends
                // past 65 units from _fightPosition. Otherwise, if key 102 is present, it ends
                // past 90 units. Otherwise, if key 103 is present, it ends when any opponent has
                // nothing wielded while the player holds a weapon. If 101 exists with another
                // value, the 102 and 103 checks still apply.
                if (Mission.Current.Mode == MissionMode.Battle && Agent.Main != null)
                {
                    if (FourberieBehavior._crimeValue.TryGetValue(101, out var burningjob) && burningjob == 1)
                    {
                        if ((Agent.Main.Position - FourberieBehavior._fightPosition).Length >= 65)
                        {
                            EndFight();
                        }
                    }
                    else if (FourberieBehavior._crimeValue.TryGetValue(102, out _))
                    {
                        if ((Agent.Main.Position - FourberieBehavior._fightPosition).Length >= 90)
                        {
                            EndFight();
                        }
                    }
                    else if (FourberieBehavior._crimeValue.TryGetValue(103, out _))
                    {
                        if (FourberieBehavior.opponentSideAgents.Any(x => x.WieldedWeapon.IsEmpty) && !Agent.Main.WieldedWeapon.IsEmpty)
                        {
                            EndFight();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns whether a guard sees the player. Only humans within dis whose action set is
        /// as_human_guard or as_human_unarmed_guard count. The first such guard whose look
        /// direction lies within an angle of 1.3 of the direction to the player decides the result
        /// by a ray cast between the two eye positions; later guards are not examined.
        /// </summary>
        public static bool Canseeya(float dis)
        {
            var mainagent = Agent.Main;
            foreach (var ag in Mission.Current.Agents.Where(x => ((mainagent.Position - x.Position).Length < dis)))
            {
                if (ag != null)
                {
                    CharacterObject charact = (CharacterObject)ag.Character;
                    if (ag.IsHuman && charact != null && (ag.ActionSet.GetName() == "as_human_guard" || ag.ActionSet.GetName() == "as_human_unarmed_guard"))
                    {
                        Vec3 mainagentgap = mainagent.GetEyeGlobalPosition();
                        Vec3 guardgap = ag.GetEyeGlobalPosition();
                        if (MathF.Abs(Vec3.AngleBetweenTwoVectors(mainagent.Position - ag.Position, ag.LookDirection)) < 1.3f)
                        {
                            // The ray cast reports a hit when something lies between the eyes, so
                            // the negation yields true for a clear line.
                            return !Mission.Current.Scene.RayCastForClosestEntityOrTerrain(guardgap, mainagentgap, out _, 0.01f, BodyFlags.None);
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Applies the same view-cone and ray test as Canseeya to one given pair. It returns false
        /// when either agent is null, when they are dis or more apart, or when the spotted agent
        /// lies outside the cone.
        /// </summary>
        public static bool CanseeyaAgent(Agent seeingAgent, Agent spottedAgent, float dis)
        {
            if (seeingAgent != null && spottedAgent != null && ((spottedAgent.Position - seeingAgent.Position).Length < dis))
            {
                Vec3 spottedgap = spottedAgent.GetEyeGlobalPosition();
                Vec3 seeinggap = seeingAgent.GetEyeGlobalPosition();
                if (MathF.Abs(Vec3.AngleBetweenTwoVectors(spottedAgent.Position - seeingAgent.Position, seeingAgent.LookDirection)) < 1.3f)
                {
                    return !Mission.Current.Scene.RayCastForClosestEntityOrTerrain(seeinggap, spottedgap, out _, 0.01f, BodyFlags.None);
                }
            }
            return false;
        }

        /// <summary>
        /// Alarms agent when asked to do so instantly or when the gauge is already full, and
        /// returns true; in that case the gauge is pinned at the maximum. Otherwise alarmImpact is
        /// added to the gauge and false is returned, even if that addition fills the gauge.
        /// </summary>
        public static bool SetAlarmedRoutine(Agent agent, int alarmImpact, bool instantlyAlarmed)
        {
            if (instantlyAlarmed || _guardCountAggroRefresh >= _suspicionGaugeMax)
            {
                _guardCountAggroRefresh = _suspicionGaugeMax;
                // Agents that are already alarmed are left alone, so repeat calls add no second
                // fight setup and no second sword.
                if (agent.CurrentWatchState != Agent.WatchState.Alarmed)
                {
                    ForceAgentForFight(agent);
                    agent.SetWatchState(Agent.WatchState.Alarmed);
                    if (!agent.HasWeapon())
                    {
                        // An unarmed agent receives a short_sword_t3, looked up by id, in an extra
                        // slot and wields it.
                        MissionWeapon missionWeapon = new MissionWeapon(MBObjectManager.Instance.GetObject<ItemObject>("short_sword_t3"), null, null, 1);
                        agent.EquipWeaponToExtraSlotAndWield(ref missionWeapon);
                    }
                }
                return true;
            }
            else
            {
                AlarmJauge(true, alarmImpact);
                return false;
            }
        }

        /// <summary>
        /// Raising restarts _alertTimer and adds amount only while the gauge is below the maximum,
        /// then clamps: 980 plus 105 gives 1000. Lowering subtracts only while the gauge is above 0
        /// and never goes below _witnessMalus: with 120, a floor of 100 and an amount of 50, the
        /// result is 100.
        /// </summary>
        public static void AlarmJauge(bool isIncreasing, int amount)
        {
            if (isIncreasing)
            {
                _alertTimer.Reset();
                if (_guardCountAggroRefresh < _suspicionGaugeMax)
                {
                    _guardCountAggroRefresh += amount;
                    if (_guardCountAggroRefresh > _suspicionGaugeMax)
                    {
                        _guardCountAggroRefresh = _suspicionGaugeMax;
                    }
                }
            }
            else
            {
                if (_guardCountAggroRefresh > 0)
                {
                    _guardCountAggroRefresh -= amount;
                    if (_guardCountAggroRefresh < _witnessMalus)
                    {
                        _guardCountAggroRefresh = _witnessMalus;
                    }
                }
            }
        }

        /// <summary>
        /// Called for one guard at a time. When the guard sees the player within sightRange,
        /// proximity adds to alarmImpact and the gauge is raised; once that returns true, nearby
        /// guards and location-specific state react. When the guard does not see the player but the
        /// player is within 2 units, a stealth kill is set up.
        /// </summary>
        public static void AlarmCheck(string locationId, Agent guard, float getDistanceToMain, float alarmZoneRadius, int alarmImpact, float sightRange)
        {
            if (CanseeyaAgent(guard, Agent.Main, sightRange))
            {
                // Proximity bonus: +100 under 6 units, +5 under 10, nothing farther. Example: an
                // impact of 10 at 8 units becomes 15. With the gauge at 950 and an impact of 100,
                // the gauge reaches 1000 but this call still returns false; the next sighting
                // triggers the alarm.
                alarmImpact += getDistanceToMain < 6f ? 100 : getDistanceToMain < 10f ? 5 : 0;
                if (SetAlarmedRoutine(guard, alarmImpact, false))
                {
                    // Other active guards not yet alarmed within alarmZoneRadius of this guard are
                    // alarmed at once.
                    IEnumerable<Agent> possibles = _missionGuardAgents.Where(x => x.IsActive() && x.CurrentWatchState != Agent.WatchState.Alarmed && x.Position.Distance(guard.Position) < alarmZoneRadius);
                    foreach (Agent item in possibles)
                    {
                        if (item != null)
                        {
                            if (item != guard)
                            {
                                SetAlarmedRoutine(item, 0, true);
                            }
                        }
                    }

                    // Location effects: prison writes 0 under key 113, lordshall stores the
                    // current campaign time for this settlement in _InfiltrationAlertTiming, and
                    // fo_escapecamp alarms sub agents within 10 units of the guard.
                    if (locationId == "prison")
                    {
                        FourberieBehavior._crimeValue.Remove(113);
                        FourberieBehavior._crimeValue.Add(113, 0);
                    }
                    else if (locationId == "lordshall")
                    {
                        FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                        FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                    }
                    else if (locationId == "fo_escapecamp")
                    {
                        if (_missionSubAgents.Count > 0)
                        {
                            IEnumerable<Agent> possiblestages = _missionSubAgents.Where(x => x.IsActive() && x.CurrentWatchState != Agent.WatchState.Alarmed && x.Position.Distance(guard.Position) < 10f);
                            foreach (Agent item in possiblestages)
                            {
                                if (item != null)
                                {
                                    SetAlarmedRoutine(item, 0, true);
                                }
                            }
                        }
                    }
                }
            }
            else
            {
                if (guard.GetTrackDistanceToMainAgent() <= 2f)
                {
                    // Allows at most one setup per 2 seconds of _actionTimer, which is reset after
                    // each.
                    if (_actionTimer.ElapsedTime > 2f)
                    {
                        StealthKillRoutine(guard);
                        _actionTimer.Reset();
                    }
                }
            }
        }

        /// <summary>
        /// Marks agent as vulnerable and shows a message. Its health is set to 5 and it becomes
        /// _agentSpecialAtck, while a previous target that is still alive gets 95 health back. Then
        /// 401 = 0 and 402 = 10 are written.
        /// </summary>
        public static void StealthKillRoutine(Agent agent)
        {
            string mapicon = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm62}{ICON}Target is surprised and vulnerable{ICON}").SetTextVariable("ICON", mapicon).ToString()));
            if (_agentSpecialAtck != null && _agentSpecialAtck.IsActive() && _agentSpecialAtck.Health > 0f)
            {
                // Example: a previous target still at 5 health returns to 100.
                _agentSpecialAtck.Health = _agentSpecialAtck.Health + 95f;
            }
            agent.Health = 5f;
            _agentSpecialAtck = agent;

            FourberieBehavior._crimeValue.Remove(401);
            FourberieBehavior._crimeValue.Add(401, 0);
            FourberieBehavior._crimeValue.Remove(402);
            FourberieBehavior._crimeValue.Add(402, 10);
        }

        /// <summary>
        /// Takes the entity name to look for. A 10-unit ray goes from the last rendered camera
        /// position along the negated u axis of the camera frame. A hit entity whose name equals
        /// tagType, with rayProgress below 5, is outlined and remembered in _gameEntity; pressing F
        /// while one is remembered opens the evidence inquiry.
        /// </summary>
        public static void RogueInstinct(string tagType)
        {
            Vec3 camPos = Mission.Current.Scene.LastFinalRenderCameraPosition;
            Vec3 camDir = -Mission.Current.Scene.LastFinalRenderCameraFrame.rotation.u;
            Mission.Current.Scene.RayCastForClosestEntityOrTerrain(camPos, camPos + (camDir * 10f), out float rayProgress, out GameEntity target, 0.5f, BodyFlags.CommonFocusRayCastExcludeFlags | BodyFlags.Disabled);
            if (target != null)
            {
                // A hit on an entity with another name changes nothing, so any existing outline
                // stays.
                if (tagType != null && target.Name == tagType && rayProgress < 5f)
                {
                    if (_gameEntity != null)
                    {
                        if (Input.IsKeyPressed(InputKey.F))
                        {
                            // Confirming does the following: it records the alert time for this
                            // settlement, writes 0 under key 116, undoes the corpse disguise
                            // recorded under 1140, clears the menu manager's next and previous
                            // locations, queues the town_scansuccess menu and ends the mission.
                            // Declining does nothing.
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoScan02}Lord scandal").ToString(), new TextObject("{=FoDiagm86}Take the evidence and leave this place.").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate ()
                            {
                                FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                                FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                                FourberieBehavior._crimeValue.Remove(116);
                                FourberieBehavior._crimeValue.Add(116, 0);
                                if (FourberieBehavior._crimeValue.TryGetValue(1140, out var disguised))
                                {
                                    Hero.MainHero.CivilianEquipment.FillFrom(FourberieBehavior._equipbckup, true);
                                    if (disguised == 0)
                                    {
                                        Campaign.Current.IsMainHeroDisguised = true;
                                    }
                                    FourberieBehavior._crimeValue.Remove(1140);
                                }
                                Campaign.Current.GameMenuManager.NextLocation = null;
                                Campaign.Current.GameMenuManager.PreviousLocation = null;
                                Campaign.Current.GameMenuManager.SetNextMenu("town_scansuccess");
                                Mission.Current.EndMission();
                            }, delegate ()
                            {
                            }, "", 0f, null, null, null), true, false);
                            return;
                        }
                        else
                        {
                            // Looking at the same entity returns early, so the outline and the
                            // prompt are not redone every frame. A different matching entity moves
                            // the outline to itself.
                            if (target == _gameEntity) { return; }
                            _gameEntity.SetContourColor(null);
                        }
                    }
                    _gameEntity = target;
                    // The outline uses the color given by this constant, and the prompt is shown
                    // once per newly outlined entity.
                    target.SetContourColor(4294967040U, true);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=TBCtxt}Hit F to take the evidences").SetTextVariable("VC", target.Name).ToString()));
                }
            }
            else
            {
                // When the ray hits nothing, any outline is removed and the remembered entity is
                // cleared, so F no longer works.
                if (_gameEntity != null)
                {
                    _gameEntity.SetContourColor(null);
                    _gameEntity = null;
                }
            }
        }

        /// <summary>
        /// Ends the current fight. It invalidates _fightPosition, ends the fight handler's fight
        /// and restarts _alertTimer when it is set. Active non-main opponents are switched back to
        /// Patrolling with their FightBehavior off. The mission returns to StartUp mode, which
        /// stops the battle-mode checks in OnMissionTick.
        /// </summary>
        public static void EndFight()
        {
            FourberieBehavior._fightPosition = Vec3.Invalid;
            FourberieBehavior._missionFightHandler.EndFight();

            if (_alertTimer != null)
            {
                _alertTimer.Reset();
            }
            foreach (Agent item in FourberieBehavior.opponentSideAgents)
            {
                if (!item.IsMainAgent && item.IsActive())
                {
                    // Each link of this chain is used without a null check, so every opponent
                    // reached here needs a CampaignAgentComponent with a navigator whose alarmed
                    // group holds a FightBehavior.
                    item.GetComponent<CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<AlarmedBehaviorGroup>().GetBehavior<FightBehavior>().IsActive = false;
                    item.SetWatchState(Agent.WatchState.Patrolling);
                }
            }
            Mission.Current.SetMissionMode(MissionMode.StartUp, false);
        }

        /// <summary>
        /// Makes agent fight. An agent using a game object is detached first, and a failure there
        /// only shows a message. Its alarmed behavior group is then kept from calming down and
        /// given FightBehavior as the scripted behavior.
        /// </summary>
        public static void ForceAgentForFight(Agent agent)
        {
            if (agent.IsUsingGameObject)
            {
                try
                {
                    agent.StopUsingGameObject(true, Agent.StopUsingGameObjectFlags.AutoAttachAfterStoppingUsingGameObject);
                }
                catch
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=NoTXT}Stop using Game Object issue").ToString(), Colors.Red));
                }
            }
            // The result of GetComponent is dereferenced directly, so the agent must have a
            // CampaignAgentComponent; only the navigator is checked for null.
            if (agent.GetComponent<CampaignAgentComponent>().AgentNavigator != null)
            {
                AlarmedBehaviorGroup behaviorGroup = agent.GetComponent<CampaignAgentComponent>().AgentNavigator.GetBehaviorGroup<AlarmedBehaviorGroup>();
                behaviorGroup.DisableCalmDown = true;
                behaviorGroup.AddBehavior<FightBehavior>();
                behaviorGroup.SetScriptedBehavior<FightBehavior>();
            }
        }

        /// <summary>
        /// Acts only for the agent on the throne, sending it to the available usable machine
        /// farthest from the player. Disabled, destroyed and unavailable machines are ignored, as
        /// is any machine whose entity name contains passage. With distances of 4, 12 and 7, the
        /// machine at 12 is chosen; with no candidates, nothing happens.
        /// </summary>
        public static void MoveToGambleTag(Agent agent)
        {
            if (FourbInfiltrationController._agentOnThrone != null && agent == FourbInfiltrationController._agentOnThrone)
            {
                Vec3 pos = Agent.Main.Position;
                Dictionary<UsableMachine, float> usablePoints = new Dictionary<UsableMachine, float>();

                foreach (UsableMachine item in Mission.Current.MissionObjects.FindAllWithType<UsableMachine>())
                {
                    if (item != null && !item.IsDisabled && !item.IsDestroyed && item.IsStandingPointAvailableForAgent(agent))
                    {
                        if (!item.GameEntity.Name.Contains("passage"))
                        {
                            // Remove before Add keeps one entry per machine, should the search
                            // return the same machine twice.
                            usablePoints.Remove(item);
                            var lastdis = item.GameEntity.GlobalPosition.Distance(pos);
                            usablePoints.Add(item, lastdis);
                        }
                    }
                }

                if (usablePoints.Any())
                {
                    AgentNavigator agentNavigator = agent.GetComponent<CampaignAgentComponent>().AgentNavigator;
                    agentNavigator.SetTarget(usablePoints.FirstOrDefault(x => x.Value == usablePoints.Values.Max()).Key, false);
                }
            }
        }
    }
}
