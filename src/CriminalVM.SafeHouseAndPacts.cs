/*
 * Supplies the click handlers and bound strings for the safe house, bandit pact and scheme room
 * screens of CriminalVM. They share static state on FourberieBehavior: the base settlement
 * _crimebase, the integer dictionary _crimeValue read by numeric key (1500, 557, 500), the
 * _supportedBandits strength table keyed by culture id, and the kingdom _kingval. Abandoning the
 * base goes through a confirmation inquiry whose accept callback closes the view layer, updates
 * bandit diplomacy, clears keys, deletes the base and switches menu, in that order. The pact lists
 * build one inquiry row per supported bandit culture and enable a row only above 500 strength.
 * Picking a scheme room stance rewrites key 500, aborts schemes 7 and 8, and rebuilds the scheme
 * room view.
 */
using Helpers;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ConstrainedExecution;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.SaveSystem;

namespace Fourberie
{
    public partial class CriminalVM :ViewModel
    {
        /// <summary>
        /// Offers the abandon confirmation only while the player stands in the base settlement
        /// itself; anywhere else, including with no current settlement, it shows a one-button
        /// notice naming the base instead.
        /// </summary>
        public void AbandonSafeClick()
        {
            // The settlement is captured here so the accept callback uses the culture of the
            // settlement present at click time, not whatever is current when the player confirms.
            Settlement scur = Settlement.CurrentSettlement;
            if (scur != null && scur == FourberieBehavior._crimebase)
            {
                InformationManager.ShowInquiry(
                new InquiryData(
                new TextObject("{=FoSafHou17}Abandon this place").ToString(),
                new TextObject("{=FoSafHou18}Are you sure? You will keep your lads and stash, but will give away any slaves to the local bandit faction. Any ongoing scheme will be aborted as well.").ToString(),
                true,
                true,
                new TextObject("{=FoCom29}Let's do it!").ToString(),
                new TextObject("{=FoCom26}Wait a second!").ToString(),
                () =>
                {
                    // The view layer is closed first, before the base state it displays is removed
                    // further down.
                    FourberieBehavior.DeleteVMLayer();

                    int financeUpkeep;
                    // TryGetValue leaves financeUpkeep at 0 when key 1500 is absent. The value
                    // must be read here, before key 1500 is removed further down, because
                    // BanditsDiploLogic receives it.
                    FourberieBehavior._crimeValue.TryGetValue(1500, out financeUpkeep);                       

                    // The culture id and display name passed here come from the base settlement,
                    // so the diplomacy change targets that culture's bandit faction.
                    FourbBanditBehavior.BanditsDiploLogic(scur.Culture.StringId, scur.Culture.Name.ToString(),financeUpkeep, true, 0, true, true);

                    int a;
                    // Worked case: a stored value of 7 drops key 557 entirely, while 12 or 10
                    // keeps it; a missing key leaves the dictionary untouched.
                    if (FourberieBehavior._crimeValue.TryGetValue(557, out a)) //remove emissarybonus if emissary upkeep lower than 10
                    {
                        if (a < 10)
                        {
                            FourberieBehavior._crimeValue.Remove(557);
                        }
                    }
                    // Dictionary.Remove returns false on a missing key, so this is harmless when
                    // no 1500 entry was ever stored.
                    FourberieBehavior._crimeValue.Remove(1500);

                    // DeleteBase runs only after the dictionary entries are settled, and the menu
                    // switch comes last so the player lands on the hideout menu with the base
                    // already gone.
                    FourberieBehavior.DeleteBase(true);
                    GameMenu.SwitchToMenu("hideout_fourberie");
                },
                () => { },
                "",0f,null,null,null), true, false);
            }
            else
            {
                TextObject textObject = new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.");
                textObject.SetTextVariable("BASE", FourberieBehavior._crimebase.ToString());

                // Informational only: the negative button is off and the affirmative action is
                // null, so dismissing it changes no state.
                InformationManager.ShowInquiry(
                       new InquiryData
                       (new TextObject("{=FoCom10}Not really").ToString(),
                       textObject.ToString(), 
                       true, 
                       false, 
                       new TextObject("{=FoCom01}Okay").ToString(), "",null,null,"",0, null,null,null), false, false);
            }
        }

        /// <summary>
        /// Removing before registering keeps the base from being tracked twice when the button is
        /// pressed repeatedly; with no base nothing happens.
        /// </summary>
        public void TrackThePlace()
        {
            if (FourberieBehavior._crimebase != null)
            {
                Campaign.Current.VisualTrackerManager.RemoveTrackedObject(FourberieBehavior._crimebase, false);                
                Campaign.Current.VisualTrackerManager.RegisterObject(FourberieBehavior._crimebase);
            }
        }

