/*
 * Builds the display text for the second scheme slot of the criminal-operations view model, the
 * hover hints for the scheme and enterprise panels, and the two pickers that choose a victim for
 * each scheme slot. Shared state lives in dictionaries: _crimeValue holds integers, such as the
 * chosen scheme for slot 7 or 8 and scheme outcomes under slot * 100 plus 10, 20, 30 or 40.
 * _stringHeroDico holds the chosen heroes under "victim7" and "victim8", and _campaignTimeDictio
 * holds timestamps. The pickers write a victim slot and then call DeleteVMLayer and SchemeRoomVM.
 * The properties read that slot back, so their text stays empty or generic until a victim is
 * stored. Each hint method localizes a message and passes it to ShowHint, and HintEndF clears it.
 */
using Helpers;
using SandBox;
using SandBox.Missions.MissionLogics;
using SandBox.View.Map;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.SceneInformationPopupTypes;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.CampaignSystem.ViewModelCollection.Encyclopedia;
using TaleWorlds.Core;
using TaleWorlds.Engine.GauntletUI;
using TaleWorlds.Engine.Screens;
using TaleWorlds.GauntletUI.Data;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;
using TaleWorlds.ScreenSystem;
using MathF = TaleWorlds.Library.MathF;
using Settlement = TaleWorlds.CampaignSystem.Settlements.Settlement;
using Fourberie;
using static Fourberie.Main;
using Homesteads.Models;
using TaleWorlds.Core.ViewModelCollection;
using TaleWorlds.Core.ViewModelCollection.Information;
using static Fourberie.FourberieBehavior;
using TaleWorlds.Engine;


namespace Fourberie
{
    public partial class CriminalVM : ViewModel

    {

        /// <summary>
        /// Name of the scheme chosen for slot 8 (1 Scandal, 2 Blackmail, 3 Murder, 4 Bribe, 5 Food
        /// poisoning, 6 Kidnapping). It falls back to the "Select a scheme" prompt when no victim
        /// is stored, when no scheme is stored, or when the stored value is outside 1 to 6.
        /// </summary>
        public string Scheme2SelStr
        {
            get
            {
                // Slot number; it keys the scheme pick in _crimeValue and matches the "victim8"
                // hero key.
                var kval = 8;
                if (_stringHeroDico.TryGetValue("victim8", out Hero target) && _crimeValue.TryGetValue(kval, out int schemPick))
                {
                    if (schemPick == 1) { return new TextObject("{=FoSchRm03}Scandal").ToString(); }

                    if (schemPick == 2) { return new TextObject("{=FoSchRm04}Blackmail").ToString(); };

                    if (schemPick == 3) { return new TextObject("{=FoSchRm05}Murder").ToString(); };

                    if (schemPick == 4) { return new TextObject("{=FoSchRm02}Bribe").ToString(); };

                    if (schemPick == 5) { return new TextObject("{=FoSchRm117}Food poisoning").ToString(); };

                    if (schemPick == 6) { return new TextObject("{=Fov129x037}Kidnapping").ToString(); };
                }

                return new TextObject("{=FoSchRm01}Select a scheme").ToString();
            }
        }

        /// <summary>
        /// Success and cover percentages for slot 8. Both come from SchemeSucc and SchemeBaNet,
        /// called with the slot number.
        /// </summary>
        public string Scheme2SuccStr
        {
            get
            {
                var kval = 8;
                // Shown only when the victim belongs to a clan that is in a kingdom and a scheme
                // is picked; otherwise the text is empty.
                if (_stringHeroDico.TryGetValue("victim8", out Hero target) && target.Clan != null && target.Clan.Kingdom != null && _crimeValue.TryGetValue(kval, out int schemPick))
                {
                    int success = SchemeSucc(kval, schemPick, true);
                    int cover = SchemeBaNet(kval);

                    return new TextObject("{=FoSchRm34}Success: {SUCC}% (Covered {COV}%)").SetTextVariable("SUCC", success.ToString()).SetTextVariable("COV", cover.ToString()).ToString();
                }

                return "";
            }
        }

