/*
 * Builds the whole conversation graph for the mod's crime, infiltration, gang, extortion and
 * larceny features in one registration pass. Each NPC or player line links an input token to an
 * output token, so a talk entered at "start", "hero_main_options" or a vanilla token such as
 * "town_or_village_player" walks from line to line until "close_window". Condition delegates
 * choose which branches appear. Consequences write shared fields of the partial class:
 * integer-keyed flags in _crimeValue, named hero slots in _stringHeroDico, per-settlement
 * timestamp dictionaries and settlement-id lists, which other parts of FourberieBehavior read
 * later. Fights and encounters are queued on ConversationEndOneShot rather than started inside a
 * consequence, so they begin only after the dialog window closes.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.ObjectSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.MountAndBlade;
using static TaleWorlds.MountAndBlade.Agent;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Settlements;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Only registers lines and runs no game logic itself. When several lines share an input
        /// token, their conditions filter them and the numeric priority argument orders them; 100
        /// is used where the argument is omitted.
        /// </summary>
        private void FAddDialogs(CampaignGameStarter campaignGameStarter)
        {
            // Priority 120 ranks this greeting above default-priority "start" lines, so whenever
            // fb_catchband_cond holds it takes the place of the NPC's normal opening.
            campaignGameStarter.AddDialogLine("start_catchyaf", "start", "Fo_catch_diag", "{=FoDiagm46}We're here to stop you! Now, pay for your crimes!", new ConversationSentence.OnConditionDelegate(fb_catchband_cond), null, 120);
            // The only reply on this token, and it has no consequence, so choosing it simply
            // closes the window.
            campaignGameStarter.AddPlayerLine("Fo_catch_party_end", "Fo_catch_diag", "close_window", "{=FoDiagm47}Oh really?", null, null);

            // Routes straight to close_window with no player line in between, so while
            // fb_guardis_cond holds the guard refuses every conversation.
            campaignGameStarter.AddDialogLine("start_guarddis", "start", "close_window", "{=Fov90xx01}You know the rule soldier, can't talk while on duty!", new ConversationSentence.OnConditionDelegate(fb_guardis_cond), null);
            // Also closes at once. Priority 120 makes this hint win over ordinary greetings for a
            // prisoner while fb_heropris_cond holds.
            campaignGameStarter.AddDialogLine("start_heropris", "start", "close_window", "{=Fov90xx02}(You need to kill all the guards to free the prisoners)", new ConversationSentence.OnConditionDelegate(fb_heropris_cond), null, 120);

            campaignGameStarter.AddDialogLine("start_carambushf", "start", "Fo_carambush_diag", "{=FoDiagm48}What do we have here? ... Get out of our way if you don't want to end up in jail. Or even better, just die and save us the trouble!", new ConversationSentence.OnConditionDelegate(fb_carambush_cond), null, 120);
            // StartFight is subscribed to ConversationEndOneShot instead of being called directly,
            // so combat starts after the window has closed. The ?. skips the call when the current
            // mission has no CombatMissionWithDialogueController.
            campaignGameStarter.AddPlayerLine("Fo_carambush_end", "Fo_carambush_diag", "close_window", "{=FoCom22}Attack!", null, delegate { Campaign.Current.ConversationManager.ConversationEndOneShot += delegate { Mission.Current.GetMissionBehavior<CombatMissionWithDialogueController>()?.StartFight(false); }; });

            //BackAlley
            campaignGameStarter.AddDialogLine("ass_start_NPCf", "start", "ass_disc_f1", "{=FoDiaFl14}What do you want, soldier?", new ConversationSentence.OnConditionDelegate(fb_assdial_cond), null, 130);
            // Shares its text with the next line. fb_infiGradeCheck_cond leads on to the unit
            // interrogation, while fb_infiGradeCheckDone_cond ends the talk and only resets the
            // timer.
            campaignGameStarter.AddPlayerLine("ass_start_playf", "ass_disc_f1", "ass_disc_f2", "{=FoDiaFl15}My apologies, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}. I'm just making the rounds...", new ConversationSentence.OnConditionDelegate(fb_infiGradeCheck_cond), null, 100, null, null);
            // Resetting FourbMissionController._basicTimer here is the whole consequence of a
            // check that is already done, so the conversation closes without touching any
            // _crimeValue flag.
            campaignGameStarter.AddPlayerLine("ass_start_playfb", "ass_disc_f1", "close_window", "{=FoDiaFl15}My apologies, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}. I'm just making the rounds...", new ConversationSentence.OnConditionDelegate(fb_infiGradeCheckDone_cond), () => { FourbMissionController._basicTimer.Reset(); }, 100, null, null);

            // Input and output are both ass_disc_f2, so after this question the engine offers the
            // player lines that take ass_disc_f2 as input: the five unit answers below.
            campaignGameStarter.AddDialogLine("ass_start_NPCf1", "ass_disc_f2", "ass_disc_f2", "{=FoDiaFl16}Who gave this order? What is your unit?[ib:agressive]", null, null);
            // The five unit answers differ only in the number they compare against key 117. They
            // all lead to ass_disc_f3, whether the answer is right or wrong.
            campaignGameStarter.AddPlayerLine("ass_start_playf1", "ass_disc_f2", "ass_disc_f3", "{=FoDiaFl17}1st Guard, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}...", null, delegate
            {
                int currentskill;
                // Writes flag 1170 = 1 only when key 117 exists and holds 1. Example: if 117 holds
                // 3, this answer leaves 1170 alone and only the "3rd Guard" line sets it. Remove
                // comes before Add because Dictionary.Add throws when the key is already there.
                if (_crimeValue.TryGetValue(117, out currentskill) && currentskill == 1) { _crimeValue.Remove(1170); _crimeValue.Add(1170, 1); }

            }, 100, null, null);
            campaignGameStarter.AddPlayerLine("ass_start_playf2", "ass_disc_f2", "ass_disc_f3", "{=FoDiaFl18}2nd Guard, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}...", null, delegate
            {
                int currentskill;
                // Same rule as the first answer, matching the stored value 2.
                if (_crimeValue.TryGetValue(117, out currentskill) && currentskill == 2) { _crimeValue.Remove(1170); _crimeValue.Add(1170, 1); }

            }, 100, null, null);
            campaignGameStarter.AddPlayerLine("ass_start_playf3", "ass_disc_f2", "ass_disc_f3", "{=FoDiaFl19}3rd Guard, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}...", null, delegate
            {
                int currentskill;
                // Same rule, matching the stored value 3.
                if (_crimeValue.TryGetValue(117, out currentskill) && currentskill == 3) { _crimeValue.Remove(1170); _crimeValue.Add(1170, 1); }

            }, 100, null, null);
            campaignGameStarter.AddPlayerLine("ass_start_playf4", "ass_disc_f2", "ass_disc_f3", "{=FoDiaFl20}4th Guard, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}...", null, delegate
            {
                int currentskill;
                // Same rule, matching the stored value 4.
                if (_crimeValue.TryGetValue(117, out currentskill) && currentskill == 4) { _crimeValue.Remove(1170); _crimeValue.Add(1170, 1); }

            }, 100, null, null);
            campaignGameStarter.AddPlayerLine("ass_start_playf5", "ass_disc_f2", "ass_disc_f3", "{=FoDiaFl21}5th Guard, {?CONVERSATION_NPC.GENDER}my lady{?}my lord{\\?}...", null, delegate
            {
                int currentskill;
                // Same rule, matching the stored value 5. If key 117 holds a value outside 1–5,
                // none of the answers can set flag 1170.
                if (_crimeValue.TryGetValue(117, out currentskill) && currentskill == 5) { _crimeValue.Remove(1170); _crimeValue.Add(1170, 1); }

            }, 100, null, null);

            // The NPC reply text comes from the SCAN_REPLY variable. Its output token loops back
            // to ass_disc_f3 so that the closing player line below can follow it.
            campaignGameStarter.AddDialogLine("ass_start_NPCf2", "ass_disc_f3", "ass_disc_f3", "{SCAN_REPLY}", new ConversationSentence.OnConditionDelegate(fb_scand_cond), null);
            // This closing line decides the interrogation outcome from flag 1170, which one of the
            // unit answers may have set.
            campaignGameStarter.AddPlayerLine("ass_start_playf6", "ass_disc_f3", "close_window", "{SCAN_REPLAYER}", new ConversationSentence.OnConditionDelegate(fb_scand_cond2), delegate
            {
                // The talking agent is captured before the branch so that the success path can
                // record it and send it to MoveToGambleTag.
                Agent agent = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent;
                // When key 1170 is absent, TryGetValue leaves prop_current at 0, so giving no
                // correct answer is handled exactly like a wrong one.
                int prop_current; _crimeValue.TryGetValue(1170, out prop_current);
                // Failure branch: every active guard that is not already in the Alarmed watch
                // state is switched to the alarmed routine, and the settlement's alert time is
                // stamped.
                if (prop_current < 1) {
                    // scared
                    foreach (Agent guardagent in FourbMissionController._missionGuardAgents.Where(x => x.IsActive())) {
                        // Guards already Alarmed are skipped, so SetAlarmedRoutine is not
                        // re-applied to them.
                        if (guardagent != null && guardagent.CurrentWatchState != WatchState.Alarmed) { FourbMissionController.SetAlarmedRoutine(guardagent, 0, true); }
                    }
                    // Remove-then-Add overwrites any earlier alert timestamp for this settlement
                    // with CampaignTime.Now, without throwing on a duplicate key.
                    _InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                    _InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                    // Flag 1170 is cleared on both branches, so a later interrogation starts from
                    // "no correct answer" again.
                    _crimeValue.Remove(1170);
                } else {
                    // logic
                    FourbMissionController._basicTimer.Reset();
                    _crimeValue.Remove(1170);
                    _talkedVictims.Add(agent);
                    FourbMissionController.MoveToGambleTag(agent);
                }

            }, 100, null, null);

            // Priority 115 lists this option ahead of the default-priority replies on ass_disc_f1.
            // It closes the talk and runs AssEmbraceDeath.
            campaignGameStarter.AddPlayerLine("ass_start_playfkill", "ass_disc_f1", "close_window", "{=FoDiaFl22}I just want to help you embrace death...", null, delegate { AssEmbraceDeath(); }, 115, null, null);
            // Its consequence is empty, so choosing it changes no state; fb_assdialnego_cond,
            // passed as the clickable condition, controls whether it can be picked.
            campaignGameStarter.AddPlayerLine("ass_start_playdeal", "ass_disc_f1", "ass_disc_f4", "{=Fov123x55}Any last words before I cut your throat?", null, delegate { }, 115, fb_assdialnego_cond, null);
            campaignGameStarter.AddDialogLine("ass_start_NPCf3", "ass_disc_f4", "ass_disc_f5", "{=Fov123x56}Who... who are you? Who sent you? Please wait! I don't want to die...[if:convo_astonished][ib:nervous]", null, null);
            campaignGameStarter.AddPlayerLine("ass_start_playf10", "ass_disc_f5", "ass_disc_f8", "{=Fov123x57}How much do you value your life? You'd better be generous...", null, null, 100, null, null);

            // ASS_ALIVE supplies the plea text, and fb_assnegoalive_cond gates whether this NPC
            // line is reached.
            campaignGameStarter.AddDialogLine("ass_start_NPCf5", "ass_disc_f8", "ass_disc_f9", "{ASS_ALIVE}", new ConversationSentence.OnConditionDelegate(fb_assnegoalive_cond), null);
            // Accepting the bribe pays _reportval gold to the main hero and calls
            // ContractAborted(true, 10). It stamps the settlement alert time, ends the mission and
            // moves to the "town_TimeToLeave" menu. fb_assdialpayforlife_cond decides whether the
            // option can be clicked.
            campaignGameStarter.AddPlayerLine("ass_start_playf11", "ass_disc_f9", "close_window", "{=Fov123x58}Very well, we have a deal. Now, go about your business, and remember that we never met.", null, delegate
            {
                // The value is cast to int before it is passed to GiveGoldAction, and null is
                // passed as the giving hero.
                GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, (int)_reportval, false);
                ContractAborted(true, 10);
                _InfiltrationAlertTiming.Remove(Settlement.CurrentSettlement.StringId);
                _InfiltrationAlertTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                // The mission is ended before the menu switch, so the game leaves the scene and
                // then shows "town_TimeToLeave".
                Mission.Current.EndMission();
                GameMenu.SwitchToMenu("town_TimeToLeave");

            }, 100, fb_assdialpayforlife_cond, null);
            // The refusal branch of the bribe leads to the same AssEmbraceDeath call as the direct
            // kill option above.
            campaignGameStarter.AddPlayerLine("ass_start_playf7", "ass_disc_f9", "close_window", "{=Fov123x59}You're a desperate case... There's no hope for you!", null, delegate { AssEmbraceDeath(); }, 100, null, null);


            // Gang leader to rescue or trial
            campaignGameStarter.AddDialogLine("goodfella_start_f", "start", "goodfella_start_f1", "{COMPAGL}", new ConversationSentence.OnConditionDelegate(fb_goodfella_cond), null);
            // Priority 10 places this option below the default-priority lines on the same token.
            // It closes the talk with no consequence.
            campaignGameStarter.AddPlayerLine("goodfella_player_1", "goodfella_start_f1", "close_window", "{NOBACKGL}", new ConversationSentence.OnConditionDelegate(fb_goodfellaNoBack_cond), null, 10, null, null);
            // Taking the town back re-adds the settlement to _territoryList and sets the gang
            // leader's relation to exactly 50.
            campaignGameStarter.AddPlayerLine("goodfella_player_2", "goodfella_start_f1", "close_window", "{=Fov12xx08}You're right. I've changed my mind and want this town back in business!", new ConversationSentence.OnConditionDelegate(fb_goodfellaback_cond), delegate
            {
                _territoryList.Add(Settlement.CurrentSettlement.StringId);
                // SetHeroRelation writes an absolute value rather than adding to the current one,
                // so a relation of 10 or 80 both become 50.
                CharacterRelationManager.SetHeroRelation(Hero.OneToOneConversationHero, Hero.MainHero, 50);
            }, 10, null, null);

            // Priority 130 puts this greeting ahead of default "start" lines for a gang leader who
            // meets fb_newgoodfella_cond. The next four lines form a fixed chain with no
            // branching.
            campaignGameStarter.AddDialogLine("goodfella_newstart_f", "start", "goodfella_newstart_f1", "{NEWCOMPAGL}", new ConversationSentence.OnConditionDelegate(fb_newgoodfella_cond), null, 130);
            campaignGameStarter.AddPlayerLine("goodfella_newplayer_1", "goodfella_newstart_f1", "goodfella_newstart_f2", "{=Fov12xx09}Spare my time and tell me what happened to my goodfella.", null, null, 10, null, null);
            campaignGameStarter.AddDialogLine("goodfella_newstart_f1", "goodfella_newstart_f2", "goodfella_newstart_f3", "{=Fov12xx10}I have no idea. We were making our usual rounds when they just vanished. Most likely got whacked...", null, null);
            campaignGameStarter.AddPlayerLine("goodfella_newplayer_2", "goodfella_newstart_f3", "goodfella_newstart_f4", "{=Fov12xx11}Probably one of those damned merchants... And who's running the business now? It seems like you're taking charge.", null, null, 10, null, null);
            campaignGameStarter.AddDialogLine("goodfella_newstart_f2", "goodfella_newstart_f4", "goodfella_newstart_f5", "{=Fov12xx12}Aye, I've learned a lot from the boss, and I can prove my skills to you.", null, null);
            // Appointing the new leader is gated by TakeOverTownClickableCondition, and the
            // consequence repeats its own checks before it writes anything.
            campaignGameStarter.AddPlayerLine("goodfella_newplayer_3", "goodfella_newstart_f5", "close_window", "{=Fov12xx13}You seem confident, I like it!", null, delegate
            {
                Settlement _currentsettlement = Settlement.CurrentSettlement;
                var _talkedHero = Hero.OneToOneConversationHero;
                // When either the settlement or the conversation hero is null, the consequence
                // does nothing, yet the conversation still closes.
                if (_currentsettlement != null)
                {
                    if (_talkedHero != null)
                    {
                        var _talkedHeroStrg = _talkedHero.StringId;
                        string _currentGL;
                        // All of these must hold: the hero is a gang leader inside a settlement,
                        // that settlement id is in _territoryList, _assignedGl has no entry for
                        // it, and the relation with the player is above 45. If any fails, nothing
                        // is assigned.
                        if (_talkedHero.IsGangLeader && _talkedHero.CurrentSettlement != null && _territoryList.Contains(_talkedHero.CurrentSettlement.StringId) && !_assignedGl.TryGetValue(_talkedHero.CurrentSettlement.StringId, out _currentGL) && _talkedHero.GetRelationWithPlayer() > 45)
                        {
                            // The mapping settlement id → hero StringId is written with
                            // Remove-then-Add. Settlement.CurrentSettlement supplies the key here,
                            // while the checks above used the hero's own CurrentSettlement.
                            _assignedGl.Remove(_currentsettlement.StringId);
                            _assignedGl.Add(_currentsettlement.StringId, _talkedHeroStrg);
                            // The new leader gains 400 power and becomes a supporter of the player
                            // clan.
                            _talkedHero.AddPower(400);
                            _talkedHero.SupporterOf = Clan.PlayerClan;
                            if (_talkedHero.GetRelationWithPlayer() < 40)
                            {
                                CharacterRelationManager.SetHeroRelation(_talkedHero, Hero.MainHero, 50);
                            }
                            // Ownership of every alley in the current settlement passes to this
                            // hero, whoever owned each alley before.
                            foreach (var alley in Settlement.CurrentSettlement.Alleys)
                            {
                                alley.SetOwner(_talkedHero);
                            }
                        }

                    }
                }
            }, 10, TakeOverTownClickableCondition, null);
            // Declining closes the talk with no consequence, so _assignedGl and alley ownership
            // stay as they were.
            campaignGameStarter.AddPlayerLine("goodfella_newplayer_4", "goodfella_newstart_f5", "close_window", "{=FoDiaFl12}Actually, let think about it...", null, null, 100, null, null);


            // Domi recommend
            campaignGameStarter.AddDialogLine("domi_start_f", "start", "hero_main_options", "{=FoDiagm53}I haven't had a fight that intense for a long time... Good job, partner![rb:very_positive]", new ConversationSentence.OnConditionDelegate(fb_domipartner_cond), delegate { _crimeValue.Remove(92); }, 100, null);
            // Priority 150 ranks this above the other "start" lines registered here (except the
            // bodyguard line at 200) while fb_domiforcing_cond holds. Key 92 is cleared when the
            // line is shown, and re-set below only if the duel is accepted.
            campaignGameStarter.AddDialogLine("gang_forcing_npc1", "start", "gang_forcing_F1", "{=Fov12xx16}So... You cleared out my alleys, and now you dare challenge me to a duel? Well, I don't mind showing you who the real boss in town is.[ib:agressive][if:convo_furious]", new ConversationSentence.OnConditionDelegate(fb_domiforcing_cond), delegate { _crimeValue.Remove(92); }, 150, null);
            campaignGameStarter.AddPlayerLine("gang_forcing_player1", "gang_forcing_F1", "close_window", "{=GMsZZQzI}Bring it on.", null,
                delegate
                {
                    // Accepting sets key 92 to 100 and stores _gangLeader under "trialGl". It then
                    // calls StartTimerAction5, and no encounter is queued here.
                    _crimeValue.Remove(92); _crimeValue.Add(92, 100);
                    _stringHeroDico.Remove("trialGl");
                    _stringHeroDico.Add("trialGl", _gangLeader);
                    StartTimerAction5();
                }, 100);
            // Backing out closes the talk and leaves key 92 removed by the greeting line above.
            campaignGameStarter.AddPlayerLine("gang_forcing_player2", "gang_forcing_F1", "close_window", "{=FoCom26}Wait a second!", null, null, 100);

            // Offered in the regular hero menu only while fb_gangownerbiz_cond holds. The chain
            // below has no conditions until the final choice.
            campaignGameStarter.AddPlayerLine("gang_owner_FRec1", "hero_main_options", "gang_talk_own_F", "{=FoDiagm65}I'm here to talk business.", new ConversationSentence.OnConditionDelegate(fb_gangownerbiz_cond), null, 100);
            campaignGameStarter.AddDialogLine("gang_leadown_FRec1", "gang_talk_own_F", "gang_discussOwn_F", "{=FoDiagm66}Of course. I'm not sure what to expect, but I can't refuse a direct request from our {?PLAYER.GENDER}ladyship{?}lordship{\\?}.[rf:trivial_hi]", null, null);
            campaignGameStarter.AddPlayerLine("gang_owner_FRec2", "gang_discussOwn_F", "gang_discussOwn_F2", "{=FoDiagm67}Good. Let's keep it simple. I will order my men not to look too closely into your activities, and in exchange, you will share with me part of your profits.", null, null);
            campaignGameStarter.AddDialogLine("gang_leadown_FRec2", "gang_discussOwn_F2", "gang_discussOwn_F3", "{=FoDiagm68}Well... That's an interesting proposition, your {?PLAYER.GENDER}ladyship{?}lordship{\\?}. But I doubt the merchants and artisans of this town will be happy with such an agreement...[rb:very_positive]", null, null);
            // Closing the protection deal changes traits and relations and moves the settlement
            // from the territory list into the partnership and recommendation lists.
            campaignGameStarter.AddPlayerLine("gang_owner_FRec3", "gang_discussOwn_F3", "close_window", "{=FoDiagm69}I will deal with their complaints, as long as you keep the denars flowing.", null, delegate
            {
                // Honor and Mercy each lose 20 trait XP, and the gang leader gains 40 relation
                // through ApplyPlayerRelation, which applies a change rather than setting a value.
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -20);
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -20);
                int changeValue = 40;
                var currentsettlement = Settlement.CurrentSettlement;
                ChangeRelationAction.ApplyPlayerRelation((Hero)Hero.OneToOneConversationHero, changeValue);
                // Each notable in the town except gang leaders is hit. With a positive relation r
                // the change is −(r + 30); otherwise it is −30. Example: r = 25 gives −55, landing
                // near −30; r = −10 gives −30, landing near −40.
                foreach (Hero notable in currentsettlement.Notables)
                {
                    if (notable.IsGangLeader != true)
                    {
                        if (notable.GetRelationWithPlayer() > 0)
                        {
                            ChangeRelationAction.ApplyPlayerRelation((Hero)notable, -((int)notable.GetRelationWithPlayer() + 30));
                        }
                        else { ChangeRelationAction.ApplyPlayerRelation((Hero)notable, -30); }
                    }
                }
                // The settlement id leaves _territoryList. Remove-then-Add on the two List<string>
                // fields keeps one entry instead of a second copy when the id was already listed.
                _territoryList.Remove(currentsettlement.StringId);
                _partnershipList.Remove(currentsettlement.StringId);
                _partnershipList.Add(currentsettlement.StringId);

                _partnerRecomList.Remove(currentsettlement.StringId);
                _partnerRecomList.Add(currentsettlement.StringId);

            }, 100);
            campaignGameStarter.AddPlayerLine("gang_owner_FRec4", "gang_discussOwn_F3", "close_window", "{=FoDiaFl12}Actually, let think about it...", null, null, 100);


            // extortion talk
            campaignGameStarter.AddPlayerLine("gang_player_FExto1", "hero_main_options", "vil_talk_exto_F", "{=FoEx18}A friend of yours sent me here to remind you to uphold your agreement with them.", new ConversationSentence.OnConditionDelegate(fb_extoconv_cond), null, 100, fb_extoconv_hint);
            campaignGameStarter.AddDialogLine("gang_nota_FExto1", "vil_talk_exto_F", "vil_talk_exto_F2", "{EXTO_REPLY}", new ConversationSentence.OnConditionDelegate(fb_extorep_cond), null);
            campaignGameStarter.AddPlayerLine("gang_player_FExto2", "vil_talk_exto_F2", "vil_talk_exto_F3", "{=FoEx20}Indeed... But even if I decide not to claim the money you owe them, someone else will come along, and they will probably not be as generous as me.", new ConversationSentence.OnConditionDelegate(fb_extoreplayer_cond), null);
            // This line uses the same id as the one above but its own condition. It closes the
            // talk with no consequence.
            campaignGameStarter.AddPlayerLine("gang_player_FExto2", "vil_talk_exto_F2", "close_window", "{=Fov90xx03}What a shame, I thought we could avoid any violence...", new ConversationSentence.OnConditionDelegate(fb_extoreplayerbad_cond), null);
            campaignGameStarter.AddDialogLine("gang_nota_FExto2", "vil_talk_exto_F3", "vil_talk_exto_F4", "{=FoEx21}Fine... You have a point... But I will only pay half the requested amount. We're struggling too, you know![ib:agressive][if:convo_furious]", null, null);
            // Three settlement terms follow, each gated by its own clickable hint. Each leads to
            // an NPC line whose consequence calls AftermathExto with 3, 4 or 5.
            campaignGameStarter.AddPlayerLine("gang_player_FExto3", "vil_talk_exto_F4", "vil_talk_exto_F5", "{=FoEx22}Fair enough, I will accept this as proof of my... let's call it kindness... I hope you learn to appreciate it.", null, null, 100, fb_extoconv_hint1);
            campaignGameStarter.AddPlayerLine("gang_player_FExto4", "vil_talk_exto_F4", "vil_talk_exto_F6", "{=FoEx23}No deal... Pay me the full amount now and we can wrap this up.", null, null, 100, fb_extoconv_hint2);
            campaignGameStarter.AddPlayerLine("gang_player_FExto5", "vil_talk_exto_F4", "vil_talk_exto_F7", "{=FoEx24}Yeah right! Now you'll pay me the full amount, and you're going to throw in a bonus just for me!", null, null, 100, fb_extoconv_hint3);
            // Backing out returns to lord_pretalk rather than closing, so the ordinary hero dialog
            // continues.
            campaignGameStarter.AddPlayerLine("gang_player_FExto6", "vil_talk_exto_F4", "lord_pretalk", "{=FoDiaFl12}Actually, let think about it...", null, null);
            // The settlement runs through AftermathExto when the NPC's closing line is spoken,
            // before the window closes.
            campaignGameStarter.AddDialogLine("gang_nota_FExto3", "vil_talk_exto_F5", "close_window", "{=FoEx25}Deal. Now, if you don't mind, I have more important things to do...", null, delegate { AftermathExto(3); }, 100);
            campaignGameStarter.AddDialogLine("gang_nota_FExto4", "vil_talk_exto_F6", "close_window", "{=FoEx26}Alright, here's the money... That bastard should rot in hell![ib:agressive][if:convo_furious]", null, delegate { AftermathExto(4); }, 100);
            campaignGameStarter.AddDialogLine("gang_nota_FExto5", "vil_talk_exto_F7", "close_window", "{=FoEx27}You will regret this![ib:agressive][if:convo_furious]", null, delegate { AftermathExto(5); }, 100);

            // Larceny extra skills to bear gang relations

            campaignGameStarter.AddDialogLine("barber_start_talk_beggar", "start", "start", "{=pWzdxd7O}May the Heavens bless you, my poor {?PLAYER.GENDER}lady{?}fellow{\\?}, but I can't spare a coin right now.", new ConversationSentence.OnConditionDelegate(InDisguiseSpeakingToBarber), null, 100);
            // Player line on "start" that follows the beggar remark above, leading into the shared
            // talk_mess_F exchange.
            campaignGameStarter.AddPlayerLine("Fbarber_mess_player_2", "start", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(InDisguiseSpeakingToBarber), null);
            // Hooks the same threat into the barber's own menu token when fb_IsConvBarberLarceny
            // holds.
            campaignGameStarter.AddPlayerLine("Fbarber_mess_player_3", "barber_question1", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(fb_IsConvBarberLarceny), null);

            // Priority 120 replaces the trader's normal greeting while fb_disg_conv_cond holds.
            // The player lines below hang off f_sart_dis_conv or off vanilla
            // weaponsmith_talk_player.
            campaignGameStarter.AddDialogLine("Ftrader_talk_start_to_player_in_disguise", "start", "f_sart_dis_conv", "{DISG_CONV}", new ConversationSentence.OnConditionDelegate(fb_disg_conv_cond), null, 120);
            // The horse-trader and blacksmith threats are each registered twice, once on the
            // custom disguise token and once on the vanilla weaponsmith token, so both entry paths
            // reach talk_mess_F.
            campaignGameStarter.AddPlayerLine("Fhorse_mess_player_2", "f_sart_dis_conv", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(fb_IsHorseTraderLarceny), null);
            campaignGameStarter.AddPlayerLine("Fhorse_mess_player_3", "weaponsmith_talk_player", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(fb_IsHorseTraderLarceny), null);
            campaignGameStarter.AddPlayerLine("Fsmith_mess_player_1", "f_sart_dis_conv", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(fb_IsBLacksmithLarceny), null);
            campaignGameStarter.AddPlayerLine("Fsmith_mess_player_2", "weaponsmith_talk_player", "talk_mess_F", "{=Fov90xx04}It looks like you messed with the wrong person...", new ConversationSentence.OnConditionDelegate(fb_IsBLacksmithLarceny), null);

            // Priority 10 lists "Never mind" after the other options on f_sart_dis_conv.
            campaignGameStarter.AddPlayerLine("Ftrader_grab_player_1", "f_sart_dis_conv", "close_window", "{=D33fIGQe}Never mind.", null, null, 10);
            // Sets key 102 to 1, runs grab_item_result, then queues FstartEncounterGlobal for when
            // the window closes. fb_grabaction_cond decides whether the option can be clicked.
            campaignGameStarter.AddPlayerLine("Ftrader_grab_player_2", "f_sart_dis_conv", "close_window", "{=FoDiagm26}[Grab something and run!]", null, delegate { _crimeValue.Remove(102); _crimeValue.Add(102, 1); grab_item_result(); Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal; }, 100, fb_grabaction_cond);
            campaignGameStarter.AddPlayerLine("Ftrader_grab_player_3", "weaponsmith_talk_player", "close_window", "{=FoDiagm26}[Grab something and run!]", new ConversationSentence.OnConditionDelegate(fb_IsTraderNoHorseTrader), delegate
            {
                _crimeValue.Remove(102); _crimeValue.Add(102, 1); grab_item_result();
                var _currentSettlement = Settlement.CurrentSettlement;
                // The crime rating is raised only when the hero is not disguised, the settlement
                // owner clan is not a rebel clan, and the player does not lead the owner's map
                // faction. The same three checks appear on every crime penalty in this method.
                // This variant adds 2.
                if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && _currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                {
                    ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 2);
                }
                Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal;
            }, 100, fb_grabaction_cond);

            // boss body guard
            campaignGameStarter.AddDialogLine("gang_leader_bodyguard_start", "start", "start", "{=Fov90xx05}(Burp)... Oy, whadda ya want?", new ConversationSentence.OnConditionDelegate(fb_IsBdyGuardLarceny), null, 200);
            campaignGameStarter.AddPlayerLine("Fbodygu_mess_player_1", "start", "talk_mess_F", "{=Fov90xx06}Your boss was right, you don't look like a reliable person at all... You're more like a pig rolling in filth.", new ConversationSentence.OnConditionDelegate(fb_IsBdyGuardLarceny), null);

            // The two NPC replies share text from MESS_REPLY and differ only in their conditions.
            campaignGameStarter.AddDialogLine("gang_npc_Fmess1", "talk_mess_F", "talk_mess_F2", "{MESS_REPLY}", new ConversationSentence.OnConditionDelegate(fb_messrep_cond), null);
            campaignGameStarter.AddDialogLine("gang_npc_Fmess1b", "talk_mess_F", "talk_mess_F2", "{MESS_REPLY}", new ConversationSentence.OnConditionDelegate(fb_messrepb_cond), null);

            // This option, gated by fb_messsol1b_cond, queues a duel after the window closes
            // instead of offering the payment choices.
            campaignGameStarter.AddPlayerLine("gang_player_Fmess1", "talk_mess_F2", "close_window", "{MESS_SOL1}", new ConversationSentence.OnConditionDelegate(fb_messsol1b_cond), delegate { Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterDuel; }, 100, null, null);

            // The next four options share fb_messsol1_cond. Each is gated by its own clickable
            // hint, and each goes to a different NPC answer that sets the payout.
            campaignGameStarter.AddPlayerLine("gang_player_Fmess1", "talk_mess_F2", "talk_mess_F3", "{=Fov90xx07}In fact, I want to maintain good relations here. How about paying half back? I'll take care of the other half.", new ConversationSentence.OnConditionDelegate(fb_messsol1_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_messconv_hint1));
            campaignGameStarter.AddPlayerLine("gang_player_Fmess2", "talk_mess_F2", "talk_mess_F4", "{=Fov90xx08}It's quite simple. Refund the full amount now and we'll be done.", new ConversationSentence.OnConditionDelegate(fb_messsol1_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_messconv_hint2));
            campaignGameStarter.AddPlayerLine("gang_player_Fmess3", "talk_mess_F2", "talk_mess_F5", "{=FoEx24}Yeah right! Now you'll pay me the full amount, and you're going to throw in a bonus just for me!", new ConversationSentence.OnConditionDelegate(fb_messsol1_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_messconv_hint3));
            campaignGameStarter.AddPlayerLine("gang_player_Fmess4", "talk_mess_F2", "close_window", "{=FoDiaFl12}Actually, let think about it...", new ConversationSentence.OnConditionDelegate(fb_messsol1_cond), null);

            campaignGameStarter.AddDialogLine("gang_npc_Fmess2", "talk_mess_F3", "close_window", "{=FoEx25}Deal. Now, if you don't mind, I have more important things to do...", null, delegate
            {
                var _cs = Settlement.CurrentSettlement;
                // Prosperity is truncated and divided by 10, then added to 2000 before the line's
                // divisor. Example: prosperity 5000 gives 500 and (2000 + 500) / 2 = 1250. Integer
                // division drops any remainder.
                int _prosp = (int)_cs.Town.Prosperity / 10;
                // This branch divides by 2, the largest share of the three, and passes true, 2, 1,
                // _val and 0f to AfterMathMessenger.
                int _val = (2000 + _prosp) / 2;
                AfterMathMessenger(true, 2, 1, _val, 0f);
            }, 100);
            campaignGameStarter.AddDialogLine("gang_npc_Fmess3", "talk_mess_F4", "close_window", "{=FoEx26}Alright, here's the money... That bastard should rot in hell![ib:agressive][if:convo_furious]", null, delegate
            {
                var _cs = Settlement.CurrentSettlement;
                int _prosp = (int)_cs.Town.Prosperity / 10;
                // Same base with divisor 12. Prosperity 5000 gives 2500 / 12 = 208. The argument
                // set is false, -1, 2, _val, 3f.
                int _val = (2000 + _prosp) / 12;
                AfterMathMessenger(false, -1, 2, _val, 3f);
            }, 100);
            campaignGameStarter.AddDialogLine("gang_npc_Fmess4", "talk_mess_F5", "close_window", "{=FoEx27}You will regret this![ib:agressive][if:convo_furious]", null, delegate
            {
                var _cs = Settlement.CurrentSettlement;
                int _prosp = (int)_cs.Town.Prosperity / 10;
                // Same base with divisor 7. Prosperity 5000 gives 2500 / 7 = 357. The argument set
                // is false, -2, 3, _val, 6f.
                int _val = (2000 + _prosp) / 7;
                AfterMathMessenger(false, -2, 3, _val, 6f);
            }, 100);



            // request partnership
            campaignGameStarter.AddPlayerLine("gang_player_FRec1", "hero_main_options", "gang_talk_ask_F", "{=FoDiaFl06}We're doing great here, but I'd like to expand my... our enterprise a little. Do you have any connections in other towns that would be interested?", new ConversationSentence.OnConditionDelegate(fb_gangrecom_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_gangrecom_hint));
            // The recommendation is stored when the NPC speaks: the settlement id goes into
            // _partnerRecomList, key 90 becomes 1, and the recommending hero is stored under
            // "recomGl".
            campaignGameStarter.AddDialogLine("gang_lead_FRec1", "gang_talk_ask_F", "gang_discuss_F", "{=FoDiaFl07}I do know some people here and there. You should mention that you're a friend of ours, it'll make things easier for you. And don't forget- we're partners now![rf:trivial_hi][rb:very_positive]", null, delegate
            {
                _partnerRecomList.Remove(Settlement.CurrentSettlement.StringId);
                _partnerRecomList.Add(Settlement.CurrentSettlement.StringId);
                _crimeValue.Remove(90); _crimeValue.Add(90, 1);
                _stringHeroDico.Remove("recomGl");
                _stringHeroDico.Add("recomGl", Hero.OneToOneConversationHero);

            }, 100);
            // Returns to lord_pretalk, so the hero dialog resumes instead of closing.
            campaignGameStarter.AddPlayerLine("gang_player_FRec2", "gang_discuss_F", "lord_pretalk", "{=FoDiaFl08}Great, I'm sure we'll be rolling in denars soon!", null, null, 100);

            // The second half of the recommendation, shown to another gang leader while
            // fb_gangrecom_cond2 holds.
            campaignGameStarter.AddPlayerLine("gang_player_FRec3", "hero_main_options", "gang_talk_ask_F2", "{=FoDiaFl09}We have a mutual friend who told me that you would appreciate it if I mentioned this...", new ConversationSentence.OnConditionDelegate(fb_gangrecom_cond2), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_gangrecom_hint2));
            campaignGameStarter.AddDialogLine("gang_lead_FRec2", "gang_talk_ask_F2", "gang_discuss_F2", "{=FoDiaFl10}Indeed! Good relationships beget good profit, right?[rf:trivial_hi][rb:very_positive]", null, null);
            // Redeeming the recommendation clears key 90 and the "recomGl" slot, so it can be used
            // only once, and then grants a relation bonus.
            campaignGameStarter.AddPlayerLine("gang_player_FRec4", "gang_discuss_F2", "lord_pretalk", "{=FoDiaFl11}Aye, I couldn't agree more!", null, delegate
            {
                _crimeValue.Remove(90);
                _stringHeroDico.Remove("recomGl");
                int charmpoints = 10;
                int charm = Hero.MainHero.GetSkillValue(DefaultSkills.Charm);
                // The bonus is floor(10 / (1 + charm × 0.005)). Charm 0 gives 10, charm 100 gives
                // floor(6.67) = 6, charm 200 gives 5, so the bonus shrinks as Charm rises.
                int mod_charmpoints = Convert.ToInt32(Math.Floor(charmpoints / (1 + (charm * 0.005))));
                ChangeRelationAction.ApplyPlayerRelation(Hero.OneToOneConversationHero, mod_charmpoints);
            }, 100);
            // Declining leaves key 90 and "recomGl" in place, so the recommendation can still be
            // redeemed later.
            campaignGameStarter.AddPlayerLine("gang_player_FRec5", "gang_discuss_F2", "lord_pretalk", "{=FoDiaFl12}Actually, let think about it...", null, null, 100);





            // Priority 10 ranks this support offer low among hero_main_options lines.
            // fb_gangsupport_cond decides whether it appears.
            campaignGameStarter.AddPlayerLine("gang_player_sup1", "hero_main_options", "gang_talk_sup_F", "{=FoDiagm01}It seems you're losing your power in town, and I'm here to change that.", new ConversationSentence.OnConditionDelegate(fb_gangsupport_cond), null, 10);
            // The NPC line loops its output back to gang_talk_sup_F, so the two player lines below
            // follow it directly.
            campaignGameStarter.AddDialogLine("gang_lead_sup1", "gang_talk_sup_F", "gang_talk_sup_F", "{=FoDiagm02}Excellent! Just take back any alley from the most powerful gang leader. Or you could pay the bastard a visit personally if you don't mind being branded a criminal...[rb:very_positive]", null, null);
            // Accepting stores two hero slots: the current speaker as "lowPowerGl" and the result
            // of GangLeaderPowerInSettlement for this settlement as "highPowerGl".
            // LeaveTownResetClickableCondition decides whether it can be clicked.
            campaignGameStarter.AddPlayerLine("gang_player_sup2", "gang_talk_sup_F", "close_window", "{=FoCom29}Let's do it!", null, delegate
            {
                _stringHeroDico.Remove("lowPowerGl");
                _stringHeroDico.Add("lowPowerGl", Hero.OneToOneConversationHero);
                _stringHeroDico.Remove("highPowerGl");
                _stringHeroDico.Add("highPowerGl", GangLeaderPowerInSettlement(Settlement.CurrentSettlement));
            }, 100, LeaveTownResetClickableCondition);
            campaignGameStarter.AddPlayerLine("gang_player_sup3", "gang_talk_sup_F", "lord_pretalk", "{=FoDiaFl12}Actually, let think about it...", null, null, 100);

            // Priority 110 ranks the threat above the default-priority menu options. Two NPC
            // answers share the id "gang_lead_bash" and are split by fb_gangbashruler_cond and
            // fb_gangbashNOruler_cond.
            campaignGameStarter.AddPlayerLine("gang_player_bash", "hero_main_options", "gang_talk_bash_F", "{=FoDiagm03}Let me be clear; either you learn who's in charge here, or I teach you just why people fear me...", new ConversationSentence.OnConditionDelegate(fb_gangbash_cond), null, 110);
            campaignGameStarter.AddDialogLine("gang_lead_bash", "gang_talk_bash_F", "gang_talk_bashRuler_F", "{=Fov128x014}Fine! I guess it is wiser for me to not move against the ruler of the town...[ib:agressive][if:convo_furious]", new ConversationSentence.OnConditionDelegate(fb_gangbashruler_cond), delegate
            {
                Hero victim = Hero.OneToOneConversationHero;
                // Both answers cost the same relation: 30 plus any positive current relation.
                // Example: relation 20 loses 50 and lands near −30, while relation −10 loses 30
                // and lands near −40.
                int chargedCharm = (int)victim.GetRelationWithPlayer();
                int victimcharge = 30;
                if (chargedCharm > 0) { victimcharge = victimcharge + chargedCharm; };
                ChangeRelationAction.ApplyPlayerRelation(Hero.OneToOneConversationHero, -victimcharge);
            }, 100);
            campaignGameStarter.AddPlayerLine("gang_player_bash2", "gang_talk_bashRuler_F", "close_window", "{=Fov128x015}I knew you would be a reasonable person.", null, delegate
            {
                Hero _lowGL; Hero _highGL;
                // AftermathGlBash runs only when both the "lowPowerGl" and "highPowerGl" slots are
                // filled. Otherwise the threat closes the talk with no aftermath.
                if (_stringHeroDico.TryGetValue("lowPowerGl", out _lowGL)) { if (_stringHeroDico.TryGetValue("highPowerGl", out _highGL)) { AftermathGlBash(_lowGL, _highGL); } }
            }, 10);

            campaignGameStarter.AddDialogLine("gang_lead_bash", "gang_talk_bash_F", "gang_talk_bashBasic_F", "{=FoDiagm04}Who do you think you are, threatening me like that? I'll show you who's going to teach who a lesson![ib:agressive][if:convo_furious]", new ConversationSentence.OnConditionDelegate(fb_gangbashNOruler_cond), delegate
            {
                // The relation cost repeats the ruler branch above. Only what follows the NPC line
                // differs.
                Hero victim = Hero.OneToOneConversationHero;
                int chargedCharm = (int)victim.GetRelationWithPlayer();
                int victimcharge = 30;
                if (chargedCharm > 0) { victimcharge = victimcharge + chargedCharm; };
                ChangeRelationAction.ApplyPlayerRelation(Hero.OneToOneConversationHero, -victimcharge);
            }, 100);
            // Accepting the fight sets key 99 to 1 and key 104 to 10, then queues
            // FstartEncounterGlobal for when the window closes.
            campaignGameStarter.AddPlayerLine("gang_player_bash2", "gang_talk_bashBasic_F", "close_window", "{=NzMX0s21}I am ready.", null, delegate { _crimeValue.Remove(99); _crimeValue.Add(99, 1); _crimeValue.Remove(104); _crimeValue.Add(104, 10); Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal; }, 10);

            // RelentlessPressureClickableCondition decides whether the rival-clearing offer can be
            // clicked once fb_gangrival_cond shows it.
            campaignGameStarter.AddPlayerLine("gang_player_rival1", "hero_main_options", "gang_rival_ask_F", "{=Fov123x60}I was wondering if you need some help clearing out rival alleys.", new ConversationSentence.OnConditionDelegate(fb_gangrival_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(RelentlessPressureClickableCondition));
            campaignGameStarter.AddDialogLine("gang_lead_rival1", "gang_rival_ask_F", "gang_rival_ask_F2", "{=Fov123x61}Well, I could order my men to take care of this, but that would cause unnecessary complications with the town guard...", null, null);
            campaignGameStarter.AddPlayerLine("gang_player_rival2", "gang_rival_ask_F2", "gang_rival_ask_F3", "{=Fov123x62}That's why I'm offering you my services. Nobody will ever know that we spoke.", null, null, 10);
            campaignGameStarter.AddDialogLine("gang_lead_rival2", "gang_rival_ask_F3", "gang_rival_ask_F4", "{=Fov123x63}Heh, I like your way of thinking. We have a deal then, but if I find out you've betrayed me, I'll have your head![rb:very_positive][rf:trivial_hi]", null, null);
            // Agreement stores the gang leader under "needClearAlleyGl", overwriting any earlier
            // hero in that slot.
            campaignGameStarter.AddPlayerLine("gang_player_rival3", "gang_rival_ask_F4", "close_window", "{=Fov123x64}Of course, you have my word.", null, delegate { var V = Hero.OneToOneConversationHero; _stringHeroDico.Remove("needClearAlleyGl"); _stringHeroDico.Add("needClearAlleyGl", V); }, 10);
            campaignGameStarter.AddPlayerLine("gang_player_rival4", "gang_rival_ask_F4", "close_window", "{=FoDiaFl12}Actually, let think about it...", null, null, 100);

            // fb_proofskill_cond is passed as the clickable condition. Each of the five offers
            // below stores the gang leader under its own job key.
            campaignGameStarter.AddPlayerLine("gang_player_pick1", "hero_main_options", "gang_pick_ask_F", "{=FoDiagm05}I want to prove my skills.", new ConversationSentence.OnConditionDelegate(fb_gangpick_cond), null, 100, fb_proofskill_cond);
            campaignGameStarter.AddDialogLine("gang_lead_pick1", "gang_pick_ask_F", "gang_pick_ask_F2", "{=FoDiagm06}Hmm... Well, what can you bring to the table?[rb:very_positive][rf:trivial_hi]", null, null);
            // The pickpocket job also sets key 97 to MBRandom.RandomInt(5, 9), but only when the
            // key is missing, so an existing count survives a repeat request.
            campaignGameStarter.AddPlayerLine("gang_player_pick2", "gang_pick_ask_F2", "gang_pick_ask_F3", "{=FoDiagm07}I've got swift hands. Picking pockets is second nature to me.", null, delegate { _stringHeroDico.Remove("jobPickPocket"); _stringHeroDico.Add("jobPickPocket", Hero.OneToOneConversationHero); int current; if (!(_crimeValue.TryGetValue(97, out current))) { _crimeValue.Remove(97); _crimeValue.Add(97, MBRandom.RandomInt(5, 9)); } }, 100);
            // The guard job also sets key 101 to 1 when chosen, before the player confirms.
            campaignGameStarter.AddPlayerLine("gang_player_pick3", "gang_pick_ask_F2", "gang_pick_ask_F4", "{=FoDiagm08}I can take care of a guard for you. Those scum are no good for business, right?", null, delegate { _stringHeroDico.Remove("jobKillGuard"); _stringHeroDico.Add("jobKillGuard", Hero.OneToOneConversationHero); _crimeValue.Remove(101); _crimeValue.Add(101, 1); }, 100);
            campaignGameStarter.AddPlayerLine("gang_player_pick7", "gang_pick_ask_F2", "gang_pick_ask_F6", "{=FoDiagm09}I don't fear authority, and I can run fast as hell!", null, delegate { _stringHeroDico.Remove("jobGrabRun"); _stringHeroDico.Add("jobGrabRun", Hero.OneToOneConversationHero); }, 100);
            campaignGameStarter.AddPlayerLine("gang_player_pick8", "gang_pick_ask_F2", "gang_pick_ask_F7", "{=FoDiagm10}I'm tough, I'll win any fight!", null, delegate { _stringHeroDico.Remove("jobBrawl"); _stringHeroDico.Add("jobBrawl", Hero.OneToOneConversationHero); }, 100);
            campaignGameStarter.AddPlayerLine("gang_player_pick9", "gang_pick_ask_F2", "gang_pick_ask_F8", "{=Fov90xx09}I can be a persuasive messenger...", null, delegate { _stringHeroDico.Remove("jobMessenger"); _stringHeroDico.Add("jobMessenger", Hero.OneToOneConversationHero); }, 100);

            // PICK_CHALL and the other text variables supply the NPC's task description. The guard
            // and messenger variants also pass fb_guardwar_cond where the clickable condition
            // goes.
            campaignGameStarter.AddDialogLine("gang_lead_pick2", "gang_pick_ask_F3", "gang_pick_ask_F5", "{PICK_CHALL}", new ConversationSentence.OnConditionDelegate(fb_pickchall_cond), null);
            campaignGameStarter.AddDialogLine("gang_lead_pick3", "gang_pick_ask_F4", "gang_pick_ask_F5", "{GUARD_CHALL}", new ConversationSentence.OnConditionDelegate(fb_guardchall_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_guardwar_cond));
            campaignGameStarter.AddDialogLine("gang_lead_pick4", "gang_pick_ask_F6", "gang_pick_ask_F5", "{=FoDiagm12}All right then... Go up to a merchant, grab whatever you can, and run out through the gate!", null, null);
            campaignGameStarter.AddDialogLine("gang_lead_pick4", "gang_pick_ask_F7", "gang_pick_ask_F5", "{=FoDiagm13}I see... Go start a brawl in the tavern then, prove you can take someone down without any weapons.", null, null);
            campaignGameStarter.AddDialogLine("gang_lead_pick5", "gang_pick_ask_F8", "gang_pick_ask_F5", "{MESS_CHALL}", new ConversationSentence.OnConditionDelegate(fb_messchall_cond), null, 100, new ConversationSentence.OnClickableConditionDelegate(fb_guardwar_cond));

            // Backing out clears all five job slots, undoing whichever offer was just chosen. Key
            // 97 or key 101, set by the offers, is left as it is.
            campaignGameStarter.AddPlayerLine("gang_player_pick5", "gang_pick_ask_F5", "lord_pretalk", "{=FoDiaFl12}Actually, let think about it...", null, delegate { _stringHeroDico.Remove("jobPickPocket"); _stringHeroDico.Remove("jobKillGuard"); _stringHeroDico.Remove("jobGrabRun"); _stringHeroDico.Remove("jobBrawl"); _stringHeroDico.Remove("jobMessenger"); }, 100);
            campaignGameStarter.AddPlayerLine("gang_player_pick6", "gang_pick_ask_F5", "close_window", "{=Fov129x055}It'll be done.", null, delegate
            {
                Hero H;
                // The || chain stops at the first job key found. The pickpocket slot is not
                // checked, so accepting that job keeps the settlement's daily larceny timestamp,
                // while any of the other four removes it.
                if (_stringHeroDico.TryGetValue("jobKillGuard", out H) || _stringHeroDico.TryGetValue("jobGrabRun", out H) || _stringHeroDico.TryGetValue("jobBrawl", out H) || _stringHeroDico.TryGetValue("jobMessenger", out H))
                {
                    _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId);
                }
                // Every accepted job stamps _larcenyJobsTiming for the settlement with the current
                // time, replacing any earlier stamp.
                _larcenyJobsTiming.Remove(Settlement.CurrentSettlement.StringId);
                _larcenyJobsTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);

            }, 100);
            // Priority 12 on the vanilla townsperson menu. PickDiagConse runs when the option is
            // chosen, and fb_pickattempt_cond decides whether it can be clicked.
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay1", "town_or_village_player", "town_or_village_pickpo", "{PICK_DIAG}", new ConversationSentence.OnConditionDelegate(fb_agentalone_cond), delegate { PickDiagConse(); }, 12, fb_pickattempt_cond);

            //
            // TraderListener Ambiance
            //
            campaignGameStarter.AddDialogLine("town_or_village_talk_to_disguised_character", "start", "start", "{=qGIFpahv}Can't spare any coins for you. Sorry. May Heaven provide.", new ConversationSentence.OnConditionDelegate(conversation_townsperson_to_disguise_start_on_condition), null);
            campaignGameStarter.AddPlayerLine("town_or_village_assplay1", "start", "close_window", "{=D33fIGQe}Never mind.", new ConversationSentence.OnConditionDelegate(conversation_townsperson_to_disguise_start_on_condition), null, 13);
            // The robbery victim is added to _pickvictims as soon as the option is picked, before
            // the outcome lines decide success.
            campaignGameStarter.AddPlayerLine("town_or_village_robplay1b", "start", "town_or_village_rob", "{=FoDiagm21}Give me all your money!", new ConversationSentence.OnConditionDelegate(fb_agentalone_cond2), delegate { Agent agentVictim1 = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent; _pickvictims.Add(agentVictim1); }, 10, fb_attbynight_cond);
            campaignGameStarter.AddPlayerLine("town_or_village_fistplay1b", "start", "town_or_village_fist", "{=FoDiagm29}I don't like your face. You'd better get out of my way!", new ConversationSentence.OnConditionDelegate(fb_fistfight_cond2), delegate { }, 11, fb_grabaction_cond);
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay1b", "start", "town_or_village_pickpo", "{PICK_DIAG}", new ConversationSentence.OnConditionDelegate(conversation_townsperson_to_disguise_start_on_condition), delegate { PickDiagConse(); }, 12, fb_pickattempt_cond);

            // The victim's reaction is shared by both pickpocket outcomes. The two player lines
            // below reuse one id and split on fb_picksucc_cond and fb_pickfail_cond.
            campaignGameStarter.AddDialogLine("town_or_village_pickvic1", "town_or_village_pickpo", "town_or_village_pickpo2", "{=FoDiagm16}Huh?![if:convo_astonished]", null, null);
            // A successful attempt closes at once; only a failed one goes on to the suspicious
            // warning.
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay2", "town_or_village_pickpo2", "close_window", "{=FoDiagm17}My apologies, I didn't mean to be a nuisance...", new ConversationSentence.OnConditionDelegate(fb_picksucc_cond), null);
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay2", "town_or_village_pickpo2", "town_or_village_pickpo3", "{=FoDiagm17}My apologies, I didn't mean to be a nuisance...", new ConversationSentence.OnConditionDelegate(fb_pickfail_cond), null);
            campaignGameStarter.AddDialogLine("town_or_village_pickvic3", "town_or_village_pickpo3", "town_or_village_pickpo4", "{=FoDiagm19}You don't look like an honest person... Be on your way now, before I call the guards.[ib:agressive][if:convo_furious]", null, delegate
            {
                int playerRoguerySkill = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                // securityKilling = min(Roguery / 5, 35), and the roll is RandomInt(0, 5 +
                // securityKilling / 10). Roguery 0 uses (0, 5), Roguery 100 uses (0, 7) and
                // Roguery 175 or more uses (0, 8), so a zero roll, which adds 1 crime, grows less
                // likely as Roguery rises.
                int securityKilling = Math.Min(playerRoguerySkill / 5, 35);
                if (MBRandom.RandomInt(0, 5 + securityKilling / 10) == 0)
                {
                    Settlement _currentSettlement = Settlement.CurrentSettlement;
                    if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && !(_currentSettlement.OwnerClan.MapFaction.Leader == Hero.MainHero)) { ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 1); }
                }
                // The 25 Roguery XP is granted whatever the roll gives, including when no crime is
                // added.
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 25);
            }, 100);
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay3", "town_or_village_pickpo3", "close_window", "{=FoDiagm20}Of course...I beg your pardon.", null, null);
            campaignGameStarter.AddPlayerLine("town_or_village_pickplay5", "town_or_village_pickpo4", "close_window", "{=lF5HkBDy}As you wish..", null, null);

            // The same robbery option registered on the vanilla townsperson token, gated by
            // fb_agentalone_cond instead of the disguise-start variant.
            campaignGameStarter.AddPlayerLine("town_or_village_robplay1", "town_or_village_player", "town_or_village_rob", "{=FoDiagm21}Give me all your money!", new ConversationSentence.OnConditionDelegate(fb_agentalone_cond), delegate { Agent agentVictim1 = (Agent)Campaign.Current.ConversationManager.OneToOneConversationAgent; _pickvictims.Add(agentVictim1); }, 10, fb_attbynight_cond);
            // The penalties land when the victim cries out: Honor and Mercy −5 each, the daily
            // larceny timestamp is stamped, key 100 becomes 1 and key 104 becomes 30.
            campaignGameStarter.AddDialogLine("town_or_village_robvic1", "town_or_village_rob", "town_or_village_rob2", "{=FoDiagm22}What?! ... Wait... Help!![if:convo_astonished][ib:nervous]", null, delegate { Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5); Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5); _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId); _larcenyDailyTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now); _crimeValue.Remove(100); _crimeValue.Add(100, 1); _crimeValue.Remove(104); _crimeValue.Add(104, 30); }, 100);
            // Success adds 1 crime and failure adds 5, under the shared three-part check. Both
            // queue FstartEncounterGlobal, and failure uses priority 10 against success's 100.
            campaignGameStarter.AddPlayerLine("town_or_village_robplay2", "town_or_village_rob2", "close_window", "{=FoDiagm23}Too bad, looks like you're alone...", new ConversationSentence.OnConditionDelegate(fb_robsucc_cond), delegate { Settlement _currentSettlement = Settlement.CurrentSettlement; if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && !(_currentSettlement.OwnerClan.MapFaction.Leader == Hero.MainHero)) { ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 1); } Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal; }, 100);
            campaignGameStarter.AddPlayerLine("town_or_village_robplay3", "town_or_village_rob2", "close_window", "{=FoCom24}Damn it!", new ConversationSentence.OnConditionDelegate(fb_robalonefail_cond), delegate { Settlement _currentSettlement = Settlement.CurrentSettlement; if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && _currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero) { ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 5); } Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal; }, 10);

            // Guard Ambiance
            campaignGameStarter.AddDialogLine("guard_start", "start", "start", "{=FoDiaFl13}Looks like some influential people want you dead, {PLAYER.NAME}! ... And I'll be the one to make it happen.", new ConversationSentence.OnConditionDelegate(fb_wantedass_cond), null);
            campaignGameStarter.AddPlayerLine("town_or_village_asswanted1", "start", "close_window", "{=FoDiagm31}Come here, I'm ready.", new ConversationSentence.OnConditionDelegate(fb_wantedass_cond), delegate { Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal; }, 10, null, null);

            // small may caesar
            campaignGameStarter.AddDialogLine("guard_start", "start", "fdirtyjob_1", "{=FoSafHou41}Let's skip the usual greetings. You already know the purpose of my visit...", new ConversationSentence.OnConditionDelegate(fb_jobpropo_cond), null);
            // Hearing the offer clears key 202 and sets key 204 to MBRandom.RandomInt(3, 7).
            campaignGameStarter.AddPlayerLine("player_fdirty_1", "fdirtyjob_1", "fdirtyjob_2", "{=FoSafHou42}Sure thing, tell me more.", null, delegate { _crimeValue.Remove(202); _crimeValue.Remove(204); _crimeValue.Add(204, MBRandom.RandomInt(3, 7)); }, 10);
            campaignGameStarter.AddDialogLine("npc_fdirty_2", "fdirtyjob_2", "fdirtyjob_3", "{CLAN_TARGET}", null, null);
            campaignGameStarter.AddPlayerLine("player_fdirty_2", "fdirtyjob_3", "fdirtyjob_4", "{=FoSafHou43}I see... And how much are you offering?", null, null, 10);
            campaignGameStarter.AddDialogLine("npc_fdirty_3", "fdirtyjob_4", "fdirtyjob_5", "{CONTR_GOLD}", null, null);
            // Accepting has no consequence of its own. fb_contract_hint is the clickable gate, and
            // CLAN_TARGET and CONTR_GOLD supply the offer text.
            campaignGameStarter.AddPlayerLine("player_fdirty_3", "fdirtyjob_5", "close_window", "{=FoSafHou44}Consider the job done. Get those denars ready.", null, null, 10, fb_contract_hint);
            // Refusing clears key 202 and calls ContractAborted(false, 0).
            campaignGameStarter.AddPlayerLine("player_fdirty_4", "fdirtyjob_5", "close_window", "{=FoSafHou45}Nah, I'm not interested.", null, delegate { _crimeValue.Remove(202); ContractAborted(false, 0); }, 10);

            // guard ambiance
            campaignGameStarter.AddDialogLine("guard_start", "start", "town_or_village_ass", "{=!}{GUARD_COMMENT}", new ConversationSentence.OnConditionDelegate(fb_guardalone_cond), null);
            campaignGameStarter.AddPlayerLine("town_or_village_assplay1", "town_or_village_ass", "close_window", "{=D33fIGQe}Never mind.", null, null, 10);
            // The attack option is gated by fb_attbynight_cond. The abandon option below has no
            // condition and only drops the "jobKillGuard" slot.
            campaignGameStarter.AddPlayerLine("town_or_village_assplay2", "town_or_village_ass", "town_or_village_ass1", "{=FoDiagm24}It looks like this isn't your day...", null, null, 10, fb_attbynight_cond);
            campaignGameStarter.AddPlayerLine("town_or_village_assplay5", "town_or_village_ass", "close_window", "{=FoDiagm103}[Abandon ongoing larceny job: Kill a guard]", null, delegate { _stringHeroDico.Remove("jobKillGuard"); }, 10);

            campaignGameStarter.AddDialogLine("town_or_village_assvic1", "town_or_village_ass1", "town_or_village_ass1", "{=FoDiagm25}What do you think you're doing? I'm the law here! On me!![ib:agressive][if:convo_furious]", null, delegate
            {
                // When the guard shouts, the settlement's daily larceny time is stamped, key 101
                // is set to 1 and key 104 to 30, before the outcome is chosen.
                _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId);
                _larcenyDailyTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                _crimeValue.Remove(101); _crimeValue.Add(101, 1); _crimeValue.Remove(104); _crimeValue.Add(104, 30);
            }, 100);
            // Success and failure repeat the robbery outcome rules: crime +1 at priority 100 or +5
            // at priority 10, each followed by FstartEncounterGlobal after the window closes.
            campaignGameStarter.AddPlayerLine("town_or_village_assplay3", "town_or_village_ass1", "close_window", "{=FoDiagm23}Too bad, looks like you're alone...", new ConversationSentence.OnConditionDelegate(fb_robsucc_cond), delegate
            {
                Settlement _currentSettlement = Settlement.CurrentSettlement;
                if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && !(_currentSettlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                {
                    ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 1);
                }
                Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal;
            }, 100);
            campaignGameStarter.AddPlayerLine("town_or_village_assplay4", "town_or_village_ass1", "close_window", "{=FoCom24}Damn it!", new ConversationSentence.OnConditionDelegate(fb_robalonefail_cond), delegate
            {
                Settlement _currentSettlement = Settlement.CurrentSettlement;
                if (!Campaign.Current.IsMainHeroDisguised && !_currentSettlement.OwnerClan.IsRebelClan && _currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                {
                    ChangeCrimeRatingAction.Apply(_currentSettlement.MapFaction, 5);
                }
                Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterGlobal;
            }, 10);
            // thug alley
            campaignGameStarter.AddDialogLine("alley_talk_terri", "start", "fballey_talk_start", "{THUG_COMPA}", new ConversationSentence.OnConditionDelegate(fb_thugalley_cond), null, 130);
            campaignGameStarter.AddPlayerLine("Fthugs_player_rec2", "fballey_talk_start", "close_window", "{THUG_COMPAP}", null, null);
            campaignGameStarter.AddPlayerLine("Fthugs_player_rec3", "fballey_talk_start", "close_window", "{THUG_COMPAP2}", null, delegate
            {
                // The alley encounter is queued only while _processchck is true. Otherwise this
                // reply just closes the talk.
                if (_processchck) { Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterAlley; };
            });
            // Priority 11 sits between the robbery (10) and pickpocket (12) options on the same
            // token. fb_grabaction_cond decides whether it can be clicked.
            campaignGameStarter.AddPlayerLine("town_or_village_fistplay1", "town_or_village_player", "town_or_village_fist", "{=FoDiagm29}I don't like your face. You'd better get out of my way!", new ConversationSentence.OnConditionDelegate(fb_fistfight_cond), delegate { }, 11, fb_grabaction_cond);

            campaignGameStarter.AddDialogLine("town_or_village_fistplay2", "town_or_village_fist", "town_or_village_fist2", "{=FoDiagm30}What?!... Who do you think you are?![if:convo_astonished][ib:agressive][if:convo_furious]", null, null);
            campaignGameStarter.AddPlayerLine("town_or_village_fistplay3", "town_or_village_fist2", "close_window", "{=FoDiagm31}Come here, I'm ready.", null, delegate
            {
                // Accepting the fist fight sets key 103 to 1, costs 5 Honor, gives 5 Valor and
                // stamps the daily larceny time. It queues the duel handler, not the global
                // encounter.
                _crimeValue.Remove(103);
                _crimeValue.Add(103, 1);
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 5);
                _larcenyDailyTiming.Remove(Settlement.CurrentSettlement.StringId);
                _larcenyDailyTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                Campaign.Current.ConversationManager.ConversationEndOneShot += FstartEncounterDuel;
            }, 100);
        }
    }
}
