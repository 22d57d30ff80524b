/*
 * Decides, for each option of the module's town and encounter menus, whether it shows and whether
 * it can be picked. Every condition reads the current settlement or encounter and the behaviour's
 * shared state: the gang leader, the crime base, the territory list, the assigned gang leaders,
 * the per-town timing dictionaries and `_crimeValue`. Each sets the option's leave type and
 * sometimes a tooltip. It returns false to hide the option, or passes an enabled/disabled pair and
 * a reason text to `MenuHelper.SetOptionProperties`. Most crime actions share their relation,
 * cooldown, wound, army and alley checks through `BanditryMenuCond`, then add their own blocking
 * cases on top.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        /// <summary>
        /// Healing option: the price comes from the prosperity of the town `FindNearestTown`
        /// returns with no filters, and the option is disabled at full health or when the hero
        /// cannot pay.
        /// </summary>
        public static bool town_healwound_cond(MenuCallbackArgs args)
        {
            // The cast binds to Prosperity before the integer division, so 5099.9 prosperity
            // becomes 5099 / 100 = 50, giving a cost of 1050.
            int heal_cost = 1000 + (int)SettlementHelper.FindNearestTown(null, null).Town.Prosperity / 100;
            if (PaymasterCond() && _crimeValue.TryGetValue(3, out var _))
            {
                // Integer halving rounds down, so 1051 becomes 525; this needs both
                // `PaymasterCond` and an entry under key 3 in `_crimeValue`.
                heal_cost /= 2;
            }
            args.Tooltip = new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", heal_cost);
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
            bool disabledHeal = false;
            bool enabledHeal = true;
            TextObject healText = new TextObject("OK");
            int num = Hero.MainHero.Gold;
            // Full health is tested first, so a healthy hero sees the health text even when short
            // of gold.
            if (Hero.MainHero.IsHealthFull())
            {
                disabledHeal = true;
                enabledHeal = false;
                healText = new TextObject("{=Fov123x242}Health is 100%");
            }
            else if (num < heal_cost)
            {
                disabledHeal = true;
                enabledHeal = false;
                healText = new TextObject("{=FoCom88}Not enough gold. You need a minimum of {COST}{GOLD_ICON} to start the deal.").SetTextVariable("COST", heal_cost);
            }
            // The reason text stays "OK" only when nothing disabled the option.
            return MenuHelper.SetOptionProperties(args, enabledHeal, disabledHeal, healText);
        }
        /// <summary>
        /// Shows the option to join the attackers only when the player's faction is at war with the
        /// leader factions of both sides, and the battle is not a sally out, a siege assault or a
        /// fight outside a siege.
        /// </summary>
        private static bool EncouHelpAtt_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            MapEvent encounteredBattle = PlayerEncounter.EncounteredBattle;
            IFaction atWarWithThat = encounteredBattle.GetLeaderParty(BattleSideEnum.Defender).MapFaction;
            IFaction atAttacker = encounteredBattle.GetLeaderParty(BattleSideEnum.Attacker).MapFaction;
            IFaction playerFaction = Hero.MainHero.MapFaction;
            // Both wars are required, so a battle where either side is friendly or neutral hides
            // the option.
            if (playerFaction.IsAtWarWith(atWarWithThat) && playerFaction.IsAtWarWith(atAttacker) && !encounteredBattle.IsSallyOut && !encounteredBattle.IsSiegeAssault && !encounteredBattle.IsSiegeOutside)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the same test as the attacker option: war with both leader factions, and none of
        /// the three siege-related battle kinds.
        /// </summary>
        private static bool EncouHelpDef_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            MapEvent encounteredBattle = PlayerEncounter.EncounteredBattle;
            IFaction leaderDefender = encounteredBattle.GetLeaderParty(BattleSideEnum.Defender).MapFaction;
            IFaction leaderAttacker = encounteredBattle.GetLeaderParty(BattleSideEnum.Attacker).MapFaction;
            IFaction playerFaction = Hero.MainHero.MapFaction;
            if (playerFaction.IsAtWarWith(leaderDefender) && playerFaction.IsAtWarWith(leaderAttacker) && !encounteredBattle.IsSallyOut && !encounteredBattle.IsSiegeAssault && !encounteredBattle.IsSiegeOutside)
            {
                return true;
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The safe house menu is offered only inside the settlement currently stored as the crime
        /// base.
        /// </summary>
        private static bool SafeHouse_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Manage;
            // The null test keeps the option hidden when no base exists, even if
            // `CurrentSettlement` is also null.
            if (_crimebase != null && Settlement.CurrentSettlement == _crimebase)
            {
                return true;

            } else return false;
        }
        /// <summary>
        /// Offers moving the base into this town; with a gang leader set, only territory towns
        /// qualify, and only while the base is not already a town.
        /// </summary>
        private static bool MoveInTown_cond(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.Manage;
            Settlement _currentSettlement = Settlement.CurrentSettlement;
            if (_gangLeader != null)
            {
                // Both early returns hide the option outright rather than disabling it.
                if (!_territoryList.Contains(_currentSettlement.StringId)) return false;
                if (_crimebase != null && _crimebase.IsTown) return false;
            }
            bool disabledSetCui = false;
            bool enabledSetCui = true;
            TextObject setTown = new TextObject("OK");
            // A hideout base leaves the option visible but disabled, since only one base may exist
            // at a time.
            if (_crimebase != null && _crimebase.IsHideout)
            {
                disabledSetCui = true;
                enabledSetCui = false;
                setTown = new TextObject("{=Fov123x286}You can have only one base. Abandon your safe house if you want to move in here.");
            }
            return MenuHelper.SetOptionProperties(args, enabledSetCui, disabledSetCui, setTown);
        }
        /// <summary>
        /// The promote-companion option appears only in a territory town that has no assigned gang
        /// leader yet, and it is disabled while the player holds any alley there.
        /// </summary>
        private static bool SetCompaToGang_cond(MenuCallbackArgs args)
        {
            Settlement _currentSettlement = Settlement.CurrentSettlement;
            if (!_territoryList.Contains(_currentSettlement.StringId)) return false;
            else if (_assignedGl.ContainsKey(_currentSettlement.StringId)) return false;
            else
            {
                TextObject tooltip = new TextObject("{=Fov12xx65}You need to promote a companion to gang leader to manage this territory.");
                args.Tooltip = tooltip;
                args.optionLeaveType = GameMenuOption.LeaveType.Continue;
                bool disabled = false;
                bool enabled = true;
                TextObject reason = new TextObject("OK");
                // The loop stops at the first alley occupied by the player, as a single one is
                // enough to block.
                foreach (Alley tested in _currentSettlement.Alleys)
                {
                    if (tested.State == Alley.AreaState.OccupiedByPlayer)
                    {
                        disabled = true;
                        enabled = false;
                        reason = new TextObject("{=Fov12xx14}Not available while you control an alley in this town.");
                        break;
                    }
                }
                return MenuHelper.SetOptionProperties(args, enabled, disabled, reason);
            }

        }
        /// <summary>
        /// Infiltration as a pilgrim is offered only in towns whose faction is neither at war with
        /// the main party nor the hero's own faction; otherwise the option is hidden.
        /// </summary>
        private static bool SettleDisgPilgr_cond(MenuCallbackArgs args)
        {
            TextObject tooltip = new TextObject("{=Fov129x047}Activate infiltration mode in neutral towns.{newline}You may face severe consequences if you are caught.");
            Settlement _currentSettlement = Settlement.CurrentSettlement;
            args.Tooltip = tooltip;
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            if (!_currentSettlement.MapFaction.IsAtWarWith(MobileParty.MainParty.MapFaction) && _currentSettlement.MapFaction != Hero.MainHero.MapFaction)
            {
                bool disabledSettlePil = false;
                bool enabledSettlePil = true;
                TextObject settleText = new TextObject("OK");

                // A town with no alert entry skips the wait entirely and keeps the option enabled.
                if (_InfiltrationAlertTiming.TryGetValue(_currentSettlement.StringId, out var InfiltrationAlertTime))
                {
                    int InfiltJail = 10;
                    // Elapsed days are rounded to one decimal before comparing with 10: 3.26 days
                    // gives 3.3 and a shown wait of "6.7", while 9.96 rounds to 10.0 and lifts the
                    // block.
                    double tAlert = Math.Round(InfiltrationAlertTime.ElapsedDaysUntilNow, 1);
                    double realTinfear = InfiltJail - tAlert;
                    if (tAlert < InfiltJail)
                    {
                        disabledSettlePil = true;
                        enabledSettlePil = false;
                        settleText = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", realTinfear.ToString("0.0"));
                    } else
                    {
                        disabledSettlePil = false;
                        enabledSettlePil = true;
                        settleText = null;
                    }
                }
                return MenuHelper.SetOptionProperties(args, enabledSettlePil, disabledSettlePil, settleText);
            }
            else
            {
                return false;
            }
        }
        /// <summary>
        /// The guard disguise needs a gang leader and a town whose faction is at war with the
        /// hero's. Outside the territory, at least one local gang-leader notable must also have a
        /// relation above zero.
        /// </summary>
        private static bool SettleDisg_cond(MenuCallbackArgs args)
        {
            TextObject tooltip = new TextObject("{=FoDiagm101}Disguise yourself as a guard to infiltrate the keep or the prison.{newline}You can get a guard outfit from any guard you defeat in town as well.");
            Settlement _currentSettlement;
            bool heroNobody = _gangLeader == null;
            if (heroNobody)
            {
                return false;
            }
            else
            {
                _currentSettlement = Settlement.CurrentSettlement;
                args.Tooltip = tooltip;
                args.optionLeaveType = GameMenuOption.LeaveType.Continue;
                if (_currentSettlement.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction))
                {
                    bool disabledSettleDisgu = false;
                    bool enabledSettleDisgu = true;
                    TextObject settleDisguused = new TextObject("OK");
                    // Territory towns skip the relation test, so only the alert can block them.
                    if (!_territoryList.Contains(_currentSettlement.StringId))
                    {
                        int gangLeaderCount = 0;
                        int unfriendlyCount = 0;
                        foreach (Hero gangLeader in _currentSettlement.Notables.Where(h => h.IsGangLeader))
                        {
                            gangLeaderCount++;
                            // A relation of exactly 0 counts as unfriendly.
                            if (gangLeader != null && gangLeader.GetRelationWithPlayer() <= 0f)
                            {
                                unfriendlyCount++;
                            }
                        }
                        // A town with no gang-leader notables gives 0 == 0, so the option is
                        // disabled there as well.
                        if (gangLeaderCount == unfriendlyCount)
                        {
                            disabledSettleDisgu = true;
                            enabledSettleDisgu = false;
                            settleDisguused = new TextObject("{=FoDiagm102}You need a positive relation with at least one gang leader,{newline}OR{newline}The town must be part of your territory.");
                        }
                        else
                        {
                            disabledSettleDisgu = false;
                            enabledSettleDisgu = true;
                            settleDisguused = null;
                        }
                    }
                    // The alert check runs last, so its text replaces the relation text, and once
                    // the alert has passed the relation result is kept.
                    if (_InfiltrationAlertTiming.TryGetValue(_currentSettlement.StringId, out var _InfiltrationAlertTime))
                    {
                        // Same 10-day alert window as the pilgrim infiltration, measured on the
                        // same per-town entry.
                        int InfiltJail = 10;
                        double tAlert = Math.Round(_InfiltrationAlertTime.ElapsedDaysUntilNow, 1);
                        double realTinfear = InfiltJail - tAlert;
                        if (tAlert < InfiltJail)
                        {
                            disabledSettleDisgu = true;
                            enabledSettleDisgu = false;
                            settleDisguused = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", realTinfear.ToString("0.0"));
                        }
                        else if (!disabledSettleDisgu)
                        {
                            settleDisguused = null;
                        }
                    }
                    return MenuHelper.SetOptionProperties(args, enabledSettleDisgu, disabledSettleDisgu, settleDisguused);
                }
                else return false;
            }
        }
        /// <summary>
        /// Paying to enter applies when the player is wanted (crime rating above 30) or at war with
        /// the town's faction. The town must not be in the territory and have no gang-leader
        /// notable who is a friend of the hero.
        /// </summary>
        private bool EnterBandit_cond(MenuCallbackArgs args)
        {
            // The price shown is the integer part of the town's prosperity; this string is built
            // directly and not through a localised text id.
            string pay = "Pay " + ((int)(Settlement.CurrentSettlement.Town.Prosperity)).ToString() + "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\"> to enter the town";
            args.Tooltip = new TextObject(pay);
            args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveTroops;
            Settlement _currentSettlement = Settlement.CurrentSettlement;
            // Any friendly gang leader, or owning the town as territory, hides this option,
            // because those cases have other ways in.
            if ((_currentSettlement.MapFaction.MainHeroCrimeRating > 30f || Hero.MainHero.MapFaction.IsAtWarWith(_currentSettlement.MapFaction)) && !_territoryList.Contains(_currentSettlement.StringId) && !_currentSettlement.Notables.Any(s => s.IsGangLeader && s.IsFriend(Hero.MainHero)))
            {
                bool disabledCan = false;
                bool enabledCan = true;
                TextObject reasUsed = new TextObject("OK");
                // The alert window blocks paying to enter just as it blocks the infiltration
                // options.
                if (_InfiltrationAlertTiming.TryGetValue(Settlement.CurrentSettlement.StringId, out var _InfiltrationAlertTime))
                {
                    int InfiltJail = 10;
                    double tAlert = Math.Round(_InfiltrationAlertTime.ElapsedDaysUntilNow, 1);
                    double realTinfear = InfiltJail - tAlert;
                    if (tAlert < InfiltJail)
                    {
                        disabledCan = true;
                        enabledCan = false;
                        reasUsed = new TextObject("{=FoDiagm85}The local authorities have intensified the town's watch level, and they are not allowing normal citizens in or out. Things should go back to normal in {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", realTinfear.ToString("0.0"));
                    }
                    else
                    {
                        disabledCan = false;
                        enabledCan = true;
                        reasUsed = null;
                    }
                }
                return MenuHelper.SetOptionProperties(args, enabledCan, disabledCan, reasUsed);
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// The scam uses the shared checks with no relation requirement (limit 0, so the gang
        /// leader's relation is not read) and a 2-day cooldown per town.
        /// </summary>
        private bool ActionScam_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            args.optionLeaveType = GameMenuOption.LeaveType.Conversation;
            // A town with no stored time leaves `scamLast` at the default `CampaignTime`, and the
            // cooldown is measured from that.
            _townScamTiming.TryGetValue(setCur.StringId, out var scamLast);
            BanditryMenuCond(scamLast, setCur, 0, 2, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);
            return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
        }
        /// <summary>
        /// Rivalry is hidden without a gang leader, in towns the player owns and in territory or
        /// assigned towns; otherwise it depends on the rival that `GangLeaderPowerRivalry` reports.
        /// </summary>
        private bool ActionRivalry_con(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            TextObject tooltip = new TextObject("{=Fov128x019}Attack a rival gang leader's territory for a relation increase and denars.");
            args.Tooltip = tooltip;
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Conversation;

                bool disabledRivalry = false;
                bool enabledRivalry = true;
                TextObject rivalryDisabled = new TextObject("OK");
                bool hasRival = false;
                // `GangLeaderPowerRivalry` sets `hasRival` through the ref argument along with
                // returning the hero.
                Hero rivaGL = GangLeaderPowerRivalry(setCur, ref hasRival);
                _stringHeroDico.TryGetValue("needClearAlleyGl", out var heroTested);
                // When the stored "needClearAlleyGl" hero is this rival, the player must first
                // clear that hero's rivals' alleys in town.
                if (heroTested == rivaGL)
                {
                    disabledRivalry = true;
                    enabledRivalry = false;
                    rivalryDisabled = new TextObject("{=Fov123x72}Go into town and clear the alley(s) owned by the rival(s) of {GNL}.").SetTextVariable("GNL", rivaGL.EncyclopediaLinkWithName);
                }
                // Checked after the alley case, so a missing rival replaces that text.
                if (!hasRival)
                {
                    disabledRivalry = true;
                    enabledRivalry = false;
                    rivalryDisabled = new TextObject("{=Fov123x73}{GNL} doesn't need this kind of service at the moment.").SetTextVariable("GNL", rivaGL.EncyclopediaLinkWithName);
                }
                return MenuHelper.SetOptionProperties(args, enabledRivalry, disabledRivalry, rivalryDisabled);
            }
        }
        /// <summary>
        /// Larceny waits 48 hours per town, then stays blocked while an earlier larceny job is
        /// still open on a living hero in some settlement.
        /// </summary>
        private bool ActionLarceny_con(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.Conversation;

                bool disabledLarcen = false;
                bool enabledLarcen = true;
                TextObject larcenyDis = new TextObject("OK");
                int waitLarceByHour = 48;
                _larcenyJobsTiming.TryGetValue(setCur.StringId, out var larceLast);
                // Hours are rounded to one decimal: 47.94 gives 47.9 and a wait of "0.1", while
                // 47.96 rounds to 48.0 and passes.
                double tLarceny = Math.Round(larceLast.ElapsedHoursUntilNow, 1);
                double realTinfear = waitLarceByHour - tLarceny;

                if (tLarceny < waitLarceByHour)
                {
                    disabledLarcen = true;
                    enabledLarcen = false;
                    larcenyDis = new TextObject("{=FoDiagm43}You must wait {WAITCHCK} hour(s).").SetTextVariable("WAITCHCK", realTinfear.ToString("0.0"));
                }
                else
                {
                    // The `||` chain stops at the first job key found, so `tested` holds that
                    // job's hero.
                    if (_stringHeroDico.TryGetValue("jobPickPocket", out var tested)
                        || _stringHeroDico.TryGetValue("jobKillGuard", out tested)
                        || _stringHeroDico.TryGetValue("jobGrabRun", out tested)
                        || _stringHeroDico.TryGetValue("jobBrawl", out tested)
                        || _stringHeroDico.TryGetValue("jobMessenger", out tested))
                    {
                        if (tested.IsAlive && tested.CurrentSettlement != null)
                        {
                            disabledLarcen = true;
                            enabledLarcen = true;
                            larcenyDis = LarcenyHintMenu(tested);
                        }
                        else
                        {
                            // A dead job hero or one outside any settlement clears every job key
                            // and the messenger choice under `_crimeValue` key 105, so a new job
                            // can be started.
                            _stringHeroDico.Remove("jobPickPocket");
                            _stringHeroDico.Remove("jobKillGuard");
                            _stringHeroDico.Remove("jobGrabRun");
                            _stringHeroDico.Remove("jobBrawl");
                            _stringHeroDico.Remove("jobMessenger");
                            _crimeValue.Remove(105);
                        }
                    }
                }
                return MenuHelper.SetOptionProperties(args, enabledLarcen, disabledLarcen, larcenyDis);
            }
        }
        /// <summary>
        /// Builds the reminder text for an unfinished larceny job, naming the settlement where the
        /// job hero currently is.
        /// </summary>
        private TextObject LarcenyHintMenu(Hero larcenyjob)
        {
            string jobType = "";
            // The keys are tested in turn with no else, so when several exist the last one found
            // sets the job text.
            if (_stringHeroDico.TryGetValue("jobPickPocket", out var _)) jobType = new TextObject("{=FoDiagm72}Pickpocket").ToString();
            if (_stringHeroDico.TryGetValue("jobKillGuard", out var _)) jobType = new TextObject("{=FoDiagm73}Guard killing").ToString();
            if (_stringHeroDico.TryGetValue("jobGrabRun", out var _)) jobType = new TextObject("{=FoDiagm74}Steal and run").ToString();
            if (_stringHeroDico.TryGetValue("jobBrawl", out var _)) jobType = new TextObject("{=FoDiagm75}Tavern brawl").ToString();
            // For the messenger job, `_crimeValue` key 105 selects whom to speak with, 0 to 3. Any
            // other value leaves the name empty.
            if (_stringHeroDico.TryGetValue("jobMessenger", out var _) && _crimeValue.TryGetValue(105, out var jobsenser))
            {
                string bodyguard = "";
                if (jobsenser == 0) bodyguard = new TextObject("{=79ElOr2x}Horse trader").ToString();
                else if (jobsenser == 1) bodyguard = new TextObject("{=WH7EGGIg}Barber").ToString();
                else if (jobsenser == 2) bodyguard = new TextObject("{=bNnQt4jN}Blacksmith").ToString();
                else if (jobsenser == 3) bodyguard = new TextObject("{=Fov90xx39}bodyguard (in the tavern)").ToString();
                jobType = new TextObject("{=Fov90xx40}Speak with the {VIC}").SetTextVariable("VIC", bodyguard).ToString();
            }
            // Reads `CurrentSettlement` of the hero; the caller only passes a hero whose
            // settlement is not null.
            return new TextObject("{=FoCom90}You still haven't finished the larceny job in {JOB}: {TYPE}.").SetTextVariable("JOB", larcenyjob.CurrentSettlement.ToString()).SetTextVariable("TYPE", jobType);
        }
        /// <summary>
        /// Shared gate for the gang crimes: relation, cooldown in days, wounds, leading an army,
        /// and an alley held in this town. The first failing test sets the outputs; if none fails
        /// they stay enabled with "OK".
        /// </summary>
        private void BanditryMenuCond(CampaignTime lastActionTime, Settlement setCur, int limitRela, int waitTime, out bool shouldBeDisabled, out bool canPlayerDo, out TextObject disabledText)
        {
            // With a limit of 0 or less, the relation test is skipped and `_gangLeader` is not
            // read here.
            bool solidFriend = true; // fallback
            if (limitRela > 0) solidFriend = _gangLeader.GetRelationWithPlayer() >= limitRela;
            // Same one-decimal rounding as the other cooldowns: a 12-day wait with 11.96 days
            // elapsed gives 12.0 and passes, while 11.94 shows "0.1".
            double tMenu = Math.Round(lastActionTime.ElapsedDaysUntilNow, 1);
            double realTMenu = waitTime - tMenu;

            shouldBeDisabled = false;
            canPlayerDo = true;
            disabledText = new TextObject("OK");
            // This order decides which single reason the player sees when several apply.
            if (!solidFriend)
            {
                shouldBeDisabled = true;
                canPlayerDo = false;
                disabledText = new TextObject("{=FoCom19}You need a relation of {LIMITREL}+ with {GANGLEAD}.").SetTextVariable("LIMITREL", limitRela.ToString()).SetTextVariable("GANGLEAD", _gangLeader.Name.ToString());
            }
            else if (tMenu < waitTime)
            {
                shouldBeDisabled = true;
                canPlayerDo = false;
                disabledText = new TextObject("{=FoCom16}You must wait {WAITCHCK} day(s).").SetTextVariable("WAITCHCK", realTMenu.ToString("0.0"));
            }
            else if (Hero.MainHero.IsWounded)
            {
                shouldBeDisabled = true;
                canPlayerDo = false;
                disabledText = new TextObject("{=FoCom66}You are wounded.");
            }
            else if (Hero.MainHero.PartyBelongedTo != null && Hero.MainHero.PartyBelongedTo.Army != null && Hero.MainHero.PartyBelongedTo.Army.LeaderParty.IsMainParty)
            {
                shouldBeDisabled = true;
                canPlayerDo = false;
                disabledText = new TextObject("{=FoCom65}Not available while in an army.");
            }
            else if (setCur.IsTown && setCur.Alleys.Any(x => x.Owner != null && x.Owner == Hero.MainHero))
            {
                shouldBeDisabled = true;
                canPlayerDo = false;
                disabledText = new TextObject("{=Fov12xx14}Not available while you control an alley in this town.");
            }
        }
        /// <summary>
        /// The tribute is hidden without a gang leader and in towns the player owns. A territory
        /// town shows it only once a gang leader is assigned, and other towns show it too.
        /// </summary>
        private bool ActionTribute_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) && !_assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods; // essentially same as exto
                _townTributeTiming.TryGetValue(setCur.StringId, out var tribLast);

                // Tribute needs relation 6+ and a 6-day cooldown per town.
                BanditryMenuCond(tribLast, setCur, 6, 6, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
            }

        }
        /// <summary>
        /// Extortion is hidden in territory and assigned towns, needs relation 10+ and a 12-day
        /// cooldown, and stays blocked while a village target is pending.
        /// </summary>
        private bool ActionExto_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
                _townExtoTiming.TryGetValue(setCur.StringId, out var extoLast);

                BanditryMenuCond(extoLast, setCur, 10, 12, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                // A pending village replaces any reason from the shared checks, even when those
                // passed.
                if (_extovillage != null)
                {
                    shouldBeDisabled = true;
                    heroCanDoIt = false;
                    resultDisable = new TextObject("{=FoEx03}Go to {EXTOVILL} and teach the locals a lesson.").SetTextVariable("EXTOVILL", _extovillage.ToString());
                    return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
                }
                else
                {
                    return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
                }
            }


        }
        /// <summary>
        /// The robbery follows the extortion pattern, with relation 14+ and a 12-day cooldown, and
        /// stays blocked while a castle target is set.
        /// </summary>
        private bool ActionRob_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods; // essentially same as exto
                _townRobTiming.TryGetValue(setCur.StringId, out var robLast);

                BanditryMenuCond(robLast, setCur, 14, 12, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                // A set castle target always wins over the shared result and tells the player
                // where to go next.
                if (_robcastle != null)
                {
                    shouldBeDisabled = true;
                    heroCanDoIt = false;
                    resultDisable = new TextObject("{=FoRob03}Go to {ROBCAST} and meet your contact in the tavern district.").SetTextVariable("ROBCAST", _robcastle.ToString());
                    return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
                }
                else
                {
                    return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
                }
            }
        }

        /// <summary>
        /// Leave options of the module's menus; other behaviours use it too.
        /// </summary>
        public static bool BackCondition(MenuCallbackArgs args)
        {
            // No checks, so leaving is always available.
            args.optionLeaveType = GameMenuOption.LeaveType.Leave;
            return true;
        }
        /// <summary>
        /// Always visible; only the hostile-action leave type is set.
        /// </summary>
        private bool AttackCondition(MenuCallbackArgs args)
        {
            args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
            return true;
        }
        /// <summary>
        /// Insurance scam: same visibility rules as extortion, followed by the shared checks and
        /// two scam-specific blocks.
        /// </summary>
        private bool ActionInsu_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
                _townInsuScamTiming.TryGetValue(setCur.StringId, out var insuLast);

                // Insurance scam needs relation 18+ and a 14-day cooldown.
                BanditryMenuCond(insuLast, setCur, 18, 14, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                // A scam still running (key 91) overrides whatever BanditryMenuCond decided; the
                // caravan needs a merchant or artisan of this town as its owner.
                if (_crimeValue.ContainsKey(91))
                {
                    shouldBeDisabled = true;
                    heroCanDoIt = false;
                    resultDisable = new TextObject("{=FoInsu09}The caravan of your last insurance scam is still on the road.");
                }
                else if (!setCur.Notables.Any(x => x.IsMerchant || x.IsArtisan))
                {
                    shouldBeDisabled = true;
                    heroCanDoIt = false;
                    resultDisable = new TextObject("{=FoInsu10}No merchant of this town owns a caravan.");
                }
                return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
            }
        }
        /// <summary>
        /// The caravan heist is hidden without a gang leader and in towns the player owns; the
        /// shared checks then decide whether it is enabled.
        /// </summary>
        private bool ActionCarambush_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            // As for the tribute, a territory shows the heist only once a gang leader is assigned
            // there; the backup is then free.
            else if (_territoryList.Contains(setCur.StringId) && !_assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.ForceToGiveGoods;
                _townCarambushTiming.TryGetValue(setCur.StringId, out var heistLast);

                // The heist needs relation 22+ and an 18-day cooldown, counted from the fight.
                BanditryMenuCond(heistLast, setCur, 22, 18, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
            }
        }
        /// <summary>
        /// The gang leader trial is hidden in territory and assigned towns; it uses the shared
        /// checks with no relation limit and a 10-day cooldown.
        /// </summary>
        private bool ActionDomi_cond(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // check gangleader exist
            if (_gangLeader == null)
            {
                return false;
            }
            else if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            else if (_territoryList.Contains(setCur.StringId) || _assignedGl.ContainsKey(setCur.StringId))
            {
                return false;
            }
            else
            {
                args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
                // Only a partnership stores a time here, so a new trial in the same town waits 10
                // days after the last one.
                _townDomiTiming.TryGetValue(setCur.StringId, out var domiLast);

                // Limit 0 means the relation requirement is handled by the duel check below, not
                // by the shared gate.
                BanditryMenuCond(domiLast, setCur, 0, 10, out var shouldBeDisabled, out var heroCanDoIt, out var resultDisable);

                // Below relation 40 the gang leader only takes the duel once no alley of the town
                // is held by a gang (the forcing path of the option).
                if (!shouldBeDisabled && _gangLeader.GetRelationWithPlayer() < 40f && setCur.Alleys.Any(x => x.State == Alley.AreaState.OccupiedByGangster))
                {
                    shouldBeDisabled = true;
                    heroCanDoIt = false;
                    resultDisable = new TextObject("{=FoGaTr11}{GANGLEAD} will not accept your challenge. You need a relation of {LIMITREL}+, or take back every alley held by the gangs of this town.").SetTextVariable("GANGLEAD", _gangLeader.Name.ToString()).SetTextVariable("LIMITREL", 40);
                }
                return MenuHelper.SetOptionProperties(args, heroCanDoIt, shouldBeDisabled, resultDisable);
            }
        }
        /// <summary>
        /// The plot is shown in any town the player does not own; its price appears as a tooltip,
        /// and it is disabled while wounded or in any army.
        /// </summary>
        private bool ActionPlot(MenuCallbackArgs args)
        {
            Settlement setCur = Settlement.CurrentSettlement;
            // A ruler does not plot against his own town.
            if (setCur.Owner != null && setCur.Owner.IsHumanPlayerCharacter)
            {
                return false;
            }
            // Same cost as the option: prosperity times 4.5 against a faction at war with the
            // player, times 8.5 otherwise.
            float cost = setCur.Town.Prosperity * 4.5f;
            // With 4000 prosperity the plot costs 18000 against a faction at war with the player's
            // clan and 34000 otherwise; the tooltip shows the value cast to an integer.
            if (!setCur.OwnerClan.MapFaction.IsAtWarWith(Hero.MainHero.Clan.MapFaction))
            {
                cost = setCur.Town.Prosperity * 8.5f;
            }
            args.Tooltip = new TextObject("{=FoDiagm105}Will cost you {COST}{GOLD_ICON}.").SetTextVariable("COST", (int)cost);
            args.optionLeaveType = GameMenuOption.LeaveType.HostileAction;
            bool disabledPlot = false;
            bool enabledPlot = true;
            TextObject plotText = new TextObject("OK");
            // Gold is checked by the option itself; the riot after a success needs a fit hero
            // outside any army.
            if (Hero.MainHero.IsWounded)
            {
                disabledPlot = true;
                enabledPlot = false;
                plotText = new TextObject("{=FoCom66}You are wounded.");
            }
            else if (Hero.MainHero.PartyBelongedTo != null && Hero.MainHero.PartyBelongedTo.Army != null)
            {
                // Any army blocks the plot, whoever leads it, unlike the shared gate, which only
                // blocks when the main party leads.
                disabledPlot = true;
                enabledPlot = false;
                plotText = new TextObject("{=FoCom65}Not available while in an army.");
            }
            return MenuHelper.SetOptionProperties(args, enabledPlot, disabledPlot, plotText);
        }

    }
}
