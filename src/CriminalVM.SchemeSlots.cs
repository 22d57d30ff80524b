/*
 * Manages two scheme slots, 7 and 8, and the agent counts on the criminal screen, all through
 * shared state on FourberieBehavior. Nearly all of that state is in the integer dictionary
 * _crimeValue. Agent counts sit under 300, 310 and 320, each with a second count one key higher.
 * Each slot keeps its scheme type under the slot number, a button gate under slot*10+4, and status
 * under slot*100+N. The victim is stored under "victim" plus the slot in _stringHeroDico, and the
 * start time under the slot in _campaignTimeDictio. Button handlers change these entries, then
 * remove and rebuild the view layer, so the bound getters read the new values.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;

namespace Fourberie
{
    public partial class CriminalVM : ViewModel
    {

        /// <summary>
        /// Moves up to 20 saboteurs from the count under key 300 into a new party. With 35 stored,
        /// toPack is 20 and 15 stay behind. With 7 stored, all 7 are packed and 0 stay.
        /// </summary>
        public void PackAgents()
        {
            // Determine the max number of saboteurs to pack.
            int numSab;
            // TryGetValue leaves numSab at 0 when key 300 is absent, so toPack becomes 0 and the
            // party is created empty.
            FourberieBehavior._crimeValue.TryGetValue(300, out numSab);
            int max = 20;
            int toPack;
            if (numSab > max)
            {
                toPack = max;
            }
            else
            {
                toPack = numSab;
            }
            FourberieBehavior._crimeValue.TryGetValue(300, out numSab);
            // The packed amount is taken off the stored count, so the troops are never counted
            // both in the party and in key 300. UnpackAgents adds them back.
            FourberieBehavior._crimeValue[300] = numSab - toPack;
            // The new party replaces any reference already held in _agentsParty.
            FourberieBehavior._agentsParty = FourberieBehavior.CreateVirtualParty("fb_saboteurs_party", new TextObject("{=FoAgeOp17}Saboteurs"));
            // The roster is cleared before adding, so the party holds only the saboteurs just
            // packed.
            FourberieBehavior._agentsParty.MemberRoster.Clear();
            // All packed agents enter as the tier-1 saboteur character, whatever troops were
            // counted.
            FourberieBehavior._agentsParty.MemberRoster.AddToCounts(Game.Current.ObjectManager.GetObject<CharacterObject>("fb_saboteur_tier_1"), toPack, false, 0, 0, true, -1);
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x06}Saboteur party created. (Left Ctrl + Right Click to manage)").ToString(), Colors.Green));
        }

        /// <summary>
        /// Returns every troop in the saboteur party to the counts, then destroys the party. Does
        /// nothing when no party exists.
        /// </summary>
        public void UnpackAgents()
        {
            if (FourberieBehavior._agentsParty != null)
            {
                foreach (var party in FourberieBehavior._agentsParty.MemberRoster.GetTroopRoster())
                {
                    // Tier-1 saboteurs go back to key 300. Every other troop type in the roster is
                    // added to key 301, the bracketed count shown by SabStr.
                    if (party.Character == Game.Current.ObjectManager.GetObject<CharacterObject>("fb_saboteur_tier_1"))
                    {
                        int numSab;
                        FourberieBehavior._crimeValue.TryGetValue(300, out numSab);
                        // Counts are added, not overwritten. Unpacking 20 saboteurs while 15 are
                        // stored leaves 35.
                        FourberieBehavior._crimeValue[300] = numSab + party.Number;
                    }
                    else
                    {
                        int numSab2;
                        FourberieBehavior._crimeValue.TryGetValue(300+1, out numSab2);
                        FourberieBehavior._crimeValue[300+1] = numSab2 + party.Number;
                    }
                }
                // The party is destroyed only after the loop has read its roster, because the
                // counts come from that roster.
                DestroyPartyAction.Apply(null, FourberieBehavior._agentsParty);
                // Clearing the reference makes the null check above skip a second unpack.
                FourberieBehavior._agentsParty = null;

            }
        }

        /// <summary>
        /// Text for the saboteur line. Key 300 gives the main number and key 301 the bracketed one;
        /// a missing key reads as 0. With 12 and 3 stored, it shows "Saboteurs: 12 (+3)".
        /// </summary>
        [DataSourceProperty]
        public string SabStr
        {
            get
            {
                int numSab;
                FourberieBehavior._crimeValue.TryGetValue(300, out numSab);
                int numSab2;
                FourberieBehavior._crimeValue.TryGetValue(300+1, out numSab2);
                string str=new TextObject("{=FoAgeOp17}Saboteurs").ToString()+": "+numSab.ToString()+" (+"+numSab2.ToString()+")";
                return str;
            }
        }

        /// <summary>
        /// Same format as SabStr, reading spies from keys 310 and 311.
        /// </summary>
        [DataSourceProperty]
        public string SpyStr
        {
            get
            {
                int numSpy;
                FourberieBehavior._crimeValue.TryGetValue(310, out numSpy);
                int numSpy2;
                FourberieBehavior._crimeValue.TryGetValue(310+1, out numSpy2);
                string str = new TextObject("{=FoAgeOp04}Spies").ToString() + ": " + numSpy.ToString() + " (+" + numSpy2.ToString() + ")";
                return str;
            }
        }

        /// <summary>
        /// Same format as SabStr, reading assassins from keys 320 and 321.
        /// </summary>
        [DataSourceProperty]
        public string AssStr
        {
            get
            {
                int numAss;
                FourberieBehavior._crimeValue.TryGetValue(320, out numAss);
                int numAss2;
                FourberieBehavior._crimeValue.TryGetValue(320+1, out numAss2);
                string str = new TextObject("{=FoAgeOp05}Assassins").ToString() + ": " + numAss.ToString() + " (+" + numAss2.ToString() + ")";
                return str;
            }
        }

        [DataSourceProperty]
        public string UrAgStr
        {
            get
            {
                string str = new TextObject("{=FoAgeOp22}Your agents").ToString();
                return str;
            }
        }


        /// <summary>
        /// Bonus buttons for slot 7 hand off to FourberieBehavior with the slot number.
        /// </summary>
        public void SchBonus1Up()
        {
            FourberieBehavior.BonUpg(7);
        }

        public void SchBonus1Do()
        {
            FourberieBehavior.BonDowng(7);
        }

        /// <summary>
        /// Removing key 750 resets slot 7's bonus level. UpdateLayout is called on the shared layer
        /// so the screen reflects the removal.
        /// </summary>
        public void SchBonus1Re()
        {
            FourberieBehavior._crimeValue.Remove(7 * 100 + 50);
            FourberieBehavior.layer.UpdateLayout();
        }

        public void SchBonus2Up()
        {
            FourberieBehavior.BonUpg(8);
        }

        public void SchBonus2Do()
        {
            FourberieBehavior.BonDowng(8);
        }

        /// <summary>
        /// Slot 8 version of SchBonus1Re. It removes key 850 and refreshes the layout.
        /// </summary>
        public void SchBonus2Re()
        {
            FourberieBehavior._crimeValue.Remove(8 * 100 + 50);
            FourberieBehavior.layer.UpdateLayout();
        }

        /// <summary>
        /// Slot 7's scheme selection is passed to FourberieBehavior.SchemeSel.
        /// </summary>
        public void Scheme1Sel()
        {
            FourberieBehavior.SchemeSel(7);
        }
        /// <summary>
        /// Main button for slot 7, which acts in one of three ways. It does nothing until both a
        /// victim and a scheme type are stored for the slot. If the scheme has not started, it
        /// checks gold and agents and starts it. If it is in progress, it offers to abort. If it is
        /// completed, it clears the slot.
        /// </summary>
        public void SchemeAllBut()
        {
            int schtype;
            Hero target;
            if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + 7.ToString(), out target) && FourberieBehavior._crimeValue.TryGetValue(7, out schtype))
            {
                // Slot 7's state keys are 7*100+N. 740 marks a scheme in progress, 741 a completed
                // one, 710 a success detail, 720 failed and discovered, 730 failed but covered,
                // 750 the bonus level. 7 holds the scheme type and 74 gates the scheme buttons.
                if (!FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 40) && !FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 41)) // Scheme not in progress
                {// Display prep requirements
                    // Up-front cost in denars by scheme type. A bribe (type 4) costs nothing here.
                    // Any type outside 1 to 6 costs 0.
                    int GoldBribe = 0;
                    int GoldMurder = 35000;
                    int GoldFoodP = 5000;
                    int GoldKidn = 35000;
                    int GoldScandal = 10000;
                    int GoldBlackm = 10000;
                    // Example: type 3 (murder) picks GoldMurder, so the scheme needs 35000 denars.
                    int cost = (schtype == 1 ? GoldScandal : (schtype == 2 ? GoldBlackm : (schtype == 3 ? GoldMurder : (schtype == 4 ? GoldBribe : (schtype == 5 ? GoldFoodP : (schtype == 6 ? GoldKidn : 0))))));

                    // Duration of the scheme in days.
                    int minDurBrib = 2;
                    int maxDurBrib = 4;
                    int minDurMurd = 7;
                    int maxDurMurd = 10;
                    int durFood = 1;
                    int minDurKidn = 4;
                    int maxDurKidn = 6;
                    int minDurScan = 3;
                    int maxDurScan = 6;
                    int minDurBlac = 5;
                    int maxDurBlac = 7;
                    // Random.Next excludes its upper bound. A scandal (type 1) lasts 3, 4 or 5
                    // days, a murder 7 to 9, and food poisoning always 1 day.
                    Random rng = new Random();
                    int schDuration;
                    schDuration = (schtype == 1 ? rng.Next(minDurScan, maxDurScan) : (schtype == 2 ? rng.Next(minDurBlac, maxDurBlac) : (schtype == 3 ? rng.Next(minDurMurd, maxDurMurd) : (schtype == 4 ? rng.Next(minDurBrib, maxDurBrib) : (schtype == 5 ? durFood : (schtype == 6 ? rng.Next(minDurKidn, maxDurKidn) : 0))))));

                    // Chooses which agent pool the scheme needs. Key 310 (spies) covers types 1,
                    // 2, 4 and 5. Key 320 (assassins) covers types 3 and 6. An unknown type gives
                    // key 0.
                    int schAgent = (schtype == 1 ? 310 : (schtype == 2 ? 310 : (schtype == 3 ? 320 : (schtype == 4 ? 310 : (schtype == 5 ? 310 : (schtype == 6 ? 320 : 0))))));


                    // The gold check comes first, so a player lacking both gold and agents sees
                    // only the gold message.
                    if (Hero.MainHero.Gold < cost)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=QOWyEJrm}You don't have enough denars.").ToString(), new TextObject("{=FoPlot16}You need {COST}{GOLD_ICON} to support your scheme.").SetTextVariable("COST", cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                        return;
                    }

                    int numAgent;
                    FourberieBehavior._crimeValue.TryGetValue(schAgent, out numAgent);
                    string agentName = (schAgent == 310 ? new TextObject("{=FoAgeOp04}Spies").ToString() : new TextObject("{=FoAgeOp05}Assassins").ToString());
                    // Only the presence of at least one agent in the chosen pool is checked here.
                    // Whatever the scheme consumes is left to SchemeAction.
                    if (numAgent<1)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoAgeOp23}No agents").ToString(), new TextObject("{=FoAgeOp24}Agent needed for this scheme: {AGT}").SetTextVariable("AGT", agentName).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                        return;
                    }
                    // SchemeAction gets the rolled duration, cost and agent key. Then
                    // DeleteVMLayer and SchemeRoomVM rebuild the screen, the same pair used after
                    // each state change in this class.
                    FourberieBehavior.SchemeAction(7, schtype, cost, schDuration, schAgent);
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();

                }
                else if(FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 40)) // scheme in progress
                {
                    // Only the positive button aborts. The negative delegate is empty, so "Wait a
                    // second!" just closes the inquiry and leaves the scheme running.
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm30}Abort the scheme").ToString(), new TextObject("{=FoPlot05}Stop everything (You will not be refunded)").ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom26}Wait a second!").ToString(), delegate ()
                    {

                        FourberieBehavior.AbortScheme(7);
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();

                    }, delegate ()
                    {

                    }, "", 0f, null, null, null), true, false);

                }
                else if (FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 41)) // Scheme completed
                {// Clean up the data
                    // Clears every per-slot entry of the finished scheme, so the slot reads as
                    // empty again: type, victim, gate 74, completion flag, the three outcome keys,
                    // bonus 750 and the start time. Key 740 needs no removal, because this branch
                    // runs only when 740 is absent.
                    FourberieBehavior._crimeValue.Remove(7);
                    FourberieBehavior._stringHeroDico.Remove("victim"+7.ToString());
                    FourberieBehavior._crimeValue.Remove(7*10 + 4);
                    FourberieBehavior._crimeValue.Remove(7 * 100 + 41);
                    FourberieBehavior._crimeValue.Remove(7 * 100 + 10);
                    FourberieBehavior._crimeValue.Remove(7 * 100 + 20);
                    FourberieBehavior._crimeValue.Remove(7 * 100 + 30);
                    FourberieBehavior._crimeValue.Remove(7 * 100 + 50);
                    FourberieBehavior._campaignTimeDictio.Remove(7);
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();
                }
            }
        }


        /// <summary>
        /// Button caption for slot 7. The completed check runs last, so if both 740 and 741 exist,
        /// "Complete" wins over "Abort".
        /// </summary>
        public string SchemAllButStr
        {
            get
            {
                string str = new TextObject("{=FoSchRm31}Proceed").ToString();
                if (FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 40)) // Scheme in progress
                {
                    str = new TextObject("{=FoSchRm32}Abort").ToString();
                }
                if (FourberieBehavior._crimeValue.ContainsKey(7 * 100 + 41)) // Scheme completed
                {
                    str = new TextObject("{=FoSchRm33}Complete").ToString();
                }
                return str;
            }
        }

        /// <summary>
        /// True while key 550 is absent from _crimeValue.
        /// </summary>
        public bool blockSceneEnf
        {
            get
            {
                return !FourberieBehavior._crimeValue.ContainsKey(550);
            }
        }

        /// <summary>
        /// Passes through FourberieBehavior.EnforcerCond unchanged.
        /// </summary>
        public bool blockEnf
        {
            get
            {
                return FourberieBehavior.EnforcerCond();
            }
        }


        public bool blockSchem1
        {
            get
            {
                int schtype;
                // True while key 74 is absent; key 74 controls the slot 7 scheme buttons.
                return !FourberieBehavior._crimeValue.TryGetValue(7 * 10 + 4, out schtype);
            }
        }
        public bool blockSchem1b
        {
            get
            {
                Hero target;
                int schtype;
                // True only when a victim is chosen for slot 7 and key 74 is absent.
                return FourberieBehavior._stringHeroDico.TryGetValue("victim" + 7.ToString(), out target) && !FourberieBehavior._crimeValue.TryGetValue(7 * 10 + 4, out schtype);
            }
        }


        public bool blockSee1
        {
            get
            {
                int schtype;
                // Requires key 74 absent, a non-null _kingval, and a SchemeNet value of at least
                // 20.
                return !FourberieBehavior._crimeValue.TryGetValue(7 * 10 + 4, out schtype) && ( FourberieBehavior._kingval!=null && FourberieBehavior.SchemeNet(FourberieBehavior._kingval)>=20);
            }
        }


        /// <summary>
        /// Shows the chosen scheme's name only when both a victim and a type are stored for slot 7.
        /// Otherwise, or for a type outside 1 to 6, it prompts to select a scheme.
        /// </summary>
        public string SchemeSelStr
        {
            get
            {
                int i = 7;
                int schval;
                Hero target;
                if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + i.ToString(), out target) && FourberieBehavior._crimeValue.TryGetValue(i, out schval))
                {
                    if (schval == 1)
                        return new TextObject("{=FoSchRm03}Scandal").ToString();
                    if (schval == 2)
                        return new TextObject("{=FoSchRm04}Blackmail").ToString();
                    if (schval == 3)
                        return new TextObject("{=FoSchRm05}Murder").ToString();
                    if (schval == 4)
                        return new TextObject("{=FoSchRm02}Bribe").ToString();
                    if (schval == 5)
                        return new TextObject("{=FoSchRm117}Food poisoning").ToString();
                    if (schval == 6)
                        return new TextObject("{=Fov129x037}Kidnapping").ToString();
                }


                return new TextObject("{=FoSchRm01}Select a scheme").ToString();

            }
        }
        /// <summary>
        /// Empty unless the slot 7 victim belongs to a clan in a kingdom. The clan and kingdom null
        /// checks come before the type lookup, so a victim without a kingdom never reaches
        /// SchemeSucc.
        /// </summary>
        public string SchemeSuccStr
        {
            get
            {
                int i = 7;
                Hero target;
                int schval;
                if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + i.ToString(), out target) && target.Clan!=null && target.Clan.Kingdom !=null && FourberieBehavior._crimeValue.TryGetValue(i, out schval))
                {
                    // The success chance comes from SchemeSucc and the coverage from SchemeBaNet.
                    // Both are shown as whole-number percentages.
                    int success = FourberieBehavior.SchemeSucc(i, schval, true);
                    int coverage = FourberieBehavior.SchemeBaNet(i);
                   
                    return new TextObject("{=FoSchRm34}Success: {SUCC}% (Covered {COV}%)").SetTextVariable("SUCC", success.ToString()).SetTextVariable("COV", coverage.ToString()).ToString();
                }

                return "";
            }
        }


        /// <summary>
        /// Needs a scheme type, a victim and a victim clan. The grudge is read from _stringClanDico
        /// by the clan's StringId, and a missing entry reads as 0.
        /// </summary>
        public string SchemeGrudStr
        {
            get
            {
                int i = 7;
                int schval;
                if (FourberieBehavior._crimeValue.TryGetValue(i, out schval))

                {
                    Hero target;
                    if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + i.ToString(), out target))
                    {
                        if (target.Clan != null)
                        {
                            int grudge;
                            FourberieBehavior._stringClanDico.TryGetValue(target.Clan.StringId, out grudge);
                            // Integer division halves the grudge and drops any remainder. A grudge
                            // of 15 shows "-7%" and a grudge of 1 shows "-0%".
                            return new TextObject("{=FoSchRm35}Grudge penalty: -{GRU}%").SetTextVariable("GRU", (grudge/2).ToString()).ToString();

                        }

                    }
                }

                return "";
            }
        }
        /// <summary>
        /// Builds the status line for slot 7 from icon markup and localized text. It returns null
        /// when no victim is chosen. It returns an empty string when a victim exists but none of
        /// the outcome keys checked below is set.
        /// </summary>
        public string SchemeStatusStr
        {
            get
            {
                int i = 7;
                string v = null;
                Hero target;
                if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + i.ToString(), out target))
                {
                    v = "";
                    string done = "<img src=\"General\\Icons\\icon_quest_done_checkmark\" extend=\"8\">";
                    string fail = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";
                    string prog = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
                    string gold = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";
                    
                    int opt;
                    int schVal;
                    // The outcome branch needs both the detail key 710 and the scheme type.
                    // Without both, the text falls through to the failed or in-progress checks.
                    if (FourberieBehavior._crimeValue.TryGetValue(i*100+10, out opt) && FourberieBehavior._crimeValue.TryGetValue(i, out schVal))
                    {
                        if (schVal == 1)
                        {
                           string st = new TextObject("{=FoSchRm36} Your target lost all of their influence and -10 loyalty in owned towns.").ToString();
                           v = done + st;
                        }
                        else if (schVal == 2)
                        {
                            string st = new TextObject("{=FoSchRm37} Your target lost ").ToString();
                            // For blackmail, the detail value is the amount of gold the target
                            // lost, followed by the coin icon. A value of 2500 shows "Your target
                            // lost 2500" and the coin.
                            v = done + st+opt.ToString()+gold;
                        }
                        else if (schVal == 3)
                        {
                            string st = new TextObject("{=FoSchRm38} Your target is dead!").ToString();
                            v = done + st;
                        }
                        else if (schVal == 4)
                        {
                            // For a bribe, a detail value of 0 means the requested amount was not
                            // paid, and any positive value is the amount paid. A negative value
                            // matches neither branch and leaves v empty.
                            if (opt == 0)
                            {
                                string st = new TextObject("{=FoSchRm39} You didn't pay the amount requested to close the deal.").ToString();
                                v = done + fail + st;
                            }
                            if (opt > 0)
                            {
                                string st = new TextObject("{=FoSchRm40} You paid ").ToString();
                                string st2 = new TextObject("{=FoSchRm41} and increased your relation with your target").ToString();
                                v = done + st + opt.ToString() + gold + st2;

                            }
                        }
                        else if (schVal == 5)
                        {
                            string st = new TextObject("{=FoSchRm120} Your target's party got poisoned!").ToString();
                            v = done + st;
                        }
                        else if (schVal == 6)
                        {
                            string st = new TextObject("{=Fov129x038} Your target is now your prisoner.").ToString();
                            v = done + st;
                        }
                    }
                    else //scheme failed or in progress
                    {
                        int opt2;
                        // The checks run in a fixed order: discovered (720), then covered (730),
                        // then in progress (740). If several keys are set, only the first one
                        // found is shown.
                        if (FourberieBehavior._crimeValue.TryGetValue(i * 100 + 20, out opt2))
                        {
                            string st = new TextObject("{=FoSchRm42} Failed and discovered...").ToString();
                            v = fail + st;

                        }
                        else if (FourberieBehavior._crimeValue.TryGetValue(i * 100 + 30, out opt2))
                        {
                            string st = new TextObject("{=FoSchRm43} Failed, but covered.").ToString();
                            v =fail+done+st;
                        }
                        else if (FourberieBehavior._crimeValue.TryGetValue(i * 100 + 40, out opt2))
                        {
                            
                            // Counts whole days since the start time stored under the slot in
                            // _campaignTimeDictio. A start at day 10.7 with now at day 13.2 gives
                            // Floor(2.5) = 2. The indexer throws KeyNotFoundException if 740 is
                            // set but no start time was stored.
                            double daynum = Math.Floor(CampaignTime.Now.ToDays - FourberieBehavior._campaignTimeDictio[i].ToDays);
                            string st = new TextObject("{=FoSchRm44} In progress for {DAYS} days.").SetTextVariable("DAYS", daynum.ToString()).ToString();
                            v = prog + st;
                        }
                    }
                }

                return v;
            }
        }

        /// <summary>
        /// Slot 8's scheme selection is passed to FourberieBehavior.SchemeSel.
        /// </summary>
        public void Scheme2Sel()
        {
            FourberieBehavior.SchemeSel(8);
        }


        /// <summary>
        /// Same flow as SchemeAllBut, with the slot held in i so every key is computed from it. The
        /// abort delegate captures i, so the confirmed abort always applies to slot 8.
        /// </summary>
        public void Scheme2AllBut()
        {
            int i = 8;
            int schtype;
            Hero target;
            if (FourberieBehavior._stringHeroDico.TryGetValue("victim" + i.ToString(), out target) && FourberieBehavior._crimeValue.TryGetValue(i, out schtype))
            {
                // Same key layout as slot 7, offset by slot number i=8: 840 is in progress, 841
                // completed, 810/820/830 outcome, 850 bonus, 8 the type, 84 the gate.
                if (!FourberieBehavior._crimeValue.ContainsKey(i * 100 + 40) && !FourberieBehavior._crimeValue.ContainsKey(i * 100 + 41)) // Scheme not in progress
                {// Display prep requirements
                    int GoldBribe = 0;
                    int GoldMurder = 35000;
                    int GoldFoodP = 5000;
                    int GoldKidn = 35000;
                    int GoldScandal = 10000;
                    int GoldBlackm = 10000;
                    // The cost table matches slot 7's: scandal and blackmail 10000, murder and
                    // kidnapping 35000, food poisoning 5000, bribe 0.
                    int cost = (schtype == 1 ? GoldScandal : (schtype == 2 ? GoldBlackm : (schtype == 3 ? GoldMurder : (schtype == 4 ? GoldBribe : (schtype == 5 ? GoldFoodP : (schtype == 6 ? GoldKidn : 0))))));

                    // Duration of the scheme in days.
                    int minDurBrib = 2;
                    int maxDurBrib = 4;
                    int minDurMurd = 7;
                    int maxDurMurd = 10;
                    int durFood = 1;
                    int minDurKidn = 4;
                    int maxDurKidn = 6;
                    int minDurScan = 3;
                    int maxDurScan = 6;
                    int minDurBlac = 5;
                    int maxDurBlac = 7;
                    Random rng = new Random();
                    int schDuration;
                    // Same duration ranges as slot 7. For example, a blackmail (type 2) rolls 5 or
                    // 6 days, because Next excludes 7.
                    schDuration = (schtype == 1 ? rng.Next(minDurScan, maxDurScan) : (schtype == 2 ? rng.Next(minDurBlac, maxDurBlac) : (schtype == 3 ? rng.Next(minDurMurd, maxDurMurd) : (schtype == 4 ? rng.Next(minDurBrib, maxDurBrib) : (schtype == 5 ? durFood : (schtype == 6 ? rng.Next(minDurKidn, maxDurKidn) : 0))))));

                    int schAgent = (schtype == 1 ? 310 : (schtype == 2 ? 310 : (schtype == 3 ? 320 : (schtype == 4 ? 310 : (schtype == 5 ? 310 : (schtype == 6 ? 320 : 0))))));


                    if (Hero.MainHero.Gold < cost)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=QOWyEJrm}You don't have enough denars.").ToString(), new TextObject("{=FoPlot16}You need {COST}{GOLD_ICON} to support your scheme.").SetTextVariable("COST", cost).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                        return;
                    }

                    int numAgent;
                    FourberieBehavior._crimeValue.TryGetValue(schAgent, out numAgent);
                    string agentName = (schAgent == 310 ? new TextObject("{=FoAgeOp04}Spies").ToString() : new TextObject("{=FoAgeOp05}Assassins").ToString());
                    if (numAgent < 1)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoAgeOp23}No agents").ToString(), new TextObject("{=FoAgeOp24}Agent needed for this scheme: {AGT}").SetTextVariable("AGT", agentName).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                        return;
                    }
                    // Starts the slot 8 scheme with the same arguments and the same layer rebuild
                    // as slot 7.
                    FourberieBehavior.SchemeAction(i, schtype, cost, schDuration, schAgent);
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();

                }
                else if (FourberieBehavior._crimeValue.ContainsKey(i * 100 + 40)) // scheme in progress
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoSchRm30}Abort the scheme").ToString(), new TextObject("{=FoPlot05}Stop everything (You will not be refunded)").ToString(), true, true, new TextObject("{=FoCom01}Okay").ToString(), new TextObject("{=FoCom26}Wait a second!").ToString(), delegate ()
                    {

                        FourberieBehavior.AbortScheme(i);
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();

                    }, delegate ()
                    {

                    }, "", 0f, null, null, null), true, false);

                }
                else if (FourberieBehavior._crimeValue.ContainsKey(i * 100 + 41)) // Scheme completed
                {// Clean up the data
                    // Removes the same per-slot keys as slot 7's cleanup, offset to slot 8 (8, 84,
                    // 841, 810, 820, 830, 850). The victim and the start time are dropped as well.
                    FourberieBehavior._crimeValue.Remove(i);
                    FourberieBehavior._stringHeroDico.Remove("victim" + i.ToString());
                    FourberieBehavior._crimeValue.Remove(i * 10 + 4);
                    FourberieBehavior._crimeValue.Remove(i * 100 + 41);
                    FourberieBehavior._crimeValue.Remove(i * 100 + 10);
                    FourberieBehavior._crimeValue.Remove(i * 100 + 20);
                    FourberieBehavior._crimeValue.Remove(i * 100 + 30);
                    FourberieBehavior._crimeValue.Remove(i * 100 + 50);
                    FourberieBehavior._campaignTimeDictio.Remove(i);
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();
                }
            }
        }

        /// <summary>
        /// Caption for slot 8 with the same precedence as slot 7: "Complete" overrides "Abort" when
        /// both flags are set.
        /// </summary>
        public string Schem2AllButStr
        {
            get
            {
                string str = new TextObject("{=FoSchRm31}Proceed").ToString();
                if (FourberieBehavior._crimeValue.ContainsKey(8 * 100 + 40)) // Scheme in progress
                {
                    str = new TextObject("{=FoSchRm32}Abort").ToString();
                }
                if (FourberieBehavior._crimeValue.ContainsKey(8 * 100 + 41)) // Scheme completed
                {
                    str = new TextObject("{=FoSchRm33}Complete").ToString();
                }
                return str;
            }
        }

        public bool blockSchem2
        {
            get
            {
                int schtype;
                // True while key 84 is absent; mirrors blockSchem1 for slot 8.
                return !FourberieBehavior._crimeValue.TryGetValue(8 * 10 + 4, out schtype);
            }
        }
        /// <summary>
        /// Mirrors blockSchem1b for slot 8. It is true only when a slot 8 victim exists and key 84
        /// is absent.
        /// </summary>
        public bool blockSchem2b
        {
            get
            {
                Hero target;
                int schtype;
                return FourberieBehavior._stringHeroDico.TryGetValue("victim" + 8.ToString(), out target) && !FourberieBehavior._crimeValue.TryGetValue(8 * 10 + 4, out schtype);
            }
        }


        public bool blockSee2
        {
            get
            {
                int schtype;
                // Mirrors blockSee1 for slot 8: key 84 absent, a non-null _kingval, and a
                // SchemeNet value of at least 20.
                return !FourberieBehavior._crimeValue.TryGetValue(8 * 10 + 4, out schtype) && (FourberieBehavior._kingval != null && FourberieBehavior.SchemeNet(FourberieBehavior._kingval) >= 20);
            }
        }


    }
}