        /// <summary>
        /// Grudge penalty line for the victim's clan, shown as half the stored grudge.
        /// </summary>
        public string Scheme2GrudStr
        {
            get
            {
                var kval = 8;
                // The scheme pick is checked before the victim, so no penalty line appears until a
                // scheme is chosen.
                if (_crimeValue.TryGetValue(kval, out int schemPick))
                {
                    if (_stringHeroDico.TryGetValue("victim8", out Hero target) && target.Clan != null)
                    {
                        // When the clan has no grudge entry, TryGetValue leaves grudge at 0 and
                        // the line reads "-0%".
                        _stringClanDico.TryGetValue(target.Clan.StringId, out int grudge);

                        // Integer division drops the remainder: a grudge of 7 shows as -3%, and a
                        // grudge of 1 shows as -0%.
                        var grurgemod = grudge / 2;

                        return new TextObject("{=FoSchRm35}Grudge penalty: -{GRU}%").SetTextVariable("GRU", grurgemod.ToString()).ToString();
                    }
                }

                return "";
            }
        }

        /// <summary>
        /// Outcome line for slot 8, built from icon markup plus localized text. It returns null
        /// when no victim is stored. It returns an empty string when a victim exists but no outcome
        /// key matches, or when the scheme number is outside 1 to 6.
        /// </summary>
        public string Scheme2StatusStr
        {
            get
            {
                var kval = 8;

                string schemeresult = null;

                if (_stringHeroDico.TryGetValue("victim8", out Hero target))
                {
                    schemeresult = "";
                    string daggersuccess = "<img src=\"General\\Icons\\icon_quest_done_checkmark\" extend=\"8\">";
                    string daggerfail = "<img src=\"General\\Icons\\icon_quest_failed_mark\" extend=\"5\">";
                    string daggerprogress = "<img src=\"General\\Icons\\icon_story_quest_active_square\" extend=\"8\">";
                    string denarisicon = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";

                    // Key 810 (8 * 100 + 10) holds the result value of a finished scheme;
                    // Blackmail and Bribe print it as a coin amount. The scheme pick must also
                    // exist, otherwise control falls through to the failure and progress checks
                    // below.
                    if (_crimeValue.TryGetValue(kval * 100 + 10, out int mod) && _crimeValue.TryGetValue(kval, out int schemPick))
                    {
                        if (schemPick == 1)
                        {
                            var rep1 = new TextObject("{=FoSchRm36} Your target lost all of their influence and -10 loyalty in owned towns.").ToString();

                            schemeresult = daggersuccess + rep1;
                        }
                        else if (schemPick == 2)
                        {
                            var rep2 = new TextObject("{=FoSchRm37} Your target lost ").ToString();

                            schemeresult = daggersuccess + rep2 + mod.ToString() + denarisicon;
                        }
                        else if (schemPick == 3)
                        {
                            var rep3 = new TextObject("{=FoSchRm38} Your target is dead!").ToString();

                            schemeresult = daggersuccess + rep3;
                        }
                        else if (schemPick == 4)
                        {
                            // For a Bribe, a stored amount of 0 means the deal was not paid. The
                            // line then carries both the success and the failure icon.
                            if (mod == 0)
                            {
                                var rep4 = new TextObject("{=FoSchRm39} You didn't pay the amount requested to close the deal.").ToString();

                                schemeresult = daggersuccess + daggerfail + rep4;
                            }

                            // A negative Bribe amount matches neither branch and leaves the result
                            // as an empty string.
                            if (mod > 0)
                            {
                                var rep5 = new TextObject("{=FoSchRm40} You paid ").ToString();
                                var rep6 = new TextObject("{=FoSchRm41} and increased your relation with your target").ToString();

                                schemeresult = daggersuccess + rep5 + mod.ToString() + denarisicon + rep6;
                            }
                        }
                        else if (schemPick == 5)
                        {
                            var rep7 = new TextObject("{=FoSchRm120} Your target's party got poisoned!").ToString();

                            schemeresult = daggersuccess + rep7;
                        }
                        else if (schemPick == 6)
                        {
                            var rep7 = new TextObject("{=Fov129x038} Your target is now your prisoner.").ToString();

                            schemeresult = daggersuccess + rep7;
                        }
                    }
                    else
                    {
                        // Failure and progress keys are checked in a fixed priority: 820
                        // (discovered), then 830 (covered), then 840 (in progress). Only the first
                        // one present is reported.
                        if (_crimeValue.TryGetValue(kval * 100 + 20, out mod))
                        {
                            var fail1 = new TextObject("{=FoSchRm42} Failed and discovered...").ToString();

                            schemeresult = daggerfail + fail1;
                        }
                        else if (_crimeValue.TryGetValue(kval * 100 + 30, out mod))
                        {
                            var fail2 = new TextObject("{=FoSchRm43} Failed, but covered.").ToString();

                            schemeresult = daggerfail + daggersuccess + fail2;
                        }
                        else if (_crimeValue.TryGetValue(kval * 100 + 40, out mod))
                        {
                            // Days since the start time stored under key 8, rounded down: a start
                            // 3.7 days ago prints "3". This indexer throws if no time was stored
                            // under that key.
                            double timer = Math.Floor(CampaignTime.Now.ToDays - _campaignTimeDictio[kval].ToDays);

                            var fail3 = new TextObject("{=FoSchRm44} In progress for {DAYS} days.").SetTextVariable("DAYS", timer.ToString()).ToString();

                            schemeresult = daggerprogress + fail3;
                        }
                    }
                }

                return schemeresult;
            }
        }

