#define V100
#define V101
#define V102
#define V103
#define V104
#define V105
#define V106
#define V107
#define V108
#define V109
#define V110
#define V111
#define V112
#define V113
#define V114
#define V115

using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Buildings;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Library;
using Helpers;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Extensions;
using SandBox.CampaignBehaviors;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        // Sabotage part
        private void MenuSabotageF(CampaignGameStarter campaignGameSystemStarter)
        {
            campaignGameSystemStarter.AddGameMenuOption("village", "village_visitcamp", "{=FoSabo08}Go to your camp", ActionSabotage_cond, delegate { GameMenu.SwitchToMenu("sabotage_fourberie"); }, false, 1);
            campaignGameSystemStarter.AddGameMenu("sabotage_fourberie", "{=Fov123x68}From here you can scheme sabotage plots. What do you plan to do?", delegate (MenuCallbackArgs args)
            {
                Settlement currentSettlement = Settlement.CurrentSettlement;
                if (currentSettlement != null)
                {
                    args.MenuContext.SetBackgroundMeshName(currentSettlement.SettlementComponent.WaitMeshName);
                }
            }, GameOverlays.MenuOverlayType.SettlementWithParties, GameMenu.MenuFlags.None, null);

            // Foodstock sabotage
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "castle_foodsabotage", "{=FoSabo01}Foodstock sabotage", SabotageFoodstock_cond, delegate
            {
                int type = 1;
                int cost = 0;
                Settlement targ = Settlement.CurrentSettlement;
                float duration = SabotageCostTime(type, ref cost, ref targ);
                CharacterObject saboteurChara = MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1");
                if (_agentsParty == null || (_agentsParty != null && (_agentsParty.MemberRoster.GetTroopCount(saboteurChara) < cost)))
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoAgeOp23}No agents").ToString(), new TextObject("{=FoAgeOp07}You need {COST} saboteurs for this scheme.").SetTextVariable("COST", cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo01}Foodstock sabotage").ToString(), new TextObject("{=FoAgeOp08}Do you want to send {COST} saboteurs for this scheme (you have {SAB})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) to complete.").SetTextVariable("COST", cost).SetTextVariable("SAB", _agentsParty.MemberRoster.GetTroopCount(saboteurChara)).SetTextVariable("SABTARG", targ.ToString()).SetTextVariable("PROSPERO", duration.ToString("0.0")).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                    {
                        _agentsParty.MemberRoster.RemoveTroop(saboteurChara, cost, default(UniqueTroopDescriptor), 0);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x69}You lost {VAL} saboteur(s).").SetTextVariable("VAL", cost).ToString(), Colors.Gray));
                        if (_agentsParty != null)
                        {
                            if (_agentsParty.MemberRoster.TotalManCount == 0)
                            {
                                DestroyPartyAction.Apply(null, _agentsParty);
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x70}Your saboteur party was lost.").SetTextVariable("VAL", cost).ToString(), Colors.Red));
                                _agentsParty = null;
                            }
                        }
                        this._reportval = type;
                        StartTimerActionSabotage(duration);
                    }, delegate {  }, "", 0f, null, null, null), true, false);
                }
            }, false, -1);

            // Sap the wall
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "castle_sapwall", "{=FoSabo04}Sap the wall", SabotageSap_cond, delegate
            {
                int type = 2;
                int cost = 0;
                Settlement targ = Settlement.CurrentSettlement;
                float duration = SabotageCostTime(type, ref cost, ref targ);
                CharacterObject saboteurChara = MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1");
                if (_agentsParty == null || (_agentsParty != null && (_agentsParty.MemberRoster.GetTroopCount(saboteurChara) < cost)))
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoAgeOp23}No agents").ToString(), new TextObject("{=FoAgeOp07}You need {COST} saboteurs for this scheme.").SetTextVariable("COST", cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo04}Sap the wall").ToString(), new TextObject("{=FoAgeOp08}Do you want to send {COST} saboteurs for this scheme (you have {SAB})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) to complete.").SetTextVariable("COST", cost).SetTextVariable("SAB", _agentsParty.MemberRoster.GetTroopCount(saboteurChara)).SetTextVariable("SABTARG", targ.ToString()).SetTextVariable("PROSPERO", duration.ToString("0.0")).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                    {
                        _agentsParty.MemberRoster.RemoveTroop(saboteurChara, cost, default(UniqueTroopDescriptor), 0);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x69}You lost {VAL} saboteur(s).").SetTextVariable("VAL", cost).ToString(), Colors.Gray));
                        if (_agentsParty != null)
                        {
                            if (_agentsParty.MemberRoster.TotalManCount == 0)
                            {
                                DestroyPartyAction.Apply(null, _agentsParty);
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x70}Your saboteur party was lost.").SetTextVariable("VAL", cost).ToString(), Colors.Red));
                                _agentsParty = null;
                            }
                        }
                        this._reportval = type;
                        StartTimerActionSabotage(duration);
                    }, delegate {  }, "", 0f, null, null, null), true, false);
                }
            }, false, -1);

            // Poison the water
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "castle_poiswater", "{=FoSabo05}Poison the water", SabotagePoison_cond, delegate
            {
                int type = 3;
                int cost = 0;
                Settlement targ = Settlement.CurrentSettlement;
                float duration = SabotageCostTime(type, ref cost, ref targ);
                CharacterObject saboteurChara = MBObjectManager.Instance.GetObject<CharacterObject>("fb_saboteur_tier_1");
                if (_agentsParty == null || (_agentsParty != null && (_agentsParty.MemberRoster.GetTroopCount(saboteurChara) < cost)))
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoAgeOp23}No agents").ToString(), new TextObject("{=FoAgeOp07}You need {COST} saboteurs for this scheme.").SetTextVariable("COST", cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                }
                else
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo05}Poison the water").ToString(), new TextObject("{=FoAgeOp08}Do you want to send {COST} saboteurs for this scheme (you have {SAB})? Your target is {SABTARG} and it will take {PROSPERO} hour(s) to complete.").SetTextVariable("COST", cost).SetTextVariable("SAB", _agentsParty.MemberRoster.GetTroopCount(saboteurChara)).SetTextVariable("SABTARG", targ.ToString()).SetTextVariable("PROSPERO", duration.ToString("0.0")).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate
                    {
                        _agentsParty.MemberRoster.RemoveTroop(saboteurChara, cost, default(UniqueTroopDescriptor), 0);
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x69}You lost {VAL} saboteur(s).").SetTextVariable("VAL", cost).ToString(), Colors.Gray));
                        if (_agentsParty != null)
                        {
                            if (_agentsParty.MemberRoster.TotalManCount == 0)
                            {
                                DestroyPartyAction.Apply(null, _agentsParty);
                                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x70}Your saboteur party was lost.").SetTextVariable("VAL", cost).ToString(), Colors.Red));
                                _agentsParty = null;
                            }
                        }
                        this._reportval = type;
                        StartTimerActionSabotage(duration);
                    }, delegate {  }, "", 0f, null, null, null), true, false);
                }
            }, false, -1);

            // Raiders!
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "castle_poiswater", "{=FoSabo12}Send raiders", ActionSaboRaid_cond, delegate
            {
                Settlement targetRaid;
                targetRaid = Settlement.CurrentSettlement;
                List<CultureObject> potentialsCultures = new List<CultureObject>();
                int suppval = SendRaidersRef(targetRaid, out int min, out int max, out float newmili);
                foreach (Settlement s in Settlement.All.Where(x => x.IsHideout && x.Hideout.IsSpotted && x.Position2D.Distance(targetRaid.Position2D) < 100f))
                {
                    if (s != null && s.Culture != null && _supportedBandits.TryGetValue(s.Culture.StringId, out int val) && val > suppval)
                        potentialsCultures.Add(s.Culture);
                }

                if (potentialsCultures.Count == 0)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSabo14}Bandits are too weak.").ToString(), new TextObject("{=FoSabo15}Nearby bandit factions are too weak. Find one of their hideouts and support them to raise their strength above {STR}.").SetTextVariable("STR", suppval).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null), false, false);
                    return;
                }

                // Bring the heat
                targetRaid.Militia = newmili;
                List<CultureObject> list = potentialsCultures.Distinct<CultureObject>().ToList<CultureObject>();
                CultureObject cultparty = list.GetRandomElementInefficiently<CultureObject>();
                _startTime = CampaignTime.Now;
                PartyTemplateObject partyTemplateObject = new PartyTemplateObject();
                partyTemplateObject.Stacks = new MBList<PartyTemplateStack>();
                string targ = Settlement.CurrentSettlement.StringId;
                string ctime = Campaign.CurrentTime.ToString();
                Clan clan = Clan.BanditFactions.FirstOrDefault(x => x.Culture == cultparty);
                MobileParty mobileParty = BanditPartyComponent.CreateBanditParty(clan.StringId + "_1", clan, SettlementHelper.FindNearestHideout((Settlement x) => x.Culture == cultparty).Hideout, false);
                CharacterObject characterObject = CharacterObject.All.FirstOrDefault((CharacterObject t) => t.Culture == cultparty && t.Occupation == Occupation.Bandit && t.Tier == 2);
                CharacterObject characterObject2 = CharacterObject.All.FirstOrDefault((CharacterObject t) => t.Culture == cultparty && t.Occupation == Occupation.Bandit && t.Tier == 3);
                CharacterObject characterObject3 = CharacterObject.All.FirstOrDefault((CharacterObject t) => t.Culture == cultparty && t.Occupation == Occupation.Bandit && t.Tier == 4);
                #if V100
                if (characterObject == null)
                {
                    characterObject = CharacterObject.All.FirstOrDefault((CharacterObject t) => (t.Occupation == Occupation.Bandit && t.Tier == 2));
                }
                #endif
                #if V100
                if (characterObject2 == null)
                {
                    characterObject2 = CharacterObject.All.FirstOrDefault((CharacterObject t) => (t.Occupation == Occupation.Bandit && t.Tier == 3));
                }
                #endif
                #if V100
                if (characterObject3 == null)
                {
                    characterObject3 = CharacterObject.All.FirstOrDefault((CharacterObject t) => (t.Occupation == Occupation.Bandit && t.Tier == 4));
                }
                #endif
                partyTemplateObject.Stacks.Add(new PartyTemplateStack(characterObject, min, min + 2));
                partyTemplateObject.Stacks.Add(new PartyTemplateStack(characterObject2, max, max + 2));
                partyTemplateObject.Stacks.Add(new PartyTemplateStack(characterObject3, 1, 1));
                mobileParty.InitializeMobilePartyAroundPosition(partyTemplateObject, targetRaid.Position2D, 5f, 0f, -1);
                FourbBanditBehavior.InitBanditParty(mobileParty, clan, clan.Name);
                mobileParty.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(12f));
                mobileParty.Ai.DisableForHours(48);
                SetPartyAiAction.GetActionForRaidingSettlement(mobileParty, targetRaid);
                FourbBanditBehavior.BanditsDiploLogic(cultparty.StringId, null, -suppval, false, 0, false, false);
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1);

            campaignGameSystemStarter.AddWaitGameMenu("castle_sabotage_wait", "{=FoSabo10}You tasked some of your men with carrying out this scheme, now you get to kick back and watch them work. Things seem to be going well so far.", delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
            }, delegate (MenuCallbackArgs args)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                float num = MBRandom.RandomInt(1, 101);
                float num_skill = Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                float num_skill_two = num_skill / 13f;
                #if V100
                if (num + num_skill_two >= 25f)
                #endif
                {
                    float xpamount = 0f;
                    Hero main = Hero.MainHero;
                    main.AddSkillXp(DefaultSkills.Roguery, 250f);
                    XpFornoMercyNoHonorinParty(250f, MobileParty.MainParty.MemberRoster);
                    float xpamount2 = 250f;
                    main.AddSkillXp(DefaultSkills.Tactics, xpamount2);
                    Hero effectiveEngineer = MobileParty.MainParty.EffectiveEngineer;
                    bool underMerc = Hero.MainHero.Clan.IsUnderMercenaryService;
                    bool atWar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);
                    if (underMerc && atWar)
                    {
                        Hero.MainHero.Clan.Influence += 25f;
                    }
                    Settlement realsett = Settlement.CurrentSettlement;
                    if (realsett.IsVillage)
                    {
                        realsett = Settlement.CurrentSettlement.Village.Bound;
                    }
                    switch (_reportval)
                    {
                        case 1:
                            #if V100
                            Town town0 = realsett.Town;
                            int tempo = (int)town0.FoodStocks;
                            town0.FoodStocks -= tempo;
                            xpamount = xpamount2 * 1f;
                            #endif
                            break;
                        case 2:
                            #if V100
                            int num5 = realsett.SettlementWallSectionHitPointsRatioList.Count((float health) => health > 0f);
                            if (num5 > 0)
                            {
                                float xp = realsett.MaxWallHitPoints;
                                realsett.SetWallSectionHitPointsRatioAtIndex(num5 - 1, -xp);
                                int add = 10;
                                _crimeValue.TryGetValue(600, out int value);
                                _crimeValue[600] = value + add;
                            }
                            #endif
                            xpamount = xpamount2 * 2f;
                            break;
                        case 3:
                            #if V100
                            _tempoproc = CampaignTime.Now;
                            float tempo2 = realsett.Militia;
                            realsett.Militia = tempo2 * 0.7f;
                            if (realsett.Town.GarrisonParty != null)
                            {
                                int amount = realsett.Town.GarrisonParty.MemberRoster.TotalHealthyCount;
                                if (amount > 10)
                                {
                                    try
                                    {
                                        int actualnormal = System.Math.Max(amount / 4, 2);
                                        realsett.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(actualnormal);
                                    }
                                    catch
                                    {

                                    }
                                }
                            }
                            float tempo3 = realsett.Town.Prosperity;
                            realsett.Town.Prosperity = tempo3 * 0.8f;
                            xpamount = xpamount2 * 1f;
                            #endif
                            break;
                    }
                    effectiveEngineer?.AddSkillXp(DefaultSkills.Engineering, xpamount);
                    GameMenu.SwitchToMenu("castle_sabotagesuccess");
                }
                #if V100
                else
                {
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 125f);
                    GameMenu.SwitchToMenu("castle_sabotagefailed");
                }
                #endif
            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu((_startTime.ElapsedHoursUntilNow / _duration));
            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0f, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("castle_sabotage_wait", "fb_castle_wait_leave", "{=FoPlot05}Stop everything (You will not be refunded)", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;
            }, delegate (MenuCallbackArgs args)
            {
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to abort the attempt, avoiding any consequences.", null).ToString()));
                GameMenu.SwitchToMenu("sabotage_fourberie");
            }, false, -1);
            campaignGameSystemStarter.AddGameMenu("castle_sabotagesuccess", "{=FoSabo06}Your sabotage was a success. The settlement is now weakened.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("castle_sabotagesuccess", "castle_fb_back", "{=FoCom13}Go back", BackCondition, delegate { GameMenu.SwitchToMenu("sabotage_fourberie"); }, false, -1);
            campaignGameSystemStarter.AddGameMenu("castle_sabotagefailed", "{=Fov123x249}Attempt failed.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);
            campaignGameSystemStarter.AddGameMenuOption("castle_sabotagefailed", "castle_fb_back", "{=FoCom24}Damn it!", BackCondition, delegate { GameMenu.SwitchToMenu("sabotage_fourberie"); }, false, -1);

            // Go Back
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "sabo_fourberie_back", "{=FoCom13}Go back", BackCondition, delegate
            {
                Settlement sabo_check = Settlement.CurrentSettlement;
                if (sabo_check.IsVillage)
                {
                    GameMenu.SwitchToMenu("village");
                }
                else if (sabo_check.IsCastle)
                {
                    GameMenu.SwitchToMenu("castle_outside");
                }
                else
                {
                    GameMenu.SwitchToMenu("town_outside");
                }
            }, false, -1);
            campaignGameSystemStarter.AddGameMenuOption("sabotage_fourberie", "town_fourberie_back", "{=FoCom09}Leave", BackCondition, delegate
            {
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);
            }, false, -1);
        }

        private bool ActionSabotage_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // The camp is set up against other factions only, never against the player's own.
            if (setCur.MapFaction == Hero.MainHero.MapFaction)
            {
                return false;
            }
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            return true;
        }

        /// <summary>
        /// Saboteurs sent from a village work on the town or castle it is bound to, so targ is
        /// moved there. Returns the hours the sabotage takes and sets the saboteurs it costs, both
        /// growing with the wall level: at level 2, food stocks take 4 saboteurs and 10 hours,
        /// the wall 8 and 20, the water 5 and 12. From a village the walk adds 4 hours.
        /// </summary>
        private static float SabotageCostTime(int type, ref int cost, ref Settlement targ)
        {
            float duration = 0f;
            if (targ.IsVillage)
            {
                targ = targ.Village.Bound;
                duration = 4f;
            }
            int wallLevel = targ.Town.GetWallLevel();
            switch (type)
            {
                case 1:
                    cost = 2 + wallLevel;
                    duration += 6f + 2f * wallLevel;
                    break;
                case 2:
                    cost = 4 + 2 * wallLevel;
                    duration += 12f + 4f * wallLevel;
                    break;
                default:
                    cost = 3 + wallLevel;
                    duration += 8f + 2f * wallLevel;
                    break;
            }
            return duration;
        }

        /// <summary>
        /// Shared part of the three saboteur options: the tooltip gives the saboteurs and hours
        /// of the scheme. Returns the settlement the saboteurs work on.
        /// </summary>
        private static Settlement SabotageTooltip(MenuCallbackArgs args, int type)
        {
            int cost = 0;
            Settlement targ = Settlement.CurrentSettlement;
            float duration = SabotageCostTime(type, ref cost, ref targ);
            args.Tooltip = new TextObject("{=FoSabo16}Needs {COST} saboteur(s) and {HOURS} hour(s) against {SABTARG}.").SetTextVariable("COST", cost).SetTextVariable("HOURS", duration.ToString("0.0")).SetTextVariable("SABTARG", targ.ToString());
            args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
            return targ;
        }

        private static bool SabotageFoodstock_cond(MenuCallbackArgs args)
        {
            Settlement targ = SabotageTooltip(args, 1);
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            if (targ.Town.FoodStocks <= 0f)
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoSabo17}The food stocks of {SABTARG} are already empty.").SetTextVariable("SABTARG", targ.ToString());
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }

        private static bool SabotageSap_cond(MenuCallbackArgs args)
        {
            Settlement targ = SabotageTooltip(args, 2);
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            // The sabotage brings down a standing wall section, so one must be left.
            if (!targ.SettlementWallSectionHitPointsRatioList.Any(health => health > 0f))
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoSabo18}The walls of {SABTARG} are already breached.").SetTextVariable("SABTARG", targ.ToString());
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }

        private bool SabotagePoison_cond(MenuCallbackArgs args)
        {
            SabotageTooltip(args, 3);
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            // _tempoproc holds the last poisoning; the water stays guarded for 7 days after it.
            double tPoison = Math.Round(_tempoproc.ElapsedDaysUntilNow, 1);
            if (tPoison < 7)
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", (7 - tPoison).ToString("0.0"));
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }

        private static bool ActionSaboRaid_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // Raiders only raid villages.
            if (!setCur.IsVillage)
            {
                return false;
            }
            args.optionLeaveType = GameMenuOption.LeaveType.Pillage;
            int suppval = SendRaidersRef(setCur, out _, out _, out _);
            args.Tooltip = new TextObject("{=FoSabo19}A nearby bandit faction with a strength above {STR} can raid this village.").SetTextVariable("STR", suppval);
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            if (setCur.Village.VillageState == Village.VillageStates.Looted || setCur.Village.VillageState == Village.VillageStates.BeingRaided)
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoSabo20}This village has already been raided.");
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }

        /// <summary>
        /// Sizes a raid on targ from its militia: min tier 2 and max tier 3 bandits (one per 5 and
        /// per 10 militia, at least 4 and 2), the militia halved as the raiders draw it out
        /// (newmili), and the strength the bandit faction must have and spends: 500 plus 50 per
        /// raider. For example, 60 militia give 12 and 6 bandits, 30 militia left and 1450.
        /// </summary>
        private static int SendRaidersRef(Settlement targ, out int min, out int max, out float newmili)
        {
            min = Math.Max(4, (int)targ.Militia / 5);
            max = Math.Max(2, (int)targ.Militia / 10);
            newmili = targ.Militia / 2f;
            return 500 + (min + max + 1) * 50;
        }

    }
}
