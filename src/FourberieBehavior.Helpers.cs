/*
 * Runs crime contracts, picks gang leaders and merchants from a settlement's notables, starts
 * timed wait menus, saves and restores the main party's troops and perk roles, and decides whether
 * game menu options are shown or disabled. State shared across the partial class lives in static
 * collections. _crimeValue uses int keys: 200 is the contract type, 201 the pay and 204 a random
 * value set after each contract ends. _stringHeroDico uses string keys for the contract giver, the
 * contract target and the saved role holders. ContractComplete finishes by calling
 * ContractAborted(false, 0), so every contract ends by clearing the same keys. Each StartTimer
 * method sets _startTime and _duration before it switches to its wait menu. DataDeleteEx empties
 * all of this state.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Helpers;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using static TaleWorlds.CampaignSystem.CharacterDevelopment.DefaultTraits;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Acts only when the stored contract type (key 200) equals type and the stored
        /// "contractTarget" hero belongs to clan. In every other case, including when no contract
        /// is active, nothing happens.
        /// </summary>
        public static void ContractComplete(Clan clan, int type)
        {
            if (_crimeValue.TryGetValue(200, out var currInt) && currInt == type)
            {
                if (_stringHeroDico.TryGetValue("contractTarget", out var currHero) && currHero.Clan == clan)
                {
                    InformationManager.DisplayMessage(new InformationMessage($"{new TextObject("{=FoSafHou48}Contract completed!")}", Colors.Green));
                    // Key 201 holds the agreed pay. The giver passed to GiveGoldAction is null, so
                    // the player receives the gold without taking it from any hero.
                    if (_crimeValue.TryGetValue(201, out var pay))
                    {
                        GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, pay);
                    }
                    // The giver gains 5 relation only while alive and still a faction leader. The
                    // 75 influence is added only when the player is in the giver's map faction.
                    if (_stringHeroDico.TryGetValue("contractGiver", out var gHero) && gHero.IsAlive && gHero.IsFactionLeader)
                    {
                        ChangeRelationAction.ApplyPlayerRelation(gHero, 5);
                        if (Hero.MainHero.MapFaction == gHero.MapFaction)
                        {
                            Hero.MainHero.Clan.Influence += 75f;
                        }
                    }
                    // Takes the no-penalty abort path to clear the contract keys and store a new
                    // value under key 204.
                    ContractAborted(false, 0);
                }
            }
        }

        /// <summary>
        /// Ends the current contract. When penalty is true, the giver loses relationPenalty
        /// relation and the giver's clan gets a grudge change of 10 through ClanGrudgeChange.
        /// </summary>
        public static void ContractAborted(bool penalty, int relationPenalty)
        {
            if (penalty)
            {
                _stringHeroDico.TryGetValue("contractGiver", out var gHero);

                // The argument is negated, so callers pass a positive amount. For example,
                // relationPenalty 10 applies -10.
                ChangeRelationAction.ApplyPlayerRelation(gHero, -relationPenalty);
                var gClan = gHero.Clan;
                ClanGrudgeChange(gClan.StringId, 10, $"{gClan.EncyclopediaLinkWithName}");
            }
            // Remove on a missing key does not throw, so these calls also work when no contract is
            // stored.
            _stringHeroDico.Remove("contractGiver");
            _stringHeroDico.Remove("contractTarget");

            _crimeValue.Remove(200);
            _crimeValue.Remove(201);
            // Key 204 is removed before Add so that Add never meets an existing key.
            // MBRandom.RandomInt(3, 7) excludes its upper bound and yields 3 to 6.
            _crimeValue.Remove(204);
            _crimeValue.Add(204, MBRandom.RandomInt(3, 7));
        }

        /// <summary>
        /// Returns the gang leader with the highest Power. needClearing is set by comparing that
        /// leader's alley count with the total owned by all gang leaders here. Example: leaders own
        /// 2 and 1 alleys and the strongest owns 2. The total is 3, which is more than 2, so
        /// needClearing is true. needClearing is false only when the top leader owns every
        /// gang-held alley.
        /// </summary>
        public static Hero GangLeaderPowerRivalry(Settlement set, ref bool needClearing)
        {
            var gangleaders = new Dictionary<Hero, float>();
            int numGLAlley = 0;
            foreach (Hero notable in set.Notables)
            {
                if (notable != null && notable.IsGangLeader)
                {
                    // Remove before Add keeps Add from throwing if a notable appears twice. The
                    // notable's alleys are still counted on each pass.
                    gangleaders.Remove(notable);
                    gangleaders.Add(notable, notable.Power);
                    numGLAlley = numGLAlley + notable.OwnedAlleys.Count;
                }
            }

            // The highest Power wins. On a tie, the first matching entry in enumeration order is
            // returned.
            var topgl = gangleaders.FirstOrDefault(x => x.Value == gangleaders.Values.Max()).Key;
            int numTopGLAlley = topgl.OwnedAlleys.Count;
            if (numTopGLAlley < numGLAlley)
            {
                needClearing = true;
            }
            else
            {
                needClearing = false;
            }
            return topgl;
        }

        /// <summary>
        /// Uses the same Power-based choice without counting alleys. With no gang leader the
        /// dictionary is empty, the predicate never runs and the returned Key is null.
        /// </summary>
        public static Hero GangLeaderPowerInSettlement(Settlement set)
        {
            var gangleaders = new Dictionary<Hero, float>();
            foreach (Hero notable in set.Notables)
            {
                if (notable != null && notable.IsGangLeader)
                {
                    gangleaders.Remove(notable);
                    gangleaders.Add(notable, notable.Power);
                }
            }

            var topgl = gangleaders.FirstOrDefault(x => x.Value == gangleaders.Values.Max()).Key;
            return topgl;
        }

        /// <summary>
        /// Picks the gang leader with the best relation to the player instead of the highest Power.
        /// Ties go to the first entry enumerated.
        /// </summary>
        public static Hero GangLeaderHighestrel(Settlement set)
        {
            var gangleaders = new Dictionary<Hero, float>();
            foreach (Hero notable in set.Notables)
            {
                if (notable.IsGangLeader)
                {
                    gangleaders.Remove(notable);
                    gangleaders.Add(notable, notable.GetRelationWithPlayer());
                }
            }

            var topgl = gangleaders.FirstOrDefault(x => x.Value == gangleaders.Values.Max()).Key;
            return topgl;
        }

        /// <summary>
        /// Returns true if any gang leader in set has relation 40 or more with the player. A null
        /// settlement returns false.
        /// </summary>
        public static bool GangRelaCheck(Settlement set)
        {
            if (set == null)
            {
                return false;
            }
            return set.Notables.Any(n => n.IsGangLeader && n.GetRelationWithPlayer() >= 40);
        }

        /// <summary>
        /// Chooses one merchant or artisan in the current settlement at random, or returns null if
        /// there is none.
        /// </summary>
        private Hero RandomMerchantInSettlement()
        {
            var merchInCurSet = new List<Hero>();
            foreach (Hero notable in Settlement.CurrentSettlement.Notables)
            {
                if (notable.IsMerchant || notable.IsArtisan)
                {
                    merchInCurSet.Add(notable);
                }
            }
            if (merchInCurSet.Count > 1)
            {
                // RandomInt(0, Count) excludes Count, so every index from 0 to Count - 1 can be
                // chosen.
                return merchInCurSet[MBRandom.RandomInt(0, merchInCurSet.Count)];
            }
            else if (merchInCurSet.Count == 1)
            {
                return merchInCurSet[0];
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Uses the same random pick as RandomMerchantInSettlement, but over gang leaders. Null
        /// notables are skipped, and the method returns null when no gang leader is present.
        /// </summary>
        private Hero RandomGangLeaderInSettlement()
        {
            var gLeadersInCurSet = new List<Hero>();
            foreach (Hero notable in Settlement.CurrentSettlement.Notables)
            {
                if (notable != null && notable.IsGangLeader)
                {
                    gLeadersInCurSet.Add(notable);
                }
            }
            if (gLeadersInCurSet.Count > 1)
            {
                return gLeadersInCurSet[MBRandom.RandomInt(0, gLeadersInCurSet.Count)];
            }
            else if (gLeadersInCurSet.Count == 1)
            {
                return gLeadersInCurSet[0];
            }
            else
            {
                return null;
            }
        }

        private void StartTimerAction()
        {
            _startTime = CampaignTime.Now;
            // The duration grows with the town's prosperity. For example, prosperity 4000 gives
            // 4000 / 400 = 10.
            _duration = (float)Settlement.CurrentSettlement.Town.Prosperity / 400f;
            GameMenu.SwitchToMenu("town_plot_wait");
        }

        /// <summary>
        /// Makes the wait last until hour 23 of the current day. At hour 15 the duration is 23 - 15
        /// = 8. From hour 23 through hour 4 the duration is 0.
        /// </summary>
        private void StartTimerAction3()
        {
            _startTime = CampaignTime.Now;
            float hourOfDay = CampaignTime.Now.GetHourOfDay;
            if (hourOfDay < 23f && hourOfDay > 4f)
            {
                _duration = 23f - hourOfDay;
            }
            else
            {
                _duration = 0f;
            }
            GameMenu.SwitchToMenu("town_carambush_wait");
        }

        private void StartTimerAction5()
        {
            _startTime = CampaignTime.Now;
            float hourOfDay = CampaignTime.Now.GetHourOfDay;
            // GetHourOfDay stays below 24, so only the lower bound filters here. At hour 10 the
            // duration is 26 - 10 = 16, which ends at hour 2 of the next day. At hour 6 or earlier
            // the duration is 0.
            if (hourOfDay < 25f && hourOfDay > 6f)
            {
                _duration = 26f - hourOfDay;
            }
            else
            {
                _duration = 0f;
            }
            GameMenu.SwitchToMenu("town_domi_wait");
        }

        private void StartTimerAction6()
        {
            _startTime = CampaignTime.Now;
            float hourOfDay = CampaignTime.Now.GetHourOfDay;
            // Uses the same countdown to hour 23 as StartTimerAction3, but the window opens after
            // hour 2 instead of hour 4. At hour 3 the duration is 20.
            if (hourOfDay < 23f && hourOfDay > 2f)
            {
                _duration = 23f - hourOfDay;
            }
            else
            {
                _duration = 0f;
            }
            GameMenu.SwitchToMenu("village_exto_wait");
        }

        /// <summary>
        /// The caller supplies the sabotage duration directly, in place of a value derived from the
        /// clock.
        /// </summary>
        private void StartTimerActionSabotage(float duration)
        {
            _startTime = CampaignTime.Now;
            _duration = duration;
            GameMenu.SwitchToMenu("castle_sabotage_wait");
        }

        /// <summary>
        /// Appends every roster element except the player's own character to _playerTroopsF. Each
        /// element keeps its count, wounded count and xp. The roster itself is not changed here.
        /// </summary>
        private void TroopCutCopy()
        {
             foreach (TroopRosterElement unit in PartyBase.MainParty.MemberRoster.GetTroopRoster())
            {
                 if (!unit.Character.IsPlayerCharacter)
                {
                     _playerTroopsF.Add(unit);
                 }
            }
        }

        /// <summary>
        /// Adds each saved element back to the main party with its stored number, wounded count and
        /// xp.
        /// </summary>
        private void TroopCopyBack()
        {
            foreach (TroopRosterElement unit in _playerTroopsF)
            {
                PartyBase.MainParty.MemberRoster.AddToCounts(unit.Character, unit.Number, false, unit.WoundedNumber, unit.Xp, true, -1);
            }
        }

        /// <summary>
        /// With isCopying true, the four stored role keys are cleared and each role's current
        /// effective holder is saved; roles without a holder get no entry. With isCopying false,
        /// each saved hero who is still alive gets the role back and the key is removed. A dead
        /// hero's entry stays until the next copy.
        /// </summary>
        private void PerkRoleCopyPaste(MobileParty party, bool isCopying)
        {
            if (isCopying)
            {
                _stringHeroDico.Remove("surgeonRole");
                _stringHeroDico.Remove("engineerRole");
                _stringHeroDico.Remove("scoutRole");
                _stringHeroDico.Remove("quartermasterRole");
                Hero surgeonRole = party.GetEffectiveRoleHolder(SkillEffect.PerkRole.Surgeon);
                Hero engineerRole = party.GetEffectiveRoleHolder(SkillEffect.PerkRole.Engineer);
                Hero scoutRole = party.GetEffectiveRoleHolder(SkillEffect.PerkRole.Scout);
                Hero quartermasterRole = party.GetEffectiveRoleHolder(SkillEffect.PerkRole.Quartermaster);
                if (surgeonRole != null)
                {
                    _stringHeroDico.Add("surgeonRole", surgeonRole);
                }
                if (engineerRole != null)
                {
                    _stringHeroDico.Add("engineerRole", engineerRole);
                }
                if (scoutRole != null)
                {
                    _stringHeroDico.Add("scoutRole", scoutRole);
                }
                if (quartermasterRole != null)
                {
                    _stringHeroDico.Add("quartermasterRole", quartermasterRole);
                }
            }
            else
            {
                // currHero is reused as the out variable for all four role lookups.
                if (_stringHeroDico.TryGetValue("surgeonRole", out var currHero) && currHero.IsAlive)
                {
                    party.SetHeroPerkRole(currHero, SkillEffect.PerkRole.Surgeon);
                    _stringHeroDico.Remove("surgeonRole");
                }
                if (_stringHeroDico.TryGetValue("engineerRole", out currHero) && currHero.IsAlive)
                {
                    party.SetHeroPerkRole(currHero, SkillEffect.PerkRole.Engineer);
                    _stringHeroDico.Remove("engineerRole");
                }
                if (_stringHeroDico.TryGetValue("scoutRole", out currHero) && currHero.IsAlive)
                {
                    party.SetHeroPerkRole(currHero, SkillEffect.PerkRole.Scout);
                    _stringHeroDico.Remove("scoutRole");
                }
                if (_stringHeroDico.TryGetValue("quartermasterRole", out currHero) && currHero.IsAlive)
                {
                    party.SetHeroPerkRole(currHero, SkillEffect.PerkRole.Quartermaster);
                    _stringHeroDico.Remove("quartermasterRole");
                }
            }
        }

        private void GetClosestStrFact(int impact, Vec2 position)
        {
            var supportList = new List<CultureObject>();
            // Considers only spotted hideouts within 60 units of position.
            foreach (Settlement item in Settlement.All.Where(x => x.IsHideout && x.Hideout.IsSpotted && x.Position2D.Distance(position) < 60f))
            {
                if (item != null && item.Culture != null)
                {
                    // A culture counts only if its _supportedBandits value is above 50 and at most
                    // 10000. Cultures with no entry are ignored.
                    if (_supportedBandits.TryGetValue(item.Culture.StringId, out var banditDanger) && banditDanger > 50 && banditDanger <= 10000)
                    {
                        supportList.Add(item.Culture);
                    }
                }
            }
            if (supportList.Count > 0)
            {
                // Distinct keeps a culture that has several nearby hideouts from receiving impact
                // more than once.
                List<CultureObject> bandFaction = supportList.Distinct().ToList();
                foreach (CultureObject bfact in bandFaction)
                {
                    FourbBanditBehavior.BanditsDiploLogic(bfact.StringId, $"{bfact.Name}", impact, false, 0, false, true);
                }
            }
        }

        /// <summary>
        /// Gives Roguery xp to living hero members of the roster, other than the player, whose
        /// Honor and Mercy are both 0 or lower. It may also raise their relation with the player.
        /// The shared _playerEncounterRosterXP is cleared at the end even when the roster is null
        /// or empty.
        /// </summary>
        public static void XpFornoMercyNoHonorinParty(float xp, TaleWorlds.CampaignSystem.Roster.TroopRoster troopRoster)
        {
            if(troopRoster != null && troopRoster.Count > 0)
            {
                foreach (TroopRosterElement unit in troopRoster.GetTroopRoster().Where(x => !x.Character.IsPlayerCharacter && x.Character.IsHero))
                {
                    Hero unitHero = unit.Character.HeroObject;
                    if(!unitHero.IsAlive)
                    {
                        continue;
                    }
                    if (unitHero.GetTraitLevel(Honor) > 0 || unitHero.GetTraitLevel(Mercy) > 0)
                    {
                        continue;
                    }
                    // An xp of 0 or less skips the skill gain, but the relation roll below still
                    // happens.
                    if (xp > 0f)
                    {
                        unitHero.AddSkillXp(DefaultSkills.Roguery, xp);
                    }
                    // The roll is 0 to 10. A roll of 0 or 1 changes nothing, 2 to 7 gives +1 and 8
                    // to 10 gives +2. Nine of the eleven outcomes raise relation.
                    int roflMod = MBRandom.RandomInt(0, 11);
                    if (roflMod > 1)
                    {
                        int randRel = 1;
                        if (roflMod >= 8)
                        {
                           randRel = 2;
                        }
                        ChangeRelationAction.ApplyPlayerRelation(unitHero, randRel);
                    }
                }
            }
            if(_playerEncounterRosterXP != null)
            {
                _playerEncounterRosterXP.Clear();
            }
        }

        public static bool InfiOnTimerChk(out string textInfo)
        {
            // Settlements with no stored alert time are never blocked.
            if (_InfiltrationAlertTiming.TryGetValue(Settlement.CurrentSettlement.StringId, out CampaignTime ctime))
            {
                var alertWait = 10;
                // Only the displayed remaining time is rounded. For example, an alert 3.46 days
                // old rounds to 3.5 and shows 6.5 days. The check below uses the unrounded
                // difference.
                var myTime = Math.Round(CampaignTime.Now.ToDays - ctime.ToDays, 1);
                var myNewTime = alertWait - myTime;

                if (CampaignTime.Now.ToDays - ctime.ToDays < alertWait)
                {
                    textInfo = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", myNewTime.ToString("0.0")).ToString();
                    return true;
                }
                textInfo = string.Empty;

                return false;
            }
            else
            {
                textInfo = string.Empty;

                return false;
            }
        }

        public static void DataDeleteEx()
        {
            // Clears every timing dictionary, list and dictionary and sets every stored
            // settlement, party and hero reference to null. The view layer is removed only when
            // one exists.
            _townScamTiming.Clear();
            _townTributeTiming.Clear();
            _townExtoTiming.Clear();
            _townRobTiming.Clear();
            _townInsuScamTiming.Clear();
            _townCarambushTiming.Clear();
            _townDomiTiming.Clear();
            _lastVisitSetAlley.Clear();
            _larcenyDailyTiming.Clear();
            _larcenyJobsTiming.Clear();
            _InfiltrationAlertTiming.Clear();
            _supportedBandits.Clear();
            _partnerRecomList.Clear();
            _territoryList.Clear();
            _partnershipList.Clear();
            _gangLeader = null;
            _FourbParty = null;
            _extovillage = null;
            _robcastle = null;
            _crimebase = null;
            _stringHeroDico.Clear();
            _crimeValue.Clear();
            _crimebprty = null;
            _crimebstash = null;
            _insucaraF = null;
            _insubandF = null;
            _catchbandF = null;
            _banditsFollowers.Clear();
            _agentsParty = null;
            _campaignTimeDictio.Clear();
            _assignedGl.Clear();
            _stringClanDico.Clear();
            _stringIntDico.Clear();
            if (layer != null)
            {
                DeleteVMLayer();
            }
        }
        private bool SubEnter_cond(MenuCallbackArgs args)
        {
            // The territory message takes priority over the friendly gang leader message. If
            // neither applies, the tooltip is empty.
            var myTooltip = _territoryList.Contains(Settlement.CurrentSettlement.StringId) ? $"{new TextObject("{=FoCrimEnt95}This town is part of your territory.")}" : (Settlement.CurrentSettlement.Notables.Any(s => s.IsGangLeader && s.IsFriend(Hero.MainHero))) ? $"{new TextObject("{=FoCrimEnt96}You have some friends inside.")}" : "";
            args.Tooltip = new TextObject(myTooltip);
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;

            // The option appears when the town is in the player's territory, has a gang leader
            // friendly with the player, or has an alley the player owns. Otherwise it is hidden.
            if (_territoryList.Contains(Settlement.CurrentSettlement.StringId) || Settlement.CurrentSettlement.Notables.Any(s => s.IsGangLeader && s.IsFriend(Hero.MainHero))
                || Settlement.CurrentSettlement.Alleys.Any(x => x.Owner != null && x.Owner == Hero.MainHero))
            {
                bool isDisabled = false, isEnabled = true;
                TextObject disabledText = new TextObject("OK");
                if (_InfiltrationAlertTiming.TryGetValue(Settlement.CurrentSettlement.StringId, out CampaignTime ctime))
                {
                    var alertWait = 10;
                    // Here the elapsed days are rounded before the comparison. For example, 9.96
                    // days rounds to 10.0, so the option is enabled.
                    var myTime = Math.Round(ctime.ElapsedDaysUntilNow, 1);
                    var myNewTime = alertWait - myTime;

                    if (myTime < alertWait)
                    {
                        isDisabled = true;
                        isEnabled = false;
                        disabledText = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", myNewTime.ToString("0.0"));
                    }
                    else
                    {
                        isDisabled = false;
                        isEnabled = true;
                        // When the alert has expired, the option is enabled and no disabled text
                        // is passed.
                        disabledText = null;
                    }
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
            }
            else
            {
                return false;
            }
        }

        private bool SchemeRoomCond(MenuCallbackArgs args)
        {
            Settlement curSet = Settlement.CurrentSettlement;
            // The option is shown only in a settlement owned by the player clan that is also in
            // the player's map faction. A clan below tier 2 sees it disabled with the tier
            // message.
            if (curSet.OwnerClan == Clan.PlayerClan && curSet.MapFaction == Hero.MainHero.MapFaction)
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                bool isDisabled = false, isEnabled = true;
                TextObject disabledText = new TextObject("OK");
                if (Hero.MainHero.Clan.Tier < 2)
                {
                    isDisabled = true;
                    isEnabled = false;
                    disabledText = new TextObject("{=FoCom78}You must be a tier 2 clan or higher to set up a scheme room.");
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
            }
            return false;
        }

        private bool SchemeRoomFourbMenuCond(MenuCallbackArgs args)
        {
            Settlement Curset = Settlement.CurrentSettlement;
            // The option is shown only in settlements in the player's territory, with the same
            // tier 2 requirement as SchemeRoomCond.
            if (_territoryList.Contains(Curset.StringId))
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
                bool isDisabled = false, isEnabled = true;
                TextObject disabledText = new TextObject("OK");
                if (Hero.MainHero.Clan.Tier < 2)
                {
                    isDisabled = true;
                    isEnabled = false;
                    disabledText = new TextObject("{=FoCom78}You must be a tier 2 clan or higher to set up a scheme room.");
                }
                return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
            }
            return false;
        }

        /// <summary>
        /// The option is always shown. It is disabled in rebel-owned towns outside the player's
        /// territory, or while the player's party is in an army led by another party.
        /// </summary>
        private bool MainMenuFourbCond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Submenu;
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            Settlement Curset = Settlement.CurrentSettlement;
            if (Curset.OwnerClan.IsRebelClan && !_territoryList.Contains(Curset.StringId))
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoCom72}Not available in rebel towns...");
            }
            else if (Hero.MainHero.PartyBelongedTo != null && Hero.MainHero.PartyBelongedTo.Army != null && !Hero.MainHero.PartyBelongedTo.Army.LeaderParty.IsMainParty)
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoCom65}Not available while in an army.");
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }

        private static bool ButtonFortune_cond(MenuCallbackArgs args)
        {
            // Example: prosperity 5000 and security 60 give 1000 + 5000 / 25 + 60 * 3 = 1380. Both
            // terms are truncated to int, so the cost is a whole number.
            var fortuneCost = 1000 + (int)Settlement.CurrentSettlement.Town.Prosperity / 25 + (int)Settlement.CurrentSettlement.Town.Security * 3;
            // The cost is halved to 690 in that example when PaymasterCond holds, the current
            // settlement is the crime base and _crimeValue has key 2.
            if (PaymasterCond() && Settlement.CurrentSettlement == _crimebase && _crimeValue.TryGetValue(2, out _))
            {
                fortuneCost /= 2;
            }
            args.Tooltip = new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", fortuneCost);
            args.optionLeaveType = GameMenuOption.LeaveType.Wait;
            bool isDisabled = false, isEnabled = true;
            TextObject disabledText = new TextObject("OK");
            int heroGold = Hero.MainHero.Gold;
            // The player needs at least the final cost in gold. Below that, the option stays
            // visible but disabled and shows the required amount.
            if (heroGold < fortuneCost)
            {
                isDisabled = true;
                isEnabled = false;
                disabledText = new TextObject("{=FoCom88}Not enough gold. You need a minimum of {COST}{GOLD_ICON} to start the deal.").SetTextVariable("COST", fortuneCost);
            }
            return MenuHelper.SetOptionProperties(args, isEnabled, isDisabled, disabledText);
        }
    }
}
