/*
 * Runs the escape-camp and prison-break phases of a mission as a MissionLogic. On the first tick
 * in an "fo_escapecamp" or "prison" location, it sorts the present agents into the static guard,
 * sub and loot lists on FourbMissionController, moves the player to a start point and locks the
 * inventory and party windows. On later ticks, it feeds nearby unalarmed guards into alarm checks.
 * Hits and removals caused by the player raise alarms, change garrison, roster and rewards, and
 * write result codes into FourberieBehavior._crimeValue. OnEndMissionRequest reads key 400 of that
 * same dictionary to decide whether leaving is allowed, and every handler is gated on the check
 * cached in AfterStart.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Missions;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.Objects;
using SandBox;
using SandBox.Missions.MissionLogics;
using System.Linq.Expressions;
using static TaleWorlds.MountAndBlade.Agent;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.Actions;
using Fourberie;
namespace Fourberie
{
    public partial class FourbEscapeController : MissionLogic
    {
        /// <summary>
        /// Stays true until the one-time setup block in OnMissionTick has run for the current
        /// location. Both setup blocks clear it at their end, so the agent lists, teleport and
        /// messages happen once per mission.
        /// </summary>
        private bool _missionTobePrepared = true;
        /// <summary>
        /// Set only in AfterStart from conditionsCheck. While false, the hit, removal and tick
        /// handlers do nothing, so battles, the arena and missions without a settlement location
        /// are left untouched.
        /// </summary>
        private bool _isInitialMissionChecked;
        /// <summary>
        /// Filled only by the prison setup, sorted by AreaIndex, and used to hand each prison guard
        /// a patrol target tag.
        /// </summary>
        private List<AreaMarker> _areaMarkers;
        /// <summary>
        /// Acts only when key 400 exists in _crimeValue; without it, canLeave stays true. With
        /// value 3, leaving is always refused, and only the hint text depends on key 404. Any other
        /// value allows leaving only when no guard in the shared list is still active. Null is
        /// returned on every path, so no confirmation inquiry is built here.
        /// </summary>
        public override InquiryData OnEndMissionRequest( out bool canLeave )
        {
            // Default for the case where no exit result has been stored under key 400.
            canLeave = true;

            int _exitResult;

            //EXIT RESULT
            if ( FourberieBehavior._crimeValue.TryGetValue( 400, out _exitResult ) )
            {
                if ( _exitResult == 3 )
                {
                    // Key 404 is added only in OnEarlyAgentRemoved, when the prison guard chosen
                    // as _agentAction is killed by the player.
                    if ( !FourberieBehavior._crimeValue.ContainsKey( 404 ) )
                    {
                        canLeave = false;
                        MBInformationManager.AddQuickInformation( new TextObject( "{=Fov12xx57}You need to recover the prison keys from one of the guards..." ), 0, null, "" );
                        return null;
                    }
                    else
                    {
                        // Refused in this branch as well; with the keys recovered, the hint points
                        // to the door instead of the edge of the zone.
                        canLeave = false;
                        MBInformationManager.AddQuickInformation( new TextObject( "{=Fov129x048}Use the door to leave this place." ), 0, null, "" );
                        return null;
                    }

                }
                else
                {
                    // Example: two guards still active gives a count of 2, so canLeave is false.
                    // The hint is shown whether or not leaving is allowed.
                    canLeave = FourbMissionController._missionGuardAgents.Count( x => x.IsActive() ) == 0;
                    MBInformationManager.AddQuickInformation( new TextObject( "{=Fov12xx58}You need to reach the edge of the zone without being chased by any guards..." ), 0, null, "" );
                }

            }
            return null;
        }

        /// <summary>
        /// Removes the escape-phase characters when this logic is taken off the mission. Any
        /// exception from that removal is swallowed so that base.OnRemoveBehavior is still reached.
        /// </summary>
        public override void OnRemoveBehavior()
        {
            try
            {
                if ( FourbEscapeBehavior._escapePhase != null )
                {
                    FourbEscapeBehavior._escapePhase.RemoveAllCharacters();
                }
            }
            catch ( Exception )
            {
            }
            base.OnRemoveBehavior();
        }

        /// <summary>
        /// Puts fresh timers on FourbMissionController and clears the special-attack agent. These
        /// are static fields, so values left by an earlier mission would otherwise carry over into
        /// this one.
        /// </summary>
        public override void AfterStart()
        {
            base.AfterStart();

            FourbMissionController._basicTimer = new BasicMissionTimer();
            FourbMissionController._alertTimer = new BasicMissionTimer();
            FourbMissionController._actionTimer = new BasicMissionTimer();
            FourbMissionController._agentSpecialAtck = null;

            // Evaluated once here. A location change later in the same mission is not re-checked
            // by the handlers.
            _isInitialMissionChecked = conditionsCheck();

        }

        /// <summary>
        /// Returns false for field and siege battles, when there is no current settlement or
        /// campaign location, and for the location with id "arena"; otherwise it returns true.
        /// </summary>
        private bool conditionsCheck()
        {
            if ( Mission.Current.IsFieldBattle || Mission.Current.IsSiegeBattle || Settlement.CurrentSettlement == null || CampaignMission.Current.Location == null
            || CampaignMission.Current.Location.StringId == "arena" )
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// When the player hits an AI agent, every active, unalarmed guard within _sightRange that
        /// can see the victim, or stands within hitDetection of it, is alarmed. In the escape camp,
        /// sub agents within hitDetection are alarmed by proximity alone. The hit itself is not
        /// checked for damage or outcome.
        /// </summary>
        public override void OnAgentHit( Agent affectedAgent, Agent affectorAgent, in MissionWeapon affectorWeapon, in Blow blow, in AttackCollisionData attackCollisionData )
        {
            base.OnAgentHit( affectedAgent, affectorAgent, in affectorWeapon, in blow, in attackCollisionData );

            if ( Agent.Main != null )
            {

                if ( _isInitialMissionChecked )
                {
                    Location _missionLocation = CampaignMission.Current.Location;


                    //CaughtCheck
                    if ( affectorAgent != null && affectorAgent == Agent.Main && affectedAgent.IsAIControlled )
                    {

                        // Radius within which a witness notices the hit even without line of
                        // sight. It is 10 by default and 2 while key 401 exists.
                        float hitDetection = 10f;


                        //SPECIAL AGENT HEALTH RESTORE (ON HIT)
                        if ( FourberieBehavior._crimeValue.ContainsKey( 401 ) )
                        {
                            // The 95-health boost is applied once, because key 401 is removed
                            // right after it and the next hit uses the 10 radius again. If the
                            // special agent is missing, inactive or at zero health, 401 stays and
                            // every hit keeps the 2 radius.
                            if ( FourbMissionController._agentSpecialAtck != null && FourbMissionController._agentSpecialAtck.IsActive() && FourbMissionController._agentSpecialAtck.Health > 0 )
                            {
                                FourbMissionController._agentSpecialAtck.Health += 95;
                                FourberieBehavior._crimeValue.Remove( 401 );
                            }

                            hitDetection = 2f;
                        }


                        // The Where clause keeps only active guards closer than _sightRange to the
                        // victim. The test inside then requires sight of the victim or a distance
                        // below hitDetection.
                        foreach ( var witnessAgent in FourbMissionController._missionGuardAgents.Where( x => x.IsActive() && x.Position.Distance( affectedAgent.Position ) < FourbMissionController._sightRange ) )
                        {
                            if ( witnessAgent != null )
                            {
                                if ( witnessAgent.CurrentWatchState != WatchState.Alarmed )
                                {
                                    if ( FourbMissionController.CanseeyaAgent( witnessAgent, affectedAgent, FourbMissionController._sightRange ) || witnessAgent.Position.Distance( affectedAgent.Position ) < hitDetection )
                                    {
                                        // Removing before adding replaces the settlement's alert
                                        // time with now. Dictionary.Add alone throws when the key
                                        // already exists.
                                        FourberieBehavior._InfiltrationAlertTiming.Remove( Settlement.CurrentSettlement.StringId );
                                        FourberieBehavior._InfiltrationAlertTiming.Add( Settlement.CurrentSettlement.StringId, CampaignTime.Now );

                                        //DICTIONARY
                                        FourberieBehavior._crimeValue.Remove( 113 );
                                        // Same replace pattern for key 113, which is reset to 0
                                        // whenever a guard is alarmed by the hit.
                                        FourberieBehavior._crimeValue.Add( 113, 0 );

                                        FourbMissionController.SetAlarmedRoutine( witnessAgent, 0, true );
                                    }
                                }
                            }
                        }


                        if ( _missionLocation != null && _missionLocation.StringId == "fo_escapecamp" )
                        {

                            if ( FourbMissionController._missionSubAgents.Any() )
                            {
                                // Sub agents get no sight test; only closeness to the victim
                                // counts. The inner distance test repeats the Where filter.
                                foreach ( var witnessAgent in FourbMissionController._missionSubAgents.Where( x => x.IsActive() && x.Position.Distance( affectedAgent.Position ) < hitDetection ) )
                                {
                                    if ( witnessAgent != null )
                                    {
                                        if ( witnessAgent.CurrentWatchState != WatchState.Alarmed )
                                        {
                                            if ( witnessAgent.Position.Distance( affectedAgent.Position ) < hitDetection )
                                            {
                                                FourbMissionController.SetAlarmedRoutine( witnessAgent, 0, true );
                                            }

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
        /// Runs before a removed agent leaves the mission. In the prison, it rewards the player for
        /// killing non-hero guards, prison guards and mercenaries, and handles the player's own
        /// death. In the escape camp, it keeps the temporary escape party's roster in step with the
        /// player's kills and routs, and offers to end the mission once no guard is active.
        /// </summary>
        public override void OnEarlyAgentRemoved( Agent affectedAgent, Agent affectorAgent, AgentState agentState, KillingBlow blow )
        {
            base.OnEarlyAgentRemoved( affectedAgent, affectorAgent, agentState, blow );

            if ( Agent.Main != null )
            {

                if ( _isInitialMissionChecked )
                {
                    Location _missionLocation = CampaignMission.Current.Location;

                    if ( _missionLocation != null && _missionLocation.StringId == "prison" )
                    {

                        //KILL COUNT CHECK
                        if ( affectorAgent != null && affectorAgent == Agent.Main )
                        {
                            if ( affectedAgent != null && affectedAgent.IsAIControlled )
                            {
                                // CHECK FOR CASTUMESANDAPPEARANCE MODS
                                CharacterObject agentCharacter = affectedAgent.Character as CharacterObject;
                                // The as-cast gives null for characters that are not a
                                // CharacterObject, and such agents are skipped.
                                if ( affectedAgent.IsHuman && agentCharacter != null )
                                {
                                    if ( !affectedAgent.IsHero )
                                    {
                                        if ( ( agentCharacter.Occupation == Occupation.Guard || agentCharacter.Occupation == Occupation.PrisonGuard ) || agentCharacter.Occupation == Occupation.Mercenary )
                                        {
                                            // Each counted kill costs the town one security point
                                            // and one garrison troop. It gives the player's clan 5
                                            // influence and the player 100 Roguery xp.
                                            int _securitylostvalue = 1;
                                            // KillCount is the player's running total, so both
                                            // messages below show the total so far rather than
                                            // this single kill.
                                            int _addedCount = affectorAgent.KillCount;
                                            string _icon = "<img src=\"General\\Mission\\PersonalKillfeed\\kill_icon\" extend =\"8\">";
                                            InformationManager.DisplayMessage( new InformationMessage( new TextObject( "{=FoDiagm63}{ICON}Total kills: {GRAB}" ).SetTextVariable( "GRAB", _addedCount ).SetTextVariable( "ICON", _icon ).ToString() ) );

                                            var target = Settlement.CurrentSettlement;
                                            //Security reduction at Faction settlement
                                            Settlement.CurrentSettlement.Town.Security -= _securitylostvalue;
                                            InformationManager.DisplayMessage( new InformationMessage( new TextObject( "{=FoDiagm64}Security decrease: -{GRAB}" ).SetTextVariable( "GRAB", _addedCount ).ToString() ) );

                                            // Troop removal in garrison
                                            if ( target.Town.GarrisonParty != null && target.Town.GarrisonParty.MemberRoster.TotalManCount > _securitylostvalue )
                                            {
                                                target.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly( _securitylostvalue );
                                            }

                                            //Player's clan influence reward
                                            Hero.MainHero.Clan.Influence += _securitylostvalue * 5;
                                            Hero.MainHero.AddSkillXp( DefaultSkills.Roguery, 100 );

                                            // Receives the running kill total, not the count of 1
                                            // for this kill.
                                            FourberieBehavior.AfterMathKillGuard( _addedCount );

                                            //SpecialAgent_AGENTCHECK
                                            if ( FourberieBehavior._crimeValue.ContainsKey( 401 ) )
                                            {
                                                // When the special-attack agent dies, every weapon
                                                // slot from WeaponItemBeginSlot up to
                                                // NumAllWeaponSlots that holds an item is dropped.
                                                // Key 401 is then removed, which also ends the
                                                // health boost and the 2 radius in OnAgentHit.
                                                if ( FourbMissionController._agentSpecialAtck != null && affectedAgent == FourbMissionController._agentSpecialAtck )
                                                {
                                                    for ( EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++ )
                                                    {
                                                        if ( FourbMissionController._agentSpecialAtck.Equipment[i].CurrentUsageItem != null )
                                                        {
                                                            FourbMissionController._agentSpecialAtck.DropItem( i );
                                                        }
                                                    }
                                                    FourberieBehavior._crimeValue.Remove( 401 );
                                                }
                                            }

                                            //PRISON KEY DROP DETECTION
                                            if ( FourbMissionController._agentAction != null && affectedAgent == FourbMissionController._agentAction )
                                            {
                                                // Remove then Add sets key 404 to 1 without a
                                                // duplicate-key exception. From then on,
                                                // OnEndMissionRequest with result 3 shows the door
                                                // hint.
                                                FourberieBehavior._crimeValue.Remove( 404 );
                                                FourberieBehavior._crimeValue.Add( 404, 1 );
                                                InformationManager.DisplayMessage( new InformationMessage( new TextObject( "{=Fov12xx49}You recovered the keys!" ).ToString(), Colors.Green ) );

                                            }


                                        }
                                    }
                                }
                            }
                        }
                        //player death check
                        if ( affectedAgent != null && affectedAgent == Agent.Main )
                        {
                            // The player's death stamps the settlement's alert time with now,
                            // using the same replace pattern as OnAgentHit.
                            FourberieBehavior._InfiltrationAlertTiming.Remove( Settlement.CurrentSettlement.StringId );
                            FourberieBehavior._InfiltrationAlertTiming.Add( Settlement.CurrentSettlement.StringId, CampaignTime.Now );

                            if ( FourberieBehavior._crimeValue.TryGetValue( 400, out int _exitResult ) )
                            {
                                // Uses integer division. Roguery 150 gives 150 / 100 = 1, so 3 - 1
                                // = 2. Roguery 0 to 99 gives 3, and Roguery 300 or more gives 0 or
                                // less, which Math.Max clamps to 1.
                                int _exitcost = Math.Max( 1, ( 3 - Hero.MainHero.GetSkillValue( DefaultSkills.Roguery ) / 100 ) );

                                FourberieBehavior._crimeValue.Remove( 403 );
                                // Written under key 403 only when an exit result exists under key
                                // 400; its old value is replaced.
                                FourberieBehavior._crimeValue.Add( 403, _exitcost );

                            }


                            // Called on the player's death in the prison, whether or not key 400
                            // existed.
                            FourberieBehavior.AfterMathsFightInside( false );

                        }




                    }
                    else if ( _missionLocation != null && _missionLocation.StringId == "fo_escapecamp" )
                    {
                        //KILL COUNT CHECK
                        if ( affectorAgent != null && affectorAgent == Agent.Main )
                        {
                            // Only removals caused by the player are handled in the escape camp;
                            // other deaths do not touch the roster or the end check.
                            if ( affectedAgent != null && affectedAgent.IsAIControlled )
                            {

                                //SpecialAgent_AGENTCHECK
                                if ( FourberieBehavior._crimeValue.ContainsKey( 401 ) )
                                {
                                    // Same weapon drop and key 401 removal as in the prison
                                    // branch, but here any AI agent is checked, not only guards.
                                    if ( FourbMissionController._agentSpecialAtck != null && affectedAgent == FourbMissionController._agentSpecialAtck )
                                    {
                                        for ( EquipmentIndex i = EquipmentIndex.WeaponItemBeginSlot; i < EquipmentIndex.NumAllWeaponSlots; i++ )
                                        {
                                            if ( FourbMissionController._agentSpecialAtck.Equipment[i].CurrentUsageItem != null )
                                            {
                                                FourbMissionController._agentSpecialAtck.DropItem( i );
                                            }
                                        }
                                        FourberieBehavior._crimeValue.Remove( 401 );
                                    }
                                }


                                //REMOVE TROOPS IN PARTY MEMBERROSTER, RELATED TO NPCS
                                if ( !affectedAgent.IsHero )
                                {
                                    CharacterObject agentCharacter = affectedAgent.Character as CharacterObject;
                                    // Roster of the temporary escape party whose troops the camp
                                    // agents stand for.
                                    TroopRoster troopRoster = FourbEscapeBehavior._partyTempEscape.MemberRoster;


                                    // The roster is changed only while more than one healthy troop
                                    // remains. The last healthy troop is therefore never removed
                                    // or wounded here.
                                    if ( troopRoster.TotalHealthyCount > 1 )
                                    {
                                        if ( agentCharacter != null )
                                        {
                                            // A killed agent removes one matching troop and a
                                            // routed agent wounds one. Other states change
                                            // nothing, and any exception from the roster calls is
                                            // ignored.
                                            if ( agentState == AgentState.Killed )
                                            {
                                                try
                                                {
                                                    troopRoster.RemoveTroop( agentCharacter );
                                                }
                                                catch
                                                {
                                                }

                                            }
                                            else if ( agentState == AgentState.Routed )
                                            {
                                                try
                                                {
                                                    troopRoster.WoundTroop( agentCharacter );
                                                }
                                                catch
                                                {
                                                }


                                            }

                                        }

                                    }

                                }

                                //ACTIVE GUARD CHECK FOR FIGHT STATUS
                                if ( FourbMissionController._missionGuardAgents.Count( x => x.IsActive() ) == 0 )
                                {
                                    // Checked after each removal the player causes. Once no guard
                                    // is active, this inquiry appears, and accepting it sets
                                    // result 2 under key 400 and ends the mission.
                                    InformationManager.ShowInquiry( new InquiryData( new TextObject( "{=FoDiagm14}A piece of cake!" ).ToString(), new TextObject( "{=Fov12xx59}You killed all the guards and are free to move on." ).ToString(), true, false, new TextObject( "{=FoCom21}Nice" ).ToString(), "", () => { FourberieBehavior._crimeValue[400] = 2; Mission.Current.EndMission(); }, null ), true, false );


                                }



                            }


                        }

                    }
                }

            }
        }

        /// <summary>
        /// Each tick in the escape camp or prison first runs that location's one-time setup, then
        /// alarm checks. In the camp, while no guard is alarmed, it also handles gauge decline,
        /// looting, the escape distance and stealth kills. In the prison, the same checks wait for
        /// the basic timer and there is no distance-based escape.
        /// </summary>
        public override void OnMissionTick( float dt )
        {
            base.OnMissionTick( dt );
            if ( Agent.Main != null )
            {

                if ( _isInitialMissionChecked )
                {
                    Location _missionLocation = CampaignMission.Current.Location;

                    if ( _missionLocation != null && _missionLocation.StringId == "fo_escapecamp" )
                    {

                        if ( _missionTobePrepared )
                        {
                            // Start point for the 150-unit escape distance. It is overwritten if
                            // the player is teleported below.
                            FourberieBehavior._fightPosition = Agent.Main.Position;
       
                            // Agents friendly to the player are collected here only so they can be
                            // killed after the scan.
                            List<Agent> friendlyAgents = new List<Agent>();

                            //PREPARE LIST METHOD FOR GUARDS AND FRIENDLIES
                            FourbMissionController._missionGuardAgents.Clear();
                            FourbMissionController._missionSubAgents.Clear();
                            FourbMissionController._missionLootAgents.Clear();
                            // Each active human other than the player lands in exactly one of the
                            // friendly, guard (enemy) or sub (neither) groups. All of them,
                            // friendly ones included, are also added to the loot list.
                            foreach ( Agent agent in Mission.Current.Agents )
                            {
                                if ( agent != null && agent.IsHuman && agent.IsActive() )
                                {
                                    if ( !agent.IsMainAgent )
                                    {
                                        if ( agent.IsFriendOf( Agent.Main ) )
                                        {
                                            friendlyAgents.Add( agent );
                                        }
                                        else if ( agent.IsEnemyOf( Agent.Main ) )
                                        {
                                            FourbMissionController._missionGuardAgents.Add( agent );
                                        }
                                        else
                                        {
                                            // Agents that are neither friend nor enemy join the
                                            // defender team and patrol, so later alarm routines
                                            // treat them as camp occupants.
                                            agent.SetTeam( Mission.Current.DefenderTeam, true );
                                            agent.SetWatchState( WatchState.Patrolling );
                                            FourbMissionController._missionSubAgents.Add( agent );
                                        }

                                        FourbMissionController._missionLootAgents.Add( agent );

                                    }

                                }
                            }


                            //KILL FRIENDLIES WHO BECOME SURRENDERED

                            if ( friendlyAgents.Any() )
                            {

                                // The first guard in the list is credited as the killer of every
                                // friendly agent.
                                Agent killer = FourbMissionController._missionGuardAgents.FirstOrDefault();


                                foreach ( Agent victimonic in friendlyAgents )
                                {
                                    Blow blow = new Blow( killer.Index );
                                    blow.DamageType = DamageTypes.Blunt;
                                    // The very large magnitude makes the blow lethal regardless of
                                    // health or armor.
                                    blow.BaseMagnitude = 999999999;
                                    blow.GlobalPosition = killer.Position;

                                    victimonic.Die( blow, Agent.KillInfo.Hunting );


                                }

                            }

                            //BLOCK INVENTORY AND PARTY WINDOW
                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;

                            // Key 4000 picks one of three start points, values 2 to 4, with a
                            // separate set when the escape party is bandit. Any other value leaves
                            // the vector at zero, so no teleport happens. The key is removed
                            // either way, so the choice applies to one setup only.
                            if ( FourberieBehavior._crimeValue.TryGetValue( 4000, out int _fighttochoose ) )
                            {
                                //TELEPORT THE MAIN AGENT TO ANOTHER SPAWN POINT
                                Vec3 mainAgentAdding = Vec3.Zero;

                                if ( FourbEscapeBehavior._partyTempEscape != null && FourbEscapeBehavior._partyTempEscape.IsBandit )
                                {
                                    switch ( _fighttochoose )
                                    {
                                        case 2:
                                            mainAgentAdding = new Vec2( 276.92f, 241.46f ).ToVec3( 0.0f );
                                            break;
                                        case 3:
                                            mainAgentAdding = new Vec2( 253.02f, 249.94f ).ToVec3( 8.32f );
                                            break;
                                        case 4:
                                            mainAgentAdding = new Vec2( 235.30f, 289.41f ).ToVec3( 3.25f );
                                            break;
                                    }
                                }
                                else
                                {
                                    switch ( _fighttochoose )
                                    {
                                        case 2:
                                            mainAgentAdding = new Vec2( 368.32f, 274.6f ).ToVec3( 3.91f );
                                            break;
                                        case 3:
                                            mainAgentAdding = new Vec2( 447.78f, 269.95f ).ToVec3( 7.07f );
                                            break;
                                        case 4:
                                            mainAgentAdding = new Vec2( 435.74f, 338.00f ).ToVec3( 9.19f );
                                            break;
                                    }
                                }



                                // A zero vector means no case matched, and the player keeps the
                                // spawn position.
                                if ( mainAgentAdding.IsNonZero )
                                {
                                    Agent.Main.TeleportToPosition( mainAgentAdding );
                                    // The start point is re-read after the teleport, so the
                                    // 150-unit distance is measured from the new spot.
                                    FourberieBehavior._fightPosition = Agent.Main.Position;

                                }

                                FourberieBehavior._crimeValue.Remove( 4000 );

                            }

                            InformationManager.ShowInquiry( new InquiryData( new TextObject( "{=Fov12xx46}Discreet evasion" ).ToString(), new TextObject( "{=Fov12xx47}You managed to free yourself from your chains. Try to reach the edge of the zone to escape from your captors. Watch out for the guards, as they will not hesitate to attack you on sight!" ).ToString(), true, false, new TextObject( "{=FoCom29}Let's do it!" ).ToString(), "", null, null ), false, false );
                            InformationManager.DisplayMessage( new InformationMessage( new TextObject( "{=u12ocP9f}Hold '{EXTEND_KEY}' for more info." ).SetTextVariable( "EXTEND_KEY", "Left Alt" ).ToString(), Colors.Yellow ) );

                            // Disguise is on when key 1140 exists; it lowers the alert power used
                            // in the checks below.
                            FourbMissionController._isDisguised = FourberieBehavior._crimeValue.ContainsKey( 1140 );

                            // Setup done. Later ticks go straight to the alarm logic, using the
                            // lists built above.
                            _missionTobePrepared = false;
                        }

                        //ALARM STATUS
                        int _alarmedGuards = 0;
                        // Unalarmed guards within _sightRange of the player get an alarm check,
                        // while already alarmed guards are only counted.
                        foreach ( Agent guardAgent in FourbMissionController._missionGuardAgents.Where( x => x != null && x.IsActive() ) )
                        {
                            if ( guardAgent.CurrentWatchState != WatchState.Alarmed )
                            {
                                float trackDistanceToMainAgent = guardAgent.GetTrackDistanceToMainAgent();
                                if ( trackDistanceToMainAgent < FourbMissionController._sightRange )
                                {

                                    // A disguised player gives power 1 instead of 2. The other two
                                    // arguments are 15 here, while the prison passes _sightRange
                                    // as the last one.
                                    int _alertPower = FourbMissionController._isDisguised ? 1 : 2;
                                    FourbMissionController.AlarmCheck( _missionLocation.StringId, guardAgent, trackDistanceToMainAgent, 15f, _alertPower, 15f );

                                }
                            }
                            else
                            {
                                _alarmedGuards++;
                            }

                        }

                        // The gauge decline, looting, escape test and stealth kill below run only
                        // on ticks where no active guard is alarmed.
                        if ( _alarmedGuards == 0 )
                        {
                            // Decline and looting wait until the alert timer passes 0.5 seconds.
                            // The timer is not restarted in this method.
                            if ( FourbMissionController._alertTimer.ElapsedTime > 0.50 )
                            {
                                FourbMissionController.AlarmJauge( false, 3 );
                                FourbMissionController.LootCorpse();
                            }

                            //ESCAPE DISTANCE CHECK
                            if ( ( Agent.Main.Position - FourberieBehavior._fightPosition ).Length >= 150f )
                            {
                                MBInformationManager.AddQuickInformation( new TextObject( "{=Fov12xx48}Nice job, you're free to go!" ), 0, null, "" );

                                // Example: reaching 150 units from _fightPosition with a KillCount
                                // of 0 stores 4 under key 400; with any kills it stores 2. The
                                // mission then ends.
                                int _severity = 2;
                                if ( Agent.Main.KillCount == 0 )
                                {
                                    _severity = 4;
                                }

                                FourberieBehavior._crimeValue[400] = _severity;
                                Mission.Current.EndMission();
                            }

                            foreach ( var toStealthKill in FourbMissionController._missionSubAgents.Where( x => x != null && x.IsActive() && x.CurrentWatchState != WatchState.Alarmed && x.GetTrackDistanceToMainAgent() < 2f && x.Health > 15f ) )
                            {
                                // At most one stealth kill per tick. It targets the first active,
                                // unalarmed sub agent within 2 units that has more than 15 health,
                                // and the break stops the loop after it.
                                FourbMissionController.StealthKillRoutine( toStealthKill );
                                break;
                            }
                        }


                    }

                    //PRISON MISSION
                    else if ( _missionLocation != null && _missionLocation.StringId == "prison" )
                    {

                        if ( _missionTobePrepared )
                        {
                            // Handler used below to simulate each guard once its patrol target is
                            // set.
                            MissionAgentHandler missionAgentHandler = Mission.Current.GetMissionBehavior<MissionAgentHandler>();


                            // Sorting by AreaIndex makes the i mod count assignment below
                            // repeatable. For example, five guards over three markers get markers
                            // 0, 1, 2, 0, 1.
                            _areaMarkers = base.Mission.ActiveMissionObjects.FindAllWithType<AreaMarker>().OrderBy( ( AreaMarker area ) => area.AreaIndex ).ToList();

                            // Called with 2 before the agent scan, so the scan sees the agents
                            // present after it.
                            FourbInfiltrationController.ArrangeGuardCount( 2, _missionLocation );

                            // Only the guard and loot lists are cleared here; the sub list is left
                            // as it was.
                            FourbMissionController._missionGuardAgents.Clear();

                            FourbMissionController._missionLootAgents.Clear();

                            foreach ( Agent agent in Mission.Current.Agents )
                            {

                                if ( agent != null )
                                {
                                    // CHECK FOR CASTUMESANDAPPEARANCE MODS
                                    CharacterObject agentCharacter = agent.Character as CharacterObject;
                                    if ( agent.IsHuman && agent.IsActive() && agentCharacter != null )
                                    {
                                        if ( !agent.IsHero )
                                        {
                                            // In the prison, guards are picked by occupation
                                            // rather than by team as in the camp, and only those
                                            // guards enter the loot list.
                                            if ( ( agentCharacter.Occupation == Occupation.Guard || agentCharacter.Occupation == Occupation.PrisonGuard ) || agentCharacter.Occupation == Occupation.Mercenary )
                                            {
                                                FourbMissionController._missionGuardAgents.Add( agent );
                                                FourbMissionController._missionLootAgents.Add( agent );
                                            }
                                        }
                                    }
                                }
                            }

                            //SET THEIR BASIC WORK
                            for ( int i = 0 ; i < FourbMissionController._missionGuardAgents.Count ; i++ )
                            {
                                Agent agent = FourbMissionController._missionGuardAgents[i];

                                // Guard i patrols toward the tag of marker i mod the marker count,
                                // so guards cycle through the markers in AreaIndex order.
                                agent.GetComponent<CampaignAgentComponent>().AgentNavigator.SpecialTargetTag = _areaMarkers[i % _areaMarkers.Count].Tag;

                                // Each guard is then simulated, moved to the defender team and set
                                // to patrol.
                                missionAgentHandler.SimulateAgent( agent );
                                agent.SetTeam( Mission.Current.DefenderTeam, true );
                                agent.SetWatchState( WatchState.Patrolling );
                            }

                            //GUARD ACTION START MADE
                            if ( FourbMissionController._missionGuardAgents.Any() )
                            {
                                // One random guard is chosen to hold the keys. Killing that guard
                                // sets key 404 in OnEarlyAgentRemoved.
                                FourbMissionController._agentAction = FourbMissionController._missionGuardAgents.GetRandomElement();
                            }

                            //CURRENT SCENE MAIN AGENT POSITION
                            string _currentscene = Mission.Current.SceneName;
                            Vec3 mainAgentAdding = Vec3.Zero;
                            // Start position for each listed dungeon scene. Any other scene keeps
                            // the zero vector, and the player stays at the spawn point.
                            switch ( _currentscene )
                            {
                                case "aserai_dungeon_a":
                                    mainAgentAdding = new Vec2( 168.06f, 141.50f ).ToVec3( 27.99f );
                                    break;
                                case "aserai_dungeon_b":
                                    mainAgentAdding = new Vec2( 145.44f, 74.97f ).ToVec3( -8.65f );
                                    break;
                                case "sturgia_dungeon_a":
                                    mainAgentAdding = new Vec2( 230.09f, 274.97f ).ToVec3( 12.8f );
                                    break;
                                case "empire_dungeon_a":
                                    mainAgentAdding = new Vec2( 154.06f, 236.13f ).ToVec3( 39.49f );
                                    break;
                                case "battania_dungeon_a":
                                    mainAgentAdding = new Vec2( 222.45f, 340.96f ).ToVec3( 11.58f );
                                    break;
                                case "vlandia_dungeon_a":
                                    mainAgentAdding = new Vec2( 154.83f, 171.8f ).ToVec3( 46.53f );
                                    break;
                                case "khuzait_dungeon_a":
                                    mainAgentAdding = new Vec2( -18.76f, 79.48f ).ToVec3( 37.61f );
                                    break;
                                case "empire_dungeon_b":
                                    mainAgentAdding = new Vec2( 99.80f, 151.37f ).ToVec3( -9.82f );
                                    break;
                                default:
                                    break;
                            }

                            if ( mainAgentAdding.IsNonZero )
                            {
                                Agent.Main.TeleportToPosition( mainAgentAdding );
                            }




                            //BLOCK INVENTORY AND PARTY WINDOW
                            Mission.Current.IsInventoryAccessible = false;
                            Mission.Current.IsPartyWindowAccessible = false;

                            InformationManager.DisplayMessage( new InformationMessage( new TextObject( "{=u12ocP9f}Hold '{EXTEND_KEY}' for more info." ).SetTextVariable( "EXTEND_KEY", "Left Alt" ).ToString(), Colors.Yellow ) );
                            // Disguise is taken from key 1140, as in the camp setup.
                            FourbMissionController._isDisguised = FourberieBehavior._crimeValue.ContainsKey( 1140 );

                            _missionTobePrepared = false;
                        }



                        // Prison alarm checks wait until the basic timer, started fresh in
                        // AfterStart, passes 3 seconds.
                        if ( FourbMissionController._basicTimer.ElapsedTime > 3.0f )
                        {
                            int _alarmedGuards = 0;

                            foreach ( Agent guardAgent in FourbMissionController._missionGuardAgents.Where( x => x != null && x.IsActive() ) )
                            {
                                if ( guardAgent.CurrentWatchState != WatchState.Alarmed )
                                {
                                    float trackDistanceToMainAgent = guardAgent.GetTrackDistanceToMainAgent();
                                    if ( trackDistanceToMainAgent < FourbMissionController._sightRange )
                                    {
                                        // While _guardCountAggroRefresh is below
                                        // _suspicionGaugeMax and key 1140 exists, a guard checks
                                        // with power 1, and only when the player holds a weapon.
                                        // Otherwise every unalarmed guard in range checks with
                                        // power 2.
                                        if ( FourbMissionController._guardCountAggroRefresh < FourbMissionController._suspicionGaugeMax && FourberieBehavior._crimeValue.TryGetValue( 1140, out int _passthroughguardpower ) )
                                        {
                                            if ( !Agent.Main.WieldedWeapon.IsEmpty )
                                            {
                                                FourbMissionController.AlarmCheck( _missionLocation.StringId, guardAgent, trackDistanceToMainAgent, 15f, 1, FourbMissionController._sightRange );
                                            }

                                        }
                                        else
                                        {
                                            FourbMissionController.AlarmCheck( _missionLocation.StringId, guardAgent, trackDistanceToMainAgent, 15f, 2, FourbMissionController._sightRange );


                                        }

                                    }

                                }
                                else
                                {
                                    _alarmedGuards++;
                                }

                            }


                            //LootCorpsePlusGuardDecline IF ALL GUARDS ARE NEUTRAL
                            if ( _alarmedGuards == 0 )
                            {
                                // Same 0.5-second gate for gauge decline and looting as in the
                                // camp, but with no escape-distance test and no stealth kill.
                                if ( FourbMissionController._alertTimer.ElapsedTime > 0.50 )
                                {
                                    FourbMissionController.AlarmJauge( false, 3 );
                                    FourbMissionController.LootCorpse();
                                }
                            }
                        }
                    }



                }
            }
        }

    }
}