        /// <summary>
        /// Shows the modifier list for the scheme picked in slot 7; HintSchem2 does the same for
        /// slot 8. Murder, Food poisoning and Kidnapping (3, 5, 6) share one list.
        /// </summary>
        public void HintSchem1()
        {
            string hintmsg = null;

            var kval = 7;

            if (_stringHeroDico.TryGetValue("victim7", out Hero target) && _crimeValue.TryGetValue(kval, out int schemPick))
            {
                if (schemPick == 1)
                {
                    hintmsg = new TextObject("{=FoSchRm45}+1% per fief.{newline}+5%: Married, Children, Impulsive.{newline}-5%: Cautious.").ToString();
                }
                else if (schemPick == 2)
                {
                    hintmsg = new TextObject("{=FoSchRm46}+1% per fief.{newline}+5%: Married, Children, Impulsive.{newline}-5%: Closefisted.{newline}-15%: Leader.{newline}-20%: Ruler.").ToString();
                }
                else if (schemPick == 3 || schemPick == 5 || schemPick == 6)
                {
                    hintmsg = new TextObject("{=FoSchRm47}+5%: Impulsive.{newline}-5%: Cautious, Calculating.{newline}-15%: Leader.{newline}-20%: Ruler.").ToString();
                }
                else if (schemPick == 4)
                {
                    hintmsg = new TextObject("{=FoSchRm48}+20%: Clan gold under 15K.{newline}+10%: Clan gold under 30K.{newline}-20%: Honest.{newline}-10%: Clan gold above 30K.{newline}-20%: Clan gold above 45K.{newline}-40%: Clan gold above 60K.").ToString();
                }

                // A hint is shown only when both the victim and the scheme pick exist for the
                // slot.
                MBInformationManager.ShowHint(hintmsg);
            }
        }

