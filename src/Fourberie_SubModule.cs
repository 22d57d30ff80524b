/*
 * Adds a town backstreet menu option that sells the troops listed for the current settlement's
 * culture, and also holds key-binding settings and XML shapes for loading data. Each time the menu
 * is shown, RecruitMinor_cond recalculates the per-troop price through SetConditions and disables
 * the option when the party is full, gold is short, or this settlement was used within the last 24
 * hours. Choosing the option offers a troop count, then FourbRecruitMinor fills an offer roster
 * and opens the party screen. The static _dummyTroopRoster snapshot lets the screen callbacks
 * count how many troops left the offer, charge for them and record the settlement's time in
 * _recruitTiming.
 */
using System;
using System.IO;
using System.Linq;
using System.Collections.Generic;
using System.Xml;
using System.Xml.Serialization;

using Helpers;
using TaleWorlds.Localization;

using TaleWorlds.ObjectSystem;
using TaleWorlds.MountAndBlade;
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.Library;
using TaleWorlds.Engine;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Conversation;
using TaleWorlds.CampaignSystem.CharacterCreationContent;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.InputSystem;
using TaleWorlds.MountAndBlade.View.Screens;

namespace Fourberie {
public class FourbRecruitableBehavior : CampaignBehaviorBase {
    /// <summary>
    /// Copy of the offer roster built in FourbRecruitMinor; the screen never edits it, so its head
    /// count minus the left roster's head count is the number of troops taken.
    /// </summary>
    public static TroopRoster _dummyTroopRoster;
    /// <summary>
    /// Gold per troop, set by SetConditions each time the menu condition runs.
    /// </summary>
    public static int _recruitCost;
    /// <summary>
    /// Step size and threshold for the count choices offered in the menu; SetConditions sets it to
    /// 5.
    /// </summary>
    public static int _maxCoef;

    /// <summary>
    /// Last recruitment time per settlement, written when the party screen is confirmed and read to
    /// enforce the 24-hour wait.
    /// </summary>
    public static Dictionary<TaleWorlds.CampaignSystem.Settlements.Settlement, CampaignTime> _recruitTiming = new Dictionary<TaleWorlds.CampaignSystem.Settlements.Settlement, CampaignTime>();

    public override void RegisterEvents() {
        CampaignEvents.OnSessionLaunchedEvent.AddNonSerializedListener(this, new Action<CampaignGameStarter>(this.AddGameMenus));
    }

