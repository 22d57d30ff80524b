/*
 * Runs the stealth layer of settlement missions. On start it decides once whether the scene is a
 * settlement location worth handling, and the hit, kill and per-location tick routines do nothing
 * otherwise. On the first tick in a lords hall, prison, town center or tavern it sorts agents into
 * the guard, witness and loot lists kept by FourbMissionController, fades out heroes of the
 * player's faction and locks the inventory and party screens; later ticks feed guards near the
 * player into AlarmCheck and the suspicion gauge. Hits and kills by the player raise alarms, add
 * witness malus and apply murder, security and relation outcomes, and many of them restamp the
 * settlement's time in FourberieBehavior._InfiltrationAlertTiming. Integer keys in
 * FourberieBehavior._crimeValue carry state between these handlers and the campaign behaviour, so
 * the order in which keys are added and removed matters; in battle mode the tick ends the escape
 * or the fight once its condition is met.
 */
using SandBox;
using SandBox.Conversation;
using SandBox.Missions.MissionLogics;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Objects;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourbInfiltrationController : MissionLogic
    {
        /// <summary>
        /// True until the first tick in a handled location runs that location's setup block, which
        /// sets it to false; nothing sets it back, so each controller instance prepares its scene
        /// only once.
        /// </summary>
        private bool _missionTobePrepared = true;
        /// <summary>
        /// Static, so it is shared by every controller instance; the lords-hall setup sets it to
        /// the AI agent found on a throne or king standing point, and this class never clears it.
        /// </summary>
        public static Agent _agentOnThrone;

        /// <summary>
        /// Static queue of the agents of heroes murdered in a lords hall during the current
        /// infiltration. If the player agent is later removed, each queued hero brings extra
        /// failure consequences; setup blocks and player death clear it.
        /// </summary>
        public static List<Agent> _lordsHallVictims = new();

        private MatrixFrame _matrixFrame;
        /// <summary>
        /// Name of the parent entity of the chosen throne or king machine, handed to RogueInstinct
        /// on lords-hall ticks; it stays null when no usable point was found.
        /// </summary>
        private string _throneTag;
        /// <summary>
        /// Holds the result of conditionsCheck, taken once in AfterStart; while it is false, hits,
        /// removals and the location tick routine are ignored.
        /// </summary>
        private bool _isInitialMissionChecked = false;
        /// <summary>
        /// Set to 1 by day and 0 by night in the center setup. It is added to the level passed to
        /// AlarmCheck, so every center check is one step higher in daylight.
        /// </summary>
        private int _isDayLightPenalty;
        /// <summary>
        /// Sight range passed to AlarmCheck in the center: FourbMissionController._sightRange by
        /// day, a fixed 20 at night.
        /// </summary>
        private float _isDayLightSightRange;
        /// <summary>
        /// Area markers of the scene, sorted by AreaIndex; prison guards take their patrol targets
        /// from it in that order.
        /// </summary>
        List<AreaMarker> _areaMarkers;


        public static bool _processCheck = false;
        /// <summary>
        /// Blocks the normal leave request while key 114 is in _crimeValue and shows a hint to use
        /// the door. No inquiry is ever returned, so leaving is either allowed at once or refused
        /// after the hint.
        /// </summary>
        public override InquiryData OnEndMissionRequest(out bool canLeave)
        {
            canLeave = true;
            if (FourberieBehavior._crimeValue.ContainsKey(114))
            {
                canLeave = false;
                MBInformationManager.AddQuickInformation(new TextObject("{=Fov129x048}Use the door to leave this place.", null), 0, null, "");
            }
            return null;
        }
        public override void AfterStart()
        {
            base.AfterStart();
            // Each mission gets fresh timers. In this class _basicTimer paces the three-second
            // checks and _alertTimer the half-second and three-second alert waits; any special
            // attacker tracked from an earlier mission is forgotten.
            FourbMissionController._basicTimer = new BasicMissionTimer();
            FourbMissionController._alertTimer = new BasicMissionTimer();
            FourbMissionController._actionTimer = new BasicMissionTimer();
            FourbMissionController._agentSpecialAtck = null;
            // Runs after base start, so the flag reflects the mission as it has just begun.
            _isInitialMissionChecked = conditionsCheck();
        }
        //OnOnEndMissionInternal created to manage infiltration timing based on kill count. So if assassination or failure reset the timing
        public override void OnEndMissionInternal()
        {
            if (Agent.Main != null)
            {
                // Any kill by the player during the mission, guard or hero, counts here, and the
                // settlement's alert time is replaced with the current campaign time before the
                // mission closes.
                if (Agent.Main.KillCount >= 1 && Settlement.CurrentSettlement != null) //if crime was succesful or if alert was launched
                {
                    // Removing first lets Add succeed whether or not the settlement already has an
                    // entry; the same remove-then-add pattern is used for every timing and
                    // _crimeValue update in this class.
                    FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                    FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                }
            }

            base.OnEndMissionInternal();
        }

        private bool conditionsCheck()
        {
            // The && chain short-circuits, so the location is null-checked before its StringId is
            // read. Field battles, sieges, the arena and scenes outside a settlement are all
            // excluded.
            return !Mission.Current.IsFieldBattle && !Mission.Current.IsSiegeBattle && Settlement.CurrentSettlement != null && CampaignMission.Current.Location != null && CampaignMission.Current.Location.StringId != "arena";
        }
        //trigger effect when onhit event

        public override void OnAgentHit(Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData)
        {
            base.OnAgentHit(affectedAgent, affectorAgent, affectorWeapon, blow, attackCollisionData);

            // A hit matters only in a checked scene, with a living player agent, while key 115 is
            // absent, and only when the player strikes an AI agent.
            if (_isInitialMissionChecked)
            {
                if (Agent.Main != null)
                {
                    //Arming encounter
                    if (!FourberieBehavior._crimeValue.ContainsKey(115))
                    {
                        if (affectorAgent != null && affectorAgent == Agent.Main && affectedAgent != null && affectedAgent.IsAIControlled)
                        {
                            Location _center = CampaignMission.Current.Location;
                            float _rangeDetection = 10f; //Detection range for hits if no line of sight is obtained
                            float _rangeDetectionFolks = 30f; //Detection range for captain, toughs if no line of sight is obtained
                            bool _isSilentAssasination = true; //Dagger is silent, no alert if the dagger is used on the fight
                            // With key 401 present the hit counts as loud: the silent flag is
                            // cleared and the guard detection radius shrinks from 10 to 5.
                            if (FourberieBehavior._crimeValue.ContainsKey(401))
                            {
                                // If the tracked special attacker is still alive it gets 95 health
                                // back; key 401 is removed right after, so this bonus is applied
                                // for one hit only.
                                if (FourbMissionController._agentSpecialAtck != null && FourbMissionController._agentSpecialAtck.IsActive() && FourbMissionController._agentSpecialAtck.Health > 0f)
                                {
                                    FourbMissionController._agentSpecialAtck.Health += 95f; //allow to keep the agent with 5HP despite the blow
                                    FourberieBehavior._crimeValue.Remove(401);
                                }
                                _isSilentAssasination = false;
                                _rangeDetection = 5f;
                            }
                            if (_center != null && (_center.StringId == "center" || _center.StringId == "tavern"))
                            {
                                if (_center.StringId == "center")
                                {
                                    // Candidates are active guards within the detection radius
                                    // (10, or 5 with key 401) of the victim. That radius is below
                                    // 30, so the distance alternative passes for each of them, and
                                    // every candidate not yet alarmed is alarmed even without line
                                    // of sight.
                                    foreach (Agent _agentDetector in FourbMissionController._missionGuardAgents.Where(x => x.IsActive() && x.Position.Distance(affectedAgent.Position) < _rangeDetection))
                                    {
                                        if (_agentDetector != null && _agentDetector.CurrentWatchState != Agent.WatchState.Alarmed)
                                        {
                                            if (FourbMissionController.CanseeyaAgent(_agentDetector, affectedAgent, _rangeDetection) || _agentDetector.Position.Distance(affectedAgent.Position) < _rangeDetectionFolks)
                                            {
                                                FourbMissionController.SetAlarmedRoutine(_agentDetector, 0, true);
                                            }
                                        }
                                    }

                                }
                                if (Mission.Current.Mode != MissionMode.Battle) //only if alarm not raised already
                                {
                                    bool _setMalus = false;
                                    int _witness = 0;
                                    // Witnesses are active townsfolk from the sub-agent list
                                    // within 30 units of the victim. Each one counts toward the
                                    // message, but malus is only added while the gauge is still
                                    // below its maximum.
                                    foreach (Agent _agentDetector in FourbMissionController._missionSubAgents.Where(x => x.IsActive() && x.Position.Distance(affectedAgent.Position) < _rangeDetectionFolks))
                                    {
                                        if (_agentDetector != null)
                                        {
                                            if (FourbMissionController.CanseeyaAgent(_agentDetector, affectedAgent, _rangeDetectionFolks) || _agentDetector.Position.Distance(affectedAgent.Position) < _rangeDetectionFolks) //spot the guy within line of sight or detection range
                                            {
                                                // The check comes before the addition, so one
                                                // witness can push the malus past the maximum. For
                                                // example, with a maximum of 500 and a malus of 400,
                                                // the next witness raises it to 600, and witnesses
                                                // after that add nothing.
                                                if (FourbMissionController._witnessMalus < FourbMissionController._suspicionGaugeMax)
                                                {
                                                    _setMalus = true;
                                                    FourbMissionController._witnessMalus += 200;
                                                }
                                                _witness++;
                                            }
                                        }
                                    }
                                    if (_witness > 0)
                                    {
                                        // Pulls any overshoot from the loop back down to the
                                        // maximum.
                                        if (FourbMissionController._witnessMalus > FourbMissionController._suspicionGaugeMax) { FourbMissionController._witnessMalus = FourbMissionController._suspicionGaugeMax; }
                                        // The message appears only when malus was actually added
                                        // during this hit.
                                        if (_setMalus) { InformationManager.DisplayMessage(new(new TextObject("{=Fov129x051}{VAL} civilian(s) have witnessed your criminal acts.{newline}Malus has been added to the suspicion gauge.").SetTextVariable("VAL", _witness).ToString(), Colors.Red)); }
                                        // Setting key 112 and starting the custom fight switches
                                        // the mission to battle mode. The battle branch of
                                        // OnMissionTick then watches key 112 to end the fight once
                                        // no guard stays alarmed.
                                        FourberieBehavior._crimeValue.Remove(112);
                                        FourberieBehavior._crimeValue.Add(112, 1); //crime will be considered a murder and come back to player if no-one alerted
                                        FstartAggroMission();
                                    }
                                }
                            }
                            else if (_center != null && (_center.StringId == "prison"))
                            {
                                // In the prison the same radius rules apply as in the center, but
                                // each spotting guard also sets key 113 to 0 before raising its
                                // alarm.
                                foreach (Agent _agentDetector in FourbMissionController._missionGuardAgents.Where(x => x.IsActive() && x.Position.Distance(affectedAgent.Position) < _rangeDetection))
                                {
                                    if (_agentDetector != null && _agentDetector.CurrentWatchState != Agent.WatchState.Alarmed)
                                    {
                                        if (FourbMissionController.CanseeyaAgent(_agentDetector, affectedAgent, _rangeDetection) || _agentDetector.Position.Distance(affectedAgent.Position) < _rangeDetectionFolks)
                                        {
                                            FourberieBehavior._crimeValue.Remove(113);
                                            FourberieBehavior._crimeValue.Add(113, 0); //crime will be considered a kill and won't come back
                                            FourbMissionController.SetAlarmedRoutine(_agentDetector, 0, true);
                                        }
                                    }
                                }
                            }
                            else if (_center != null && _center.StringId == "lordshall") // victims doesn't sense assasination. If alert is already raised, ignore crime trigger
                            {
                                if (_isSilentAssasination) { _rangeDetectionFolks = 30f; }
                                // In the lords hall a spotting guard restamps the settlement's
                                // alert time and then raises its own alarm.
                                foreach (Agent _agentDetector in FourbMissionController._missionGuardAgents.Where(x => x.IsActive() && x.Position.Distance(affectedAgent.Position) < _rangeDetection))
                                {
                                    if (_agentDetector != null && _agentDetector.CurrentWatchState != Agent.WatchState.Alarmed)
                                    {
                                        if (FourbMissionController.CanseeyaAgent(_agentDetector, affectedAgent, _rangeDetection) || _agentDetector.Position.Distance(affectedAgent.Position) < _rangeDetectionFolks)
                                        {
                                            FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                                            FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                                            FourbMissionController.SetAlarmedRoutine(_agentDetector, 0, true); //alert guard if spotted
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Handles removal of agents in two cases: the player removing an AI human, and removal of
        /// the player agent itself.
        /// </summary>
        public override void OnEarlyAgentRemoved(Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow)
        {
            base.OnEarlyAgentRemoved(affectedAgent, affectorAgent, agentState, blow);

            if (Agent.Main != null && _isInitialMissionChecked)
            {
                if (affectorAgent != null && affectorAgent == Agent.Main) //player committed a crime
                {
                    if (affectedAgent != null && affectedAgent.IsAIControlled) //victim is an NPC
                    {
                        CharacterObject _affectedAgentToCO = (CharacterObject)affectedAgent.Character;

                        if (affectedAgent.IsHuman && _affectedAgentToCO != null)
                        {
                            Location _center = CampaignMission.Current.Location;
                            if (!affectedAgent.IsHero) //victim is a non hero
                            {
                                // Only agents registered as guards by a setup block count here;
                                // killing other non-hero NPCs has no effect in this method.
                                if (FourbMissionController._missionGuardAgents.Contains(affectedAgent))
                                {

                                    // Each guard kill costs the town 1 security and gives the
                                    // player's clan 5 influence and 100 Roguery XP. It also kills
                                    // 1 random non-hero garrison troop, but only when the garrison
                                    // has more than 1 man, so a one-man garrison is left
                                    // untouched.
                                    int _suspicionSecurityPenalty = 1;
                                    int _kCount = affectorAgent.KillCount;
                                    // Inline image markup placed in front of the kill total; the
                                    // total is the player agent's kill count for this mission.
                                    string _spriteTagKill = "<img src=\"General\\Mission\\PersonalKillfeed\\kill_icon\" extend =\"8\">";
                                    InformationManager.DisplayMessage(new(new TextObject("{=FoDiagm63}{ICON}Total kills: {GRAB}").SetTextVariable("GRAB", _kCount).SetTextVariable("ICON", _spriteTagKill).ToString()));
                                    Settlement _currentTown = Settlement.CurrentSettlement;
                                    Settlement.CurrentSettlement.Town.Security -= _suspicionSecurityPenalty;
                                    InformationManager.DisplayMessage(new(new TextObject("{=FoDiagm64}Security decrease: -{GRAB}").SetTextVariable("GRAB", _kCount).ToString()));
                                    if (_currentTown.Town.GarrisonParty != null && _currentTown.Town.GarrisonParty.MemberRoster.TotalManCount > _suspicionSecurityPenalty)
                                    { _currentTown.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(_suspicionSecurityPenalty); }
                                    Hero.MainHero.Clan.Influence += _suspicionSecurityPenalty * 5;
                                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100);
                                    // The kill count is passed on so the campaign behaviour can
                                    // scale the aftermath of guard kills.
                                    FourberieBehavior.AfterMathKillGuard(_kCount);
                                    // If the killed guard is the tracked special attacker, every
                                    // weapon slot holding an item is dropped and key 401 is
                                    // cleared.
                                    if (FourberieBehavior._crimeValue.ContainsKey(401))
                                    {
                                        if (FourbMissionController._agentSpecialAtck != null && affectedAgent == FourbMissionController._agentSpecialAtck)
                                        {
                                            // Walks the weapon slots from WeaponItemBeginSlot up
                                            // to, but not including, NumAllWeaponSlots, and drops
                                            // only those holding an item.
                                            for (EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++)
                                            {
                                                if (FourbMissionController._agentSpecialAtck.Equipment[i].CurrentUsageItem != null)
                                                {
                                                    FourbMissionController._agentSpecialAtck.DropItem(i, WeaponClass.Undefined);
                                                }
                                            }
                                            FourberieBehavior._crimeValue.Remove(401);
                                        }
                                    }

                                    if (_center != null && _center.StringId == "prison")
                                    {
                                        // Once no active guard remains in the prison list, the
                                        // player gets a one-button inquiry. Accepting it restamps
                                        // the alert time, sets key 113 to 0 and runs the
                                        // inside-fight aftermath with true.
                                        if (FourbMissionController._missionGuardAgents.Count(x => x.IsActive()) == 0)
                                        {
                                            InformationManager.ShowInquiry(new(new TextObject("{=FoDiagm14}A piece of cake!").ToString(), new TextObject("{=Fov12xx59}You killed all the guards and are free to move on.").ToString(), true,
                                                false, new TextObject("{=FoCom21}Nice").ToString(), "",
                                                delegate ()
                                                {
                                                    FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId); FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                                                    FourberieBehavior._crimeValue.Remove(113); FourberieBehavior._crimeValue.Add(113, 0);
                                                    FourberieBehavior.AfterMathsFightInside(true);
                                                }, null, ""), true, false);
                                        }
                                    }
                                    else if (_center != null && _center.StringId == "lordshall")
                                    {
                                        // In a lords hall every guard kill restamps the
                                        // settlement's alert time.
                                        FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId); FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                                    }
                                }
                            }
                            else //victim is a hero LORDS HALL
                            {
                                if (_center != null && _center.StringId == "lordshall")
                                {
                                    // Killing a hero in the lords hall always restamps the alert
                                    // time, whether or not the murder roll below succeeds.
                                    FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId); FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                             
                                    // TryGetValue leaves skill at 0 when key 402 is absent, so the
                                    // key acts only as a bonus to the murder roll.
                                    FourberieBehavior._crimeValue.TryGetValue(402, out var skill);

                                    var _characterObject = _affectedAgentToCO;
                                    var _victim = _characterObject.HeroObject;
                                    // The murder is attempted only for a hero that the campaign
                                    // allows to die by murder.
                                    if (_characterObject != null && _victim != null && _victim.CanDie(KillCharacterAction.KillCharacterActionDetail.Murdered))
                                    {
                                        // RandomInt(0, 11) yields 0 to 10. With skill 0 only a
                                        // roll of 10 succeeds (1 in 11); with skill 3, rolls 7 to
                                        // 10 succeed (4 in 11); skill 10 or more always succeeds.
                                        // On a failed roll the hero stays alive.
                                        if ((MBRandom.RandomInt(0, 11) + skill) >= 10)
                                        {
                                            // On success the hero is murdered, the contract on its
                                            // clan is completed and 2000 Roguery XP is granted.
                                            // The agent is queued, and key 1150 is set, which the
                                            // battle branch of the tick reads to pick the success
                                            // menu.
                                            KillCharacterAction.ApplyByMurder(_victim);
                                            FourberieBehavior.ContractComplete(_victim.Clan, 0);
                                            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 2000);
                                            _lordsHallVictims.Add(affectedAgent); //add victim to queue            
                                            FourberieBehavior._crimeValue.Remove(1150);
                                            FourberieBehavior._crimeValue.Add(1150, 1); //contract still active
                                        }
                                    }
                                }
                            }

                        }
                    }
                }
                else if (affectedAgent != null && affectedAgent == Agent.Main) //affected agent is the main agent
                {
                    // Player agent removed. Consequences depend on the location, followed by a
                    // penalty for each hero queued earlier in this mission.
                    Location _center = CampaignMission.Current.Location;
                    Settlement _currentSettlement = Settlement.CurrentSettlement;

                    // Only these three locations bring retaliation from the owner clan and a crime
                    // rating increase; a tavern skips this block.
                    if (_center.StringId == "lordshall" || _center.StringId == "prison" || _center.StringId == "center")
                    {
                        if (_currentSettlement.OwnerClan != null && _currentSettlement.OwnerClan.MapFaction != null)
                        {
                            Settlement _captainLord = Settlement.CurrentSettlement;
                            Clan _captainClan = _captainLord.OwnerClan;
                            // The owner clan gains a grudge of 100 and a 200 under-service failure
                            // penalty. A positive relation with its leader is reset to 0 before
                            // the -10 change, so a friendly leader does not stay friendly.
                            FourberieBehavior.ClanGrudgeChange(_captainClan.StringId, 100, _captainClan.EncyclopediaLinkWithName.ToString());
                            FourberieBehavior.ActionFAilConseUnderService(_captainLord.OwnerClan, 200);
                            if (_captainClan.Leader.GetRelationWithPlayer() > 0)
                            {
                                CharacterRelationManager.SetHeroRelation(_captainClan.Leader, Hero.MainHero, 0);
                            }
                            ChangeRelationAction.ApplyPlayerRelation(_captainClan.Leader, -10, true, true);
                        }
                        // Crime rating with the settlement's faction rises by 70 in these
                        // locations, even when the owner clan checks above fail.
                        ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 70, true);
                    }

                    // Each queued hero murdered earlier in the mission adds another 200 penalty
                    // against the owner clan and a -100 relation consequence tied to that hero.
                    int _totalReqKill = _lordsHallVictims.Count(x => x.IsHero);
                    if (_totalReqKill > 0)
                    {
                        foreach (Agent _reqAgent in _lordsHallVictims)
                        {
                            if (_reqAgent != null)
                            {
                                CharacterObject _reqAgentToCO = (CharacterObject)_reqAgent.Character;

                                if (_reqAgentToCO != null)
                                {
                                    Hero _reqTargetHero = _reqAgentToCO.HeroObject;
                                    
                                    {
                                        FourberieBehavior.ActionFAilConseUnderService(_currentSettlement.OwnerClan, 200);
                                        FourberieBehavior.SchemeFailConseRela(_reqTargetHero, -100, true);
                                    }
                                }
                            }
                        }
                    }

                    _lordsHallVictims.Clear(); //Clear queue every time infiltration mission is a fail so it won't trigger on the future
                    FourberieBehavior._InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId); FourberieBehavior._InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                    // Removing key 115 stops the battle branch of the tick from waiting for the
                    // player to escape. The aftermath then runs with false, the counterpart of the
                    // prison victory call.
                    FourberieBehavior._crimeValue.Remove(115);
                    FourberieBehavior.AfterMathsFightInside(false);
                }
            }
        }
        /// <summary>
        /// Outside battle and conversation, each tick either runs the current location's one-time
        /// setup or continues its detection loop. Then, in battle mode, it decides whether the
        /// escape or the fight is over; that last part does not depend on the start check.
        /// </summary>
        public override void OnMissionTick(float dt)
        {
            base.OnMissionTick(dt);
            if (Agent.Main != null && _isInitialMissionChecked)
            {
                //Probing Behavior Routine
                if (Mission.Current.Mode != MissionMode.Battle && Mission.Current.Mode != MissionMode.Conversation)
                {
                    // While key 511 or 512 is present, the method returns here and skips all
                    // location handling for this tick.
                    if (FourberieBehavior._crimeValue.ContainsKey(511) || FourberieBehavior._crimeValue.ContainsKey(512)) { return; }

                    Location _location = CampaignMission.Current.Location;

                    if (_location != null && _location.StringId == "lordshall")
                    {
                        if (_missionTobePrepared)
                        {
                            Extensions.GetRandomElementWithPredicate(CharacterObject.All, x => x.StringId == "guard_" + Settlement.CurrentSettlement.Culture.StringId);
                            _matrixFrame = MatrixFrame.Identity;
                            // The throne search runs first and the king search second, so a usable
                            // "sp_king" point overrides the frame, tag and seated agent found at a
                            // throne.
                            List<UsableMachine> _allPoints = Mission.Current.GetMissionBehavior<MissionAgentHandler>().GetAllUsablePointsWithTag("sp_throne");
                            if (_allPoints.Count > 0)
                            {
                                foreach (UsableMachine _throne in _allPoints)
                                {
                                    // Only the first machine with an available standing point is
                                    // used; the break leaves the remaining machines unchecked.
                                    if (GetSpawnFrameFromUsableMachine(_throne, out var frame))
                                    {
                                        _matrixFrame = frame;
                                        _throneTag = _throne.GameEntity.Parent.Name;
                                        foreach (StandingPoint _sitting in _throne.StandingPoints)
                                        {
                                            // Every standing point is scanned without stopping, so
                                            // the last one with an AI user decides the seated
                                            // agent.
                                            if (_sitting.HasAIUser) { _agentOnThrone = _sitting.UserAgent; }
                                        }
                                        break;
                                    }
                                }
                            }
                            _allPoints = Mission.Current.GetMissionBehavior<MissionAgentHandler>().GetAllUsablePointsWithTag("sp_king");
                            if (_allPoints.Count > 0)
                            {
                                foreach (UsableMachine _king in _allPoints)
                                {
                                    if (GetSpawnFrameFromUsableMachine(_king, out var frame))
                                    {
                                        _matrixFrame = frame;
                                        _throneTag = _king.GameEntity.Parent.Name;
                                        foreach (StandingPoint _sitting in _king.StandingPoints)
                                        {
                                            if (_sitting.HasAIUser) { _agentOnThrone = _sitting.UserAgent; }
                                        }
                                        break;
                                    }
                                }
                            }

                            List<Agent> _listFadeOut = new();
                            _lordsHallVictims.Clear(); //Clear queue every time player hasn't started an infiltration mission
                            FourbMissionController._missionGuardAgents.Clear();
                            FourbMissionController._missionSubAgents.Clear();

                            // Every active non-player human is sorted. Heroes of the player's map
                            // faction are faded out; all others, heroes and common NPCs alike,
                            // join the defender team on patrol and become guards, so in the lords
                            // hall every NPC watches the player.
                            foreach (Agent _agent in Mission.Current.Agents)
                            {
                                if (_agent != null)
                                {
                                    CharacterObject _chara = _agent.Character as CharacterObject;
                                    if (_agent.IsHuman && _agent.IsActive())
                                    {
                                        if (!_agent.IsMainAgent)
                                        {
                                            if (_agent.IsHero && _chara != null)
                                            {
                                                var _heroHasCo = _chara.HeroObject;
                                                // Each hero met here is marked as met before it is
                                                // sorted.
                                                if (!_heroHasCo.HasMet) { _heroHasCo.SetHasMet(); }
                                                if (_heroHasCo.MapFaction != null && _heroHasCo.MapFaction == Hero.MainHero.MapFaction) //fade out hero of player clan
                                                {
                                                    _listFadeOut.Add(_agent);
                                                }
                                                else
                                                {
                                                    _agent.SetTeam(Mission.Current.DefenderTeam, true);
                                                    _agent.SetWatchState(Agent.WatchState.Patrolling);
                                                    FourbMissionController._missionGuardAgents.Add(_agent);
                                                }
                                            }
                                            else //start the mission with no tags
                                            {
                                                _agent.SetTeam(Mission.Current.DefenderTeam, true);
                                                _agent.SetWatchState(Agent.WatchState.Patrolling);
                                                FourbMissionController._missionGuardAgents.Add(_agent);
                                            }
                                        }
                                    }
                                }
                            }

                            // Fading is deferred until the scan of Mission.Current.Agents has
                            // finished.
                            if (_listFadeOut.Any())
                            {
                                foreach (Agent _agentToFadeout in _listFadeOut)
                                {
                                    _agentToFadeout.FadeOut(true, true);
                                }
                            }
                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;
                            InformationManager.DisplayMessage(new(new TextObject("{=u12ocP9f}Hold '{EXTEND_KEY}' for more info.").SetTextVariable("EXTEND_KEY", "Left Alt").ToString(), Colors.Yellow));
                            _missionTobePrepared = false;
                            // The disguise flag for the rest of the mission is read from key 1140
                            // at setup time.
                            FourbMissionController._isDisguised = FourberieBehavior._crimeValue.ContainsKey(1140);
                        }


                        // Per-tick scan: alarmed guards are only counted, while guards not yet
                        // alarmed and within sight range are tested.
                        int _reachableNPCCounter = 0;
                        foreach (Agent _agent in FourbMissionController._missionGuardAgents.Where(x => x != null && x.IsActive()))
                        {
                            if (_agent.CurrentWatchState != Agent.WatchState.Alarmed)
                            {
                                float _distance = _agent.GetTrackDistanceToMainAgent();

                                if (_distance < FourbMissionController._sightRange)
                                {
                                    // A refreshed aggro count at the gauge maximum, or any drawn
                                    // weapon, sends the guard to AlarmCheck with 100 and level 1;
                                    // otherwise an unarmed player may be approached.
                                    if ((FourbMissionController._guardCountAggroRefresh >= FourbMissionController._suspicionGaugeMax || !Agent.Main.WieldedWeapon.IsEmpty))
                                    {
                                        FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 100, 1, FourbMissionController._sightRange);
                                    }
                                    else if (Agent.Main.WieldedWeapon.IsEmpty && Mission.Current.Mode != MissionMode.Conversation)
                                    {
                                        // Once _basicTimer passes 3 seconds, a hero guard within 2
                                        // units who can see the player starts a conversation. The
                                        // reset and the break allow one conversation per
                                        // three-second window and end the scan for this tick.
                                        if (FourbMissionController._basicTimer.ElapsedTime > 3)
                                        {
                                            if (_agent.IsHero && _agent.GetTrackDistanceToMainAgent() <= 2f)
                                            {
                                                if (FourbMissionController.CanseeyaAgent(_agent, Agent.Main, 2f))
                                                {
                                                    ConversationMission.StartConversationWithAgent(_agent);
                                                    FourbMissionController._basicTimer.Reset();
                                                    break;
                                                }
                                            }
                                        }
                                    }
                                }

                            }
                            else { if (_agent.CurrentWatchState == Agent.WatchState.Alarmed) { _reachableNPCCounter++; } }
                        }
                        // With no guard alarmed and more than half a second on _alertTimer, the
                        // gauge is updated with (false, 3) and RogueInstinct gets the throne tag;
                        // both run on every such tick.
                        if (_reachableNPCCounter == 0)
                        {
                            if (FourbMissionController._alertTimer.ElapsedTime > 0.5f)
                            {
                                FourbMissionController.AlarmJauge(false, 3);
                                FourbMissionController.RogueInstinct(_throneTag);
                            }
                        }
                    }
                    else if (_location != null && _location.StringId == "prison")

                    {
                        if (_missionTobePrepared)
                        {
                            MissionAgentHandler _reqAgentHandlerBehaviour = Mission.Current.GetMissionBehavior<MissionAgentHandler>();
                            // The markers are sorted by AreaIndex so that the patrol assignment
                            // below follows a stable order.
                            _areaMarkers = Mission.Current.ActiveMissionObjects.FindAllWithType<AreaMarker>().OrderBy(area => area.AreaIndex).ToList();
                            // Tops the prison up to two guards before the agent scan below.
                            ArrangeGuardCount(2, _location);

                            if (!FourberieBehavior._crimeValue.ContainsKey(115)) { _lordsHallVictims.Clear(); } //Clear queue every time player hasn't started an infiltration mission, avoid to trigger sloppiness on mission

                            FourbMissionController._missionGuardAgents.Clear();
                            FourbMissionController._missionLootAgents.Clear();

                            foreach (Agent _agent in Mission.Current.Agents)
                            {
                                if (_agent != null) //avoid crash random
                                {
                                    CharacterObject _chara = _agent.Character as CharacterObject;
                                    if (_agent.IsHuman && _agent.IsActive() && _chara != null)
                                    {
                                        if (!_agent.IsHero) //Define as guards the soldiers and the prison guards
                                        {
                                            // Only non-hero prison guards, soldiers and guards
                                            // become guards, and each of them is also added to the
                                            // loot list.
                                            if (_chara.Occupation == Occupation.PrisonGuard || _chara.Occupation == Occupation.Soldier || _chara.Occupation == Occupation.Guard)
                                            {
                                                FourbMissionController._missionGuardAgents.Add(_agent);
                                                FourbMissionController._missionLootAgents.Add(_agent);

                                            }
                                        }
                                    }
                                }
                            }

                            foreach (var _agentPrisonGuard in FourbMissionController._missionGuardAgents)
                            {
                                // Patrol targets are dealt out round robin by list position. With
                                // 3 guards and 2 markers, guards 0, 1 and 2 get markers 0, 1 and
                                // 0.
                                _agentPrisonGuard.GetComponent<CampaignAgentComponent>().AgentNavigator.SpecialTargetTag = _areaMarkers[FourbMissionController._missionGuardAgents.IndexOf(_agentPrisonGuard) % _areaMarkers.Count].Tag;
                                _reqAgentHandlerBehaviour.SimulateAgent(_agentPrisonGuard);
                                _agentPrisonGuard.SetTeam(Mission.Current.DefenderTeam, true);
                                _agentPrisonGuard.SetWatchState(Agent.WatchState.Patrolling);
                            }

                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;
                            InformationManager.DisplayMessage(new(new TextObject("{=u12ocP9f}Hold '{EXTEND_KEY}' for more info.").SetTextVariable("EXTEND_KEY", "Left Alt").ToString(), Colors.Yellow));
                            FourbMissionController._isDisguised = FourberieBehavior._crimeValue.ContainsKey(1140);
                            _missionTobePrepared = false;
                        }
                        // Prison detection starts only after _basicTimer passes 3 seconds. This
                        // branch never resets the timer, so from then on detection runs every
                        // tick.
                        if (FourbMissionController._basicTimer.ElapsedTime > 3)
                        {
                            int _reachableNPCCounter = 0;
                            foreach (Agent _agent in FourbMissionController._missionGuardAgents.Where(x => x != null && x.IsActive()))
                            {
                                if (_agent.CurrentWatchState != Agent.WatchState.Alarmed)
                                {
                                    float _distance = _agent.GetTrackDistanceToMainAgent();

                                    if (_distance < FourbMissionController._sightRange)
                                    {
                                        // While the refreshed aggro count is below the maximum and
                                        // key 1140 is present, a guard checks only when a weapon
                                        // is drawn; in every other case the check runs at level 2.
                                        if (FourbMissionController._guardCountAggroRefresh < FourbMissionController._suspicionGaugeMax && FourberieBehavior._crimeValue.ContainsKey(1140))
                                        {
                                            if (!Agent.Main.WieldedWeapon.IsEmpty)
                                            {
                                                FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 15, 1, FourbMissionController._sightRange);
                                            }
                                        }
                                        else { FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 15, 2, FourbMissionController._sightRange); }

                                    }
                                }
                                else { if (_agent.CurrentWatchState == Agent.WatchState.Alarmed) { _reachableNPCCounter++; } }
                            }
                            // When no guard is alarmed and half a second has passed on
                            // _alertTimer, the gauge is updated and corpse looting is offered.
                            if (_reachableNPCCounter == 0)
                            {
                                if (FourbMissionController._alertTimer.ElapsedTime > 0.5f)
                                {
                                    FourbMissionController.AlarmJauge(false, 3);
                                    FourbMissionController.LootCorpse();
                                }
                            }
                        }
                    }
                    else if (_location != null && _location.StringId == "center")
                    {
                        if (_missionTobePrepared)
                        {
                            try
                            {
                                // Any exception from the music calls is caught and ignored, so the
                                // rest of the setup still runs.
                                MBMusicManager.Current.ForceStopThemeWithFadeOut();
                                MBMusicManager.Current.StartThemeWithConstantIntensity(MBMusicManager.Current.GetCampaignMusicTheme(Settlement.CurrentSettlement.Culture.GetCultureCode(), true, true), false);
                            }
                            catch { }
                            _matrixFrame = MatrixFrame.Identity;
                            _areaMarkers = Mission.Current.ActiveMissionObjects.FindAllWithType<AreaMarker>().OrderBy(area => area.AreaIndex).ToList();

                            List<Agent> _listFadeOut = new();

                            if (!FourberieBehavior._crimeValue.ContainsKey(115)) { _lordsHallVictims.Clear(); } //Clear queue every time player hasn't started an infiltration mission, avoid to trigger sloppiness on mission 
                            // By day the penalty is 1 and the range is the controller's sight
                            // range; at night the penalty is 0 and the range is 20.
                            _isDayLightPenalty = Campaign.Current.IsDay ? 1 : 0;
                            _isDayLightSightRange = Campaign.Current.IsDay ? FourbMissionController._sightRange : 20f;

                            FourbMissionController._missionGuardAgents.Clear();
                            FourbMissionController._missionSubAgents.Clear();
                            FourbMissionController._missionLootAgents.Clear();

                            foreach (Agent _agent in Mission.Current.Agents)
                            {
                                if (_agent != null && _agent.IsHuman && _agent.IsActive() && !_agent.IsMainAgent)
                                {
                                    CharacterObject _chara = _agent.Character as CharacterObject;
                                    if (_chara != null)
                                    {
                                        if (!_agent.IsHero) //Define as guards the soldiers and the prison guards, townsfolk as witnesses
                                        {
                                            if (_chara.Occupation == Occupation.PrisonGuard || _chara.Occupation == Occupation.Soldier || _chara.Occupation == Occupation.Guard)
                                            {
                                                _agent.SetTeam(Mission.Current.DefenderTeam, true);
                                                _agent.SetWatchState(Agent.WatchState.Patrolling);
                                                FourbMissionController._missionGuardAgents.Add(_agent);
                                                FourbMissionController._missionLootAgents.Add(_agent);
                                                // With key 115 present, every guard starts alarmed
                                                // instead of patrolling.
                                                if (FourberieBehavior._crimeValue.ContainsKey(115))
                                                {
                                                    FourbMissionController.SetAlarmedRoutine(_agent, 0, true);
                                                    if (_agent.GetTrackDistanceToMainAgent() <= 5f)
                                                    {
                                                        _listFadeOut.Add(_agent); //Fadeout guard when alarm is raised and too close to avoid suspension of action
                                                    }
                                                }
                                            }
                                            // Townsfolk become the witnesses that OnAgentHit
                                            // counts when the player strikes someone in the
                                            // center.
                                            if (_chara.Occupation == Occupation.Townsfolk)
                                            {
                                                FourbMissionController._missionSubAgents.Add(_agent);
                                            }
                                        }
                                        else //fadeout clan heroes on alarm
                                        {
                                            var _heroHasCo = _chara.HeroObject;
                                            if (_heroHasCo != null && _heroHasCo.MapFaction != null && _heroHasCo.MapFaction == Hero.MainHero.MapFaction) //fade out hero of player clan
                                            {
                                                _listFadeOut.Add(_agent);
                                            }

                                        }
                                    }
                                }
                            }

                            if (_listFadeOut.Any())
                            {
                                foreach (Agent _agentToFadeout in _listFadeOut)
                                {
                                    _agentToFadeout.FadeOut(true, true);
                                }
                            }
                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;
                            // With key 115 present, the player's position is stored as the start
                            // of the chase and the custom fight begins at once. The battle branch
                            // ends the mission when the player gets 130 units away from that
                            // point.
                            if (FourberieBehavior._crimeValue.ContainsKey(115))
                            {
                                FourberieBehavior._fightPosition = Agent.Main.Position;
                                FstartAggroMission();
                            }
                            else
                            {
                                InformationManager.DisplayMessage(new(new TextObject("{=u12ocP9f}Hold '{EXTEND_KEY}' for more info.").SetTextVariable("EXTEND_KEY", "Left Alt").ToString(), Colors.Yellow));
                            }
                            FourbMissionController._isDisguised = FourberieBehavior._crimeValue.ContainsKey(1140);
                            _missionTobePrepared = false;
                        }
                        // The detection loop is skipped entirely while key 115 is present.
                        if (!FourberieBehavior._crimeValue.ContainsKey(115))
                        {
                            int _reachableNPCCounter = 0;
                            foreach (Agent _agent in FourbMissionController._missionGuardAgents.Where(x => x != null && x.IsActive()))
                            {
                                if (_agent.CurrentWatchState != Agent.WatchState.Alarmed)
                                {
                                    float _distance = _agent.GetTrackDistanceToMainAgent();

                                    if (_distance < FourbMissionController._sightRange)
                                    {
                                        // There are three levels, each raised by the daylight
                                        // penalty: a refreshed aggro count at the maximum gives 4
                                        // (5 by day); being disguised, through the campaign flag
                                        // or key 1140, gives 1 (2 by day) but only with a weapon
                                        // drawn; otherwise the level is 2 (3 by day). The distance
                                        // pre-filter uses _sightRange, while AlarmCheck receives
                                        // the day or night range.
                                        if (FourbMissionController._guardCountAggroRefresh >= FourbMissionController._suspicionGaugeMax)
                                        {
                                            FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 15, 4 + _isDayLightPenalty, _isDayLightSightRange);
                                        }
                                        else if (Campaign.Current.IsMainHeroDisguised || FourberieBehavior._crimeValue.TryGetValue(1140, out var value))
                                        {
                                            if (!Agent.Main.WieldedWeapon.IsEmpty)
                                            {
                                                FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 15, 1 + _isDayLightPenalty, _isDayLightSightRange);
                                            }
                                        }
                                        else if (!Campaign.Current.IsMainHeroDisguised && !FourberieBehavior._crimeValue.TryGetValue(1140, out var value2))
                                        {
                                            FourbMissionController.AlarmCheck(_location.StringId, _agent, _distance, 15, 2 + _isDayLightPenalty, _isDayLightSightRange);
                                        }
                                    }
                                }
                                else { _reachableNPCCounter++; }
                            }
                            if (_reachableNPCCounter == 0)
                            {
                                if (FourbMissionController._alertTimer.ElapsedTime > 0.5f)
                                {
                                    FourbMissionController.AlarmJauge(false, 3);
                                    FourbMissionController.LootCorpse();
                                }
                            }
                        }
                    }
                    else if (_location != null && _location.StringId == "tavern")
                    {
                        if (_missionTobePrepared)
                        {
                            if (!FourberieBehavior._crimeValue.ContainsKey(115)) { _lordsHallVictims.Clear(); } //Clear queue every time player hasn't started an infiltration mission, avoid to trigger sloppiness on mission 
                            List<Agent> _listFadeOut = new();
                            // The tavern setup only fades out heroes of the player's map faction.
                            // No guard or witness list is built, and no per-tick detection follows
                            // for this location.
                            foreach (Agent _agent in Mission.Current.Agents)
                            {
                                if (_agent != null && _agent.IsHuman && _agent.IsActive() && !_agent.IsMainAgent)
                                {
                                    CharacterObject _chara = _agent.Character as CharacterObject;
                                    if (_chara != null)
                                    {
                                        var _heroHasCo = _chara.HeroObject;
                                        if (_heroHasCo != null && _heroHasCo.MapFaction != null && _heroHasCo.MapFaction == Hero.MainHero.MapFaction) //fade out hero of player clan
                                        {
                                            _listFadeOut.Add(_agent); //fadeout hero from player clan as NPC
                                        }
                                    }
                                }
                            }

                            if (_listFadeOut.Any())
                            {
                                foreach (Agent _agentToFadeout in _listFadeOut)
                                {
                                    _agentToFadeout.FadeOut(true, true);
                                }
                            }
                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;
                            _missionTobePrepared = false;
                        }
                    }
                }
            }
            // Battle mode is entered through FstartAggroMission or by guard alarms; keys 115 and
            // 112 decide which kind of ending is watched.
            if (Mission.Current.Mode == MissionMode.Battle)
            {
                if (FourberieBehavior._crimeValue.TryGetValue(115, out var value))
                {
                    // The mission ends once the player stands 130 units or more from the stored
                    // fight position. For example, a player who has run 140 units from the
                    // starting point triggers the end.
                    if (Agent.Main != null && (Agent.Main.Position - FourberieBehavior._fightPosition).Length >= 130f)
                    {
                        FourberieBehavior._crimeValue.Remove(115);
                        Mission.Current.EndMission();
                        // Key 1150, set by a successful lords-hall murder, queues the success menu
                        // for after the mission; without it, the game switches at once to the menu
                        // for leaving town.
                        if (FourberieBehavior._crimeValue.TryGetValue(1150, out var value2))
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_assasuccess");
                        }
                        else
                        {
                            GameMenu.SwitchToMenu("town_TimeToLeave");
                        }
                    }
                }
                else if (FourberieBehavior._crimeValue.TryGetValue(112, out _))
                {
                    // Guards not yet alarmed who come within 10 units are alarmed on the spot, so
                    // staying close keeps the fight going. Any alarmed guard stops the fight from
                    // ending on this tick.
                    int _counterAlarmedAgent = 0;
                    foreach (Agent _agent in FourbMissionController._missionGuardAgents.Where(x => x.IsActive()))
                    {
                        if (_agent != null)
                        {
                            if (_agent.CurrentWatchState == Agent.WatchState.Alarmed) { _counterAlarmedAgent++; }
                            else
                            {
                                if (_agent.GetTrackDistanceToMainAgent() < 10f)
                                {
                                    FourbMissionController.SetAlarmedRoutine(_agent, 0, true);
                                    _counterAlarmedAgent++;
                                }
                            }
                        }
                    }
                    if (_counterAlarmedAgent > 0) { return; }

                    // At least 3 seconds must pass on _alertTimer, which FstartAggroMission
                    // resets, before EndFight runs and key 112 is cleared.
                    if (FourbMissionController._alertTimer != null && FourbMissionController._alertTimer.ElapsedTime < 3f) { return; }
                    FourbMissionController.EndFight();
                    FourberieBehavior._crimeValue.Remove(112);
                }
            }
        }
        /// <summary>
        /// Starts a custom fight in the current mission with the player alone on the player side.
        /// It first caches the fight handler in FourberieBehavior, clears corpses, empties both
        /// side lists and resets _alertTimer for the battle-mode waits.
        /// </summary>
        private void FstartAggroMission()
        {
            FourberieBehavior._missionFightHandler = Mission.Current.GetMissionBehavior<MissionFightHandler>();

            Mission.Current.ClearCorpses(false);
            if (FourberieBehavior.playerSideAgents != null) { FourberieBehavior.playerSideAgents.Clear(); }
            if (FourberieBehavior.opponentSideAgents != null) { FourberieBehavior.opponentSideAgents.Clear(); }
            FourberieBehavior.playerSideAgents.Add(Agent.Main);
            FourbMissionController._alertTimer.Reset();

            Mission.Current.GetMissionBehavior<MissionFightHandler>().StartCustomFight(FourberieBehavior.playerSideAgents, FourberieBehavior.opponentSideAgents, false, false, new MissionFightHandler.OnFightEndDelegate(this.AfterMathsAggroMission));
        }
        private void AfterMathsAggroMission(bool isPlayerSideWon)
        {
        }

        /// <summary>
        /// Tops the prison up to guardCount guards, the settlement culture's "guard_" troop,
        /// spawned at once at the patrol points, so that a key holder can always be picked. Guards
        /// and prison guards already in the mission count towards it; none are ever removed.
        /// </summary>
        public static void ArrangeGuardCount(int guardCount, Location location)
        {
            // Counts only active non-hero humans whose occupation is Guard or PrisonGuard;
            // soldiers do not count toward the target, though the prison setup later treats them
            // as guards.
            int currentCount = Mission.Current.Agents.Count(x => x.IsHuman && x.IsActive() && !x.IsHero && x.Character is CharacterObject _chara && (_chara.Occupation == Occupation.Guard || _chara.Occupation == Occupation.PrisonGuard));
            // The troop id is built from the settlement's culture, so the spawned guards match the
            // town.
            CharacterObject _guard = MBObjectManager.Instance.GetObject<CharacterObject>("guard_" + Settlement.CurrentSettlement.Culture.StringId);
            MissionAgentHandler _missionAgentHandler = Mission.Current.GetMissionBehavior<MissionAgentHandler>();
            // Spawns the difference between the target and the current count. For example, with
            // one guard present and guardCount 2, one guard is spawned; with three present, none
            // are.
            for (int i = currentCount; i < guardCount; i++)
            {
                Monster monster = FaceGen.GetMonsterWithSuffix(_guard.Race, "_settlement");
                AgentData agentData = new AgentData(new SimpleAgentOrigin(_guard, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(true);
                // Each new guard uses the FourbAddStandGuardBehaviors behaviour set, the
                // "sp_guard_patrol" spawn tag, neutral relations and a guard action set matching
                // its monster and gender.
                LocationCharacter locationCharacter = new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "sp_guard_patrol", true, LocationCharacter.CharacterRelations.Neutral, ActionSetCode.GenerateActionSetNameWithSuffix(monster, _guard.IsFemale, "_guard"), false, false, null, false, false, true);
                location.AddCharacter(locationCharacter);
                // The character is added to the location and spawned into the running mission in
                // the same step.
                _missionAgentHandler.SpawnLocationCharacter(locationCharacter);
            }
        }

        /// <summary>
        /// Picks a random standing point that is neither deactivated nor disabled and returns its
        /// global frame. When no point is returned, the frame stays identity and the result is
        /// false, which lets the throne and king searches move on to the next machine.
        /// </summary>
        private bool GetSpawnFrameFromUsableMachine(UsableMachine usableMachine, out MatrixFrame frame)
        {
            frame = MatrixFrame.Identity;
            StandingPoint standingPoint = usableMachine.StandingPoints.GetRandomElementWithPredicate((StandingPoint x) => !x.IsDeactivated && !x.IsDisabled);
            if (standingPoint != null)
            {
                frame = standingPoint.GameEntity.GetGlobalFrame();
                return true;
            }
            return false;
        }
    }
}