        /// <summary>
        /// Mirror of HintSchem1 for slot 8, keyed by "victim8" and crime key 8.
        /// </summary>
        public void HintSchem2()
        {
            string hintmsg = null;

            var kval = 8;

            if (_stringHeroDico.TryGetValue("victim8", out Hero target) && _crimeValue.TryGetValue(kval, out int schemPick))
            {
                if (schemPick == 1)
                {
                    hintmsg = new TextObject("{=FoSchRm45}+1% per fief.{newline}+5%: Married, Children, Impulsive.{newline}-5%: Cautious.").ToString();
                }
                else if (schemPick == 2)
                {
                    hintmsg = new TextObject("{=FoSchRm46}+1% per fief.{newline}+5%: Married, Children, Impulsive.{newline}-5%: Closefisted.{newline}-15%: Leader.{newline}-20%: Ruler.").ToString();
                }
                else if (schemPick == 3 || schemPick == 5 || schemPick == 6)
                {
                    hintmsg = new TextObject("{=FoSchRm47}+5%: Impulsive.{newline}-5%: Cautious, Calculating.{newline}-15%: Leader.{newline}-20%: Ruler.").ToString();
                }
                else if (schemPick == 4)
                {
                    hintmsg = new TextObject("{=FoSchRm48}+20%: Clan gold under 15K.{newline}+10%: Clan gold under 30K.{newline}-20%: Honest.{newline}-10%: Clan gold above 30K.{newline}-20%: Clan gold above 45K.{newline}-40%: Clan gold above 60K.").ToString();
                }

                MBInformationManager.ShowHint(hintmsg);
            }
        }

        /// <summary>
        /// Shows a prompt only while the network score for the selected kingdom is under 20. At 20
        /// or above, or with no kingdom selected, nothing is shown.
        /// </summary>
        public void HintCoverF()
        {
            if (_kingval != null)
            {
                if (SchemeNet(_kingval) < 20)
                {
                    var netmsg = new TextObject("{=FoSchRm49}Expand your network to 20% or higher in this kingdom to collect more information.").ToString();

                    MBInformationManager.ShowHint(netmsg);
                }
            }
        }

        /// <summary>
        /// Splits the selected kingdom's clans by mercenary service. For example, 10 clans with 3
        /// under mercenary service show 7 noble clans and 3 mercenaries.
        /// </summary>
        public void HintClansKF()
        {
            var kval = _kingval;

            if (kval != null)
            {
                var clanlist = kval.Clans.Count(s => !s.IsUnderMercenaryService);
                var merclist = kval.Clans.Count(s => s.IsUnderMercenaryService);

                var statsmsg = new TextObject("{=FoSchRm50}Noble clans: {NOB}{newline}Mercenaries: {MERC}").SetTextVariable("NOB", clanlist.ToString()).SetTextVariable("MERC", merclist.ToString()).ToString();

                MBInformationManager.ShowHint(statsmsg);
            }
        }

        /// <summary>
        /// The presence of crime key 1 picks the running-smuggling text; without it the hint
        /// describes opening the routes. The stored value itself is not read.
        /// </summary>
        public void HintSmugF()
        {
            string infomsg = new TextObject("{=FoCrimEnt22}+3 smugglers per partnership.{newline}Smugglers greatly increase your profit.{newline}Logistics slightly increases your profit and warehouse max capacity.{newline}Receive free goods in your warehouse every day.").ToString();

            if (!_crimeValue.TryGetValue(1, out int value))
            {
                infomsg = new TextObject("{=FoCrimEnt23}Open up smuggling routes.{newline}Your paymaster will collect denars from your territory and partnerships.{newline}Receive free goods in your warehouse every day.").ToString();
            }

            MBInformationManager.ShowHint(infomsg);
        }

        /// <summary>
        /// Same pattern as HintSmugF: crime key 2 switches from the opening text to the bonuses of
        /// an open place of entertainment.
        /// </summary>
        public void HintDenF()
        {
            string infomsg = new TextObject("{=FoCrimEnt24}+1 worker slot per 5 points in comfort level.{newline}Cost of -Reveal your good fortune- is halved in the town where you have your base.{newline}+1 to hangout recruitment per 10 workers.{newline}Comfort will increase hangout max capacity.").ToString();

            if (!_crimeValue.TryGetValue(2, out int value))
            {
                infomsg = new TextObject("{=FoCrimEnt25}Open a place of entertainment.{newline}Profit is based on main base town prosperity.{newline}Unlock additional bonuses.").ToString();
            }

            MBInformationManager.ShowHint(infomsg);
        }