        /// <summary>
        /// Delegates entirely to FourbSafeHouseBehavior, which owns the upgrade status display.
        /// </summary>
        public void SHCurrentLvl()
        {
            FourbSafeHouseBehavior.SHupgradesStatus();
        }

        /// <summary>
        /// Lists every supported bandit culture that has a matching bandit clan, counting spotted
        /// hideouts of that culture anywhere on the map. A row is selectable only when strength is
        /// strictly above 500, so exactly 500 stays disabled. No selection callback is passed, so
        /// choosing a row changes nothing.
        /// </summary>
        public void ListCrimPactF()
        {
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            // Keys are copied to an array before the loop, so the dictionary is enumerated once up
            // front.
            string[] strarra = FourberieBehavior._supportedBandits.Keys.ToArray();

            foreach (string cultString in strarra)
            {
                if (cultString != null)
                {
                    // A culture with no bandit clan of the same culture id produces no row.
                    Clan clan = Clan.BanditFactions.FirstOrDefault(x => x.Culture.StringId == cultString);
                    if (clan != null)
                    {
                        int a = 0;
                        foreach (var spothideout in Hideout.All.Where(x => x.IsSpotted))
                        {
                            if (spothideout.Settlement.Culture.StringId == cultString) a++;
                        }

                        int requirement = 500;

                        TextObject inquiry1 = new TextObject("{=FoSafHou19}{HID} hideout(s) spotted");
                        inquiry1.SetTextVariable("HID", a.ToString());

                        TextObject inquiry2 = new TextObject("{=FoSafHou06}Bandit faction strength must be above {VAL}.");
                        inquiry2.SetTextVariable("VAL", requirement.ToString());

                        // Indexing directly is fine here because cultString came from this
                        // dictionary's own keys.
                        int str = FourberieBehavior._supportedBandits[cultString];

                        // The hint shows the hideout count for eligible factions and the strength
                        // requirement for the others; e.g. strength 620 gives an enabled row
                        // hinted "2 hideout(s) spotted".
                        inquiryElements.Add(new InquiryElement((object)cultString, clan.Name.ToString() + "  Str: " + str.ToString(), new ImageIdentifier(clan.MapFaction.Banner), (str > requirement), (str > requirement) ? inquiry1.ToString() : inquiry2.ToString()));
                    }
                }
            }
            string text = new TextObject("{=FoSafHou20}Bandit Factions").ToString();
            string text2 = new TextObject("{=FoSafHou38}Bandit faction strength must be above 500 str. Each spotted hideout of that faction will grant +3% to your scheme network (determined by the closest kingdom's settlement).").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text, text2, inquiryElements, true, 1, 1, null, null, null, null,"",false), false, false);

        }
        /// <summary>
        /// Kingdom-scoped variant: a spotted hideout counts only if its nearest settlement belongs
        /// to a clan of _kingval's kingdom, and cultures with no such hideout get no row at all.
        /// Rows carry the Clan object as identifier rather than the culture id. With no kingdom
        /// set, an empty list is shown.
        /// </summary>
        public void ListKCrimPactF()
        {
            List<InquiryElement> inquiryElements = new List<InquiryElement>();
            string[] strarra = FourberieBehavior._supportedBandits.Keys.ToArray();
            
            if (FourberieBehavior._kingval != null)
            {             
                foreach (string cultString in strarra)
                {
                    Clan clan = Clan.BanditFactions.FirstOrDefault(x => x.Culture.StringId == cultString);
                    int a = 0;

                    foreach (var spothideout in Hideout.All.Where(x => x.IsSpotted))
                    {
                        // The predicate skips castles and hideouts, so the nearest candidate is
                        // any other settlement, such as a town or village, around the spotted
                        // hideout.
                        Settlement closestsettgang = SettlementHelper.FindNearestSettlement(x => (!x.IsCastle && !x.IsHideout), spothideout.Settlement);                        
                        // Worked case: three spotted hideouts of this culture, two of them nearest
                        // to settlements owned by clans of the chosen kingdom, gives a = 2.
                        if (spothideout.Settlement.Culture.StringId == cultString && closestsettgang.OwnerClan != null && closestsettgang.OwnerClan.Kingdom != null && closestsettgang.OwnerClan.Kingdom == FourberieBehavior._kingval ) a++;
                    }

                    int requirement = 500;
                    TextObject inquiry1 = new TextObject("{=FoSafHou19}{HID} hideout(s) spotted");
                    inquiry1.SetTextVariable("HID", a.ToString());
                    TextObject inquiry2 = new TextObject("{=FoSafHou06}Bandit faction strength must be above {VAL}.");
                    inquiry2.SetTextVariable("VAL", requirement.ToString());
                    // Only factions with at least one counted hideout are listed; strength then
                    // decides whether the row is selectable.
                    if (a > 0)
                    {
                        int str = FourberieBehavior._supportedBandits[cultString];
                        inquiryElements.Add(new InquiryElement((object)clan, clan.Name.ToString() + "  Str: " + str.ToString(), new ImageIdentifier(clan.MapFaction.Banner), (str > requirement), (str > requirement) ? inquiry1.ToString() : inquiry2.ToString()));
                    }
                }
            }

            string text = new TextObject("{=FoSafHou20}Bandit Factions").ToString();
            string text2 = new TextObject("{=FoSafHou38}Bandit faction strength must be above 500 str. Each spotted hideout of that faction will grant +3% to your scheme network (determined by the closest kingdom's settlement).").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text, text2, inquiryElements, true, 1, 1, null, null, null, null, "", false), false, false);

        }

        /// <summary>
        /// Joins five localized lines with FourberieBehavior.newl as separator; the serving XP
        /// figure is fixed at 1 per slave per day.
        /// </summary>
        public void HintSafeHF()
        {
            string inquid = new TextObject("{=FoSafHou29}-Guarding reduces the number of slaves that can escape.").ToString();
            string inquid1 = new TextObject("{=FoSafHou30}-Banditry increases profit and experience for your lads (and your party when hiding in this hideout), gives a strength bonus to the resident bandit faction, and collects loot.").ToString();
            string inquid2 = new TextObject("{=FoSafHou31}-Serving increases the daily rate of healing for your lads (and your party when hiding in this hideout).").ToString();
            string inquid3 = new TextObject("{=Fov12xx72}-Serving gives daily xp for base upgrades (1 slave serving = +{XP}xp per day).").SetTextVariable("XP", 1).ToString();
            string inquid4 = new TextObject("{=FoSafHou32}-Mining allows for short term profit.").ToString();
            string newl = FourberieBehavior.newl.ToString();

            MBInformationManager.ShowHint(inquid + newl + inquid1 + newl + inquid2 + newl + inquid3 + newl + inquid4);
        }

        public void HintEnslave()
        {
            string inquid5 = new TextObject("{=FoSafHou37}Convert your prisoners into slaves. You will deprive them of their equipment (receive random loot in your inventory). Enslaved prisoners cannot be converted back.").ToString();
            MBInformationManager.ShowHint(inquid5);
        }

        /// <summary>
        /// The displayed region wealth is the raw value of RegionWealth, followed by the
        /// explanation line.
        /// </summary>
        public void HintBandProf()
        {
            string inqu9 = new TextObject("{=FoSafHou15}Region wealth: ").ToString();

            string inqu10 = FourberieBehavior.RegionWealth().ToString();

            string inqu11 = new TextObject("{=Fov123x13}Banditry income is based on region wealth and troop tier average of your lads.").ToString();

            string newl = FourberieBehavior.newl.ToString();
            MBInformationManager.ShowHint(inqu9 + inqu10 + newl + inqu11);
        }


        /// <summary>
        /// Reads the current stance from key 500; a missing key yields 0, which the title shows as
        /// the spymaster because only 1 maps to the enforcer.
        /// </summary>
        public void SchemeRoomStanceList()
        {
            int stance;
            FourberieBehavior._crimeValue.TryGetValue(500, out stance);

            string option1 = new TextObject("{=FoCrimEnt54}The enforcer").ToString();
            string option2 = new TextObject("{=FoAgeOp27}The spymaster").ToString();

            string inquiryLocalHomestead = string.Empty;
            if (Main._homesteadsInstalled)
            {
                inquiryLocalHomestead = new TextObject("{=Fov123x14} and Homesteads").ToString();
            }

            List<InquiryElement> inquiryElements = new List<InquiryElement>();

            // Only the rows with identifiers "1" and "2" are enabled; the numbered detail rows
            // under each are disabled, so with minimum and maximum selection of 1 the player can
            // only pick a stance.
            inquiryElements.Add(new InquiryElement((object)"1", option1, null, true, new TextObject("{=Fov123x15}Network calculation is based on your criminal network (alleys, territories, partnerships, bandit factions).{newline}Territories{HMST} having the most impact.").SetTextVariable("HMST", inquiryLocalHomestead).ToString()));
            inquiryElements.Add(new InquiryElement("11", new TextObject("{=Fov123x24}+{VAL}% per friendly notable (Gang leader +{VAL2}%)").SetTextVariable("VAL", 1).SetTextVariable("VAL2", 3).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("12", new TextObject("{=Fov123x25}+{VAL}% per partnership").SetTextVariable("VAL", 5).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("13", new TextObject("{=Fov123x26}+{VAL}% per territory").SetTextVariable("VAL", 15).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("14", new TextObject("{=Fov123x27}+{VAL}% per alley").SetTextVariable("VAL", 5).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("15", new TextObject("{=Fov123x28}+{VAL}% per spotted hideout").SetTextVariable("VAL", 3).ToString(), null, false, string.Empty));

            // Homestead rows appear under both stances only when the Homesteads add-on flag is
            // set.
            if (Main._homesteadsInstalled)
            {
                inquiryElements.Add(new InquiryElement("16", new TextObject("{=Fov123x23}+{VAL}% per homestead (+{TIER}% per tier)").SetTextVariable("VAL", 5).SetTextVariable("TIER", 10).ToString(), null, false, string.Empty));
            }

            inquiryElements.Add(new InquiryElement((object)"2", option2, null, true, new TextObject("{=Fov123x16}Network calculation is based on your relation with notables, clans.{newline}Emissaries{HMST} having the most impact.").SetTextVariable("HMST", inquiryLocalHomestead).ToString()));
            inquiryElements.Add(new InquiryElement("21", new TextObject("{=Fov123x29}+{VAL}% per friendly notable").SetTextVariable("VAL", 2).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("22", new TextObject("{=Fov123x30}+{VAL}% per friendly clan").SetTextVariable("VAL", 5).ToString(), null, false, string.Empty));
            inquiryElements.Add(new InquiryElement("23", new TextObject("{=Fov123x31}+{VAL}% per emissary (clan member left in town, one per town)").SetTextVariable("VAL", 15).ToString(), null, false, string.Empty));

            if (Main._homesteadsInstalled)
            {
                inquiryElements.Add(new InquiryElement("24", new TextObject("{=Fov123x23}+{VAL}% per homestead (+{TIER}% per tier)").SetTextVariable("VAL", 5).SetTextVariable("TIER", 10).ToString(), null, false, string.Empty));
            }

            string title = new TextObject("{=Fov123x17}Current stance: {VAL}").SetTextVariable("VAL", (stance == 1) ? option1 : option2).ToString();
            string text = new TextObject("{=Fov123x18}Choose the stance of your Scheme Room.{newline}Each stance has a different network calculation.{newline}Changing a stance will abort any ongoing scheme (you will not be refunded).").SetTextVariable("XP", 1).ToString();
            var continueStr = new TextObject("{=DM6luo3c}Continue").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, text, inquiryElements, true, 1, 1, continueStr, null, args =>
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    // The first selected identifier is parsed as an int; since only "1" and "2"
                    // are selectable, newValue is 1 or 2.
                    string text2 = args.Select((element) => element.Identifier as string).First<string>();
                    int newValue = int.Parse(text2);
                    // Re-picking the current stance changes nothing and aborts no scheme.
                    if (newValue != stance)
                    {                        
                        // Remove precedes Add because Dictionary.Add throws when the key already
                        // exists.
                        FourberieBehavior._crimeValue.Remove(500);
                        FourberieBehavior._crimeValue.Add(500, newValue);

                        FourberieBehavior.AbortScheme(7); //account for networkchanges
                        FourberieBehavior.AbortScheme(8); //account for networkchanges

                        // The scheme room view is rebuilt so its title and network figures reflect
                        // the new stance.
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();
                    }
                }
            }, null,"",false), false, false);

        }

        /// <summary>
        /// Delegates the kingdom homestead list to HomesSteadsAddOn, and does nothing until a
        /// kingdom has been chosen.
        /// </summary>
        public void ListKingHomestead()
        {
            if (FourberieBehavior._kingval != null)
            {
                HomesSteadsAddOn.getListKHomestead(FourberieBehavior._kingval);
            }
        }

        /// <summary>
        /// Formats the kingdom's homestead network total as a percent, e.g. a total of 25 gives
        /// "+25%"; with no kingdom set it reads "+0%".
        /// </summary>
        [DataSourceProperty]
        public string TotKingHomesteadStr =>  (FourberieBehavior._kingval != null) ? "+"+ FourberieBehavior.TotKingHomesteadsNet(FourberieBehavior._kingval).ToString()+"%" : "+0%";


        /// <summary>
        /// Builds a fresh localized label on every read, so it follows the current game language.
        /// </summary>
        [DataSourceProperty]
        public string HomesteadStr
        {
            get
            {
                string text = new TextObject("{=Fov123x19}Homesteads").ToString();
                return text;
            }
        }


    }
}