    private void AddGameMenus(CampaignGameStarter obj) {
        // The option's enabled state comes from RecruitMinor_cond; its action offers a list of
        // troop counts and passes the chosen count to FourbRecruitMinor.
        obj.AddGameMenuOption("town_backstreet", "town_recruitable", "{=FoMa09}Recruit minor faction troops", new GameMenuOption.OnConditionDelegate(this.RecruitMinor_cond),
                                delegate(MenuCallbackArgs menuArgs) {
                                    List<InquiryElement> inquiryOptions = new List<InquiryElement>();
                                    string partyIcon = " <img src=\"General\\Icons\\Party@2x\" extend=\"8\">     ";
                                    string goldIcon = "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">";

                                    // Gold is read once here and reused in the confirm callback
                                    // below, so the later check compares against gold at the time
                                    // the menu was opened.
                                    var heroGold = Hero.MainHero.Gold;
                                    var freespace = MobileParty.MainParty.Party.PartySizeLimit - MobileParty.MainParty.MemberRoster.TotalManCount;

                                    int start;
                                    int step;
                                    int max = 30;
                                    // With cost 100, gold 2000 and 40 free slots: 2000 is not
                                    // below 500 and 40 is not below 5, so counts run 5, 10, 15,
                                    // 20, and 25 would cost 2500, which ends the loop. When gold
                                    // is short, counts go up one at a time and stop at 10.
                                    if (heroGold < _maxCoef * _recruitCost) {
                                        start = 1; step = 1; max = 10;
                                    } else if (freespace < _maxCoef){
                                        start = 1; step = 1;
                                    } else {
                                        start = _maxCoef; step = _maxCoef;
                                    }

                                    // Stops at the first count that exceeds free space, the cap,
                                    // or what the hero can pay; if even the start count fails, the
                                    // list is empty.
                                    for(int i = start; (i <= Math.Min(freespace, max)) && (heroGold >= i*_recruitCost); i += step)
                                        inquiryOptions.Add(new InquiryElement(i.ToString(), i.ToString()+ partyIcon + (i*_recruitCost).ToString() + goldIcon, null));

                                    string titleText = new TextObject("{=FoMa09}Recruit minor faction troops").ToString();
                                    string doneText = new TextObject("{=5Unqsx3N}Confirm").ToString();
                                    // Single-choice list, because the minimum and maximum number
                                    // of selections are both 1.
                                    MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, string.Empty, inquiryOptions, true, 1, 1, doneText, null,
                                            delegate(List<InquiryElement> args)
                                            {
                                                if (args != null && args.Any<InquiryElement>())
                                                {
                                                    InformationManager.HideInquiry();
                                                    // The identifier holds the count as text, so it is
                                                    // parsed back to an int.
                                                    var chosen = ((IEnumerable<string>)args.Select<InquiryElement, string>(element => element.Identifier as string)).First<string>();
                                                    var remain = int.Parse(chosen);
                                                    var cost = remain * _recruitCost;
                                                    if (heroGold < cost)
                                                    { // not enough denar
                                                        TextObject NoExtraCost = new TextObject("{=dhwnbgoz}No. That doesn't work.");
                                                        TextObject NoTextDenars = new TextObject("{=QOWyEJrm}You don't have enough denars.");
                                                        TextObject NoSee = new TextObject("{=AmBEgOyq}I see...");

                                                        InformationManager.ShowInquiry(new InquiryData(NoExtraCost.ToString(), NoTextDenars.ToString(), true, false, NoSee.ToString(), "", null, null), false);
                                                    }
                                                    else
                                                    {
                                                        FourbRecruitMinor(int.Parse(chosen));
                                                    }
                                                }
                                            }, null, "", false), false, false);
                                },
                                false, 1, false, null);
    }

    /// <summary>
    /// Fills the offer roster from ListHelper._troopList entries whose first item matches the
    /// settlement culture's StringId, adding maxCount of each troop, then opens the party screen
    /// with that roster on the left. Ids that resolve to no CharacterObject are skipped, and a
    /// troop listed twice is added only once. The screen is opened with maxCount as its limit, and
    /// the done-button check enforces it.
    /// </summary>
    public static void FourbRecruitMinor(int maxCount){

        var memberRoster = TroopRoster.CreateDummyTroopRoster();
        _dummyTroopRoster = TroopRoster.CreateDummyTroopRoster();

        TaleWorlds.CampaignSystem.Settlements.Settlement settlement = Settlement.CurrentSettlement;
        var curCultureId = settlement.Culture.StringId;

        foreach (var _troop in ListHelper._troopList){
            if (_troop.Item1 == curCultureId){
                string _troopId = _troop.Item2;

                CharacterObject character = MBObjectManager.Instance.GetObject<CharacterObject>(_troopId);

                if (character != null){

                    // Both rosters get identical counts, which RecruitOnDoneClicked and
                    // RecruitDoneButtonCondition rely on when they subtract.
                    if (!memberRoster.Contains(character)){
                        memberRoster.AddToCounts(character, maxCount);
                        _dummyTroopRoster.AddToCounts(character, maxCount);
                    }
                }
            }
        }

        PartyScreenManager.OpenScreenWithCondition(new IsTroopTransferableDelegate(RecruitIsTransferable),
                                                        new PartyPresentationDoneButtonConditionDelegate(RecruitDoneButtonCondition),
                                                        new PartyPresentationDoneButtonDelegate(RecruitOnDoneClicked),
                                                        null,
                                                        PartyScreenLogic.TransferState.Transferable,
                                                        PartyScreenLogic.TransferState.NotTransferable,
                                                        new TextObject("{=Fov128x026}You can take a maximum of {VAL} unit(s).").SetTextVariable("VAL", maxCount),
                                                        maxCount,
                                                        false,
                                                        false,
                                                        PartyScreenMode.TroopsManage,
                                                        memberRoster,
                                                        null);
    }

    /// <summary>
    /// Charges for the troops moved out of the offer: the snapshot total minus what remains on the
    /// left side, times _recruitCost, paid to no hero. Example: three types of 5 each make 15, so
    /// if 4 remain, 11 are charged. Then restarts the settlement's 24-hour wait.
    /// </summary>
    private static bool RecruitOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty) {
        var recruited = _dummyTroopRoster.TotalManCount - leftMemberRoster.TotalManCount;
        GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, recruited * _recruitCost);

        TaleWorlds.CampaignSystem.Settlements.Settlement settlement = Settlement.CurrentSettlement;
        // Remove comes before Add because Dictionary.Add throws on an existing key.
        _recruitTiming.Remove(settlement);
        _recruitTiming.Add(settlement, CampaignTime.Now);

        return true;
    }

    /// <summary>
    /// Blocks confirmation while more troops have been taken than leftLimitNum, and shows the same
    /// limit message used when the screen was opened.
    /// </summary>
    public static Tuple<bool, TextObject> RecruitDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum) {
        if (_dummyTroopRoster.TotalManCount - leftMemberRoster.TotalManCount > leftLimitNum ){

            TextObject out_string = new TextObject("{=Fov128x026}You can take a maximum of {VAL} unit(s).").SetTextVariable("VAL", leftLimitNum);
            return new Tuple<bool, TextObject>(false, out_string);
        }

        return new Tuple<bool, TextObject>(true, null);
    }

    public static bool RecruitIsTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty) {
        // Bandit and Mercenary occupations are never transferable, even if listed. Only troops in
        // the current offer snapshot can move, and only from the offer's side.
        return side == PartyScreenLogic.PartyRosterSide.Left && !(character.Occupation == Occupation.Bandit || character.Occupation == Occupation.Mercenary) && _dummyTroopRoster.Contains(character);
    }

    /// <summary>
    /// Prices a troop as the wage model's recruitment cost for the first level-21 soldier found,
    /// plus the town's prosperity cast to int and divided by 111. For example, prosperity 5000 adds
    /// 45.
    /// </summary>
    private void SetConditions(){
        int price = 0;
        var levelTwentyOneSoldier = CharacterObject.All.FirstOrDefault((CharacterObject t) => t.Occupation == Occupation.Soldier && t.Level == 21);
        price = Campaign.Current.Models.PartyWageModel.GetTroopRecruitmentCost(levelTwentyOneSoldier, Hero.MainHero, false) + (int)Settlement.CurrentSettlement.Town.Prosperity/111;
        _recruitCost = price;
        _maxCoef = 5;
    }

    /// <summary>
    /// Refreshes the price first, then disables the option on the first check that fails, in this
    /// order: full party, gold below one troop's cost, fewer than 24 hours since the last
    /// recruitment here. Each case sets its own tooltip.
    /// </summary>
    private bool RecruitMinor_cond(MenuCallbackArgs args)
    {
        args.optionLeaveType = GameMenuOption.LeaveType.Recruit;

        bool disableOption = false;
        bool isenableOption = true;
        TextObject tooltipRec = new TextObject("OK");

        var heroGold = Hero.MainHero.Gold;

        SetConditions();

        CampaignTime current_recruitTiming;
        // A settlement with no entry leaves the default CampaignTime, and the elapsed hours are
        // measured from that.
        _recruitTiming.TryGetValue(Settlement.CurrentSettlement, out current_recruitTiming);

        var waitHours = 24;
        // Truncated to whole hours, so 23.9 elapsed hours counts as 23 and shows a wait of 1 hour.
        var waitCheck = (int)current_recruitTiming.ElapsedHoursUntilNow;

        var freespace = MobileParty.MainParty.Party.PartySizeLimit - MobileParty.MainParty.MemberRoster.TotalManCount;

        if (freespace <= 0){ // party is full
            disableOption = true; isenableOption = false; tooltipRec = new TextObject("{=Fov128x029}You party is full.");
        }else if(heroGold < _recruitCost){ // not enough denar
            disableOption = true; isenableOption = false;tooltipRec = new TextObject("{=Fov128x027}Need minimum {VAL}{GOLD_ICON}.").SetTextVariable("VAL", _recruitCost);
        }else if(waitCheck < waitHours){ // must wait
            var wait = waitHours - waitCheck;
            disableOption = true; isenableOption = false; tooltipRec = new TextObject("{=FoDiagm43}You must wait {WAITCHCK} hour(s).").SetTextVariable("WAITCHCK", wait.ToString());
        }

        return MenuHelper.SetOptionProperties(args, isenableOption, disableOption, tooltipRec);
    }

    /// <summary>
    /// Saves and loads nothing, so _recruitTiming and the other static fields are not stored with
    /// the game.
    /// </summary>
    public override void SyncData(IDataStore dataStore){}
}