        /// <summary>
        /// Same pattern with crime key 3, for the place of pleasure.
        /// </summary>
        public void HintHousF()
        {
            string infomsg = new TextObject("{=FoCrimEnt26}+1 servant slot per 5 points in comfort level.{newline}Healing cost is halved.{newline}Receive a morale boost when entering your base.{newline}+1 to hangout recruitment per 10 servants.{newline}Comfort will increase hangout max capacity.").ToString();

            if (!_crimeValue.TryGetValue(3, out int value))
            {
                infomsg = new TextObject("{=FoCrimEnt27}Open a place of pleasure.{newline}Profit is based on main base town prosperity.{newline}Unlock additional bonuses.").ToString();
            }

            MBInformationManager.ShowHint(infomsg);
        }

        public void HintPaymF()
        {
            var infomsg = new TextObject("{=FoCrimEnt28}The roguery skill level of your paymaster will impact the global profit of your enterprise. The higher, the better!").ToString();

            MBInformationManager.ShowHint(infomsg);
        }

        /// <summary>
        /// Weekly recruit cap: one per territory, plus one per full ten under crime keys 21 and 31.
        /// With 4 territories, 25 under key 21 and 12 under key 31, the cap is 4 + 2 + 1 = 7.
        /// </summary>
        public void HintLadsF()
        {
            var ladscountmax = _territoryList.Count();

            if (_crimeValue.TryGetValue(21, out _))
            {
                ladscountmax = ladscountmax + _crimeValue[21] / 10;
            }

            if (_crimeValue.TryGetValue(31, out _))
            {
                ladscountmax = ladscountmax + _crimeValue[31] / 10;
            }

            string infomsg = new TextObject("{=FoCrimEnt29}Recruit new lads every week.{newline}Based on your territory + bonus from workers/servants.{newline}Will stop once max capacity is reached.{newline}Current weekly max rate is +").ToString();

            // The number is appended after the localized text, which ends in "+", instead of being
            // passed as a text variable.
            var newinfomsg = infomsg + ladscountmax.ToString();

            MBInformationManager.ShowHint(newinfomsg);
        }

        /// <summary>
        /// Countdown for the setup period started at the time stored under key 500. It shows while
        /// at most 5 days have elapsed, and the remaining days drop the fraction. After 2.6 days it
        /// shows 3, and at exactly 5 days it shows 0.
        /// </summary>
        public void HintWaitF()
        {
            if (_campaignTimeDictio.TryGetValue(500, out CampaignTime wctimer) && wctimer.ElapsedDaysUntilNow <= 5)
            {
                string infomsg = new TextObject("{=FoCrimEnt30}Hangout and warehouse will be ready in around {DAYS} days.").SetTextVariable("DAYS", (5 - (int)wctimer.ElapsedDaysUntilNow).ToString()).ToString();

                MBInformationManager.ShowHint(infomsg);
            }
        }

        /// <summary>
        /// Daily warehouse cap: partnership settlements that pass GangRelaCheck, looked up by
        /// StringId, plus one per territory. Three passing partnerships and 2 territories give +5.
        /// </summary>
        public void HintWareF()
        {
            var warehousecount = _partnershipList.Count(s => GangRelaCheck(Settlement.FindFirst(x => x.StringId == s)));

            var terriwarehousecount = _territoryList.Count();

            var warehousefullcount = warehousecount + terriwarehousecount;

            string infomsg = new TextObject("{=FoCrimEnt31}Collect goods every day.{newline}Impacted by the amount of partnerships and territory you have.{newline}Will stop once max capacity is reached.{newline}Current daily max rate is +").ToString();

            var newinfomsg = infomsg + warehousefullcount.ToString();

            MBInformationManager.ShowHint(newinfomsg);
        }

        public void HintCorr2F()
        {
            string infomsg = new TextObject("{=FoCrimEnt34}Corruption impact is determined by the security level of the town where you have your main base. A high security level is not good for a criminal business.").ToString();

            MBInformationManager.ShowHint(infomsg);
        }

