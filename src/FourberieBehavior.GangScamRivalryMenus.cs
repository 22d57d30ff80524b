/*
 * Registers campaign game menus and menu options for the "town_fourberie" menu and the village
 * menu, covering entry to the criminal base, moving in, promoting a companion, pilgrim and guard
 * disguises, a timed scam and a rivalry conversation. Each Menu method adds its entries to the
 * CampaignGameStarter passed in, and the delegates run later when the player picks an option. The
 * scam path runs from an option to the "town_scam_wait" wait menu, whose consequence rolls the
 * outcome and then switches to the "town_scamsuccess" or "town_scamfailed" menu. The delegates
 * share partial-class state: _crimeValue, _townScamTiming and _startTime are written here, and
 * _gangLeader, _territoryList and _partnershipList decide rewards and prices.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Input;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Adds the gang-related options to "town_fourberie"; the visibility of each option comes
        /// from its condition method, and the number before the final arguments sets its order in
        /// the menu.
        /// </summary>
        private void MenuGangF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitcrimemenu", "{=FoCrimEnt53}Main base", SafeHouse_cond,
                delegate (MenuCallbackArgs args)
                {
                    // Without a criminal base there is nothing to show, so the option does
                    // nothing.
                    if (FourberieBehavior._crimebase == null)
                    {
                        return;
                    }
                    // The current view-model layer is removed before CriminalEntVM opens a new
                    // one, so two layers are never stacked.
                    DeleteVMLayer();
                    // When PaymasterCond fails, the "paymaster" key is dropped so that
                    // _stringHeroDico has no paymaster entry by the time CriminalEntVM runs.
                    if (!PaymasterCond())
                    {
                       _stringHeroDico.Remove("paymaster");
                    }
                    CriminalEntVM();
                }, false, 1, false, null);
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitcrimemenu", "{=FoCom61}Move in!", MoveInTown_cond,
                delegate (MenuCallbackArgs args)
                {
                    MovInChk();
                }, false, 1, false, null);
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitcrimemenu", "{=Fov12xx33}Promote a companion", SetCompaToGang_cond,
                delegate (MenuCallbackArgs args)
                {
                    CompaToGangLeader(Settlement.CurrentSettlement);
                }, false, 3, false, null);
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_disgasss", "{=Fov129x042}Disguise yourself as a pilgrim", SettleDisgPilgr_cond,
                delegate (MenuCallbackArgs args)
                {
                    // The pilgrim disguise sets the campaign's disguise flag, which the scam
                    // consequence later reads to skip crime rating.
                    Campaign.Current.IsMainHeroDisguised = true;
                    // The key is removed before Add so that Add also works when key 110 already
                    // holds a value.
                    _crimeValue.Remove(110);
                    _crimeValue.Add(110, 1);
                    GameMenu.ActivateGameMenu("town_backstreet");
                    // After the backstreet menu is activated, the tavern location mission opens
                    // straight away, so the player enters the town in disguise.
                    Location leavingLoc = LocationComplex.Current.GetLocationWithId("tavern");
                    PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(leavingLoc, null, null, null);
                }, false, 2, false, null);
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_disgass", "{=FoDiagm96}Disguise yourself as a guard", SettleDisg_cond,
                 delegate (MenuCallbackArgs args)
                 {
                     Settlement settlement = Settlement.CurrentSettlement;
                     // Credit adds a tenth of prosperity to the price; for example, prosperity
                     // 5000 gives a credit of 500.
                     int credit = (int)settlement.Town.Prosperity / 10;
                     int disgprice = 0;

                     // Only the gang leader with the highest relation is asked, and the offer
                     // needs that leader to be the player's friend.
                     Hero thisgangleader = GangLeaderHighestrel(settlement);
                     if (thisgangleader != null && thisgangleader.IsFriend(Hero.MainHero))
                     {
                         // The friend price is 10000 plus credit, minus 175 per relation point
                         // capped at 7000. With credit 500 and relation 20 it is 10000 + 500 -
                         // 3500 = 7000; from relation 40 upward the discount stays at 7000, giving
                         // 3500.
                         disgprice = 10000 + credit - Math.Min((int)thisgangleader.GetRelationWithPlayer() * 175, 7000);
                         TextObject FWHO = new TextObject("{=FoDiagm97}Your friend {GLD}").SetTextVariable("GLD", thisgangleader.Name);
                         MBTextManager.SetTextVariable("FWHO", FWHO, false);
                         // A partnership town where relation is at least 40 overrides the friend
                         // price with a flat 1000 plus credit, for example 1500 at credit 500, and
                         // the greeting text changes to "partner".
                         if (FourberieBehavior._partnershipList.Contains(settlement.StringId) && thisgangleader.GetRelationWithPlayer() >= 40f)
                         {
                             disgprice = 1000 + credit;
                             FWHO = new TextObject("{=FoDiagm98}Your partner {GLD}").SetTextVariable("GLD", thisgangleader.Name);
                             MBTextManager.SetTextVariable("FWHO", FWHO, false);
                         }
                         // The description captures disgprice at this point, so a price set later
                         // is not shown in this text.
                         string desc = new TextObject("{=FoDiagm99}{FWHO} can provide you with authentic equipment from the town's guards...{newline}You can borrow it for {PRICE}{GOLD_ICON}.").SetTextVariable("PRICE", disgprice).ToString();
                         // In a town listed as the player's territory, the equipment costs nothing
                         // and the description is replaced, whatever the friend or partner price
                         // was.
                         if (FourberieBehavior._territoryList.Contains(settlement.StringId))
                         {
                             disgprice = 0;
                             desc = new TextObject("{=FoDiagm100}Some of your lads visited the town's guard barracks recently and took a full set of equipment, do you want to use it?").ToString();
                         }
                         InformationManager.ShowInquiry(new InquiryData
                             (new TextObject("{=FoScan04}Like a guard").ToString(),
                             desc, true, true, new TextObject("{=FoCom29}Let's do it!").ToString(), new TextObject("{=FoMa17}Forget it").ToString(),
                             delegate ()
                             {
                                 // This runs only when the player confirms. A price of 0 always
                                 // passes the gold check.
                                 if (Hero.MainHero.Gold >= disgprice)
                                 {
                                     // A null recipient means the gold leaves the player without
                                     // going to any hero.
                                     GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, disgprice, false);
                                     GameMenu.ActivateGameMenu("town_backstreet");
                                     // If the pilgrim disguise is on, it is switched off and key
                                     // 1140 is set to 0. The flag is then false, so the next block
                                     // also runs, and key 1140 ends at 1 with the disguise flag
                                     // off in both cases.
                                     if (Campaign.Current.IsMainHeroDisguised == true)
                                     {
                                         _crimeValue.Remove(1140);
                                         _crimeValue.Add(1140, 0);
                                         Campaign.Current.IsMainHeroDisguised = false;
                                     }
                                     if (Campaign.Current.IsMainHeroDisguised == false)
                                     {
                                         _crimeValue.Remove(1140);
                                         _crimeValue.Add(1140, 1);
                                     }
                                     // A clone of the current civilian equipment is kept in
                                     // _equipbckup before the guard outfit overwrites it.
                                     _equipbckup = Hero.MainHero.CivilianEquipment.Clone(false);
                                     // The equipment comes from a character whose StringId is
                                     // "guard_" followed by the settlement culture's id, so the
                                     // outfit matches the town's culture.
                                     Hero.MainHero.CivilianEquipment.FillFrom(CharacterObject.All.GetRandomElementWithPredicate((CharacterObject x) => x.StringId == ("guard_" + Settlement.CurrentSettlement.Culture.StringId)).FirstCivilianEquipment, true);
                                     // Weapon slots 0 to 3 are copied back from the backup, so the
                                     // player keeps their own weapons under the guard clothing.
                                     Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, _equipbckup.GetEquipmentFromSlot(EquipmentIndex.Weapon0));
                                     Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon1, _equipbckup.GetEquipmentFromSlot(EquipmentIndex.Weapon1));
                                     Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon2, _equipbckup.GetEquipmentFromSlot(EquipmentIndex.Weapon2));
                                     Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon3, _equipbckup.GetEquipmentFromSlot(EquipmentIndex.Weapon3));
                                     // As with the pilgrim disguise, the tavern mission opens
                                     // right after the backstreet menu is set.
                                     Location leavingLoc = LocationComplex.Current.GetLocationWithId("tavern");
                                     PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(leavingLoc, null, null, null);
                                     return;
                                 }
                                 // With too little gold, no gold is taken and no equipment is
                                 // changed; only this message is shown.
                                 InformationManager.ShowInquiry(new InquiryData
                                     (new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "",
                                     null, null, "", 0f, null, null, null), false, false);
                             },
                             delegate ()
                             {
                             }, "", 0f, null, null, null), true);
                     }
                     else
                     {
                         // This branch is reached when no gang leader exists in the town or the
                         // highest-relation leader is not a friend.
                         InformationManager.ShowInquiry(new InquiryData
                             (new TextObject("{=FoGaTr09}Relation is important").ToString(),
                             new TextObject("{=Fov12xx34}Make some friends among the gang leaders so they can help you... Or go take down a guard in town and loot their uniform (Left Alt + Right Click while standing over their body).").ToString(), true, false,
                             new TextObject("{=FoCom01}Okay").ToString(), "",
                             delegate ()
                             {

                             }, null, "", 0f, null, null, null), true);
                     }
                 }, false, 1, false, null);
        }
        /// <summary>
        /// Adds the scam option to both the town and village menus, plus the wait, success and
        /// failure menus that the scam flows through.
        /// </summary>
        private void MenuScamF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitscam", "{=FoSca01}Scam", ActionScam_cond,
                delegate (MenuCallbackArgs args)
                {
                    // Clearing the settlement's timing entry at the start means a stored time
                    // exists again only after the wait consequence finishes.
                    _townScamTiming.Remove(Settlement.CurrentSettlement.StringId);
                    // _startTime is the reference point for the progress bar in the tick delegate.
                    _startTime = CampaignTime.Now;
                    GameMenu.SwitchToMenu("town_scam_wait");
                }, false, 2, false, null);
            // The village entry repeats the town option with the same condition and flow, so both
            // menus lead into the same wait menu.
            campaignGameSystemStarter.AddGameMenuOption("village", "town_visitscam", "{=FoSca01}Scam", ActionScam_cond,
                delegate (MenuCallbackArgs args)
                {
                    _townScamTiming.Remove(Settlement.CurrentSettlement.StringId);
                    _startTime = CampaignTime.Now;
                    GameMenu.SwitchToMenu("town_scam_wait");
                }, false, 1, false, null);
            campaignGameSystemStarter.AddWaitGameMenu("town_scam_wait", "{=FoSca02}You are scamming some locals.",
                delegate (MenuCallbackArgs args)
                {
                    // The wait is set to a target of 3 with zero initial progress; the tick
                    // delegate below drives the actual progress.
                    args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(3f, 0f);
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                },
                (MenuCallbackArgs args) =>
                {
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                    args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                    return true;
                },
                delegate (MenuCallbackArgs args)
                {
                    // The honor penalty applies whatever the outcome, because it comes before the
                    // roll. Aborting through "Stop and Leave" skips it, since this consequence
                    // never runs.
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -1);
                    Settlement sett = Settlement.CurrentSettlement;
                    int gain = 0;
                    _townScamTiming.Remove(sett.StringId);
                    // The finish time is stored per settlement id and replaces the entry that was
                    // cleared when the scam started.
                    _townScamTiming.Add(sett.StringId, CampaignTime.Now);
                    int roguery = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                    int charm = Hero.MainHero.GetSkillValue(DefaultSkills.Charm);
                    if (sett.IsTown)
                    {
                        // Town gain is 13 + prosperity/100 + roguery/5 + charm/5. For example,
                        // prosperity 3000, roguery 100 and charm 50 give 13 + 30 + 20 + 10 = 73.
                        gain = 13 + (int)(sett.Town.Prosperity / 100) + roguery / 5 + charm / 5;
                    }
                    if (sett.IsVillage)
                    {
                        // Village gain uses hearth and weaker skill divisors: hearth 400, roguery
                        // 100 and charm 50 give 7 + 4 + 5 + 2 = 18. A settlement that is neither a
                        // town nor a village keeps a gain of 0.
                        gain = 7 + (int)(sett.Village.Hearth / 100) + roguery / 20 + charm / 20;
                    }
                    // The roll is 0 to 99, so with no skill bonus success needs at least 45, a 55
                    // percent chance.
                    int random = MBRandom.RandomInt(0, 100);
                    // The bonuses are capped at 25 for roguery (reached at 125) and 15 for charm
                    // (reached at 75). With both at maximum, any roll of 5 or more succeeds, a 95
                    // percent chance.
                    int roguerybonus = Math.Min(roguery / 5, 25);
                    int charmbonus = Math.Min(charm / 5, 15);
                    if (random + roguerybonus + charmbonus >= 45)
                    {
                        if (sett.IsTown)
                        {
                            if (_gangLeader != null)
                            {
                                // When the player holds territory elsewhere but not in this town,
                                // _gangLeader gains 1 relation on a coin flip, because
                                // RandomInt(0, 2) returns 0 or 1.
                                if (_territoryList.Count > 0 && !_territoryList.Contains(Settlement.CurrentSettlement.StringId))
                                {
                                    if (MBRandom.RandomInt(0, 2) == 0)
                                    {
                                        ChangeRelationAction.ApplyPlayerRelation(_gangLeader, 1, true, true);
                                    }
                                }
                            }
                            // Each successful town scam lowers security by 1.
                            Settlement.CurrentSettlement.Town.Security -= 1f;
                        }
                        if (sett.IsVillage)
                        {
                            // A successful village scam also adds one unit of grain to the party,
                            // on top of the gold.
                            MobileParty.MainParty.ItemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), 1);
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm15}You got some food{FOOD}.", null).SetTextVariable("FOOD", "<img src=\"General\\Icons\\Food\" extend=\"8\">").ToString()));
                        }
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, gain, false);
                        // Success grants 75 XP each to roguery and charm, compared with 15 each on
                        // failure.
                        Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 75f);
                        Hero.MainHero.AddSkillXp(DefaultSkills.Charm, 75f);
                        GameMenu.SwitchToMenu("town_scamsuccess");
                        return;
                    }

                    // This condition is true when the player is not disguised, so a disguise
                    // prevents any crime rating from a failed scam.
                    if (!Campaign.Current.IsMainHeroDisguised == true)
                    {
                        // Crime is skipped in rebel-held settlements and when the player leads the
                        // owner's faction.
                        if (!sett.OwnerClan.IsRebelClan && !(sett.OwnerClan.MapFaction.Leader == Hero.MainHero))
                        {
                            // Failing inside the player's own faction costs 3 crime rating, and in
                            // other factions it costs 1.
                            if (sett.MapFaction == Clan.PlayerClan.MapFaction)
                            {
                                ChangeCrimeRatingAction.Apply(sett.MapFaction, 3f);
                            }
                            else
                            {
                                ChangeCrimeRatingAction.Apply(sett.MapFaction, 1f);
                            }
                        }
                    }
                    if (sett.IsVillage)
                    {
                        // On a village failure, a random notable loses 1 relation with the player;
                        // the null and IsAlive checks cover a missing or dead notable.
                        Hero victim = sett.Notables.GetRandomElement();
                        if (victim != null)
                        {
                            if (victim.IsAlive)
                            {
                                ChangeRelationAction.ApplyPlayerRelation(victim, -1, true, true);
                            }
                        }
                    }
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 15f);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Charm, 15f);
                    GameMenu.SwitchToMenu("town_scamfailed");
                },
                delegate (MenuCallbackArgs args, CampaignTime dt)
                {
                    // Progress equals elapsed hours divided by 3, so the bar fills after three
                    // in-game hours and the consequence above then runs.
                    args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / 3f);
                }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);

            // The abort option leaves before the consequence, so no gold, XP, trait change or
            // crime is applied; the settlement's timing entry stays cleared from the start.
            campaignGameSystemStarter.AddGameMenuOption("town_scam_wait", "fb_town_wait_leave", "{=FoCom12}Stop and Leave",
                delegate (MenuCallbackArgs args)
                {
                    args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                    return true;
                },
                delegate (MenuCallbackArgs args)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to abort your attempt, avoiding any consequences.").ToString()));
                    // The return target depends on the settlement type; if the settlement is
                    // neither a town nor a village, the menu does not switch.
                    if (Settlement.CurrentSettlement.IsTown)
                    {
                        GameMenu.SwitchToMenu("town_fourberie");
                    }
                    if (Settlement.CurrentSettlement.IsVillage)
                    {
                        GameMenu.SwitchToMenu("village");
                    }
                }, false, -1, false, null);


            campaignGameSystemStarter.AddGameMenu("town_scamsuccess", "{=FoSca06}Your scam was a success, you got some denars (or food) and improved your roguery and charm skills.",
                 delegate (MenuCallbackArgs args)
                 {
                     Settlement currentSettlement = Settlement.CurrentSettlement;
                     // The background mesh is set only when a current settlement exists, because
                     // its component provides the mesh name.
                     bool flag = currentSettlement != null;
                     if (flag)
                     {
                         string waitMeshName = currentSettlement.SettlementComponent.WaitMeshName;
                         args.MenuContext.SetBackgroundMeshName(waitMeshName);
                     }

                 }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            // Returns to the menu the scam started from, using the same town or village test as
            // the abort option.
            campaignGameSystemStarter.AddGameMenuOption("town_scamsuccess", "town_fb_back", "{=FoCom13}Go back", BackCondition,
                delegate (MenuCallbackArgs args)
                {
                    if (Settlement.CurrentSettlement.IsTown)
                    {
                        GameMenu.SwitchToMenu("town_fourberie");
                    }
                    if (Settlement.CurrentSettlement.IsVillage)
                    {
                        GameMenu.SwitchToMenu("village");
                    }
                }, true, -1, false, null);

            campaignGameSystemStarter.AddGameMenu("town_scamfailed", "{=FoSca07}Your attempt was a complete failure... Time to try somewhere else...",
                delegate (MenuCallbackArgs args)
                {
                    
                }, GameOverlays.MenuOverlayType.SettlementWithBoth);
            // The failure menu's only option returns the player in the same way as the success
            // menu's option.
            campaignGameSystemStarter.AddGameMenuOption("town_scamfailed", "town_fb_back", "{=FoCom24}Damn it!", BackCondition,
                delegate (MenuCallbackArgs args)
                {
                    if (Settlement.CurrentSettlement.IsTown)
                    {
                        GameMenu.SwitchToMenu("town_fourberie");
                    }
                    if (Settlement.CurrentSettlement.IsVillage)
                    {
                        GameMenu.SwitchToMenu("village");
                    }
                }, false, -1, false, null);
        }
        /// <summary>
        /// Adds a single option that starts a map conversation between the player character and the
        /// gang leader in _gangLeader, with ActionRivalry_con deciding when it is shown.
        /// </summary>
        private void MenuRivarlyF(CampaignGameStarter campaignGameStarter)
        {
            campaignGameStarter.AddGameMenuOption("town_fourberie", "town_visitrivarly", "{=Fov123x66}Relentless pressure", ActionRivalry_con,
                delegate (MenuCallbackArgs args)
                {
                    CampaignMapConversation.OpenConversation(new ConversationCharacterData(CharacterObject.PlayerCharacter, null, false, false, false, false, false, false),
                        new ConversationCharacterData(_gangLeader.CharacterObject, null, false, false, false, true, false, false));
                }, false, -1, false, null);
        }
    }
}
