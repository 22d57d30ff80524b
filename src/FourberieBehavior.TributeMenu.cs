/*
 * Registers the town menus for a larceny contact and a forced-tribute job, and runs the street
 * fight that ends every tribute job. Picking tribute sets _getsomehelp, _startTime and _duration,
 * then the wait menu fills its bar and switches to the mercenary ambush menu, where the player
 * picks troops. TroopRosterManageTribute swaps the chosen heroes into civilian gear, builds both
 * rosters and opens an alley fight mission. When the mission returns to town_tribute_init,
 * tribute_after_fight_init restores gear and hit points. TributePlayerEncounterResult then sends
 * the player to the success menu or to captivity.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using SandBox;
using SandBox.Conversation;
using SandBox.Missions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party; 
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using SandBox.Conversation;
using SandBox.Missions;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Adds every menu and option used by the larceny and tribute flows to the town_fourberie
        /// menu tree; it must run before any of these menu ids are switched to.
        /// </summary>
        private void MenuTributeF(CampaignGameStarter campaignGameSystemStarter)
        {

            // contact larceny
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visittribute",
               "{=FoCom91}Larceny",
               ActionLarceny_con,
                _ =>
                {
                    // Checks the five job keys in order and keeps the hero of the first key found;
                    // if no key is present, the player is sent to the gang leader conversation
                    // instead.
                    if (_stringHeroDico.TryGetValue("jobPickPocket", out Hero larcenyjob) || _stringHeroDico.TryGetValue("jobKillGuard", out larcenyjob) || _stringHeroDico.TryGetValue("jobGrabRun", out larcenyjob) || _stringHeroDico.TryGetValue("jobBrawl", out larcenyjob) || _stringHeroDico.TryGetValue("jobMessenger", out larcenyjob))
                    {
                        // A job only shows its hint while its hero is alive and inside a
                        // settlement; otherwise every job record is cleared without asking the
                        // player.
                        if (larcenyjob.IsAlive && larcenyjob.CurrentSettlement != null)
                        {
                            // Okay returns to the town menu and keeps the job; the second button
                            // abandons it.
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom91}Larceny").ToString(), LarcenyHintMenu(larcenyjob).ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=Fov90xx33}Abandon the job").ToString(), () => GameMenu.SwitchToMenu("town_fourberie"), () =>
                            {
                                // The hero is checked again when the answer arrives, before any
                                // relation penalty is applied.
                                if (larcenyjob != null && larcenyjob.IsAlive && larcenyjob.CurrentSettlement != null)
                                {
                                    // Abandoning costs one point of relation unless _crimeValue
                                    // holds key 105 with value 0; a missing key or any other value
                                    // still costs the point.
                                    if (_crimeValue.TryGetValue(105, out int cV) && cV == 0)
                                    {
                                    } else
                                    {
                                        ChangeRelationAction.ApplyPlayerRelation(larcenyjob, -1, true, true);
                                    }
                                }
                                // All five job keys and crime entry 105 are removed, whichever job
                                // was active, so no partial job state is left behind.
                                _stringHeroDico.Remove("jobPickPocket");
                                _stringHeroDico.Remove("jobKillGuard");
                                _stringHeroDico.Remove("jobGrabRun");
                                _stringHeroDico.Remove("jobBrawl");
                                _stringHeroDico.Remove("jobMessenger");
                                _crimeValue.Remove(105);
                                GameMenu.SwitchToMenu("town_fourberie");
                            }), true);
                        }
                        else
                        {
                            // Same full clearing as on abandon, used when the job hero is dead or
                            // not in a settlement.
                            _stringHeroDico.Remove("jobPickPocket");
                            _stringHeroDico.Remove("jobKillGuard");
                            _stringHeroDico.Remove("jobGrabRun");
                            _stringHeroDico.Remove("jobBrawl");
                            _stringHeroDico.Remove("jobMessenger");
                            _crimeValue.Remove(105);
                            GameMenu.SwitchToMenu("town_fourberie");
                        }
                    }
                    else
                    {
                        CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter), new ConversationCharacterData(_gangLeader.CharacterObject, null, false, false, false, true, false, false));
                    }
                });

            // contact for tribute
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visittribute",
               "{=FoTri01}Forced tribute",
               ActionTribute_cond,
                _ =>
                {

                    // Picking the option drops this town's tribute timestamp, which is written
                    // again only once a fight starts.
                    Settlement town = Settlement.CurrentSettlement;
                  _townTributeTiming.Remove(town.StringId);
                 // Reset here so a help choice from an earlier run cannot carry into this one.
                 _getsomehelp = false;
                    // The town counts as the player's own turf when it is in _territoryList and
                    // its assigned gang leader id equals _gangLeader's. Both branches set the same
                    // state and differ only in wording; the pay rule for help is applied later on
                    // success.
                    if (_territoryList.Contains(town.StringId) && _assignedGl.TryGetValue(town.StringId, out string gangLeader) && _gangLeader.StringId == gangLeader)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri02}Harvest time").ToString(),
                        new TextObject("{=Fov12xx35}{GANGLEAD} needs to collect some tribute from the local notables, but is wondering if you want to take care of it instead. You're the boss now, but it can't hurt to polish your skills.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true,

                        new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), () =>
                       {
                           InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri04}Kind support").ToString(),
                            new TextObject("{=Fov12xx36}{GANGLEAD} has men ready to back you up in case you need help.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true,

                            new TextObject("{=FoCom21}Nice").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                            {
                                // Accepting help adds gangsters to the fight roster and halves the
                                // pay outside the player's own turf.
                                _getsomehelp = true;
                                _startTime = CampaignTime.Now;
                                // The wait lasts 3 campaign hours; the wait menu reads this value
                                // for its target time and progress.
                                _duration = 3f;
                                GameMenu.SwitchToMenu("town_tribute_wait");
                            }, () =>
                            {
                                _startTime = CampaignTime.Now;
                                _duration = 3f;
                                // Turning down help grants 5 Valor trait XP.
                                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 5);
                                GameMenu.SwitchToMenu("town_tribute_wait");
                            }), true);
                       }, () => GameMenu.SwitchToMenu("town_fourberie")), true);
                    }
                    else
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri02}Harvest time").ToString(),
                        new TextObject("{=FoTri03}Local gang leader {GANGLEAD} has a job for you. You must gently collect some funds for a noble cause. They assure you will be paid accordingly.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true,

                        new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), () =>
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri04}Kind support").ToString(),
                            new TextObject("{=FoTri05}{GANGLEAD} is wondering if you can manage this by yourself. Maybe you need some help? Of course, your pay will be halved if you accept the extra muscle.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true,

                            new TextObject("{=FoCom17}Actually...").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), () =>
                            {
                                _getsomehelp = true;
                                _startTime = CampaignTime.Now;
                                _duration = 3f;
                                GameMenu.SwitchToMenu("town_tribute_wait");
                            }, () =>
                            {
                                _startTime = CampaignTime.Now;
                                _duration = 3f;
                                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 5);
                                GameMenu.SwitchToMenu("town_tribute_wait");
                            }), true);
                        }, () => GameMenu.SwitchToMenu("town_fourberie")), true);
                    }


                });
            /////////// Wait menu
            campaignGameSystemStarter.AddWaitGameMenu("town_tribute_wait", "{=FoTri06}You arrive at the meeting point...",
                delegate (MenuCallbackArgs args)
                {
                    // The target wait time is taken from _duration, so _duration must be set
                    // before switching to this menu.
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                },
                delegate (MenuCallbackArgs args)
                {
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                    // Marks the option as a wait option so the menu shows the progress control.
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    return true;
                },
                delegate (MenuCallbackArgs args)
                {
                    // When the wait completes, the player always meets the ambush menu, never the
                    // contact.
                    GameMenu.SwitchToMenu("town_tributeattack");
                },
                delegate (MenuCallbackArgs args, CampaignTime dt)
                {
                    // Progress is hours elapsed divided by _duration; for example 1.5 hours into a
                    // 3 hour wait gives 0.5.
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(this._startTime.ElapsedHoursUntilNow / this._duration);
                }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption);


            campaignGameSystemStarter.AddGameMenuOption("town_tribute_wait", "fb_town_wait_leave",
                "{=FoCom20}Stop everything",
                args =>
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                    return true;
                },
                _ =>
                {
                    // Leaving the wait returns to the town menu without paying out or starting a
                    // fight.
                    GameMenu.SwitchToMenu("town_fourberie");
                });

            //////// Success Menu
            campaignGameSystemStarter.AddGameMenu("town_tributesuccess", "{TRIBUTE_SUCCESS}", new OnInitDelegate(fb_menu_tributesuccess_on_init), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null); ;
            // Confirming the success screen applies every reward and penalty of a won tribute,
            // then returns to the town menu.
            campaignGameSystemStarter.AddGameMenuOption("town_tributesuccess", "town_fb_back", "{=FoCom21}Nice", BackCondition,

            delegate (MenuCallbackArgs _)
            {
                // A win gives +3 relation and 5 power to the gang leader.
                int relationBoost = 3;
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, relationBoost, true, true);
                _gangLeader.AddPower(5f);

                Settlement town = Settlement.CurrentSettlement;
                // Crime rating rises only when the player is not disguised, the owner clan is not
                // a rebel clan and the player does not lead its faction. The rise is 3 in the
                // player's own faction and 1 elsewhere.
                if (!Campaign.Current.IsMainHeroDisguised)
                {
                    if (!town.OwnerClan.IsRebelClan && town.OwnerClan.MapFaction.Leader != Hero.MainHero)
                    {
                        if (town.MapFaction == Clan.PlayerClan.MapFaction)
                        {
                            ChangeCrimeRatingAction.Apply(town.MapFaction, 3f, true);
                        }
                        else
                        {
                            ChangeCrimeRatingAction.Apply(town.MapFaction, 1f, true);
                        }
                    }
                }
                float securityDeduct = 3f;
                // Security falls by 6 when the town has any assigned gang leader entry, and by 3
                // otherwise.
                if (_assignedGl.TryGetValue(town.StringId, out string glId)) { securityDeduct = 6f; }

                town.Town.Security -= securityDeduct;
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 250f);
                // Party XP is granted from the copy of the selected roster stored before the
                // mission.
                XpFornoMercyNoHonorinParty(500, _playerEncounterRosterXP);

                // Pay is 500 plus 500 per wall level. At wall level 2 that is 1500, or 750 with
                // help. On the player's own turf the halving is undone, giving 1500.
                int wallLevel = town.Town.GetWallLevel();
                int secondRevenue = 500 * wallLevel;
                int revenue = 500 + secondRevenue;
                if (_getsomehelp) { revenue /= 2; }
                // If the town has no assigned gang leader, glId is null and this own-turf check
                // fails.
                if (_territoryList.Contains(town.StringId) && _gangLeader.StringId == glId) 
                {
                    revenue = 500 + secondRevenue; }

                // The gold comes with no giving hero, so no other hero's purse is reduced here.
                GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, revenue, false);

                // Cleared so the next tribute starts without help unless chosen again.
                _getsomehelp = false;
                GameMenu.SwitchToMenu("town_fourberie");

            });

            //////// Attack Menu
            campaignGameSystemStarter.AddGameMenu("town_tributeattack", "{=FoTri08}Your contact is nowhere to be found. Instead, you're met by a group of brutal-looking mercenaries!",
                args =>
                {
                    Settlement currentSettlement = Settlement.CurrentSettlement;
                    if (currentSettlement != null)
                    {
                        // Uses the settlement's wait mesh as the background when a settlement is
                        // present.
                        args.MenuContext.SetBackgroundMeshName(currentSettlement.SettlementComponent.WaitMeshName);
                    }
                }, GameOverlays.MenuOverlayType.SettlementWithBoth);

            campaignGameSystemStarter.AddGameMenuOption("town_tributeattack", "town_fb_back", "{=FoCom22}Attack!",
                AttackCondition, args =>
                {
                    // A town under siege gets no fight; the player is sent to the siege menu that
                    // ends the encounter.
                    if (Settlement.CurrentSettlement.IsUnderSiege)
                    {
                        GameMenu.SwitchToMenu("town_isunder_endfight");
                    } else
                    {
                        // The first roster is the pool the player may choose from; the second,
                        // passed as the initial selection, holds the troops that start selected.
                        var playerTroops = TroopRoster.CreateDummyTroopRoster();
                        var aiTroops = TroopRoster.CreateDummyTroopRoster();
                        var wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();

                        // With help, wall-level-many gangsters are added both to the pool and to
                        // the starting selection; at wall level 0 none are added.
                        if (_getsomehelp) 
                        {
                        playerTroops.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_gangster_v1"), wallLevel, false, 0, 0, true, -1);
                        aiTroops.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_gangster_v1"), wallLevel, false, 0, 0, true, -1);
                        }// add bodyguard

                        // Every hero in the main party, the player included, joins the pool;
                        // ordinary troops are left out.
                        foreach (var troop in PartyBase.MainParty.MemberRoster.GetTroopRoster().Where(troop => troop.Character.IsHero))
                        {
                            playerTroops.Add(troop);
                        }

                        // The player character starts selected.
                        aiTroops.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.IsPlayerCharacter), 1, false, 0, 0, true, -1);

                        // At most 10 troops can be chosen and at least one must be. For example, 3
                        // heroes plus 2 gangsters caps the choice at 5.
                        var maxPlayerTroop = Math.Min(playerTroops.TotalHealthyCount,10);

                        args.MenuContext.OpenTroopSelection(playerTroops, aiTroops, CanChangeStatusOfTroop, TroopRosterManageTribute, maxPlayerTroop, 1);
                }
                });

            ////// Stop menu
            campaignGameSystemStarter.AddGameMenuOption("town_tributeattack", "town_fb_end", "{=FoCom12}Stop and leave",
                BackCondition,
            delegate (MenuCallbackArgs _)
            {
                // Walking away clears the help flag and closes the settlement encounter without a
                // fight or any rewards.
                _getsomehelp = false;
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish();
            });

            //// under siege menu
            campaignGameSystemStarter.AddGameMenu("town_isunder_endfight", "{=FoCom23}The town is under siege.",
            args =>
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth);

            campaignGameSystemStarter.AddGameMenuOption("town_isunder_endfight", "town_fb_back", "{=FoCom24}Damn it!",
            BackCondition,

            delegate (MenuCallbackArgs _)
            {
                // The current battle is finalized before the encounter is left and finished.
                PlayerEncounter.Current.FinalizeBattle();
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish();
            });

            // This menu has no text or options of its own; it is activated just before the mission
            // opens, and its init processes the fight result afterwards.
            campaignGameSystemStarter.AddGameMenu("town_tribute_init", "", tribute_after_fight_init, GameOverlays.MenuOverlayType.SettlementWithBoth);


        }


        /// <summary>
        /// Acts only when _BanditryMissionStarted is set, and clears it first so the same result is
        /// not processed twice.
        /// </summary>
        void tribute_after_fight_init(MenuCallbackArgs args)
        {
            if (_BanditryMissionStarted)
            {
                _BanditryMissionStarted = false;
                // A win needs healthy troops left on the player side and none on the mercenary
                // side; any other outcome, including both sides standing, is a loss.
                var PartyHasWon = _playerEncounterRoster.TotalHealthyCount > 0 && _AiEncounterRoster.TotalHealthyCount == 0;

                foreach (var troop in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where(x => x.Character.IsHero))
                {
                    var character = troop.Character;
                    // Only heroes whose battle gear was stored get it back. Their hit points are
                    // then set from the mission's health counter, when one was recorded.
                    if (_equipSwitch.TryGetValue(character.HeroObject, out Equipment tralala))
                    {
                        SwitchGears(false, character.HeroObject);
                        if (FourbMissionController._agentHealthCounter.TryGetValue(character, out int vie))
                        {
                            character.HeroObject.HitPoints = vie;
                        }
                    }
                }

                // Both maps are emptied so stale entries cannot leak into the next fight.
                _equipSwitch.Clear();
                FourbMissionController._agentHealthCounter.Clear();
                TributePlayerEncounterResult(PartyHasWon);
            }
        }

        // encounter won or lose
        private void TributePlayerEncounterResult(bool hasPlayerwonf)
        {
            // Either outcome costs 5 Honor and 5 Mercy trait XP.
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
            // The merchant may be null when the town has none, so each relation change checks for
            // it.
            Hero randommerchant = RandomMerchantInSettlement();
            if (hasPlayerwonf)
            {
                if (randommerchant is not null) { ChangeRelationAction.ApplyPlayerRelation(randommerchant, -3); }
                GameMenu.SwitchToMenu("town_tributesuccess");
            }
            else
            {
                // A loss still gives +1 relation with the gang leader, costs 1 with the merchant
                // and grants 250 Roguery XP.
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1, true, true);
                if (randommerchant is not null) { ChangeRelationAction.ApplyPlayerRelation(randommerchant, -1, true, true); }
                _getsomehelp = false;
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250f);
                var town = Settlement.CurrentSettlement;
                // The grudge of 3 and crime rise of 10 apply only when the town's owner clan is in
                // a kingdom, is not a rebel clan, and its faction is not led by the player.
                if (town.OwnerClan != null)
                {
                    if (town.OwnerClan.Kingdom != null)
                    {
                        if (!town.OwnerClan.IsRebelClan && town.OwnerClan.MapFaction.Leader != Hero.MainHero)
                        {
                            var clan = town.OwnerClan;
                            ClanGrudgeChange(clan.StringId, 3, clan.EncyclopediaLinkWithName.ToString());
                            ChangeCrimeRatingAction.Apply(town.MapFaction, 10f, true);
                        }
                    }
                }
                // A lost tribute fight ends in the captivity menu.
                GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
            }
        }
        /// <summary>
        /// Called by troop selection with the chosen roster; it records the fight time, dresses
        /// heroes in civilian gear and opens the alley fight.
        /// </summary>
        private void TroopRosterManageTribute(TroopRoster selectTroops)
        {
            // Removing first lets the Add replace an existing timestamp instead of failing on a
            // duplicate key.
            _townTributeTiming.Remove(Settlement.CurrentSettlement.StringId);
            _townTributeTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);

            foreach (var troop in selectTroops.GetTroopRoster().Where(x => x.Character.IsHero))
            {
                // Each selected hero's battle gear is saved and swapped for civilian gear;
                // tribute_after_fight_init undoes this.
                SwitchGears(true, troop.Character.HeroObject);
            }
            // Kept false while the result menu is activated, so its init finds nothing to process
            // yet. The flag is set to true only after the rosters exist.
            _BanditryMissionStarted = false;
            GameMenu.ActivateGameMenu("town_tribute_init");
            int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
            // The scene is the town center scene matching the wall level.
            string tenement = Settlement.CurrentSettlement.LocationComplex.GetScene("center", wallLevel);
            var sceneLocation = LocationComplex.Current.GetLocationWithId("center");


            // The first clone is the roster the mission fights with and the win check reads; the
            // second keeps the selection for the XP grant on success.
            _playerEncounterRoster = selectTroops.CloneRosterData();
            _playerEncounterRosterXP = selectTroops.CloneRosterData();
            _AiEncounterRoster = CreateRosterMercoTribute();
            _BanditryMissionStarted = true;
            _isBanditryMission = true;

            CampaignMission.OpenAlleyFightMission(tenement, wallLevel, sceneLocation, _playerEncounterRoster, _AiEncounterRoster);

        }

        /// <summary>
        /// Going to civilian gear replaces any earlier stored entry with a clone of the hero's
        /// current battle gear, then overwrites the battle gear with the civilian set. Going back
        /// copies the stored gear in and removes the entry. It needs an entry for the hero,
        /// otherwise the dictionary lookup throws.
        /// </summary>
        public static void SwitchGears(bool toCivil, Hero hero)
        {
            if (toCivil)
            {
                _equipSwitch.Remove(hero);
                _equipSwitch.Add(hero, hero.BattleEquipment.Clone());
                hero.BattleEquipment.FillFrom(hero.CivilianEquipment);
            }
            else
            {
                hero.BattleEquipment.FillFrom(_equipSwitch[hero]);
                _equipSwitch.Remove(hero);
            }
        }
        /// <summary>
        /// The ambush force is wall level plus one mercenaries; for example, wall level 3 gives 4.
        /// </summary>
        private TroopRoster CreateRosterMercoTribute()
        {
            TroopRoster troops = TroopRoster.CreateDummyTroopRoster();
            var wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
            troops.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_mercenary_v1"), wallLevel + 1, false, 0, 0, true, -1);
            return troops;
        }
    }
   
}