        /// <summary>
        /// Crime key 500 selects which network-source list to show. Both known modes set the
        /// homestead base bonus to 5. Any other value leaves the list empty and the bonus at 0.
        /// Without that key no hint is shown.
        /// </summary>
        public void HintNetF()
        {
            if (_crimeValue.TryGetValue(500, out int netmod))
            {
                string infomsg;
                var extrainfo = TextObject.Empty;

                int mod = 0;

                if (netmod == 1)
                {
                    mod = 5;

                    extrainfo = new TextObject("{=Fov12xx60}+1% per friendly notable (Gang leader +3%).{newline}+5% per partnership.{newline}+15% per territory.{newline}+5% per alley.{newline}+3% per spotted hideout.");
                }

                else if (netmod == 2)
                {
                    mod = 5;

                    extrainfo = new TextObject("{=FoAgeOp25}+2% per friendly notable.{newline}+5% per friendly clan.{newline}+15% per emissary (clan member left in town, one per town).");
                }

                infomsg = extrainfo.ToString();

                // With the homestead mod installed, a homestead line is added below the list. It
                // uses the per-homestead value from above and a fixed 10% per tier.
                if (_homesteadsInstalled)
                {
                    var homst = new TextObject("{=Fov123x23}+{VAL}% per homestead (+{TIER}% per tier).").SetTextVariable("VAL", mod).SetTextVariable("TIER", 10);

                    infomsg = new TextObject("{MESS}{newline}{HSTD}").SetTextVariable("MESS", extrainfo.ToString()).SetTextVariable("HSTD", homst.ToString()).ToString();
                }

                MBInformationManager.ShowHint(infomsg);
            }
        }

        public void HintBonSu()
        {
            var coverinfo = new TextObject("{=FoSchRm52}Sacrifice your coverage for a higher chance of success.");

            MBInformationManager.ShowHint(coverinfo.ToString());
        }


        /// <summary>
        /// Clears whatever hint the methods above last showed.
        /// </summary>
        public void HintEndF()
        {
            MBInformationManager.HideInformations();
        }