public class Settings {
    /// <summary>
    /// Creates an instance on first read; assigning null installs a fresh default instance, so the
    /// getter never returns null.
    /// </summary>
    public static Settings Instance {
        get {
            if (_instance == null) {
                _instance = new Settings();
            }
            return _instance;
        }
        set {
            _instance = value ?? new Settings();
        }
    }

    /// <summary>
    /// Input keys and one-button flags that XmlSerializer fills from the settings file in
    /// SettingsLoader.
    /// </summary>
    public InputKey PickPocketHoldButton { get; set; }

    public InputKey PickPocketQuickButton { get; set; }

    public InputKey LootCorpsesHoldButton { get; set; }

    public bool LootCorpsesOneButton { get; set; }

    public InputKey LootCorpsesButton { get; set; }

    public InputKey BaseMenuHoldButton { get; set; }

    public bool BaseMenuOneButton { get; set; }

    public InputKey BaseMenuButton { get; set; }

    public InputKey HordeMenuHoldButton { get; set; }

    public bool HordeMenuOneButton { get; set; }

    public InputKey HordeMenuButton { get; set; }

    public InputKey TacticsMenuHoldButton { get; set; }

    public bool TacticsMenuOneButton { get; set; }

    public InputKey TacticsMenuButton { get; set; }

