/*
 * Reacts to campaign, mission and menu events for a crime system by reading and changing shared
 * static state: _stringHeroDico maps role names to heroes, _crimeValue holds integer-keyed flags
 * and indices, _assignedGl maps settlement ids to hero ids, and _partnershipList holds settlement
 * ids. Alley handlers pay the player and shift gang-leader power and relations depending on which
 * role owns the alley. Death, capture and clan-change handlers drop heroes from roles and abort
 * the schemes or contracts tied to them. Mission handlers back up equipment and spawn scene
 * characters on start, and clear per-mission agent lists on end. The menu handler reads flags set
 * elsewhere to pick the next game menu, removing most flags once they are used.
 */
using Helpers;
using SandBox;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Runs three independent checks in order, so one cleared alley can satisfy more than one
        /// of them. Each satisfied check can call SkillLevelingManager.OnAlleyCleared again.
        /// </summary>
        private void OnAlleyClearedByPlayer(Alley alley)
        {
            // An alley with no owner skips every branch, including the mission outcome for
            // needClearAlleyGl.
            if (alley != null && alley.Owner != null)
            {
                // The reward applies only while both power roles are filled, and only when the
                // high-power gang leader owned the alley.
                if (_stringHeroDico.TryGetValue("lowPowerGl", out Hero lowPowerGl) && _stringHeroDico.TryGetValue("highPowerGl", out Hero highPowerGl))
                {
                    if (alley.Owner == highPowerGl)
                    {
                        AftermathGlBash(lowPowerGl, alley.Owner);
                        // The cast applies to Prosperity before the division, so the result is
                        // truncated. For example, prosperity 4123.7 becomes 4123, then 412, for a
                        // payment of 912 gold.
                        int valueIncreasedProp = (int)Settlement.CurrentSettlement.Town.Prosperity / 10;
                        int valueCombined = 500 + valueIncreasedProp;
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, valueCombined, false);
                        SkillLevelingManager.OnAlleyCleared(alley);
                    }
                }

                // _assignedGl maps a settlement id to a hero id. The hero is looked up among
                // living heroes only, so an assigned hero who has died gives null and the bonus is
                // skipped.
                if (_assignedGl.TryGetValue(alley.Settlement.StringId, out string goodfellaString))
                {
                    Hero goodfella = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == goodfellaString);

                    if (goodfella != null && alley.Owner != goodfella)
                    {
                        // Power grows by a fifth of its current value, so 150 becomes 180. A hero
                        // with zero power gains nothing.
                        goodfella.AddPower(goodfella.Power * 0.2f);
                        ChangeRelationAction.ApplyPlayerRelation(goodfella, 3, true, true);
                        SkillLevelingManager.OnAlleyCleared(alley);
                    }
                }

                // This only applies in the town that is home to needClearAlleyGl. The role entry
                // is removed only on the failure branch, so it is still there after a success.
                if (_stringHeroDico.TryGetValue("needClearAlleyGl", out Hero needClearAlleyGl))
                {
                    if (Settlement.CurrentSettlement == needClearAlleyGl.HomeSettlement)
                    {
                        // Clearing an alley held by anyone other than the role hero counts as
                        // success.
                        if (alley.Owner != needClearAlleyGl)
                        {
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx02}{MISSION} completed!").SetTextVariable("MISSION", new TextObject("{=Fov123x66}Relentless pressure").ToString()).ToString(), Colors.Green));
                            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
                            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                            XpFornoMercyNoHonorinParty(500f, MobileParty.MainParty.MemberRoster);
                            // This uses a divisor of 15 instead of the 10 used above. For example,
                            // prosperity 3000 gives 200, for a payment of 700 gold.
                            int valueIncreasedProp = (int)Settlement.CurrentSettlement.Town.Prosperity / 15;
                            int valueCombined = 500 + valueIncreasedProp;
                            GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, valueCombined, false);
                            ChangeRelationAction.ApplyPlayerRelation(needClearAlleyGl, 3, true, true);
                            needClearAlleyGl.AddPower(10f);

                            // The former owner loses 10 power only when it is above 20, so this
                            // step cannot take it to 10 or below. For example, 25 becomes 15,
                            // while 18 is left unchanged.
                            if (alley.Owner.Power > 20f)
                            {
                                alley.Owner.AddPower(-10f);
                            }

                        }
                        else if (alley.Owner == needClearAlleyGl)
                        {
                            // Clearing the role hero's own alley fails the mission. The player
                            // still gains the same valor and roguery XP, but gets no gold and
                            // loses relation.
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov129x039}{MISSION} failed!").SetTextVariable("MISSION", new TextObject("{=Fov123x66}Relentless pressure").ToString()).ToString(), Colors.Red));
                            Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
                            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                            int valueDeducted = (int)Settlement.CurrentSettlement.Town.Prosperity / 15;
                            ChangeRelationAction.ApplyPlayerRelation(needClearAlleyGl, -3, true, true);

                            if (alley.Owner.Power > 20f)
                            {
                                alley.Owner.AddPower(-10f);
                            }

                            // Removing the role ends the mission, so later alley clears in this
                            // town no longer count toward it.
                            _stringHeroDico.Remove("needClearAlleyGl");
                        }

                    }
                }


            }
        }

        /// <summary>
        /// Taking an alley in a partnered town ends that partnership. Gang leaders there whose
        /// relation is above 40 are set to exactly 30, so 75 becomes 30, while leaders at 40 or
        /// below are left unchanged.
        /// </summary>
        private void OnAlleyOccupiedByPlayer(Alley alley, TroopRoster troopRoster)
        {
            if (_partnershipList.Contains(alley.Settlement.StringId))
            {
                foreach (Hero h in alley.Settlement.Notables.Where(x => x.IsGangLeader))
                {
                    if (h != null && h.GetRelationWithPlayer() > 40f)
                    {
                        CharacterRelationManager.SetHeroRelation(h, Hero.MainHero, 30);
                    }
                }

                // The id is removed after the loop, so a second alley taken in the same town does
                // not trigger this again.
                _partnershipList.Remove(alley.Settlement.StringId);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx01}You took an alley and lost your partnership in this town!").ToString(), Colors.Red));
            }

            // Unlike clearing, occupying any alley in the role hero's home town counts as
            // betrayal, whoever owned it.
            if (_stringHeroDico.TryGetValue("needClearAlleyGl", out Hero needClearAlleyGl))
            {
                if (Settlement.CurrentSettlement == needClearAlleyGl.HomeSettlement)
                {
                    Campaign.Current.PlayerTraitDeveloper.AddTraitXp(DefaultTraits.Valor, 10);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 500f);
                    ChangeRelationAction.ApplyPlayerRelation(needClearAlleyGl, -4, true, true);

                    // This uses the same floor as the clearing handler: power drops by 10 only
                    // when it is above 20.
                    if (needClearAlleyGl.Power > 20f)
                    {
                        needClearAlleyGl.AddPower(-10f);
                    }

                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x251}You took the alley... {GNL} didn't appreciate your betrayal...").SetTextVariable("GNL", needClearAlleyGl.EncyclopediaLinkWithName).ToString(), Colors.Red));
                    _stringHeroDico.Remove("needClearAlleyGl");
                }
            }
        }

        /// <summary>
        /// Resets the data, then seeds keys 10000 and 10001 with 1. Dictionary.Add throws
        /// ArgumentException if either key is still present after DataDeleteEx, so these calls must
        /// come after it.
        /// </summary>
        private void DataDelete(CampaignGameStarter campaignGameStarter)
        {
            DataDeleteEx();

            _crimeValue.Add(10000, 1);
            _crimeValue.Add(10001, 1);
        }

        /// <summary>
        /// Registers the sub-menus with the campaign starter.
        /// </summary>
        private void AddSubMenusF(CampaignGameStarter campaignGameStarter)
        {
            SubMenuFourbF(campaignGameStarter);
            SubMenuSabotageF(campaignGameStarter);
        }

        /// <summary>
        /// Registers the top-level menus and then the dialogs, in this order, through the same
        /// starter.
        /// </summary>
        private void AddGameMenusF(CampaignGameStarter campaignGameStarter)
        {
            MenuFourbF(campaignGameStarter);
            MenuGangF(campaignGameStarter);
            MenuScamF(campaignGameStarter);
            MenuRivarlyF(campaignGameStarter);
            MenuTributeF(campaignGameStarter);
            MenuExtortionF(campaignGameStarter);
            MenuRobF(campaignGameStarter);
            MenuInsuF(campaignGameStarter);
            MenuCarambushF(campaignGameStarter);
            MenuDomiF(campaignGameStarter);
            MenuSabotageF(campaignGameStarter);
            MenuPlotF(campaignGameStarter);
            MenuScanF(campaignGameStarter);
            FAddDialogs(campaignGameStarter);
        }

        /// <summary>
        /// Fires when a hero changes clan. A hero joining the player clan is dropped from the
        /// paymaster and enforcer roles. ReferenceEquals compares object identity, not ids.
        /// </summary>
        private void FOnClanChanged(Hero her, Clan cl)
        {
            if (cl == Clan.PlayerClan)
            {
                if (_stringHeroDico.TryGetValue("paymaster", out Hero p1) && ReferenceEquals(p1, her))
                {
                    _stringHeroDico.Remove("paymaster");
                }

                if (_stringHeroDico.TryGetValue("enforcer", out Hero p2) && ReferenceEquals(p2, her))
                {
                    _stringHeroDico.Remove("enforcer");
                }
            }
        }

        /// <summary>
        /// Acts only in town scenes that have a current location. Equipment backup and the
        /// character spawns below are independent checks.
        /// </summary>
        private void FOnMissionStarted(IMission mission)
        {
            Settlement settlement = Settlement.CurrentSettlement;

            if (settlement != null)
            {
                if (settlement.IsTown)
                {
                    Location location = CampaignMission.Current.Location;

                    if (location != null)
                    {
                        // Both equipment sets are cloned when key 110 is set, this is not a
                        // banditry mission, keys 1140 and 400 are absent, and the scene is the
                        // center or the prison. FourbOnGaMenOpened later restores civilian gear
                        // from _equipbckup when key 1140 is set.
                        if (_crimeValue.ContainsKey(110) && !_isBanditryMission)
                        {
                            if (!_crimeValue.ContainsKey(1140) && !_crimeValue.ContainsKey(400))
                            {
                                if (location.StringId == "center" || location.StringId == "prison")
                                {
                                    _equipbckup = Hero.MainHero.CivilianEquipment.Clone();
                                    _equipbckup2 = Hero.MainHero.BattleEquipment.Clone();
                                }
                            }
                        }

                        // Key 511 takes precedence over any job spawn. It adds one character from
                        // CreateAssLocationCharacter, and only in the center.
                        if (_crimeValue.TryGetValue(511, out _))
                        {
                            {
                                if (location.StringId == "center")
                                {
                                    location.AddLocationCharacters(CreateAssLocationCharacter, settlement.Culture, LocationCharacter.CharacterRelations.Neutral, 1);
                                }
                            }
                        }

                        else if (_crimeValue.TryGetValue(105, out int jobIndex) && _stringHeroDico.TryGetValue("jobMessenger", out Hero jMessenger) && jMessenger.CurrentSettlement != null && jMessenger.CurrentSettlement == settlement)
                        {
                            // The job index comes from key 105 and applies only while the job
                            // messenger is in this settlement. Index 3 spawns a bodyguard in the
                            // tavern, index 0 spawns a horse character in the center, and any
                            // other index spawns nothing.
                            if (jobIndex == 3 && location.StringId == "tavern")
                            {
                                SpawnBodyguardInTavern();
                            }

                            else if (jobIndex == 0 && location.StringId == "center")
                            {
                                CreateHorseLocationCharacter(settlement, LocationCharacter.CharacterRelations.Neutral, CampaignMission.Current.Location);
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Clears key 404 and the three static agent lists, so the next mission starts with none of
        /// this mission's agents.
        /// </summary>
        private void FOnMissionEnded(IMission mission)
        {
            _crimeValue.Remove(404);
            FourbMissionController._missionGuardAgents.Clear();
            FourbMissionController._missionSubAgents.Clear();
            FourbMissionController._missionLootAgents.Clear();
        }

        /// <summary>
        /// Acts only when the deactivated settlement is the player's base and that base is a
        /// hideout. It deletes the base, clears key 1500 and tells the player.
        /// </summary>
        public static void HideoutDeactivatedF(Settlement set)
        {
            if (_crimebase != null)
            {
                if (_crimebase.IsHideout && set == _crimebase)
                {
                    DeleteBase(true);
                    _crimeValue.Remove(1500);
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSafHou35}Wasted").ToString(), new TextObject("{=FoSafHou36}Your safe house has been destroyed!").ToString(), true, false, new TextObject("{=FoCom24}Damn it!").ToString(), "", null, null, "", 0f, null), false, false);

                    // Key 557 is removed only when its value is below 10. Values of 10 or more
                    // stay after the base is lost.
                    if (_crimeValue.TryGetValue(557, out int aliasIndex) && aliasIndex < 10)
                    {
                        _crimeValue.Remove(557);
                    }
                }
            }
        }

        /// <summary>
        /// A captured player-clan hero loses the paymaster or enforcer role, matched by object
        /// identity.
        /// </summary>
        private void HeroBecomePrisoner(PartyBase par, Hero hero)
        {
            if (hero.Clan != null && hero.Clan == Clan.PlayerClan)
            {
                if (_stringHeroDico.TryGetValue("paymaster", out Hero p1) && ReferenceEquals(hero, p1))
                {
                    _stringHeroDico.Remove("paymaster");
                }

                if (_stringHeroDico.TryGetValue("enforcer", out Hero p2) && ReferenceEquals(hero, p2))
                {
                    _stringHeroDico.Remove("enforcer");
                }
            }

            // When the player is captured, each following bandit party is ignored by other parties
            // for one hour and allowed to make its own AI decisions again. The list is then
            // emptied.
            if (hero != null && ReferenceEquals(hero, Hero.MainHero))
            {
                if (_banditsFollowers != null && _banditsFollowers.Any())
                {
                    foreach (MobileParty p in _banditsFollowers)
                    {
                        p.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1f));
                        p.Ai.SetDoNotMakeNewDecisions(false);
                    }

                    _banditsFollowers.Clear();
                }

                // The agents party is destroyed and the field is set to null, so later code sees
                // no party.
                if (_agentsParty != null)
                {
                    DestroyPartyAction.Apply(null, _agentsParty);
                    _agentsParty = null;
                }
            }
        }

        /// <summary>
        /// Every check below runs independently, so one death can clear several roles, abort
        /// schemes and cancel a contract.
        /// </summary>
        private void FOnheroKilled(Hero victim, Hero killer, KillCharacterAction.KillCharacterActionDetail detail, bool arg4)
        {
            if (_stringHeroDico.TryGetValue("paymaster", out Hero p1) && ReferenceEquals(p1, victim))
            {
                _stringHeroDico.Remove("paymaster");
            }

            if (_stringHeroDico.TryGetValue("enforcer", out Hero p2) && ReferenceEquals(p2, victim))
            {
                _stringHeroDico.Remove("enforcer");
            }

            if (_stringHeroDico.TryGetValue("victim7", out Hero p7) && ReferenceEquals(p7, victim))
            {
                // Scheme 7 is aborted only while key 741 is absent. The check for scheme 8 uses
                // key 841 in the same way.
                if (!_crimeValue.ContainsKey(741))
                {
                    AbortScheme(7);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x47}Scheme is aborted because the target died.").ToString()));
                }
            }

            if (_stringHeroDico.TryGetValue("victim8", out Hero p8) && ReferenceEquals(p8, victim))
            {
                if (!_crimeValue.ContainsKey(841))
                {
                    AbortScheme(8);
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x47}Scheme is aborted because the target died.").ToString()));
                }
            }

            // The contract is aborted as soon as its giver dies, with no further condition.
            if (_stringHeroDico.TryGetValue("contractGiver", out Hero p5) && ReferenceEquals(p5, victim))
            {
                ContractAborted(false, 0);
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x48}Contract is canceled because the client died.").ToString()));
            }

            // Finds the settlement mapped to the dead hero, takes ownership of every alley the
            // hero held there, and removes the mapping.
            if (_assignedGl.ContainsValue(victim.StringId))
            {
                string estabWithGl = _assignedGl.FirstOrDefault(x => x.Value == victim.StringId).Key;
                Settlement estab = Settlement.FindFirst(x => x.StringId == estabWithGl);

                if (estab != null)
                {
                    foreach (Alley alley in estab.Alleys.Where(x => x.Owner != null && x.Owner == victim))
                    {
                        alley.SetOwner(null);
                    }
                }

                _assignedGl.Remove(estabWithGl);
            }

            // When the player executes a lord from a clan that is neither minor nor rebel, the
            // contract against that clan is completed and its grudge is raised by 60.
            if (killer != null && killer == Hero.MainHero)
            {
                if (victim.IsLord && detail == KillCharacterAction.KillCharacterActionDetail.Executed)
                {
                    if (victim.Clan != null && !victim.Clan.IsMinorFaction && !victim.Clan.IsRebelClan)
                    {
                        ContractComplete(victim.Clan, 0);
                        Clan cl = victim.Clan;
                        ClanGrudgeChange(cl.StringId, 60, cl.EncyclopediaLinkWithName.ToString());
                    }
                }
            }
        }

        /// <summary>
        /// Pays for the kill-guard job once the score reaches the required count in key 101. The
        /// count is treated as 1 when it is missing or zero, and also whenever the town's faction
        /// is not at war with the player. For example, with a count of 3 at war and a score of 3,
        /// the payment starts at 300 gold and stays under 500, and the player gains 300 roguery XP.
        /// A lower score leaves the job open.
        /// </summary>
        public static void AfterMathKillGuard(int score)
        {
            if (_stringHeroDico.TryGetValue("jobKillGuard", out Hero jkg))
            {
                if (jkg.IsAlive)
                {
                    Settlement estab = Settlement.CurrentSettlement;

                    if (jkg.CurrentSettlement != null && jkg.CurrentSettlement == estab)
                    {
                        _crimeValue.TryGetValue(101, out int mod);

                        if (mod == 0)
                        {
                            mod = 1;
                        }

                        if (!estab.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction))
                        {
                            mod = 1;
                        }

                        if (score >= mod)
                        {
                            ChangeRelationAction.ApplyPlayerRelation(jkg, 2, true, true);
                            int cash = MBRandom.RandomInt(mod * 100, mod * 100 + 200);
                            GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, cash, false);
                            Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, 100 * mod);
                            jkg.AddPower(5f);
                            _stringHeroDico.Remove("jobKillGuard");
                            _crimeValue.Remove(101);
                        }
                    }
                }
                else
                {
                    // If the job giver has died, the job is dropped without payment.
                    _stringHeroDico.Remove("jobKillGuard");
                    _crimeValue.Remove(101);
                }
            }
        }

        /// <summary>
        /// Redirects menus according to flags set by other handlers. Most flags are removed here
        /// once they have been used.
        /// </summary>
        private void FourbOnGaMenOpened(MenuCallbackArgs args)
        {
            // Opening the encounter menu while a map event is active clears key 1100.
            if (args.MenuContext.GameMenu.StringId == "encounter")
            {
                MapEvent mapEvent = MapEvent.PlayerMapEvent;

                if (mapEvent != null && mapEvent.State != MapEventState.WaitingRemoval)
                {
                    if (_crimeValue != null)
                    {
                        _crimeValue.Remove(1100);
                    }
                }
            }

            else if (Settlement.CurrentSettlement != null && (Settlement.CurrentSettlement.IsTown || Settlement.CurrentSettlement.IsCastle) && GameStateManager.Current.ActiveState is MapState)
            {
                // When a location visit is pending, the crime-rating menu is replaced by the
                // backstreet menu.
                if (Campaign.Current.GameMenuManager.NextLocation != null && args.MenuContext.GameMenu.StringId == "fortification_crime_rating")
                {
                    Campaign.Current.GameMenuManager.SetNextMenu("town_backstreet");
                }

                else if (args.MenuContext.GameMenu.StringId == "menu_sneak_into_town_succeeded")
                {
                    // Shows the disguise alert if the last infiltration alert in this town was
                    // less than 10 days ago. For example, an alert 4 days ago is 4 days into the
                    // 10-day cooldown, so the alert menu is chosen.
                    if (_InfiltrationAlertTiming.TryGetValue(Settlement.CurrentSettlement.StringId, out CampaignTime time))
                    {
                        int cooldown = 10;
                        double differenceTiming = Math.Round(CampaignTime.Now.ToDays - time.ToDays, 1);
                        double deltadiff = cooldown - differenceTiming;

                        if (CampaignTime.Now.ToDays - time.ToDays < cooldown)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_disguisealert");
                        }
                    }
                }

                else
                {
                    // Restores civilian equipment from the mission-start backup. The hero is
                    // marked as disguised again only when key 1140 holds 0, and then the key is
                    // removed.
                    if (_crimeValue.TryGetValue(1140, out int chtIndex))
                    {
                        if (_equipbckup != null)
                        {
                            Hero.MainHero.CivilianEquipment.FillFrom(_equipbckup, true);
                        }

                        if (_crimeValue.TryGetValue(1140, out int allIndex))
                        {
                            if (allIndex == 0)
                            {
                                Campaign.Current.IsMainHeroDisguised = true;
                            }
                        }

                        _crimeValue.Remove(1140);
                    }

                    // The checks below form a priority chain, and most of them return at the first
                    // match. Key 114 does not return, so a later match can replace the menu it
                    // sets.
                    if (args.MenuContext.GameMenu.StringId == "fortification_crime_rating" || args.MenuContext.GameMenu.StringId == "settlement_player_unconscious")
                    {
                        if (_crimeValue.ContainsKey(92))
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_domisuccess");
                            return;
                        }

                        // TryGetValue leaves vicIndex at 0 when key 98 is missing, so only an
                        // explicit 2 takes the captivity branches.
                        _crimeValue.TryGetValue(98, out int vicIndex);

                        if (_crimeValue.TryGetValue(512, out chtIndex) && vicIndex == 2)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_asstrapsucc");
                            return;
                        }

                        if (_crimeValue.TryGetValue(114, out _))
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_backstreet");
                            _crimeValue.Remove(114);
                        }

                        if (_crimeValue.TryGetValue(113, out _))
                        {
                            if (vicIndex == 2)
                            {
                                Campaign.Current.GameMenuManager.SetNextMenu("menu_captivity_castle_taken_prisoner");
                            }

                            else
                            {
                                Campaign.Current.GameMenuManager.SetNextMenu("fb_prison_break_success");
                            }

                            _crimeValue.Remove(113);
                            return;
                        }

                        if (_crimeValue.TryGetValue(116, out int scanIndex))
                        {
                            // Key 116 is not removed here, and this switches the menu at once
                            // instead of setting the next menu.
                            GameMenu.SwitchToMenu("town_scansuccess");
                            return;
                        }

                        if (_crimeValue.TryGetValue(1150, out int claIndex))
                        {
                            if (vicIndex != 2)
                            {
                                Campaign.Current.GameMenuManager.SetNextMenu("town_assasuccess");
                                return;
                            }
                        }

                        if (vicIndex == 2)
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("menu_captivity_castle_taken_prisoner");
                            _crimeValue.Remove(98);
                            return;
                        }

                        // Castles skip the backstreet menu, but key 98 is still cleared.
                        if (Settlement.CurrentSettlement.IsTown)
                        {
                            GameMenu.ActivateGameMenu("town_backstreet");
                        }
                        _crimeValue.Remove(98);
                    }

                    if (args.MenuContext.GameMenu.StringId == "town")
                    {
                        // Key 510 is turned into key 511 set to 0. Removing 511 first keeps Add
                        // from throwing on a duplicate key. The inquiry opens the center scene,
                        // where FOnMissionStarted sees key 511 and spawns the character.
                        if (_crimeValue.TryGetValue(510, out int claIndex))
                        {
                            _crimeValue.Remove(510);
                            _crimeValue.Remove(511);
                            _crimeValue.Add(511, 0);
                            InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoDiagm92}A fatal encounter").ToString(), new TextObject("{=FoDiagm93}Along the way, you are challenged by a suspicious messenger...").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", () => PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(LocationComplex.Current.GetLocationWithId("center"), null, null, null), null, "", 0f, null), false, false);
                        }

                        // While the player is disguised in an enemy town, keys 110 and 9 are set
                        // to 1. Remove followed by Add acts as an overwrite.
                        if (Hero.MainHero.MapFaction.IsAtWarWith(Settlement.CurrentSettlement.MapFaction) && Campaign.Current.IsMainHeroDisguised)
                        {
                            _crimeValue.Remove(110);
                            _crimeValue.Add(110, 1);
                            _crimeValue.Remove(9);
                            _crimeValue.Add(9, 1);
                        }
                    }

                    // Inside the keep with key 114 set, the next menu is the assassination success
                    // menu if key 1150 is set, otherwise the backstreet menu. Key 114 is removed
                    // in either case.
                    if (_crimeValue.TryGetValue(114, out _) && args.MenuContext.GameMenu.StringId == "town_keep")
                    {
                        if (_crimeValue.TryGetValue(1150, out int scanIndex))
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_assasuccess");
                        }

                        else
                        {
                            Campaign.Current.GameMenuManager.SetNextMenu("town_backstreet");
                        }

                        _crimeValue.Remove(114);
                    }
                }
            }
        }
    }
}