        /// <summary>
        /// Opens a single-choice picker of the adult heroes in _clanval, sorted by name, to fill
        /// victim slot 7. The hero already stored as victim 8 is left out, so the two slots cannot
        /// hold the same hero.
        /// </summary>
        public void Schemhero1()
        {
            List<InquiryElement> list = new List<InquiryElement>();

            IOrderedEnumerable<Hero> allhero = Hero.AllAliveHeroes.OrderBy(s => s.Name.ToString());

            string desc = string.Empty;

            // With no clan selected, the list stays empty and the inquiry still opens with no
            // description.
            if (_clanval != null)
            {
                string dagmil = "<img src=\"General\\Mission\\hero_icon\" extend=\"8\">";
                string swordmil = "<img src=\"General\\Icons\\icon_tournament_square\" extend=\"6\">";
                string crowmil = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";

                int karma = 0;

                // A clan outside any kingdom keeps a network of 0, so its members are always shown
                // fogged.
                if (_clanval.Kingdom != null)
                {
                    karma = SchemeNet(_clanval.Kingdom);
                }

                // Below 20 the portraits are fogged through FogOFwarThumb and the description
                // explains the 20% threshold.
                bool invalid = karma < 20;

                if (invalid == true)
                {
                    desc = new TextObject("{=Fov12xx61}You need a network of {FOG}% or higher to collect more information about this clan.").SetTextVariable("FOG", 20).ToString();
                }

                foreach (Hero item in allhero)
                {
                    // Re-read for each hero; the value does not change inside the loop.
                    _stringHeroDico.TryGetValue("victim8", out Hero saveditem);

                    if (!item.IsChild && item.Clan == _clanval&& item != saveditem)
                    {
                        // Icons mark the clan leader and the kingdom ruler. The party-leader icon
                        // needs a network strictly above 20, so at exactly 20 it is not shown even
                        // though the fog is lifted. The ruler icon is not shown when the clan has
                        // no kingdom.
                        list.Add(new InquiryElement(item, item.Name.ToString() + ((item.Clan.Leader == item) ? (" " + dagmil) : "") + ((item.Clan.Kingdom?.Leader == item) ? (" " + crowmil) : "") + ((karma > 20 && item.IsPartyLeader) ? (" " + swordmil) : ""), new ImageIdentifier(FogOFwarThumb(item.CharacterObject, true, invalid))));
                    }
                }
            }

            var title = new TextObject("{=FoSchRm53}Choose your victim").ToString();

            var btn = new TextObject("{=FoCom58}Continue").ToString();

            // The inquiry requires exactly one choice, with min and max both 1; its exit button
            // closes it without changing the slot.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, desc, list, isExitShown: true, 1, 1, btn, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();

                    Hero heroaliv = args.Select((InquiryElement element) => element.Identifier as Hero).First();

                    // Remove before Add because Dictionary.Add throws on an existing key. The
                    // picker then calls DeleteVMLayer and SchemeRoomVM in that order.
                    _stringHeroDico.Remove("victim7");

                    _stringHeroDico.Add("victim7", heroaliv);

                    DeleteVMLayer();

                    SchemeRoomVM();
                }
            }, null, "", false), pauseActiveState: false, destroyPauseActiveState: false);
        }

        /// <summary>
        /// Mirror of Schemhero1 for slot 8: it lists members of _clanval2, leaves out the current
        /// victim 7 and writes "victim8".
        /// </summary>
        public void Schemhero2()
        {
            List<InquiryElement> list = new List<InquiryElement>();

            IOrderedEnumerable<Hero> allhero = Hero.AllAliveHeroes.OrderBy(s => s.Name.ToString());

            string desc = string.Empty;

            if (_clanval2 != null)
            {
                string dagmil = "<img src=\"General\\Mission\\hero_icon\" extend=\"8\">";
                string swordmil = "<img src=\"General\\Icons\\icon_tournament_square\" extend=\"6\">";
                string crowmil = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";

                int karma = 0;

                if (_clanval2.Kingdom != null)
                {
                    karma = SchemeNet(_clanval2.Kingdom);
                }

                bool invalid = karma < 20;

                if (invalid == true)
                {
                    desc = new TextObject("{=Fov12xx61}You need a network of {FOG}% or higher to collect more information about this clan.").SetTextVariable("FOG", 20).ToString();
                }

                foreach (Hero item in allhero)
                {
                    _stringHeroDico.TryGetValue("victim7", out Hero saveditem);

                    if (!item.IsChild && item.Clan == _clanval2 && item != saveditem)
                    {
                        // Same icon and fog rules as the first picker; fog and the crown depend on
                        // _clanval2 and its kingdom.
                        list.Add(new InquiryElement(item, item.Name.ToString() + ((item.Clan.Leader == item) ? (" " + dagmil) : "") + ((item.Clan.Kingdom?.Leader == item) ? (" " + crowmil) : "") + ((karma > 20 && item.IsPartyLeader) ? (" " + swordmil) : ""), new ImageIdentifier(FogOFwarThumb(item.CharacterObject, true, invalid))));
                    }
                }
            }

            var title = new TextObject("{=FoSchRm53}Choose your victim").ToString();

            var btn = new TextObject("{=FoCom58}Continue").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, desc, list, isExitShown: true, 1, 1, btn, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();

                    Hero heroaliv = args.Select((InquiryElement element) => element.Identifier as Hero).First();

                    // Replaces any earlier victim 8, so the slot 8 text above is rebuilt against
                    // the new hero.
                    _stringHeroDico.Remove("victim8");

                    _stringHeroDico.Add("victim8", heroaliv);

                    DeleteVMLayer();

                    SchemeRoomVM();
                }
            }, null, "", false), pauseActiveState: false, destroyPauseActiveState: false);
        }
    }

}
