/*
 * These are dialog condition callbacks for a Bannerlord campaign behavior. They decide whether
 * conversation options appear for pickpocketing, night robbery, larceny jobs, gang rivalry and
 * partnership, village extortion and messenger confrontations. They share state through fields of
 * the partial class: _crimeValue holds counters and flags under integer keys, _stringHeroDico maps
 * job names to heroes, and timing dictionaries keyed by settlement StringId drive the cooldowns.
 * Variants with an out TextObject return a hint explaining why an option is blocked, and null when
 * it is allowed. Some conditions also set MBTextManager variables such as PICK_DIAG,
 * GUARD_COMMENT, EXTO_REPLY, MESS_REPLY and MESS_SOL1 for the line text to display.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {


        /// <summary>
        /// Sets PICK_DIAG from the victim's action set name before any gating, so the text is set
        /// even when the option ends up disabled. It then checks, in order: the agent is not
        /// already in _pickvictims, the player is not mounted, and Canseeya(20f) reports no
        /// watcher. Each failed check returns false with its own hint. Agents aged 16 or under and
        /// those whose action set name contains "dancer" return false with a null hint.
        /// </summary>
        private bool fb_pickattempt_cond(out TextObject hintText)
        {
            Agent agentCondPickAtt = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
            string agentCondPickAttActionSet = agentCondPickAtt.ActionSet.GetName();

            // Contains is called on the action set name here before the null checks in the
            // branches below run.
            if (agentCondPickAtt.Age > 16 && !agentCondPickAttActionSet.Contains("dancer"))
            {

                if (agentCondPickAttActionSet != null && agentCondPickAttActionSet.Contains("carry"))
                {
                    MBTextManager.SetTextVariable("PICK_DIAG", new TextObject("{=FoDiagm34}What are you carrying? [You get closer]"));
                }
                else if (agentCondPickAttActionSet != null && agentCondPickAttActionSet.Contains("backpack"))
                {
                    MBTextManager.SetTextVariable("PICK_DIAG", new TextObject("{=FoDiagm35}Your backpack seems heavy. Here, let me give you a hand. [You get closer]"));
                }
                else
                {
                    // Any value other than 0 or 1 falls to the third line.
                    int pickChat = MBRandom.RandomInt(0, 3);
                    if (pickChat == 0)
                    {
                        MBTextManager.SetTextVariable("PICK_DIAG", new TextObject("{=FoDiagm36}[You feign losing your balance and bump into your victim]"));
                    }
                    else if (pickChat == 1)
                    {
                        MBTextManager.SetTextVariable("PICK_DIAG", new TextObject("{=FoDiagm37}Oh look, you got something on your shoulder... [You get closer]"));
                    }
                    else
                    {
                        MBTextManager.SetTextVariable("PICK_DIAG", new TextObject("{=FoDiagm38}Interesting outfit you got there... Is that sheep wool? [You get closer]"));
                    }
                }

                // This hint is preset so the already-robbed branch below can return false with it
                // without assigning anything.
                hintText = new TextObject("{=FoDiagm39}Already done with this person.");

                if (!_pickvictims.Contains((Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent))
                {

                    if (!Agent.Main.HasMount)
                    {

                        if (!FourbMissionController.Canseeya(20f))
                        {
                            hintText = null;

                            // When a pickpocket job is active, the enabled option shows the
                            // remaining count stored under key 97. Otherwise the hint stays null.
                            if (_stringHeroDico.TryGetValue("jobPickPocket", out Hero keyHero) && _crimeValue.TryGetValue(97, out int value))
                            {
                                hintText = new TextObject("{=FoDiagm40}You need to pickpocket {ATT} more people.").SetTextVariable("ATT", value);
                            }

                            return true;
                        }
                        else
                        {
                            hintText = new TextObject("{=FoDiagm41}A guard is watching you...");
                            return false;
                        }

                    }
                    else
                    {
                        hintText = new TextObject("{=FoDiagm42}Not possible from horseback.");
                        return false;
                    }

                }
                else
                {
                    return false;
                }

            }
            else
            {
                hintText = null;
                return false;
            }

        }




        /// <summary>
        /// True only when the current settlement has an owner and that owner is not the human
        /// player. A settlement with no owner gives false.
        /// </summary>
        private bool SetNotMainHero_cond() =>

            Settlement.CurrentSettlement.Owner != null && !Settlement.CurrentSettlement.Owner.IsHumanPlayerCharacter;





        /// <summary>
        /// Requires an active mission, a settlement not owned by the player, and a conversation
        /// character whose StringId does not contain "gangleader_bodyguard".
        /// </summary>
        private bool fb_agentalone_cond() =>

            Mission.Current != null &&
            SetNotMainHero_cond() && !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard");

              



        /// <summary>
        /// A stricter form of fb_agentalone_cond. The partner must also be a townsman or bandit,
        /// the player must be inside a settlement encounter and disguised, and a one-to-one agent
        /// must exist.
        /// </summary>
        private bool fb_agentalone_cond2() =>

            Campaign.Current.ConversationManager.OneToOneConversationAgent != null &&
            !CharacterObject.OneToOneConversationCharacter.StringId.Contains("gangleader_bodyguard") && (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Townsman || CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Bandit) &&
            PlayerEncounter.Current != null && PlayerEncounter.InsideSettlement && Campaign.Current.IsMainHeroDisguised && Mission.Current != null && SetNotMainHero_cond();





        /// <summary>
        /// Gated first by a 24-hour cooldown per settlement in _larcenyDailyTiming, then by night.
        /// After that comes a witness score: each nearby non-friendly human other than the victim
        /// scores 1, or 5 if it is a watchman, bouncer or guard. The robbery is allowed only when
        /// the score stays below 5. So a single guard blocks it, four civilians still allow it, and
        /// five civilians block it.
        /// </summary>
        private bool fb_attbynight_cond(out TextObject hintText)
        {
            Settlement fbcond_attbynight = Settlement.CurrentSettlement;
            int wait1 = 24;
            // A settlement with no entry yields the default CampaignTime, and the elapsed hours
            // are measured from that.
            _larcenyDailyTiming.TryGetValue(fbcond_attbynight.StringId, out CampaignTime elapsedTIme);
            // Rounded to one decimal so the hint matches the "0.0" format. For example, 15.26
            // elapsed hours becomes 15.3 and the hint shows 8.7 hours to wait.
            double elapsedTime = Math.Round(elapsedTIme.ElapsedHoursUntilNow, 1);
            double waitTime2 = wait1 - elapsedTime;
            if (elapsedTime < wait1)
            {

                hintText = new TextObject("{=FoDiagm43}You must wait {WAITCHCK} hour(s).").SetTextVariable("WAITCHCK", waitTime2.ToString("0.0"));
                return false;

            }
            else
            {
                // This hint is preset so the not-night branch can return false with it unchanged.
                hintText = new TextObject("{=FoDiagm44}Only possible at night.");

                if (Campaign.Current.IsNight)
                {

                    int idlesq = 0;
                    float nearRadius = 30f;
                    MBList<Agent> nearbyAgents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, nearRadius, new MBList<Agent>());

                    foreach (Agent fbgncheck1 in nearbyAgents)
                    {

                        CharacterObject character = (CharacterObject)fbgncheck1.Character;

                        if (fbgncheck1 != null && fbgncheck1.IsHuman && !fbgncheck1.IsMainAgent && !fbgncheck1.IsFriendOf(Agent.Main) && fbgncheck1 != Campaign.Current.ConversationManager.OneToOneConversationAgent)
                        {
                            // An agent counts if it is within 10 units of track distance, or if
                            // CanseeyaAgent reports it can see the player within the 30-unit scan
                            // radius.
                            if (fbgncheck1.GetTrackDistanceToMainAgent() <= 10f || FourbMissionController.CanseeyaAgent(fbgncheck1, Agent.Main, nearRadius))
                            {

                                if (character.Occupation == Occupation.Watchman || character.Occupation == Occupation.Bouncer || character.Occupation == Occupation.Guard)
                                {
                                    idlesq+= 5;
                                }
                                else
                                {
                                    idlesq++;
                                }

                            }
                        }

                    }

                    if (idlesq < 5)
                    {
                        hintText = null;
                        return true;
                    }
                    else
                    {
                        hintText = new TextObject("{=FoDiagm45}Try to find a more isolated victim.");
                        return false;
                    }



                }
                else
                {

                    return false;

                }
            }

        }







        /// <summary>
        /// If any job key is present, the || chain stops at the first match, so keyHero is the hero
        /// of the first listed key found. If that hero is alive and in a settlement, the job is
        /// still running and the option is blocked with LarcenyHintMenu's hint. If not, the job
        /// state is cleared and the option opens. With no job, the option is blocked while the
        /// player owns an alley in the town, and otherwise follows a 48-hour cooldown from
        /// _larcenyJobsTiming.
        /// </summary>
        private bool fb_proofskill_cond(out TextObject hintText)
        {

            if (_stringHeroDico.TryGetValue("jobPickPocket", out Hero keyHero) ||
                _stringHeroDico.TryGetValue("jobKillGuard", out keyHero) ||
                _stringHeroDico.TryGetValue("jobGrabRun", out keyHero) ||
                _stringHeroDico.TryGetValue("jobBrawl", out keyHero) ||
                _stringHeroDico.TryGetValue("jobMessenger", out keyHero))
            {

                if (keyHero.IsAlive && keyHero.CurrentSettlement != null)
                {
                    hintText = LarcenyHintMenu(keyHero);
                    return false;
                }
                else
                {
                    
                    // All five keys are removed because the chain above cannot tell which one was
                    // set. Key 105 in _crimeValue is dropped along with them.
                    _stringHeroDico.Remove("jobPickPocket");
                    _stringHeroDico.Remove("jobKillGuard");
                    _stringHeroDico.Remove("jobGrabRun");
                    _stringHeroDico.Remove("jobBrawl");
                    _stringHeroDico.Remove("jobMessenger");
                    _crimeValue.Remove(105);

                    hintText = null;
                    return true;
                }

            }
            else
            {
                Settlement fbcond_proofskill = Settlement.CurrentSettlement;
                int wait1 = 48;
                _larcenyJobsTiming.TryGetValue(fbcond_proofskill.StringId, out CampaignTime elapsedTIme);
                double elapsedTime = Math.Round(elapsedTIme.ElapsedHoursUntilNow, 1);
                double waitTime2 = wait1 - elapsedTime;

                // The alley check comes before the cooldown, so an alley owner sees the alley hint
                // even while the cooldown is running.
                if (Settlement.CurrentSettlement.Alleys.Any(x => x.Owner != null && x.Owner == Hero.MainHero))
                {
                    hintText = new TextObject("{=Fov12xx14}Not available while you control an alley in this town.");
                    return false;
                }
                else if (elapsedTime < wait1)
                {

                    hintText = new TextObject("{=FoDiagm43}You must wait {WAITCHCK} hour(s).").SetTextVariable("WAITCHCK", waitTime2.ToString("0.0"));
                    return false;

                }
                else
                {

                    hintText = null;
                    return true;

                }
            }

        }









        /// <summary>
        /// Uses the same 24-hour _larcenyDailyTiming cooldown as fb_attbynight_cond, so both
        /// actions share one daily timer per settlement. Outside a settlement it returns false with
        /// no hint.
        /// </summary>
        private bool fb_grabaction_cond(out TextObject hintText)
        {
            Settlement fbcond_proofskill = Settlement.CurrentSettlement;
             
            if (fbcond_proofskill != null)
            {
                int wait1 = 24;
                _larcenyDailyTiming.TryGetValue(fbcond_proofskill.StringId, out CampaignTime elapsedTIme);
                double elapsedTime = Math.Round(elapsedTIme.ElapsedHoursUntilNow, 1);
                double waitTime2 = wait1 - elapsedTime;

                if (elapsedTime < wait1)
                {

                    hintText = new TextObject("{=FoDiagm43}You must wait {WAITCHCK} hour(s).").SetTextVariable("WAITCHCK", waitTime2.ToString("0.0"));
                    return false;

                }
                else
                {
                    hintText = null;
                    return true;
                }

            }
            else
            {
                hintText = null;
                return false;
            }

        }






        /// <summary>
        /// Requires that key 512 exists in _crimeValue, whatever its value. The partner's StringId
        /// must be exactly "fb_assassin_tier_1", inside a settlement encounter with an active
        /// mission.
        /// </summary>
        private bool fb_wantedass_cond() =>

            _crimeValue.TryGetValue(512, out int value) && Mission.Current != null &&
            CharacterObject.OneToOneConversationCharacter.StringId == "fb_assassin_tier_1"
            && PlayerEncounter.Current != null && PlayerEncounter.InsideSettlement;






        /// <summary>
        /// True whenever key 202 exists in _crimeValue. The stored value is ignored.
        /// </summary>
        private bool fb_jobpropo_cond() =>

            _crimeValue.TryGetValue(202, out int value);








        /// <summary>
        /// True only when talking to a watchman inside a settlement encounter while a kill-guard
        /// job is active. That job's hero must be alive and have the current settlement as home.
        /// The guard's remark is then picked for GUARD_COMMENT.
        /// </summary>
        private bool fb_guardalone_cond()
        {

            if (Settlement.CurrentSettlement == null)
            {
                return false;
            }

            if (Agent.Main == null)
            {
                return false;
            }

            if (Campaign.Current.ConversationManager.OneToOneConversationAgent == null)
            {
                return false;
            }

            if (CharacterObject.OneToOneConversationCharacter.Occupation == Occupation.Watchman
                && PlayerEncounter.Current != null && PlayerEncounter.InsideSettlement)
            {


                if (_stringHeroDico.TryGetValue("jobKillGuard", out Hero keyHero))
                {

                    if (keyHero.IsAlive && (keyHero.HomeSettlement != null) && keyHero.HomeSettlement == Settlement.CurrentSettlement)
                    {

                            TextObject text2 = new TextObject("{=6JL4GyKC}Can't talk right now. Got to keep my eye on things around here.");

                        // Ownership is tested first, so the owner or faction leader always gets
                        // the lordship or ladyship line whatever the security. Otherwise the first
                        // matching threshold wins. Security 15 gives the "too quiet" line and 30
                        // the "can't let down your guard" line. Anything between 40 and 70, such
                        // as 55, keeps the default line, and so does a settlement that is not a
                        // town.
                        if (Settlement.CurrentSettlement.OwnerClan == Hero.MainHero.Clan || Settlement.CurrentSettlement.MapFaction.Leader == Hero.MainHero)
                        {
                            text2 = new TextObject("{=xizHRti3}Nothing to report, your lordship.");
                            if (Hero.MainHero.IsFemale)
                            {
                                text2 = new TextObject("{=sIfL5Vnx}Nothing to report, your ladyship.");
                            }
                        }
                        else if (Settlement.CurrentSettlement.IsTown && Settlement.CurrentSettlement.Town.Security <= 20f)
                        {
                            text2 = new TextObject("{=3sfjBnaJ}It's quiet. Too quiet. Things never stay quiet around here for long.");
                        }
                        else if (Settlement.CurrentSettlement.IsTown && Settlement.CurrentSettlement.Town.Security <= 40f)
                        {
                            text2 = new TextObject("{=jjkOBPkY}Can't let down your guard around here. Too many bastards up to no good.");
                        }
                        else if (Settlement.CurrentSettlement.IsTown && Settlement.CurrentSettlement.Town.Security >= 70f)
                        {
                            text2 = new TextObject("{=AHg5k9q2}Welcome to {SETTLEMENT_NAME}. I think you'll find these are good, law-abiding folk, for the most part.");
                            text2.SetTextVariable("SETTLEMENT_NAME", Settlement.CurrentSettlement.Name);
                        }
                        MBTextManager.SetTextVariable("GUARD_COMMENT", text2);
                        return true;


                    }

                }

            }

            return false;
        }




        /// <summary>
        /// Scans a radius taken from _crimeValue key 104, which reads 0 if the key is missing.
        /// Returns true if any non-friendly guard, watchman or bouncer other than the victim is
        /// inside it. fb_robsucc_cond runs the same scan and returns the opposite, so exactly one
        /// of the two holds for a given state.
        /// </summary>
        private bool fb_robalonefail_cond()
        {

            int idlesq = 0;

            _crimeValue.TryGetValue(104, out int value);
            int nearRadius = value;
            MBList<Agent> nearbyAgents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, nearRadius, new MBList<Agent>());

            foreach (Agent fbgncheck1 in nearbyAgents)
            {

                CharacterObject character = (CharacterObject)fbgncheck1.Character;

                if (fbgncheck1 != null && fbgncheck1.IsHuman && !fbgncheck1.IsMainAgent && !fbgncheck1.IsFriendOf(Agent.Main) && fbgncheck1 != Campaign.Current.ConversationManager.OneToOneConversationAgent && character != null)
                {
                    if (character.Occupation == Occupation.Guard || character.Occupation == Occupation.Watchman || character.Occupation == Occupation.Bouncer)
                    {
                        idlesq++;
                    }

                }

            }

            return idlesq > 0;





        }






        /// <summary>
        /// The complement of fb_robalonefail_cond: true only when the scan of radius key 104 finds
        /// no guard, watchman or bouncer.
        /// </summary>
        private bool fb_robsucc_cond()
        {

            int idlesq = 0;
            _crimeValue.TryGetValue(104, out int value);
            int nearRadius = value;
            MBList<Agent> nearbyAgents = Mission.Current.GetNearbyAgents(Agent.Main.Position.AsVec2, nearRadius, new MBList<Agent>());

            foreach (Agent fbgncheck1 in nearbyAgents)
            {

                CharacterObject character = (CharacterObject)fbgncheck1.Character;

                if (fbgncheck1 != null && fbgncheck1.IsHuman && !fbgncheck1.IsMainAgent && !fbgncheck1.IsFriendOf(Agent.Main) && fbgncheck1 != Campaign.Current.ConversationManager.OneToOneConversationAgent && character != null)
                {
                    if (character.Occupation == Occupation.Guard || character.Occupation == Occupation.Watchman || character.Occupation == Occupation.Bouncer)
                    {
                        idlesq++;
                    }

                }

            }

            return idlesq <= 0;

        }






        /// <summary>
        /// Success when the value under key 94 is 45 or more. fb_pickfail_cond is its exact
        /// complement, and a missing key reads 0, which counts as a failure.
        /// </summary>
        private bool fb_picksucc_cond()
        {

            _crimeValue.TryGetValue(94, out int value);

            return value >= 45;

        }





        /// <summary>
        /// True when key 94 is below 45, including when the key is missing.
        /// </summary>
        private bool fb_pickfail_cond()
        {

            _crimeValue.TryGetValue(94, out int value);

            return value < 45;

        }
            




        /// <summary>
        /// Offers the rivalry option only for a gang leader other than the one stored under
        /// "needClearAlleyGl". If no hero is stored there, cleantarget is null and only the null
        /// check on convHero matters.
        /// </summary>
        private bool fb_gangrival_cond()
        {

            Hero convHero = Hero.OneToOneConversationHero;
            Settlement fbcond_gangrival = Settlement.CurrentSettlement;
            _stringHeroDico.TryGetValue("needClearAlleyGl", out Hero cleantarget);



            if (fbcond_gangrival != null && convHero != null && convHero != cleantarget)
            {
                bool mainHeroWin = false;

                // The single & evaluates mainHeroWin after the left side, so it reads the value
                // GangLeaderPowerRivalry wrote through ref. If an earlier && test fails, the call
                // is skipped and mainHeroWin stays false.
                if ((SetNotMainHero_cond() && !_territoryList.Contains(fbcond_gangrival.StringId) && !_assignedGl.ContainsKey(fbcond_gangrival.StringId)
                && convHero.Clan != Clan.PlayerClan && !convHero.IsEnemy(Hero.MainHero)
                && convHero.IsGangLeader && convHero == GangLeaderPowerRivalry(fbcond_gangrival, ref mainHeroWin)) & mainHeroWin)
                {
                    return true;
                }
                
            }

            return false;

        }







        /// <summary>
        /// Unlike fb_gangrival_cond, any friendly, non-player-clan gang leader in a settlement
        /// qualifies here; there is no power check. The town must not be player-owned and must not
        /// appear in _territoryList or _assignedGl.
        /// </summary>
        private bool fb_gangpick_cond()
        {

            if (Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan && !Hero.OneToOneConversationHero.IsEnemy(Hero.MainHero)
                && Hero.OneToOneConversationHero.CurrentSettlement != null && SetNotMainHero_cond()
                && !_territoryList.Contains(Settlement.CurrentSettlement.StringId) && !_assignedGl.ContainsKey(Settlement.CurrentSettlement.StringId))
            {

                return true;

            }
            return false;
        }







        /// <summary>
        /// For player-owned towns only. The partner must be the gang leader that
        /// GangLeaderPowerInSettlement returns, and the town must be in neither _partnershipList
        /// nor _territoryList.
        /// </summary>
        private bool fb_gangownerbiz_cond()
        {

            Settlement fbcon_gangownerbiz = Settlement.CurrentSettlement;


            if (fbcon_gangownerbiz != null && fbcon_gangownerbiz.Owner != null && fbcon_gangownerbiz.Owner.IsHumanPlayerCharacter && Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan)
            {

                Hero powerHero = GangLeaderPowerInSettlement(fbcon_gangownerbiz);

                if (Hero.OneToOneConversationHero == powerHero && !_partnershipList.Contains(fbcon_gangownerbiz.StringId) && !_territoryList.Contains(fbcon_gangownerbiz.StringId))
                {

                    return true;

                }
                else
                {

                    return false;

                }

            }

            return false;

        }





        /// <summary>
        /// True when talking to a notable in the settlement of _extovillage, provided that
        /// settlement's faction is not at war with the player's.
        /// </summary>
        private bool fb_extoconv_cond()

        {

            if (Settlement.CurrentSettlement != null && _extovillage != null && Settlement.CurrentSettlement == _extovillage.Settlement && Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsNotable && !Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction)) 
            {

                return true;

            }

            return false;

        }





        /// <summary>
        /// Returns true in every case. Outside the extortion village, EXTO_REPLY is left unset.
        /// Inside it, the reply depends first on whether the village shares the player's faction,
        /// then on whether any notable has a relation of 0 or more with the player.
        /// </summary>
        private bool fb_extorep_cond()
        {

            if (Settlement.CurrentSettlement != null && _extovillage != null && Settlement.CurrentSettlement == _extovillage.Settlement && Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsNotable)
            {

                Settlement fbcon_extorep = Settlement.CurrentSettlement;

                if (fbcon_extorep.MapFaction == Clan.PlayerClan.MapFaction)
                {


                    MBTextManager.SetTextVariable("EXTO_REPLY", new TextObject("{=FoEx19}A unilateral agreement, you mean... Look, you're part of this kingdom, which is a shame if you ask me, so you should focus on protecting our interests instead of being a lapdog for those darned ruffians![ib:agressive][if:convo_furious]"));

                }
                else if (fbcon_extorep.Notables.Count(n => n.GetRelationWithPlayer() >= 0f) > 0)
                {

                    MBTextManager.SetTextVariable("EXTO_REPLY", new TextObject("{=FoEx32}A unilateral agreement, you mean... Why do you care about the interests of those damn gang leaders? You could just forget about this and leave us alone...[ib:agressive][if:convo_furious]"));

                }
                else
                {

                    MBTextManager.SetTextVariable("EXTO_REPLY", new TextObject("{=Fov90xx15}We refuse to pay anything to that brigand, now sod off![ib:agressive][if:convo_furious]"));

                }

            }

            return true;
        }



        /// <summary>
        /// Mirrors the first two reply cases of fb_extorep_cond: the same faction, or at least one
        /// notable with a relation of 0 or more.
        /// </summary>
        private bool fb_extoreplayer_cond() =>

            Settlement.CurrentSettlement.MapFaction == Clan.PlayerClan.MapFaction || Settlement.CurrentSettlement.Notables.Count(n => n.GetRelationWithPlayer() >= 0f) > 0;




        /// <summary>
        /// The exact negation of fb_extoreplayer_cond, matching the third reply case in
        /// fb_extorep_cond.
        /// </summary>
        private bool fb_extoreplayerbad_cond() =>

            Settlement.CurrentSettlement.MapFaction != Clan.PlayerClan.MapFaction && Settlement.CurrentSettlement.Notables.Count(n => n.GetRelationWithPlayer() >= 0f) == 0;




        /// <summary>
        /// Sets MESS_REPLY for values 0 and 2 of key 105; a missing key reads 0. The return value
        /// does not depend on that value and comes only from the horse trader and blacksmith
        /// checks.
        /// </summary>
        private bool fb_messrep_cond()
        {

            _crimeValue.TryGetValue(105, out int value);

            if (value == 0)
            {
                MBTextManager.SetTextVariable("MESS_REPLY", new TextObject("{=Fov90xx16}What? Oh... Listen, I don't want any trouble here... Not good for business, y'see. Maybe we can find something that everyone can be happy with?[ib:agressive][if:convo_furious]"));
            }
            else if (value == 2)
            {
                MBTextManager.SetTextVariable("MESS_REPLY", new TextObject("{=Fov90xx17}I can't believe that bastard sent me a bloody messenger. What a coward... And what are you scheming, then?[ib:agressive][if:convo_furious]"));
            }

            return fb_IsHorseTraderLarceny() || fb_IsBLacksmithLarceny();

        }






        /// <summary>
        /// Counterpart of fb_messrep_cond: it handles values 1 and 3 of key 105, and its return
        /// comes from the barber and bodyguard checks.
        /// </summary>
        private bool fb_messrepb_cond()
        {

            _crimeValue.TryGetValue(105, out int value);

            if (value == 1)
            {
                MBTextManager.SetTextVariable("MESS_REPLY", new TextObject("{=Fov90xx18}How dare you? I'm a pure artist, and that bastard should be honored to be added to my long list of masterpieces![ib:agressive][if:convo_furious]"));
            }
            else if (value == 3)
            {
                MBTextManager.SetTextVariable("MESS_REPLY", new TextObject("{=Fov90xx19}I'll wipe that smirk right off your face![ib:agressive][if:convo_furious]"));
            }

            return fb_IsConvBarberLarceny() || fb_IsBdyGuardLarceny();

        }







        /// <summary>
        /// Same result as fb_messrep_cond, without setting any text.
        /// </summary>
        private bool fb_messsol1_cond() =>

            fb_IsHorseTraderLarceny() || fb_IsBLacksmithLarceny();








        /// <summary>
        /// Sets MESS_SOL1 for values 1 and 3 of key 105. For other values the variable is left as
        /// it was. The return comes from the barber and bodyguard checks.
        /// </summary>
        private bool fb_messsol1b_cond()
        {

            _crimeValue.TryGetValue(105, out int value);

            if (value == 1)
            {
                MBTextManager.SetTextVariable("MESS_SOL1", new TextObject("{=Fov90xx20}What a coincidence... I'm also an artist, but my art is probably too brutal for you. Here, let me show you!"));
            }
            else if (value == 3)
            {
                MBTextManager.SetTextVariable("MESS_SOL1", new TextObject("{=FoDiagm31}Come here, I'm ready."));
            }

            return fb_IsConvBarberLarceny() || fb_IsBdyGuardLarceny();

        }





        /// <summary>
        /// Requires a gang leader with relation 40 or more who is the strongest per
        /// GangLeaderPowerInSettlement. The town must be in _partnershipList but not in
        /// _partnerRecomList, and key 90 must be absent from _crimeValue.
        /// </summary>
        private bool fb_gangrecom_cond()
        {

            
            if (Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.GetRelationWithPlayer() >= 40f && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan)
            {

                Settlement fbcon_gangrecom = Settlement.CurrentSettlement;
                Hero powerHero = GangLeaderPowerInSettlement(fbcon_gangrecom);

                if (Hero.OneToOneConversationHero == powerHero && !_partnerRecomList.Contains(fbcon_gangrecom.StringId) && _partnershipList.Contains(fbcon_gangrecom.StringId) && !_crimeValue.ContainsKey(90))
                {

                    return true;

                }
                else
                {

                    return false;

                }

            }

            return false;

        }



    }



}
