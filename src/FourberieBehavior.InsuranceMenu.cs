/*
 * Runs three of the mod's crime activities: a village extortion battle against a temporary militia
 * party, an insurance-scam menu option that spawns a caravan and a looter party, and the
 * availability check for robbing a castle. For extortion, TroopRosterManageExto builds the enemy
 * through CreateExtoParty, cuts the main party down to the troops the player picked, and opens a
 * battle mission. ExtoPlayerEncounterResult later restores the party through TroopCopyBack,
 * removes the temporary party and picks a success or fail menu. The steps share class fields such
 * as _crimeValue (keys 93 and 91), _FourbParty, _playerTroopsF, _stringHeroDico and
 * _townInsuScamTiming.
 */
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.Source.Missions;
using SandBox.Source.Missions.Handlers;
using SandBox.View.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CampaignBehaviors;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.CampaignSystem.TroopSuppliers;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia.Items;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia.NotablePages;
using TaleWorlds.CampaignSystem.ViewModelCollection.Input;
using TaleWorlds.Core;
using TaleWorlds.Core.ViewModelCollection.Generic;
using TaleWorlds.Core.ViewModelCollection.ImageIdentifiers;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.GauntletUI;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.GauntletUI.PrefabSystem;
using TaleWorlds.Library;
using TaleWorlds.Library.EventSystem;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.MountAndBlade.View;
using TaleWorlds.MountAndBlade.View.Agents;
using TaleWorlds.MountAndBlade.View.MissionViews;
using TaleWorlds.MountAndBlade.View.MissionViews.Order;
using TaleWorlds.MountAndBlade.View.MissionViews.Singleplayer;
using TaleWorlds.MountAndBlade.View.Screens;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        //<< Encounter and menu Buttons >> 
        #region >> แ ENCOUNTER AND MENU BUTTONS แ <<

        private void ExtoPlayerEncounterResult(bool hasPlayerwonf)
        {
            // call base encounter method to clean up and end encounter
            PlayerEncounter.Finish(false);

            // Once the battle encounter is finished, a settlement encounter is started again with
            // the current settlement, so the menu switch at the end runs inside that settlement.
            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, Settlement.CurrentSettlement);

            // after battle crimes and actions
            int exto_troops_value;
            // Entry 93 is only updated if it already exists. It grows by the regulars still in the
            // main party at this point, before they are stripped below. For example, 5 stored plus
            // 12 surviving regulars gives 17.
            if (FourberieBehavior._crimeValue.TryGetValue(93, out exto_troops_value))
            {
                FourberieBehavior._crimeValue[93] = exto_troops_value + PartyBase.MainParty.MemberRoster.TotalRegulars;
            }


            // hud and things
            MobileParty.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsHero);
            // The battle roster's non-heroes are removed first, so the troops TroopCopyBack adds
            // are not mixed with the fight's survivors. Heroes stay.
            TroopCopyBack();

            // The stored troop list is cleared only after it has been copied back.
            _playerTroopsF.Clear();

            // delete temp party
            if(_FourbParty != null)
            { _FourbParty.RemoveParty(); }
            

            // menu switching
            if (hasPlayerwonf)
            {
                GameMenu.SwitchToMenu("village_extosuccess");
            }
            else
            {
                // Only a loss grants the 250 Roguery XP. The win branch gives none here.
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 250f);
                GameMenu.SwitchToMenu("village_exto_fail");
            }
        }


        /// <summary>
        /// Builds a hidden militia party inside the current settlement with its AI disabled. It
        /// holds 10 + militia/20 elite militia plus one notary per living notable. For example,
        /// militia 85 and 3 living notables give 14 militia and 3 notaries.
        /// </summary>
        private MobileParty CreateExtoParty()
        {
            // Vars
            Settlement originSettlement = Settlement.CurrentSettlement;

            // Party init
            MobileParty extovillageParty = MobileParty.CreateParty("village_encounter_exto_party", null, null);

            // Init party
            extovillageParty.InitializeMobilePartyAroundPosition(new TroopRoster(extovillageParty.Party), new TroopRoster(extovillageParty.Party), originSettlement.GatePosition, 1f);
            // The name is taken from the _extovillage field, not from originSettlement.
            extovillageParty.SetCustomName(new TextObject($"{_extovillage.Name}'s militia"));
            extovillageParty.SetCustomHomeSettlement(originSettlement);
            // This is integer division after truncating the militia value, so militia 59 adds 2,
            // giving 12.
            int villageroster_size = 10 + ((int)originSettlement.Village.Militia / 20);

            // Living notables count
            int nlevel = 0;
            // The loop counts the living notables and marks each of them as met as a side effect.
            // Null or dead entries are skipped.
            foreach (Hero notable in originSettlement.Notables)
            {
                if (notable != null && notable.IsAlive)
                {
                    nlevel++;
                    if (!notable.HasMet)
                    {
                        notable.SetHasMet();
                    }
                }
            }


            // Add counters
            try
            {
                // If either call throws, the catch adds villageroster_size troops of a random
                // level-26 mercenary instead. Militia added before the throw remain in the roster.
                extovillageParty.MemberRoster.AddToCounts(originSettlement.Culture.MeleeEliteMilitiaTroop, villageroster_size, false, 0, 0, true, -1);
                extovillageParty.MemberRoster.AddToCounts(originSettlement.Culture.RuralNotableNotary, nlevel, false, 0, 0, true, -1);
            }
            catch
            {
                extovillageParty.MemberRoster.AddToCounts(CharacterObject.All.GetRandomElementWithPredicate((CharacterObject t) => t.Occupation == Occupation.Mercenary && t.Level == 26), villageroster_size, false, 0, 0, true, -1);
            }


            // Party activation
            extovillageParty.SetPartyUsedByQuest(true);
            // With its AI disabled and the party inside the settlement, the party stays put until
            // the battle. Hiding it and giving it the settlement owner's clan makes the fight
            // count against that clan.
            extovillageParty.Ai.DisableAi();
            EnterSettlementAction.ApplyForParty(extovillageParty, originSettlement);
            extovillageParty.IsVisible = false;
            extovillageParty.ActualClan = originSettlement.OwnerClan;

            // Return party
            return extovillageParty;

        }

        /// <summary>
        /// Order matters here. The selected companions are first taken out of the main roster, then
        /// TroopCutCopy runs, then everyone except the player is removed. After that, all selected
        /// non-player troops, including those companions, are added back as the battle roster.
        /// </summary>
        private void TroopRosterManageExto(TroopRoster selectTroops)
        {
            // // Start encounter
            _FourbParty = CreateExtoParty();
            
            // // the party must sit in the current settlement
            if (_FourbParty.CurrentSettlement == null)
            {
                // The party is assigned to the current settlement if EnterSettlementAction left it
                // without one.
                _FourbParty.CurrentSettlement = Settlement.CurrentSettlement;
            }
            
            // // For perks and equipement copy
            PerkRoleCopyPaste(MobileParty.MainParty, true);

            // Remove the selected companion heroes
            foreach (TroopRosterElement troop in selectTroops.GetTroopRoster())
            {
                // Only companion heroes are removed here; regular troops and the player are left
                // for TroopCutCopy and the RemoveIf below.
                if (!troop.Character.IsPlayerCharacter && troop.Character.IsHero)
                {
                    PartyBase.MainParty.MemberRoster.AddToCounts(troop.Character, -troop.Number);
                }
            }

            TroopCutCopy();

            PartyBase.MainParty.MemberRoster.RemoveIf(t => !t.Character.IsPlayerCharacter);

            // Copy only player-chosen troops (with xp)
            foreach (TroopRosterElement troop in selectTroops.GetTroopRoster())
            {
                if (!troop.Character.IsPlayerCharacter)
                {
                    // Each selected stack is re-added with its full count, so the battle roster
                    // equals the player's selection plus the player.
                    MobileParty.MainParty.MemberRoster.AddToCounts(troop.Character, troop.Number, false, 0, 0, true, -1);
                }
            }
            
            
            // Equiment and Perk update
            _playerEncounterRosterXP = MobileParty.MainParty.MemberRoster.CloneRosterData();           
            
            
            // Start encounter
            PlayerEncounter.RestartPlayerEncounter(_FourbParty.Party, PartyBase.MainParty, false);
            // The flag is reset to false and set to true again just before the mission opens, so
            // it only reads true once the menu state is active.
            PlayerEncounter.StartBattle();
            _BanditryMissionStarted = false;

            // Menu State start
            GameMenu.ActivateGameMenu("village_exto_init");

            // Mission start
            _isBanditryMission = true;
            _BanditryMissionStarted = true;
            // The battle takes place in the village_center scene of the current settlement's
            // location complex.
            CampaignMission.OpenBattleMission(Settlement.CurrentSettlement.LocationComplex.GetScene("village_center", 1), false);
        }
        
        //===================================================================================================================================
        // close up
        //===================================================================================================================================

        // Insu scam
        private void MenuInsuF(CampaignGameStarter campaignGameSystemStarter)
        {
            // Insu scam
            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitinsu", "{=FoInsu01}Insurance Scam", ActionInsu_cond, delegate(MenuCallbackArgs args)
            {
                // Remove comes before Add so that Add does not throw on a key left over from an
                // earlier run.
                _stringHeroDico.Remove("insuScamMerchant");
                _stringHeroDico.Add("insuScamMerchant", RandomMerchantInSettlement());
                Hero merchtarg = _stringHeroDico["insuScamMerchant"];
                Settlement currentSet = Settlement.CurrentSettlement;
                // The destination is the nearest town other than the one the player is in.
                Settlement settofrom = SettlementHelper.FindNearestTown((Settlement x) => x != currentSet);

                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoInsu01}Insurance scam").ToString(),
                    new TextObject("{=FoInsu05}{GANGLEAD} invested in a caravan of {MERCH}, but it's not making any profit! Thankfully, they signed an insurance contract with a juicy indemnity... But in order to claim the insurance, the caravan will have to disappear...").SetTextVariable("GANGLEAD", _gangLeader.Name).SetTextVariable("MERCH", merchtarg.ToString()).ToString(),
                    true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate ()
                    {
                        // Accepting costs 5 Honor and 5 Mercy trait XP before either branch runs.
                        Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -5);
                        Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -5);

                        // This value is capped at 100 and later sizes both spawned parties. For
                        // example, 140 healthy troops give 100, which yields 25 caravan guards and
                        // 60 looters.
                        int partycount = Math.Min(MobileParty.MainParty.MemberRoster.TotalHealthyCount, 100);
                        // The branch depends on war with the town's faction. At war, the player
                        // just destroys the caravan (crime 91 = 1). At peace, a looter party is
                        // also sent in for a staged ambush (crime 91 = 2). Both branches spawn the
                        // same pair of parties.
                        if (Hero.MainHero.MapFaction.IsAtWarWith(currentSet.MapFaction))
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom67}War opportunity").ToString(), new TextObject("{=FoInsu06}You are at war with this town's faction... Just go and destroy the caravan, easy money! Make sure to do it a little bit away from the town though.").ToString(),
                                true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null), false, false);

                            CreatInsuParties(partycount, merchtarg, settofrom);

                            _crimeValue.Remove(91);
                            _crimeValue.Add(91, 1);
                        }
                        else
                        {
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoInsu07}Fake ambush").ToString(), new TextObject("{=FoInsu08}{GANGLEAD} requested you escort the caravan. A bandit party has also been hired to raid it. Once the hit is done, destroy the bandit party to cover up the plot.").SetTextVariable("GANGLEAD", _gangLeader.Name).ToString(),
                                true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null), false, false);

                            CreatInsuParties(partycount, merchtarg, settofrom);

                            // hud displays
                            MBInformationManager.AddQuickInformation(new TextObject("{=Fov123x215}We are heading to {VAL}, stay out of sight behind us and be ready!").SetTextVariable("VAL", settofrom.Name), 0, null, "");

                            _crimeValue.Remove(91);
                            _crimeValue.Add(91, 2);
                        }
                        // System ticking
                        _townInsuScamTiming.Remove(currentSet.StringId);
                        _townInsuScamTiming.Add(currentSet.StringId, CampaignTime.Now);
                        // messages update
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx37}Caravan is moving to {SET}.").SetTextVariable("SET", settofrom.Name).ToString(), Colors.Green));

                        // tracker
                        Campaign.Current.VisualTrackerManager.RegisterObject(settofrom);

                        // encounter leave
                        PlayerEncounter.LeaveSettlement();
                        // The player leaves the settlement before the encounter is finished, so
                        // the map is shown with the caravan already heading out.
                        PlayerEncounter.Finish(true);
                    }, delegate ()
                    {
                        // Declining discards the chosen merchant and returns to the crime menu.
                        _stringHeroDico.Remove("insuScamMerchant");
                        GameMenu.SwitchToMenu("town_fourberie");
                    }), true, false);

            }, false, -1, false);
            
        }
        
        /// <summary>
        /// Spawns the scam caravan and its attackers. The caravan belongs to the merchant and
        /// travels from the current settlement to settofrom, guarded by one caravan master plus
        /// partycount/4 basic troops. The looters appear at the destination gate with partycount/2
        /// + 10 troops and are ordered to engage the caravan. Both parties are ignored by other
        /// parties for two days and cannot make their own decisions.
        /// </summary>
        private void CreatInsuParties(int partycount, Hero merchtarg, Settlement settofrom)
        {
            // caravan goods
            ItemRoster itemRoster = new ItemRoster();
            itemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("fish"), 10);
            itemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("grain"), 10);
            itemRoster.AddToCounts(MBObjectManager.Instance.GetObject<ItemObject>("butter"), 10);
            itemRoster.AddToCounts(DefaultItems.HardWood, 5);

            
            _insucaraF = CaravanPartyComponent.CreateCaravanParty(merchtarg, Settlement.CurrentSettlement, false, null, itemRoster, 0);
            
            // The roster created by CreateCaravanParty is cleared so that only the troops added
            // next remain.
            _insucaraF.MemberRoster.Clear();
            _insucaraF.MemberRoster.AddToCounts(merchtarg.Culture.CaravanMaster, 1, false, 0, 0, true, -1);
            _insucaraF.MemberRoster.AddToCounts(merchtarg.Culture.BasicTroop, (partycount / 4), false, 0, 0, true, -1);

            _insucaraF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(2f));
            SetPartyAiAction.GetActionForVisitingSettlement(_insucaraF, settofrom);
            _insucaraF.Ai.SetDoNotMakeNewDecisions(true);
            _insucaraF.SetPartyUsedByQuest(true);

            // Matching the caravan to half the player's speed lets the player keep pace while
            // escorting it.
            MobilePartyHelper.TryMatchPartySpeedWithItemWeight(_insucaraF, MobileParty.MainParty.Speed * 0.5f);

            // ownerClan stays null if no bandit clan has the culture "looters".
            Clan ownerClan = Clan.BanditFactions.FirstOrDefault((Clan t) => t.Culture.StringId == "looters");
            _insubandF = BanditPartyComponent.CreateLooterParty(ownerClan.StringId + "_1", ownerClan, SettlementHelper.FindNearestVillage(null, null), false);

            Vec2 vec = settofrom.GatePosition;

            // A template is looked up by id, with the looter clan's default template used if it is
            // not found.
            PartyTemplateObject partyTemplateObject = Campaign.Current.ObjectManager.GetObject<PartyTemplateObject>("kingdom_hero_party_caravan_ambushers") ?? ownerClan.DefaultPartyTemplate;

            // The looters start close to the destination's gate, so they wait near the end of the
            // caravan's route.
            _insubandF.InitializeMobilePartyAroundPosition(partyTemplateObject, vec, 0.2f, 0.1f);

            _insubandF.SetCustomName(ownerClan.Name);

            _insubandF.MemberRoster.Clear();
            // Each pass adds one troop. For example, partycount 40 gives 30 picks.
            for (int i = 0; i < (partycount / 2) + 10; i++)
            {
                List<ValueTuple<PartyTemplateStack, float>> list = new List<ValueTuple<PartyTemplateStack, float>>();
                foreach (PartyTemplateStack item in partyTemplateObject.Stacks)
                {
                    // Each stack is weighted by 64 minus its level, so low-level stacks come up
                    // more often. For example, level 10 gives 54 against 44 for level 20.
                    list.Add(new ValueTuple<PartyTemplateStack, float>(item, (float)(64 - item.Character.Level)));
                }
                PartyTemplateStack element = MBRandom.ChooseWeighted(list);
                _insubandF.MemberRoster.AddToCounts(element.Character, 1, false, 0, 0, true, -1);
            }

            _insubandF.IgnoreByOtherPartiesTill(CampaignTime.DaysFromNow(2f));
            // The looters are pointed at the caravan, and the no-decision flag below keeps them on
            // that target.
            SetPartyAiAction.GetActionForEngagingParty(_insubandF, _insucaraF);
            _insubandF.Ai.SetDoNotMakeNewDecisions(true);
            _insubandF.SetPartyUsedByQuest(true);
            
        }


        // Rob Castle //

        private bool RobActivated(MenuCallbackArgs args)
        {
            // The leave type is set before the settlement check, so it applies even when the
            // method returns false.
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            if (Settlement.CurrentSettlement == _robcastle)
            {
                // turning var
                bool isDisableOption = false;
                bool isEnableOption = true;
                // string export
                TextObject disabledText = new TextObject("OK");

                // if in army
                if (Hero.MainHero.PartyBelongedTo != null && Hero.MainHero.PartyBelongedTo.Army != null)
                {
                    // Both flags change together. The wound check comes after the army check, so
                    // its message wins when both apply.
                    isDisableOption = true;
                    isEnableOption = false;
                    disabledText = new TextObject("{=FoCom65}Not available while in an army.");
                }

                // if wounded
                if (Hero.MainHero.IsWounded)
                {
                    isDisableOption = true;
                    isEnableOption = false;
                    disabledText = new TextObject("{=FoCom66}You are wounded.");
                }
                // return
                return MenuHelper.SetOptionProperties(args, isEnableOption, isDisableOption, disabledText);
            }
            // The option is only offered when the current settlement is _robcastle.
            return false;
        }    
        
        
        //<< Sub-Methods >> 
        #region >> แ SUB-METHODS แ <<

        #endregion
        #endregion
    }
}
