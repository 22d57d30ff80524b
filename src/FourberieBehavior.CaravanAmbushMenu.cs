/*
 * Implements the grand heist in a town. A menu option prices the heist from the town's security
 * and prosperity and offers gang backup, which is free on the gang leader's own territory and paid
 * otherwise. The player then goes through a wait menu to an attack menu, where bandits and party
 * heroes are picked for the fight. After the fight, town_carambush_init runs
 * carambush_after_fight_init and CarambushPlayerEncounterResult, which restore the party and lead
 * either to the success menu, where gold, relation, crime and security changes are applied, or to
 * captivity. The shared field _getsomehelp carries the backup choice from the planning prompts to
 * the attack roster, and it is reset on leaving or after the fight.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using System.Collections.Generic;
using System;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Library;
using System.Linq;
using TaleWorlds.Localization;
using SandBox.CampaignBehaviors;
using static TaleWorlds.CampaignSystem.CharacterDevelopment.PerkObject;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.MountAndBlade.View.Screen;
using TaleWorlds.CampaignSystem.ViewModelCollection.GameMenu;
using Homesteads;
using TaleWorlds.MountAndBlade;
using SandBox.View.Map;
using SandBox;
using SandBox.View.Missions;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.CampaignSystem.Encyclopedia.Pages;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.CampaignSystem.Encyclopedia;



namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase //____________________________________________________________________
    {

        /// <summary>
        /// Sets up a separate fight in the lords hall: it saves the player's battle equipment to
        /// _equipbckup2, dresses the player in civilian clothes with a hammer and stones, opens
        /// castle_rob_init and starts an alley-fight mission against militia and a culture veteran.
        /// </summary>
        private void RobFight()
        {

            // backups equipment to prevent loot of poor quality weapons on player when dying in one session
            _equipbckup2 = Hero.MainHero.BattleEquipment.Clone(false);

            // Settlement.CurrentSettlement is read once and used for the culture, wall level and
            // scene below, so a town must be current when this runs.
            Settlement settlement = Settlement.CurrentSettlement;

            // Players equips some civilians clothes
            try
            {
                // If the culture's villager lookup or its civilian equipment throws, the catch
                // uses the first civilian set of a random level-26 bandit instead.
                Hero.MainHero.BattleEquipment.FillFrom(settlement.Culture.Villager.RandomCivilianEquipment, true);
            }
            catch
            {
                Hero.MainHero.BattleEquipment.FillFrom(CharacterObject.All.GetRandomElementWithPredicate((CharacterObject t) => t.Occupation == Occupation.Bandit && t.Level == 26).FirstCivilianEquipment, true);
            }
            // Player put a weapon in his hands
            ItemObject hammer = MBObjectManager.Instance.GetObject<ItemObject>("peasant_hammer_2_t1");
            // Weapon slot 0 gets the hammer and slots 1 to 3 below each get throwing stones,
            // replacing whatever the civilian set put in those slots.
            CharacterObject.PlayerCharacter.FirstBattleEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, new EquipmentElement(hammer, null, null, false));
            // player gets throwing stones in the other weapon slots
            ItemObject stone = MBObjectManager.Instance.GetObject<ItemObject>("throwing_stone");
            CharacterObject.PlayerCharacter.FirstBattleEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon1, new EquipmentElement(stone, null, null, false));
            CharacterObject.PlayerCharacter.FirstBattleEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon2, new EquipmentElement(stone, null, null, false));
            CharacterObject.PlayerCharacter.FirstBattleEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon3, new EquipmentElement(stone, null, null, false));

            // Set Mission flags
            _BanditryMissionStarted = false;

            // Displays the menu for the encounter
            GameMenu.ActivateGameMenu("castle_rob_init");

            // get level for mission
            int wallLevel = settlement.Town.GetWallLevel();
            // get place for the encouter mission
            string scene = settlement.LocationComplex.GetScene("lordshall", wallLevel);
            // The scene and the Location both use the lordshall id, and the wall level picks the
            // scene variant and is also passed to the mission.
            Location locationWithId = LocationComplex.Current.GetLocationWithId("lordshall");

            // set troop roster for player with one character (player)
            _playerEncounterRoster = TroopRoster.CreateDummyTroopRoster();
            // The player's side is a dummy roster holding only the player character, with a count
            // of one.
            _playerEncounterRoster.AddToCounts(CharacterObject.PlayerCharacter, 1, true, 0, 0, true, -1);


            // set troop roster for the opponent
            TroopRoster opponentRoster = TroopRoster.CreateDummyTroopRoster();

            // One of each opponent type is added, so without backup the player faces two
            // opponents, and with _getsomehelp true only the veteran.
            int opponentCount = 1;

            // The veteran id is built from the culture's StringId. If anything in the try throws,
            // the catch adds fb_veteran_empire in place of both militia and veteran, and it still
            // skips the first one when help was taken.
            try
            {
                // if he has no help from the gang
                if (_getsomehelp == false)
                {
                    // add militia
                    opponentRoster.AddToCounts(settlement.Culture.MeleeMilitiaTroop, opponentCount, false, 0, 0, true, -1);
                }

                // add caravan master
                opponentRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_veteran_" + settlement.Culture.StringId), opponentCount, false, 0, 0, true, -1);
            }
            catch
            {
                if (_getsomehelp == false)
                {
                    opponentRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_veteran_empire"), opponentCount, false, 0, 0, true, -1);
                }

                opponentRoster.AddToCounts(MBObjectManager.Instance.GetObject<CharacterObject>("fb_veteran_empire"), opponentCount, false, 0, 0, true, -1);
            }

            // Stored in the shared field so both encounter rosters outlive this method.
            _AiEncounterRoster = opponentRoster;


            // Mission flags
            _isBanditryMission = true;
            // The started flag is set only after the rosters are built, and
            // carambush_after_fight_init checks this same flag before reading a battle result.
            _BanditryMissionStarted = true;

            // Mission start
            CampaignMission.OpenAlleyFightMission(scene, wallLevel, locationWithId, _playerEncounterRoster, _AiEncounterRoster);
        }

        /// <summary>
        /// Registers the heist menus on the starter: the planning option on town_fourberie, the
        /// town_carambush_wait menu, the attack and success menus, and the empty
        /// town_carambush_init menu used after the fight. These ids must match the SwitchToMenu
        /// calls in this class.
        /// </summary>
        private void MenuCarambushF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitcarambush", "{=FoGrHe01}Grand heist", ActionCarambush_cond, delegate (MenuCallbackArgs _)
            {
                Settlement currentSettlement = Settlement.CurrentSettlement;
                // The settlement's timing entry is removed as soon as the option is chosen, before
                // the player accepts or declines the plan.
                _townCarambushTiming.Remove(currentSettlement.StringId);
                // Reset so that backup chosen for an earlier heist does not carry into this one.
                _getsomehelp = false;

                // Worked example: security 40 and prosperity 5000 give losses 280, profit
                // min(20000, 16000) = 16000 and margin max(6000, 15720) = 15720. The float stats
                // are truncated to int before multiplying.
                int losses = ((int)currentSettlement.Town.Security) * 7;
                int profit = Math.Min((int)currentSettlement.Town.Prosperity * 4, 16000);
                int profitmargin = Math.Max(1000 + (int)currentSettlement.Town.Prosperity, profit - losses);
                // Integer division rounds the estimate down to whole thousands, so 15720 gives 15
                // and then 15000. The success payout uses the unrounded margin instead.
                int price = profitmargin / 1000;
                int estiprofit = price * 1000;

                int split;

                // check if partnership
                bool hasPartnerFlag = _partnershipList.Contains(Settlement.CurrentSettlement.StringId);
                // A partnership with this town halves the backup price: for an estimate of 15000,
                // a split of 3 asks 5000 and a split of 6 asks 2500.
                if (hasPartnerFlag)
                {
                    split = 6;
                }
                else
                {
                    split = 3;
                }


                // splits the money between you and the thugs
                int hiremerc = estiprofit / split;


                // check if territory   
                string _assignedGl_value;
                // Backup is free only when the town is in _territoryList and its assigned gang
                // leader id equals _gangLeader's. TryGetValue keeps towns with no assigned leader
                // out of this branch.
                if (_territoryList.Contains(currentSettlement.StringId) && _assignedGl.TryGetValue(currentSettlement.StringId, out _assignedGl_value) && _gangLeader.StringId == _assignedGl_value)
                {

                    // Two chained inquiries: accepting the plan opens the backup prompt, and
                    // declining it returns to town_fourberie.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGrHe02}Plan a heist").ToString(), new TextObject("{=Fov12xx38}{GANGLEAD} and you both estimated a possible gain of {ESTIPROF} denars.{newline}The attack is planned for tonight!").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("ESTIPROF", estiprofit.ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), () =>
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoTri04}Kind support").ToString(), new TextObject("{=Fov12xx36}{GANGLEAD} has men ready to back you up in case you need help.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).ToString(), true, true, new TextObject("{=FoCom21}Nice").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate
                        {
                            // Free backup sets _getsomehelp, which switches the attack roster to
                            // the larger bandit group.
                            _getsomehelp = true;
                            StartTimerAction3();
                        }, delegate
                        {
                            // valor exp
                            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
                            // Going without backup still starts the heist and grants 10 Valor
                            // trait xp.
                            StartTimerAction3();
                        }), true);
                    }, delegate
                    {
                        GameMenu.SwitchToMenu("town_fourberie");
                    }), true);
                }
                else
                {

                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGrHe02}Plan a heist").ToString(), new TextObject("{=FoGrHe03}You discussed with local gang leader {GANGLEAD} and you both estimated a possible gain of {ESTIPROF} denars.{newline}The attack is planned for tonight!").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("ESTIPROF", estiprofit.ToString()).ToString(), true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoGrHe04}Nothing is free").ToString(), new TextObject("{=FoGrHe05}{GANGLEAD} ordered some thugs to back you up... And told you that if you need more support, you'll have to pay {HIREMERC} denars now. In case you forgot, the estimated heist profit is {ESTIPROF} denars.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("HIREMERC", hiremerc.ToString()).SetTextVariable("ESTIPROF", estiprofit.ToString()).ToString(), true, true, new TextObject("{=FoCom30}What a...").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate
                        {
                            // if not enough money
                            if (Hero.MainHero.Gold < hiremerc)
                            {
                                // With too little gold nothing is deducted and the heist is not
                                // started; the player is sent back to town_fourberie.
                                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false);
                                GameMenu.SwitchToMenu("town_fourberie");
                            }
                            else
                            {
                                // The price is paid with a null recipient, and _getsomehelp is set
                                // only after the payment.
                                GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, hiremerc);
                                _getsomehelp = true;
                                StartTimerAction3();
                            }
                        }, delegate
                        {
                            // valor exp
                            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
                            StartTimerAction3();
                        }), true);
                    }, delegate
                    {
                        GameMenu.SwitchToMenu("town_fourberie");
                    }), true);
                }
            }, false, -1, false);


            // The init sets the target wait to _duration hours and zeroes progress. The tick sets
            // progress to hours elapsed since _startTime divided by _duration, so with _duration 4
            // and 2 hours elapsed it shows 0.5. When the wait completes, the consequence switches
            // to town_carambushattack.
            campaignGameSystemStarter.AddWaitGameMenu("town_carambush_wait", "{=FoGrHe06}You and your men have found the perfect spot for the ambush...", delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }, (MenuCallbackArgs args) => { args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f); args.optionLeaveType = GameMenuOption.LeaveType.Wait; return true; }, delegate (MenuCallbackArgs args)
            {
                GameMenu.SwitchToMenu("town_carambushattack");
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);


            // Aborting during the wait returns to town_fourberie. It does not reset _getsomehelp
            // and does not return a backup price already paid.
            campaignGameSystemStarter.AddGameMenuOption("town_carambush_wait", "fb_town_wait_leave", "{=FoCom20}Stop everything", (MenuCallbackArgs args) => { args.optionLeaveType = GameMenuOption.LeaveType.Leave; return true; }, delegate (MenuCallbackArgs args)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to abort your attempt, avoiding any consequences.").ToString()));
                GameMenu.SwitchToMenu("town_fourberie");
            });



            // The init of the success menu is empty; all rewards are applied by its Leave option.
            campaignGameSystemStarter.AddGameMenu("town_carambushsuccess", "{=FoGrHe07}With no enemies in your way, you grab as much money as you can physically carry and book it into the night.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("town_carambushsuccess", "town_fb_back", "{=FoCom09}Leave", new GameMenuOption.OnConditionDelegate(BackCondition), delegate (MenuCallbackArgs _)
            {
                Settlement currentSettlement = Settlement.CurrentSettlement;

                int gl_gain = 7;

                // Gang leader relation rises by 7 on success, against 1 after a lost fight.
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, gl_gain);


                // Crime is applied only when the player is not disguised, the owner clan is not
                // rebel and the player does not lead the owning faction. It is 10 in the player's
                // own faction and 5 elsewhere.
                if (!Campaign.Current.IsMainHeroDisguised && !currentSettlement.OwnerClan.IsRebelClan && currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                {
                    if (currentSettlement.MapFaction == Clan.PlayerClan.MapFaction)
                    {
                        ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 10f, true);
                    }
                    else
                    {
                        ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 5f, true);
                    }
                }


                // give power to gang leader
                _gangLeader.AddPower(10f);

                // xp for skills and traits
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
                // Party xp is spread by XpFornoMercyNoHonorinParty over _playerEncounterRosterXP.
                XpFornoMercyNoHonorinParty(1000f, _playerEncounterRosterXP);
                Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);


                // The payout repeats the planning formula without rounding, so the player receives
                // the full margin, e.g. 15720 where 15000 was estimated. Security is lowered only
                // after this, so the payout uses the town's stats before this heist's loss.
                int losses = ((int)currentSettlement.Town.Security) * 7;
                int profit = Math.Min((int)currentSettlement.Town.Prosperity * 4, 16000);
                int profitmargin = Math.Max(1000 + (int)currentSettlement.Town.Prosperity, profit - losses);
                GiveGoldAction.ApplyForSettlementToCharacter(currentSettlement, Hero.MainHero, profitmargin);

                // security loss
                float _securitymalus = 6f;

                // set malus in function of gang leader
                if (_assignedGl.ContainsKey(currentSettlement.StringId))
                {
                    // Any assigned gang leader in the town doubles the security loss from 6 to 12,
                    // whether or not it is _gangLeader.
                    _securitymalus = 12f;
                }

                // apply security loss
                currentSettlement.Town.Security -= _securitymalus;

                // gui
                GameMenu.SwitchToMenu("town_fourberie");

                // delete bandits

                if (_FourbParty != null)
                {
                    // The party is removed only when _FourbParty is set.
                    _FourbParty.RemoveParty();
                }
            }, false, -1, false);


            campaignGameSystemStarter.AddGameMenu("town_carambushattack", "{=FoGrHe08}They're approaching!", delegate (MenuCallbackArgs args)
            {
                Settlement currentSettlement = Settlement.CurrentSettlement;
                if (currentSettlement != null)
                {
                    // The wait mesh is used as background only when a settlement is current.
                    args.MenuContext.SetBackgroundMeshName(currentSettlement.SettlementComponent.WaitMeshName);
                }
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("town_carambushattack", "town_fb_back", "{=FoCom22}Attack!", new GameMenuOption.OnConditionDelegate(AttackCondition), delegate (MenuCallbackArgs args)
            {
                // check that the player is not under a siege
                if (Settlement.CurrentSettlement.IsUnderSiege)
                {
                    // A siege in progress sends the player to town_isunder_endfight instead of the
                    // troop selection.
                    GameMenu.SwitchToMenu("town_isunder_endfight");
                }
                else
                {
                    // Create Troop rosters
                    TroopRoster selectableRoster = TroopRoster.CreateDummyTroopRoster();
                    // The selection screen offers what is in the selectable roster, and what is in
                    // the selected roster starts chosen. The maximum is the selectable healthy
                    // count and the minimum is 1. CanChangeStatusOfTroop decides which troops can
                    // be toggled, and TroopRosterManageCarambush receives the result.
                    TroopRoster selectedRoster = TroopRoster.CreateDummyTroopRoster();

                    // -------------------------------add_bandits------------------------------------
                    int prosp = (int)Settlement.CurrentSettlement.Town.Prosperity / 1000;
                    int enemy;

                    if (_getsomehelp)
                    {
                        // With backup, prosperity in whole thousands is added to six, so
                        // prosperity 5000 gives 6 + 5 = 11 level-21 infantry bandits. They go into
                        // both rosters, so they start selected on the player's side.
                        enemy = 6 + prosp;
                        selectableRoster.AddToCounts(CharacterObject.All.Where((CharacterObject t) => t.Occupation == Occupation.Bandit && t.IsInfantry == true && t.Level == 21).FirstOrDefault(), enemy, false, 0, 0, true, -1);
                        selectedRoster.AddToCounts(CharacterObject.All.Where((CharacterObject t) => t.Occupation == Occupation.Bandit && t.IsInfantry == true && t.Level == 21).FirstOrDefault(), enemy, false, 0, 0, true, -1);
                    }
                    else
                    {
                        // Without backup the group is fixed at two gangster_3 troops.
                        enemy = 2;
                        selectableRoster.AddToCounts(CharacterObject.All.Where((CharacterObject t) => t.StringId == "gangster_3").FirstOrDefault(), enemy, false, 0, 0, true, -1);
                        selectedRoster.AddToCounts(CharacterObject.All.Where((CharacterObject t) => t.StringId == "gangster_3").FirstOrDefault(), enemy, false, 0, 0, true, -1);
                    }
                    //-------------------------------add_bandits------------------------------------


                    // ------------------------------player_team-------------------------- 
                    foreach (TroopRosterElement member in PartyBase.MainParty.MemberRoster.GetTroopRoster())
                    {
                        // Only heroes of the main party are offered. They are added to the
                        // selectable roster without being preselected, and the player character is
                        // then preselected separately.
                        if (member.Character.IsHero)
                        {
                            selectableRoster.Add(member);
                        }
                    }

                    // player deployed
                    selectedRoster.AddToCounts(CharacterObject.All.Where((CharacterObject t) => t.IsPlayerCharacter).FirstOrDefault(), 1, false, 0, 0, true, -1);
                    //----------------------------player_team----------------------------- 

                    int healthyCount = selectableRoster.TotalHealthyCount;

                    // Minimum number of troops to select for the mission
                    int minSelectableTroopCount = 1;

                    //Show Interface
                    args.MenuContext.OpenTroopSelection(selectableRoster, selectedRoster, new Func<CharacterObject, bool>(CanChangeStatusOfTroop), new Action<TroopRoster>(TroopRosterManageCarambush), healthyCount, minSelectableTroopCount);
                }
            }, false, -1, false);


            // Leaving from the attack menu resets _getsomehelp and ends the encounter by leaving
            // the settlement, with no fight and no penalties.
            campaignGameSystemStarter.AddGameMenuOption("town_carambushattack", "town_fb_end", "{=FoCom12}Stop and leave", new GameMenuOption.OnConditionDelegate(BackCondition), delegate (MenuCallbackArgs _)
            {
                _getsomehelp = false;
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);

            }, false, -1, false);


            // EXITING ENCOUNTER MENUS ________________________________________________________________________________________
            campaignGameSystemStarter.AddGameMenu("town_carambush_init", "", new OnInitDelegate(carambush_after_fight_init), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
        }


        /// <summary>
        /// Init of town_carambush_init. It acts only when _BanditryMissionStarted is true. The
        /// winner is read before FinalizeBattle, and both flags are cleared after the result is
        /// handled, so a later init with the flag false skips all of it.
        /// </summary>
        private void carambush_after_fight_init(MenuCallbackArgs args)
        {
            if (_BanditryMissionStarted)
            {
                // Check if player won the fight
                bool playerVictory = PlayerEncounter.Battle.WinningSide == PlayerEncounter.Battle.PlayerSide;
                // Finalize Battle
                PlayerEncounter.Current.FinalizeBattle();
                CarambushPlayerEncounterResult(playerVictory);
                _BanditryMissionStarted = false;
                _getsomehelp = false;

            }
        }

        /// <summary>
        /// Shared ending of the fight. It finishes the encounter, costs 5 Honor and 5 Mercy trait
        /// xp whatever the outcome, starts a new settlement encounter in the same town, and
        /// restores the party before branching on the result.
        /// </summary>
        private void CarambushPlayerEncounterResult(bool hasPlayerwonf)
        {
            // Stop battle, end encounter
            PlayerEncounter.Finish(false);
            // honor malus
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);
            // Go to player in settlement encounter after fights
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);

            // remove non-hero troops from the main party
            MobileParty.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsHero);

            // charactersheet management
            TroopCopyBack();
            PerkRoleCopyPaste(MobileParty.MainParty, false);
            // _playerTroopsF is cleared only after TroopCopyBack and PerkRoleCopyPaste have run,
            // and after all non-hero troops were stripped from the main party.
            _playerTroopsF.Clear();

            // delete bandits
            if (_FourbParty != null)
            {
                _FourbParty.RemoveParty();
            }

            if (hasPlayerwonf == true)
            {
                // A win leads to the success menu, whose Leave option pays the gold; nothing is
                // paid here.
                GameMenu.SwitchToMenu("town_carambushsuccess");
            }
            else
            {
                // A loss still gives 1 gang leader relation and half the success xp: 500 Roguery
                // and 500 party xp, with no Tactics.
                ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1);

                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                XpFornoMercyNoHonorinParty(500f, _playerEncounterRosterXP);

                Settlement currentSettlement = Settlement.CurrentSettlement;
                // Loss penalties need an owner clan that is in a kingdom, is not rebel and is not
                // led by the player. They are a grudge of 6 against that clan and a crime rating
                // of 40, against at most 10 on success.
                if (currentSettlement.OwnerClan != null && currentSettlement.OwnerClan.Kingdom != null && !currentSettlement.OwnerClan.IsRebelClan && currentSettlement.OwnerClan.MapFaction.Leader != Hero.MainHero)
                {

                    Clan ownerClan = currentSettlement.OwnerClan;

                    int grudge_malus = 6;
                    ClanGrudgeChange(ownerClan.StringId, grudge_malus, ownerClan.EncyclopediaLinkWithName.ToString());

                    ChangeCrimeRatingAction.Apply(currentSettlement.MapFaction, 40f, true);
                }

                // Every loss ends in the captivity menu, whether or not the penalties applied.
                GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");
            }

        }
    }
}
