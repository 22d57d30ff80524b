/*
 * Sets up a caravan ambush fight in the current town and registers the menus for the gang-leader
 * trial, as part of the FourberieBehavior campaign behavior. TroopRosterManageCarambush rebuilds
 * the main party from a chosen roster, creates a hidden quest party at the town gate, and opens a
 * town-centre combat mission with dialogue. MenuDomiF adds the trial option to "town_fourberie",
 * which leads through the wait menu "town_domi_wait" to "town_domiattack". Winning leads to
 * "town_domisuccess", whose init, domi_success_init, offers partnership or takeover. Key 92 of
 * _crimeValue, the "trialGl" entry of _stringHeroDico and the per-town timestamps in
 * _townDomiTiming carry the trial's state across these callbacks.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.Overlay;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {

        /// <summary>
        /// Builds the ambush from the troops the player selected. The player's party is reduced to
        /// the player, the selected troops are added back, and then the enemy party is created and
        /// the battle and mission are started, in that order.
        /// </summary>
        private void TroopRosterManageCarambush(TroopRoster selectTroops)
        {
            var town = Settlement.CurrentSettlement;
            // Removing before adding lets a repeated ambush in the same town overwrite the stored
            // time with the current one.
            _townCarambushTiming.Remove(town.StringId);
            _townCarambushTiming.Add(town.StringId, CampaignTime.Now);
            this.PerkRoleCopyPaste(MobileParty.MainParty, true);
            // Selected companions are taken out of the main roster before TroopCutCopy runs, so
            // that call sees the roster without them; the player character is never subtracted.
            foreach (var troopRoster in selectTroops.GetTroopRoster())
            {
                if (!troopRoster.Character.IsPlayerCharacter && troopRoster.Character.IsHero)
                {
                    PartyBase.MainParty.MemberRoster.AddToCounts(troopRoster.Character, -troopRoster.Number, false, 0, 0, true, -1);
                }
            }
            this.TroopCutCopy();
            // After this only the player remains, so the loop below leaves the party holding
            // exactly the player plus the selection.
            PartyBase.MainParty.MemberRoster.RemoveIf((TroopRosterElement t) => !t.Character.IsPlayerCharacter);
            ItemObject itemObject = MBObjectManager.Instance.GetObject<ItemObject>("padded_leather_shirt");
            ItemObject itemObject2 = MBObjectManager.Instance.GetObject<ItemObject>("strapped_shoes");
            ItemObject itemObject3 = MBObjectManager.Instance.GetObject<ItemObject>("leather_gloves");
            ItemObject itemObject4 = MBObjectManager.Instance.GetObject<ItemObject>("leather_cap");

            foreach (TroopRosterElement troopRosterElement in selectTroops.GetTroopRoster())
            {
                if (!troopRosterElement.Character.IsPlayerCharacter)
                {
                    MobileParty.MainParty.MemberRoster.AddToCounts(troopRosterElement.Character, troopRosterElement.Number, false, 0, 0, true, -1);
                    // Only regular troop types get the leather outfit. Every civilian equipment
                    // set of the character is overwritten in the body, leg, glove and head slots,
                    // while heroes keep their own gear.
                    if (!troopRosterElement.Character.IsHero) 
                   { foreach (var eq in troopRosterElement.Character.CivilianEquipments)
                    {
                        eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Body, new EquipmentElement(itemObject));
                        eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Leg, new EquipmentElement(itemObject2));
                        eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Gloves, new EquipmentElement(itemObject3));
                        eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Head, new EquipmentElement(itemObject4));
                    }
                    }
                }
            }
            int wallLvl = town.Town.GetWallLevel();

            // The ambush party starts with empty member and prisoner rosters at the town gate and
            // is filled below.
            _FourbParty = MobileParty.CreateParty("town_encounter_carambush_party");
            _FourbParty.InitializeMobilePartyAroundPosition(new TroopRoster(_FourbParty.Party), new TroopRoster(_FourbParty.Party), town.GatePosition);
            _FourbParty.SetCustomName(new TextObject("{=Fov123x216}Caravan ambush encounter"));
            _FourbParty.SetCustomHomeSettlement(town);
            int TownProsperityTier = (int)town.Town.Prosperity / 1000;

            // Guards are found by culture-specific id. Bandits are searched by occupation, culture
            // and level: 26 and infantry for the leader, 21 for the rank and file.
            var guard = CharacterObject.All.FirstOrDefault(t => t.StringId == "guard_" + town.Culture.StringId);
            bool guardBool = true;
            var bandit = CharacterObject.All.FirstOrDefault(t => t.Occupation == Occupation.Bandit && t.IsInfantry && t.Level == 26 && t.Culture == town.Culture);
            var PBandit = CharacterObject.All.FirstOrDefault(t => t.Occupation == Occupation.Bandit && t.Level == 21 && t.Culture == town.Culture);
            
            // When no culture guard exists, a random level-21 soldier stands in, and guardBool
            // stays false so no culture sword is handed out below.
            if (guard is null)
            {
                guardBool = false;
                guard = CharacterObject.All.GetRandomElementWithPredicate(t => t.Occupation == Occupation.Soldier && t.Level == 21);
            }
            // Both bandit lookups fall back to a random soldier of the same level when the town's
            // culture has no matching bandit.
            if (bandit is null)
            {
                bandit = CharacterObject.All.GetRandomElementWithPredicate(t => t.Occupation == Occupation.Soldier && t.Level == 26);
            }

            if (PBandit is null)
            {
                PBandit = CharacterObject.All.GetRandomElementWithPredicate(t => t.Occupation == Occupation.Soldier && t.Level == 21);
            }

            _banditryMissionChara = bandit;
            _FourbParty.MemberRoster.AddToCounts(guard, TownProsperityTier + 1);
            _FourbParty.MemberRoster.AddToCounts(_banditryMissionChara, 1);
            // Enemy numbers grow with the player's heroes, with integer halving. For example, the
            // player plus three companions gives 4 heroes and 4 + 4 / 2 = 6 troops.
            _FourbParty.MemberRoster.AddToCounts(PBandit, 4 + MobileParty.MainParty.MemberRoster.TotalHeroes / 2);

            // The sword id is built from the culture id. If no such item exists, the empire sword
            // is used instead.
            if (guardBool)
            {
                ItemObject itemObject5 = MBObjectManager.Instance.GetObject<ItemObject>(town.Culture.StringId + "_sword_1_t2");
                if (itemObject5 == null) 
                {
                    itemObject5 = MBObjectManager.Instance.GetObject<ItemObject>("empire_sword_1_t2");
                }
                // Index 0 is taken as the guard stack, since guards were added to the empty roster
                // first. Both weapon slots of each of its civilian sets get the sword.
                if (!_FourbParty.MemberRoster.GetCharacterAtIndex(0).IsHero) 
                {
                    foreach (var eq in _FourbParty.MemberRoster.GetCharacterAtIndex(0).CivilianEquipments)
                {
                    eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, new EquipmentElement(itemObject5));
                    eq.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon1, new EquipmentElement(itemObject5));
                }
                }
            }
            // The party is flagged as quest-owned, its AI is switched off, it is placed inside the
            // town and hidden. It belongs to the town owner's clan.
            _FourbParty.SetPartyUsedByQuest(true);
            _FourbParty.Ai.DisableAi();
            EnterSettlementAction.ApplyForParty(_FourbParty, town);
            _FourbParty.IsVisible = false;
            _FourbParty.ActualClan = town.OwnerClan;
            // Sets the settlement directly if entering the town did not already do so.
            if (_FourbParty.CurrentSettlement == null)
            {
                _FourbParty.CurrentSettlement = town;
            }
            // A copy of the player's roster data is kept in _playerEncounterRosterXP before the
            // encounter starts.
            _playerEncounterRosterXP = MobileParty.MainParty.MemberRoster.CloneRosterData();
            // The encounter is restarted with the ambush party as the opponent and a battle is
            // opened before the menu and mission are started.
            PlayerEncounter.RestartPlayerEncounter(_FourbParty.Party, PartyBase.MainParty, false);
            PlayerEncounter.StartBattle();
            // The started flag is false while "town_carambush_init" is activated and becomes true
            // only afterwards, just before the combat mission with dialogue begins.
            _BanditryMissionStarted = false;
            GameMenu.ActivateGameMenu("town_carambush_init");
            _isBanditryMission = true;
            _BanditryMissionStarted = true;
            PlayerEncounter.StartCombatMissionWithDialogueInTownCenter(this._banditryMissionChara);
        }


        /// <summary>
        /// Registers every menu and option of the gang trial.
        /// </summary>
        private void MenuDomiF(CampaignGameStarter campaignGameSystemStarter)
        {


            campaignGameSystemStarter.AddGameMenuOption(
                "town_fourberie",
                "town_visitdomi",
                "{=FoGaTr01}Gang trial",
                this.ActionDomi_cond,
                game_menu =>
                {
                    // Choosing the trial clears this town's stored trial time.
                    _townDomiTiming.Remove(Settlement.CurrentSettlement.StringId);
                    // Low relation (under 40) with no gang-occupied alley in town sends the player
                    // into a conversation with the gang leader, with key 92 set to 100. Otherwise
                    // a confirmation is shown, and accepting it sets key 92 to 1.
                    if (_gangLeader.GetRelationWithPlayer() < 40f && Settlement.CurrentSettlement.Alleys.Count(x => x.State == Alley.AreaState.OccupiedByGangster) == 0)
                    {
                        _crimeValue.Remove(92);
                        _crimeValue.Add(92, 100);
                        CampaignMapConversation.OpenConversation(
                        new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false),
                        new ConversationCharacterData(_gangLeader.CharacterObject, null, false, false, false, true, false, false));

                    }
                    else
                    {
                        InformationManager.ShowInquiry(new InquiryData(
                       new TextObject("{=FoGaTr02}The challenge").ToString(),
                       new TextObject("{=FoGaTr03}Gang leader {GANGRELA} knows you well enough now and has accepted the duel. The fight will start before dawn.").SetTextVariable("GANGRELA", _gangLeader.Name.ToString()).ToString(), true, true,
                       new TextObject("{=FoCom01}Okay").ToString(),
                       new TextObject("{=FoCom25}Not now").ToString(),
                       delegate
                       {
                           _crimeValue.Remove(92);
                           _crimeValue.Add(92, 1);
                           // The gang leader is stored under "trialGl" before StartTimerAction5
                           // runs.
                           _stringHeroDico.Remove("trialGl");
                           _stringHeroDico.Add("trialGl", _gangLeader);
                           this.StartTimerAction5();

                       },
                       delegate
                       {
                           // Declining only returns to the main menu; no trial state is changed.
                           GameMenu.SwitchToMenu("town_fourberie");

                       },
                       ""), true, false);
                    }
                });



            // Waiting lasts _duration hours. On completion it moves to "town_domiattack".
            campaignGameSystemStarter.AddWaitGameMenu(
                "town_domi_wait",
                "{=FoGaTr04}You are preparing for the duel.",

                 delegate (MenuCallbackArgs args)
                 {
                     args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(this._duration, 0f);
                     args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                 },


                  delegate (MenuCallbackArgs args)
                  {
                      // The condition sets progress back to zero whenever it is evaluated and
                      // marks the option as a wait.
                      args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                      args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                      return true;

                  },

                delegate (MenuCallbackArgs args)
                {
                    GameMenu.SwitchToMenu("town_domiattack");
                },

                  delegate (MenuCallbackArgs args, CampaignTime dt)
                  {
                      // Progress is the elapsed hours divided by the duration. For example, 2 of 8
                      // hours gives 0.25.
                      args.MenuContext.GameMenu.SetProgressOfWaitingInMenu((this._startTime.ElapsedHoursUntilNow / this._duration));
                  },
                GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption
                 );

            campaignGameSystemStarter.AddGameMenuOption(
                "town_domi_wait",
                "fb_town_wait_leave",
                "{=FoCom20}Stop everything",
                delegate (MenuCallbackArgs args)
                {
                    // Aborting clears no trial state; it only shows a message and returns to the
                    // main menu.
                    args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                    return true;
                },
                delegate (MenuCallbackArgs args)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to abort your attempt, avoiding any consequences.").ToString()));
                    GameMenu.SwitchToMenu("town_fourberie");
                });


            campaignGameSystemStarter.AddGameMenu(
                "town_domiattack",
                "{=FoGaTr06}Now is the time to prove yourself.",
                delegate (MenuCallbackArgs args)
                {
                    // The attack menu uses the town's wait background when a settlement is
                    // current.
                    Settlement currentSettlement = Settlement.CurrentSettlement;
                    if (currentSettlement != null)
                    {
                        args.MenuContext.SetBackgroundMeshName(currentSettlement.SettlementComponent.WaitMeshName);
                    }


                }, GameOverlays.MenuOverlayType.SettlementWithBoth
                );


            campaignGameSystemStarter.AddGameMenuOption(
                "town_domiattack",
                "town_fb_back",
                "{=FoCom34}Fight!",
                this.AttackCondition,
                delegate (MenuCallbackArgs args)
                {


                    // If the town is under siege, key 92 and "trialGl" are cleared and the fight
                    // is replaced by "town_isunder_endfight".
                    if (Settlement.CurrentSettlement.IsUnderSiege)
                    {

                        _crimeValue.Remove(92);
                        _stringHeroDico.Remove("trialGl");
                        GameMenu.SwitchToMenu("town_isunder_endfight");

                    }
                    else
                    {
                        // The static flag is set before the pit fight starts, marking this fight
                        // as a gang trial.
                        FourbFightClubController._isGangTrial = true;
                        FourbFightClubBehavior.PitTrainingStart(2);
                    }


                }
                );


            campaignGameSystemStarter.AddGameMenuOption(
                "town_domiattack",
                "town_fb_end",
                "{=FoCom12}Stop and leave",
                BackCondition,
                delegate (MenuCallbackArgs args)
                {
                    // Leaving clears the same trial state as the siege case, then leaves the town
                    // and finishes the encounter.
                    _crimeValue.Remove(92);
                    _stringHeroDico.Remove("trialGl");
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish(true);


                }
                );



            // The success menu has no text; its init redirects at once.
            campaignGameSystemStarter.AddGameMenu(
                "town_domisuccess",
                "",
                this.domi_success_init, GameOverlays.MenuOverlayType.SettlementWithBoth
                );
        }

        /// <summary>
        /// Resolves a won trial. It reads key 92 to choose the offer, applies the chosen reward,
        /// and removes the ambush party.
        /// </summary>
        private void domi_success_init(MenuCallbackArgs args)
        {

            // Switching first puts the player back in "town_backstreet" before the inquiry opens.
            GameMenu.SwitchToMenu("town_backstreet");
            Settlement town = Settlement.CurrentSettlement;

            // True only when the trial began from the low-relation conversation path, which stored
            // 100.
            bool Domineering = _crimeValue.TryGetValue(92, out int result) && result == 100;


            string message = new TextObject("{=FoGaTr08}{GANGRELA} is impressed and proposed that you become partners. You can accept... Or flaunt your authority and establish your own gang in this town!").SetTextVariable("GANGRELA", _gangLeader.Name.ToString()).ToString();
            if (Domineering)
            {
                message = new TextObject("{=Fov12xx40}You proved your skills by defeating {GANGRELA}, the strongest gang leader in this town...").SetTextVariable("GANGRELA", _gangLeader.Name.ToString()).ToString();

            }

            // On that path the affirmative button is hidden, so only the takeover answer can be
            // chosen.
            InformationManager.ShowInquiry(new InquiryData(
                      new TextObject("{=FoGaTr07}The opportunity").ToString(),
                      message, !Domineering, true,
                      new TextObject("{=FoGaTr09}Relation is important").ToString(),
                      new TextObject("{=FoCom69}The streets are mine!").ToString(),
                      delegate
                      {
                          // Partnership normally gives 3000 Roguery XP and +5 relation. If this
                          // town is already a partnership, it gives 200 XP and +1 instead.
                          float XP = 3000f;
                          Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, 5);
                          Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, 5);
                          int relations = 5;
                          if(_partnershipList.Any() && _partnershipList.Contains(town.StringId))
                          {
                            relations = 1;
                            XP = 200f;
                          }
                          Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, XP);
                          ChangeRelationAction.ApplyPlayerRelation(_gangLeader, relations, true, true);
                          // The town leaves the territory list and ends up exactly once in the
                          // partnership list.
                          _territoryList.Remove(town.StringId);
                          _partnershipList.Remove(town.StringId);
                          _partnershipList.Add(town.StringId);
                          // Key 92 is set to 1 here, the same value the accepted-challenge path
                          // stores.
                          _crimeValue.Remove(92);
                          _crimeValue.Add(92, 1);
                          _stringHeroDico.Remove("trialGl");
                          _townDomiTiming.Remove(Settlement.CurrentSettlement.StringId);
                          _townDomiTiming.Add(Settlement.CurrentSettlement.StringId, CampaignTime.Now);
                          CampaignMapConversation.OpenConversation(
                           new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false),
                           new ConversationCharacterData(_gangLeader.CharacterObject, null, false, false, false, true, false, false));
                      },
                      delegate
                      {
                          // Takeover gives 5000 Roguery XP and costs 20 Honor and 20 Mercy XP. The
                          // town moves from the partnership list into the territory list.
                          Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 5000f);
                          Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -20);
                          Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -20);
                          _partnershipList.Remove(town.StringId);
                          _territoryList.Remove(town.StringId);
                          _territoryList.Add(town.StringId);
                          _crimeValue.Remove(92);
                          _stringHeroDico.Remove("trialGl");


                          // Workshop capacity is checked once, before the loop, against the player
                          // clan tier's maximum.
                          bool flag7 = Campaign.Current.Models.WorkshopModel.GetMaxWorkshopCountForClanTier(Clan.PlayerClan.Tier) <= Hero.MainHero.OwnedWorkshops.Count;
                          if (_gangLeader.OwnedWorkshops.Any())
                          {
                              // Iterates a snapshot so that ownership changes made inside the loop
                              // do not alter the sequence being enumerated.
                              foreach (Workshop workshop in _gangLeader.OwnedWorkshops.ToList())
                              {
                                  if (flag7)
                                  {
                                      InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Mzs39I2G}You have reached the maximum amount of workshops you can have.").ToString(), Colors.Red));
                                  
                                      // At capacity, the workshop goes to the notable the workshop
                                      // model picks. If the model returns none, the gang leader
                                      // keeps it.
                                      Hero notableOwnerForWorkshop = Campaign.Current.Models.WorkshopModel.GetNotableOwnerForWorkshop(workshop);
                                      if (notableOwnerForWorkshop != null)
                                      {
                                          ChangeOwnerOfWorkshopAction.ApplyByDeath(workshop, notableOwnerForWorkshop);
                                      }
                                  }
                                  else
                                  {
                                      // Below capacity, each workshop passes to the player and a
                                      // green message names it.
                                      ChangeOwnerOfWorkshopAction.ApplyByDeath(workshop, Hero.MainHero);
                                      InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm104}You took {WK} from {GL}.").SetTextVariable("WK", workshop.Name).SetTextVariable("GL", _gangLeader.Name).ToString(), Colors.Green));
                                  }
                              }
                          }
                        
                          this.MovInChk();

                      },
                      "", 0f, null, null, null), true,false);

            // Runs as soon as the inquiry is shown, before any answer. It removes the ambush party
            // created by TroopRosterManageCarambush if one is set.
            if (_FourbParty is not null)
            {
                _FourbParty.RemoveParty();
            }
        }


    }
}
