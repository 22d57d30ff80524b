/*
 * Registers the rebellion plot on the town_fourberie menu and resolves both the plot and the riot
 * fight that may follow it. The plot option prices the scheme from town prosperity, takes the gold
 * once the player confirms and hands off to StartTimerAction. The town_plot_wait menu tracks
 * progress from _startTime against _duration; when the wait completes, it rolls against roguery
 * and routes to town_plotsuccess or town_plotfailed. After a success the player may join a riot:
 * PlotRiotFight builds both rosters, arms _BanditryMissionStarted and opens an alley fight, and
 * riot_after_fight_init then restores health and gear before RiotPlayerEncounterResult applies the
 * reward or captivity.
 */
using System;
using Helpers;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.TournamentGames;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        
        /// <summary>
        /// Only registers menus and options; the game logic runs later inside their callbacks.
        /// </summary>
        private void MenuPlotF(CampaignGameStarter campaignGameSystemStarter)
        {

            campaignGameSystemStarter.AddGameMenuOption("town_fourberie", "town_visitplot", "{=FoPlot01}Incite a rebellion", ActionPlot, delegate
            {
                
                // Cost scales with prosperity: 4.5 denars per point when the owner's faction is at
                // war with the player's faction and 8.5 otherwise, so prosperity 4000 costs 18000
                // at war and 34000 in peace.
                float cost = Settlement.CurrentSettlement.Town.Prosperity * 4.5f;
                if (!(Settlement.CurrentSettlement.OwnerClan.MapFaction.IsAtWarWith((IFaction)Hero.MainHero.Clan.MapFaction)))
                {
                    cost = Settlement.CurrentSettlement.Town.Prosperity * 8.5f;
                }
                // With too little gold the player only sees a notice and the callback returns
                // before asking, so nothing is spent.
                if (Hero.MainHero.Gold < cost)
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=QOWyEJrm}You don't have enough denars.").ToString(), new TextObject("{=FoPlot16}You need {COST}{GOLD_ICON} to support your scheme.").SetTextVariable("COST", (int)cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                    return;
                }
                // The displayed stay is prosperity / 400 / 24, rounded to one decimal; prosperity
                // 4800 shows 0.5 day(s). The value only feeds the prompt text.
                double value = (float)Settlement.CurrentSettlement.Town.Prosperity / 400f / 24f;
                double stringday = System.Math.Round(value, 1);
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot01}Incite a rebellion").ToString(), new TextObject("{=FoPlot15}Do you want to spend {COST}{GOLD_ICON} to incite a rebellion? You will stay in town for {PROSPERO} day(s).").SetTextVariable("COST", (int)cost).SetTextVariable("PROSPERO", stringday.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom25}Not now").ToString(), delegate ()
                {
                    // Gold goes to a null recipient before the timer starts, which is why aborting
                    // the wait later refunds nothing.
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, (int)cost, false);
                    StartTimerAction();
                }, delegate ()
                {
                }, "", 0f, null, null, null), true, false);

            }, false, -1, false, null);

            campaignGameSystemStarter.AddWaitGameMenu("town_plot_wait", "{=FoCom35}You've hired some agents to help you with your plot. Things seem to be going well so far...", delegate (MenuCallbackArgs args)
            {
                
                // Each time the menu opens it targets a wait of _duration and starts the bar at
                // zero.
                args.MenuContext.GameMenu.SetTargetedWaitingTimeAndInitialProgress(_duration, 0f);
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);

            }, delegate (MenuCallbackArgs args)
            {
                // OnCondition
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(0f);
                // The Wait leave type marks this as the waiting action, and returning true keeps
                // it always available.
                args.optionLeaveType = GameMenuOption.LeaveType.Wait;
                return true;

            }, delegate (MenuCallbackArgs args)
            {
                //OnConsequence
                Settlement settlement = Settlement.CurrentSettlement;

                // The roll runs from 1 to 100 inclusive because RandomInt's upper bound is
                // exclusive.
                float randField = (float)MBRandom.RandomInt(1, 101);


                // result 

                float rogCurrent = (float)Hero.MainHero.GetSkillValue(DefaultSkills.Roguery);
                // Roguery adds skill/15 to the roll.
                float bonusRoges = rogCurrent / 15;

                // Honor and mercy lose 10 trait XP before the outcome is known, so success and
                // failure both pay this cost.
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, -10);
                Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Mercy, -10);



                // Success needs roll + roguery/15 >= 25. With roguery 0, rolls 25..100 succeed
                // (76%); with roguery 150 the bonus of 10 lets rolls 15..100 succeed (86%); from
                // roguery 360 every roll succeeds.
                if ((int)randField + bonusRoges >= 25f)
                {
                    // success -------------------------------------------------------

                    if (!(Campaign.Current.IsMainHeroDisguised || settlement.OwnerClan.IsRebelClan || settlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        // Crime is added only when the player is not disguised, the owner clan is
                        // not a rebel clan and the player does not lead its faction. The rating
                        // rises by 6 in the player's own faction and by 2 in any other.
                        if (settlement.MapFaction == Clan.PlayerClan.MapFaction)
                        {
                            ChangeCrimeRatingAction.Apply(settlement.MapFaction, 6f, true);
                        }
                        else
                        {
                            ChangeCrimeRatingAction.Apply(settlement.MapFaction, 2f, true);
                        }
                    }



                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 1000f);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Tactics, 500f);
                    // Loyalty falls by 35 and security by 50, and below the militia grows by 60.
                    settlement.Town.Loyalty -= 35;
                    settlement.Town.Security -= 50;

                    var garrisonMilitia = settlement.Militia;
                    settlement.Militia = garrisonMilitia + 60;

                    if (settlement.Town.GarrisonParty != null)
                    {
                        // A garrison above 65 men loses 60 random non-hero troops. A smaller one
                        // loses all but one man, but only if that means killing at least two: 40
                        // men lose 39, while a garrison of 2 is left untouched.
                        if (settlement.Town.GarrisonParty.MemberRoster.TotalManCount > 65)
                        {
                            settlement.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(60);
                        }
                        else
                        {
                            int death = settlement.Town.GarrisonParty.MemberRoster.TotalManCount - 1;
                            if (death > 1)
                            {
                                settlement.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(death);
                            }
                        }
                    }

                    bool underMercenaryService = Hero.MainHero.Clan.IsUnderMercenaryService;
                    bool atwar = settlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);

                    // A mercenary clan gets 25 influence only when the town's faction is at war
                    // with the player's.
                    if (underMercenaryService && atwar)
                    {
                        Hero.MainHero.Clan.Influence += 25f;
                    }

                    // retour 

                    ContractComplete(settlement.OwnerClan, 1);

                    GameMenu.SwitchToMenu("town_plotsuccess");
                }
                else
                {

                    // failed -------------------------------------------------------------

                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);

                    // On failure the owner clan leader's relation drops by 20. For a kingdom clan
                    // that is not rebel and not led by the player, a grudge of 20 and 40 crime are
                    // added as well; unlike on success, disguise does not prevent this crime.
                    ChangeRelationAction.ApplyPlayerRelation(settlement.OwnerClan.Leader, -20, true, true);
                    if (settlement.OwnerClan != null && settlement.OwnerClan.Kingdom != null)
                        if (!(settlement.OwnerClan.IsRebelClan || settlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                        {
                            var clanToChange = settlement.OwnerClan;
                            ClanGrudgeChange(clanToChange.StringId, 20, clanToChange.EncyclopediaLinkWithName.ToString());
                            ChangeCrimeRatingAction.Apply(settlement.MapFaction, 40, true);
                        }


                    GameMenu.SwitchToMenu("town_plotfailed");
                }

            }, delegate (MenuCallbackArgs args, CampaignTime dt)
            {
                // Progress is the hours elapsed since _startTime divided by _duration, so 6 of 12
                // hours shows half.
                args.MenuContext.GameMenu.SetProgressOfWaitingInMenu(_startTime.ElapsedHoursUntilNow / _duration);

            }, GameMenu.MenuAndOptionType.WaitMenuShowOnlyProgressOption, GameOverlays.MenuOverlayType.None, 0, GameMenu.MenuFlags.None, null);

            // Aborting returns to town_fourberie with only a message: the gold paid at
            // confirmation stays spent, and none of the outcome effects run.
            campaignGameSystemStarter.AddGameMenuOption("town_plot_wait", "fb_town_wait_leave", "{=FoPlot05}Stop everything (You will not be refunded)", delegate (MenuCallbackArgs args)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Leave;
                return true;

            }, delegate (MenuCallbackArgs args)
            {
                // This message is the only effect; no trait, crime or relation change is applied
                // on abort.
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSca03}You decided to abort your attempt, avoiding any consequences.").ToString()));
                GameMenu.SwitchToMenu("town_fourberie");

            }, false, -1, false, null);

            //plot sucess menu

            campaignGameSystemStarter.AddGameMenu("town_plotsuccess", "{=FoPlot06}Your plot was a success. The town inhabitants have become agressive and are showing their discontent against it's current owner. Some of them have begun to join the militia.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            // Leaving after a success offers a choice: joining the riot starts PlotRiotFight, and
            // refusing goes straight to town_TimeToLeave.
            campaignGameSystemStarter.AddGameMenuOption("town_plotsuccess", "town_fb_back", "{=FoCom36}Time to go...", BackCondition, delegate
            {
                // riot or not
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot07}Riot in town").ToString(), new TextObject("{=FoPlot08}On your way to the gate, you come across a small mob of angry citizens. In the distance, you can spot well-armed guards assembling to quell the uprising.").ToString(), true, true, new TextObject("{=FoPlot09}Join the riot").ToString(), new TextObject("{=FoPlot10}Get out of here").ToString(), delegate ()
                {
                    // riot yes
                    PlotRiotFight();

                }, delegate ()
                {
                    // riot no
                    GameMenu.SwitchToMenu("town_TimeToLeave");
                    
                }, "", 0f, null, null, null), true, false);



            }, false, -1, false, null);


            //plot fail menu

            campaignGameSystemStarter.AddGameMenu("town_plotfailed", "{=FoCom38}Your attempt was discovered and failed. You decide to leave the town before getting in serious trouble...", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("town_plotfailed", "town_fb_back", "{=FoCom39}A close one...", BackCondition, delegate
            {
                // After a failure the encounter ends directly and the player leaves the
                // settlement.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);

            }, false, -1, false, null);

            // getting out menu

            campaignGameSystemStarter.AddGameMenu("town_TimeToLeave", "{=FoCom40}Now it's really time to leave this place.", delegate (MenuCallbackArgs args)
            {
            }, GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

            campaignGameSystemStarter.AddGameMenuOption("town_TimeToLeave", "town_fb_back", "{=FoCom09}Leave", BackCondition, delegate
            {
                
                // This is the common exit after a success, whether or not the riot was fought.
                PlayerEncounter.LeaveSettlement();
                PlayerEncounter.Finish(true);

            }, false, -1, false, null);

            // riot part 

            campaignGameSystemStarter.AddGameMenu("town_riotfight_init", "", new OnInitDelegate(riot_after_fight_init), GameOverlays.MenuOverlayType.SettlementWithBoth, GameMenu.MenuFlags.None, null);

        }














        /// <summary>
        /// Init callback of town_riotfight_init, which PlotRiotFight activates before opening the
        /// fight. It acts only while _BanditryMissionStarted is set and clears the flag first, so
        /// reopening the menu does not apply the riot result twice.
        /// </summary>
        private void riot_after_fight_init(MenuCallbackArgs args)
        {
            if ((FourberieBehavior._BanditryMissionStarted))
            {
                FourberieBehavior._BanditryMissionStarted = false;


                // health
                var survivors = _playerEncounterRoster.TotalHealthyCount;


                int HP;
                // Health tracked during the mission for the player's character, if present,
                // becomes the hero's hit points; the dictionary is then cleared for the next
                // fight.
                if (FourbMissionController._agentHealthCounter.TryGetValue(Hero.MainHero.CharacterObject, out HP))
                {
                    Hero.MainHero.HitPoints = HP;
                }
                FourbMissionController._agentHealthCounter.Clear();


                // Reverses the SwitchGears(true) applied to the hero in PlotRiotFight.
                SwitchGears(false, Hero.MainHero);
                // The guard and townsfolk templates get back the gear they had before the riot.
                foreach (var gear in _riotTemplateGear)
                {
                    gear.Key.FillFrom(gear.Value);
                }
                _riotTemplateGear.Clear();


                // survivors was read from the player roster before these resets, and it alone
                // decides the outcome.
                RiotPlayerEncounterResult(survivors);


            }
           
        }

        /// <summary>
        /// Applies the riot outcome from the number of healthy survivors on the player's side.
        /// Honor and valor gain 10, and a mercenary clan at war with the town gains 100 influence,
        /// whatever the result.
        /// </summary>
        private void RiotPlayerEncounterResult(int survivors)
        {
            

            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Honor, 10);
            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
            


            bool underMercenaryService = Hero.MainHero.Clan.IsUnderMercenaryService;
            bool atwar = Settlement.CurrentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction);

            if (underMercenaryService && atwar)
            {
                Hero.MainHero.Clan.Influence += 100f;
            }

            // Victory needs at least one healthy survivor on the player's side and no healthy
            // guard left; anything else, including a wiped player roster, falls through to
            // captivity.
            if (survivors > 0 && _AiEncounterRoster.TotalHealthyCount == 0)
            {

                XpFornoMercyNoHonorinParty(0, MobileParty.MainParty.MemberRoster);

                Settlement settlement = Settlement.CurrentSettlement;

                // With two or more healthy survivors, loyalty drops to zero, security falls by 50
                // and militia grows by 30. The garrison loses up to 30 men by the same rule as the
                // plot: above 35 men it loses 30, and 20 men lose 19.
                if (survivors - 1 > 0)
                {
                    settlement.Town.Loyalty = 0;
                    settlement.Town.Security -= 50;

                    var garrisonMilitia = settlement.Militia;
                    settlement.Militia = garrisonMilitia + 30;

                    if (settlement.Town.GarrisonParty != null)
                    {
                        if (settlement.Town.GarrisonParty.MemberRoster.TotalManCount > 35)
                        {
                            settlement.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(30);
                        }
                        else
                        {
                            int death = settlement.Town.GarrisonParty.MemberRoster.TotalManCount - 1;
                            if (death > 1)
                            {
                                settlement.Town.GarrisonParty.MemberRoster.KillNumberOfNonHeroTroopsRandomly(death);
                            }
                        }
                    }

                    // The townsfolk pay 217 denars per healthy survivor, so 5 survivors give 1085;
                    // the gold comes from a null giver.
                    int rewardRiton = survivors * 217;

                    // crime

                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot11}A tough fight").ToString(), new TextObject("{=FoPlot12}The few townsfolk that were left thanked you for your help and rewarded you. Word about this fight will no doubt spread among the populace...").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);

                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, rewardRiton, false);

                    // 5 crime, with the same exemptions as the plot's success.
                    if (!(Campaign.Current.IsMainHeroDisguised || settlement.OwnerClan.IsRebelClan || settlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        ChangeCrimeRatingAction.Apply(settlement.MapFaction, 5f, true);
                    }

                }
                else
                {
                    // A single survivor gets only the bloodbath notice and the same 5 crime: no
                    // gold and no town effects.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoPlot13}Bloodbath").ToString(), new TextObject("{=FoPlot14}You survived but couldn't avoid the carnage.").ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, "", 0f, null, null, null), false, false);

                    if (!(Campaign.Current.IsMainHeroDisguised || settlement.OwnerClan.IsRebelClan || settlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        ChangeCrimeRatingAction.Apply(settlement.MapFaction, 5f, true);
                    }
                }


                GameMenu.SwitchToMenu("town_TimeToLeave");
            }
            else
            {

                // captivity

                Settlement settlement = Settlement.CurrentSettlement;

                // Captivity: when the owner clan and its faction exist and the clan is neither
                // rebel nor led by the player, a grudge of 30 and the further penalties below are
                // applied before the switch to the prisoner menu.
                if (settlement.OwnerClan != null && settlement.OwnerClan.MapFaction != null)
                {
                    if (!(settlement.OwnerClan.IsRebelClan || settlement.OwnerClan.MapFaction.Leader == Hero.MainHero))
                    {
                        var clanToChange = settlement.OwnerClan;


                        ClanGrudgeChange(clanToChange.StringId, 30, clanToChange.EncyclopediaLinkWithName.ToString());
                        ActionFAilConseUnderService(clanToChange, 50f);
                        SchemeFailConseRela(clanToChange.Leader, 0, false);
                    }
                }


                GameMenu.SwitchToMenu("menu_captivity_castle_taken_prisoner");

            }






        }





        /// <summary>
        /// Starts the riot fight. The flag is cleared before ActivateGameMenu so that the menu's
        /// init, if it runs now, finds no finished fight; it is set again only once both rosters
        /// exist.
        /// </summary>
        private void PlotRiotFight()
        {
            // start battle
            FourberieBehavior._BanditryMissionStarted = false;
            GameMenu.ActivateGameMenu("town_riotfight_init");
            int wallLevel = Settlement.CurrentSettlement.Town.GetWallLevel();
            // The scene is the town center at the current wall level, matching the "center"
            // location passed to the mission.
            string scene = Settlement.CurrentSettlement.LocationComplex.GetScene("center", wallLevel);
            Location location = LocationComplex.Current.GetLocationWithId("center");
            // Both rosters are kept in fields so riot_after_fight_init and
            // RiotPlayerEncounterResult can count the healthy survivors on each side afterwards.
            _playerEncounterRoster = CreateRosterRiotPlayer();
            SwitchGears(true, Hero.MainHero);
            // The player's character joins the riot roster after SwitchGears(true) has been
            // applied to the hero.
            _playerEncounterRoster.AddToCounts(CharacterObject.PlayerCharacter, 1, true, 0, 0, true, -1);
            _AiEncounterRoster = CreateRosterRiotGuards();
            FourberieBehavior._isBanditryMission = true;
            FourberieBehavior._BanditryMissionStarted = true;

            // town_riotfight_init was activated above, so its init is the menu that processes the
            // fight's result once the mission ends.
            CampaignMission.OpenAlleyFightMission(scene, wallLevel, location, _playerEncounterRoster, _AiEncounterRoster);
            // end battle

        }
    }
}