    private static Settings _instance;
}

public class SettingsLoader{
    /// <summary>
    /// Uses the document's own root element name as the serializer root, so the file's root name
    /// need not match the class name. Returns the new object without assigning Settings.Instance.
    /// </summary>
    public static Settings LoadSettings(string filepath) {
        Settings configuration = null;

        using (var reader = XmlReader.Create(filepath)) {
            reader.MoveToContent();
            var xmlRootAttribute = new XmlRootAttribute();
            xmlRootAttribute.ElementName = reader.Name;
            var xmlSerializer = new XmlSerializer(typeof(Settings), xmlRootAttribute);
            configuration = (Settings)xmlSerializer.Deserialize(reader);
        }

        return configuration;
    }
}

/// <summary>
/// One troop entry, written as a culture id and a troop id in child elements of a Troop element.
/// </summary>
public class TroopElement
{
    [XmlElement("SettlementCulture")]
    public string SettlementCulture { get; set; }

    [XmlElement("TroopID")]
    public string TroopID { get; set; }
}

/// <summary>
/// Wraps the entries in a Troops element that holds one Troop child per entry.
/// </summary>
public class TroopList
{
    [XmlArray("Troops")]
    [XmlArrayItem("Troop")]
    public List<TroopElement> Troops { get; set; }
}
}
