/*
 * Builds the popup menus the criminal view model offers for the player's companions, the
 * corruption level, spotted prisoners and the agent network. Each menu is a single-choice
 * multi-selection inquiry. Shared state lives in static fields of FourberieBehavior. In the
 * _crimeValue dictionary, integer keys hold the corruption level (5), the ready saboteurs, spies
 * and assassins (300, 310, 320) and their training queues (301, 311, 321), while key 550 changes
 * how the view layer is refreshed or removed. AgentsList can open a party screen whose done
 * callback, LadsOnDoneClicked, adds the chosen troops to the training queues, and most callbacks
 * end with layer.UpdateLayout so the open view shows the new counts.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ScreenSystem;

namespace Fourberie
{
    public partial class CriminalVM : ViewModel
    {

        /// <summary>
        /// Lists every living hero that IsPlayerClanMember accepts; picking one closes the view
        /// layer and opens that hero's encyclopedia page.
        /// </summary>
        public void RespecPerks()
        {
            List<Hero> heroEmpty = new List<Hero>();
            List<InquiryElement> heroList = new List<InquiryElement>();

            // Inline image tags appended to a hero's name: the first marks heroes staying at the
            // crime base, the second heroes in a settlement whose StringId is in _territoryList.
            var sImagebase = "  <img src=\"General\\Mission\\house\" extend=\"5\">";
            var sImageres = "  <img src=\"General\\Mission\\common_area\" extend=\"5\">";

            foreach (Hero hero in Hero.AllAliveHeroes)
            {
                if (FourberieBehavior.IsPlayerClanMember(hero))
                { 
                    heroEmpty.Add(hero);
                var inOwnParty = new TextObject("{=CRi905Ao}In your party").ToString();
                var inSettlement = new TextObject("{=FoSchRm55}Staying in ").ToString();

                    // The title gets the base icon when the hero's settlement is the crime base,
                    // otherwise the territory icon when that settlement is in _territoryList,
                    // otherwise nothing. The hint reads "In your party" for heroes in the main
                    // party, otherwise names the current settlement as a link, and stays empty for
                    // a hero on the map outside the main party.
                    heroList.Add(
                        new InquiryElement(
                            hero,
                            hero.Name.ToString() + (hero.CurrentSettlement != null ?
                                hero.CurrentSettlement == FourberieBehavior._crimebase ? sImagebase : FourberieBehavior._territoryList.Contains(hero.CurrentSettlement.StringId) ? sImageres : "" : ""),
                            new ImageIdentifier(CampaignUIHelper.GetCharacterCode(hero.CharacterObject, true)),
                            true,
                            (hero.PartyBelongedTo != null) && (hero.PartyBelongedTo.IsMainParty)
                                ? inOwnParty
                                : (hero.CurrentSettlement != null) ? inSettlement + (hero.CurrentSettlement.EncyclopediaLinkWithName)?.ToString() : ""));
                }

            }

            var sComps = new TextObject("{=FoCrimEnt19}Your companions").ToString();

            // Exactly one entry must be picked, since the minimum and maximum selection counts are
            // both 1; no button texts are given.
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    sComps, // title
                    "", // text
                    heroList,
                    true,
                    1,
                    1,
                    null,
                    null,
                    (List<InquiryElement> args) =>
                    {
                        // An empty or null selection does nothing, leaving the view as it was.
                        if (args != null && args.Any())
                        {
                            InformationManager.HideInquiry();
                            // Identifier holds the Hero object passed in when the element was
                            // built, so the cast recovers it.
                            Hero selectedHero = args.Select(element => element.Identifier as Hero).First();
                                // The view layer is removed before the encyclopedia link is
                                // followed.
                                FourberieBehavior.DeleteVMLayer();
                            Campaign.Current.EncyclopediaManager.GoToLink(selectedHero.EncyclopediaLink);

                        }
                    }), false, false);
        }


        /// <summary>
        /// Lets the player pick one of four corruption levels and stores the pick under key 5 of
        /// _crimeValue, replacing any earlier choice.
        /// </summary>
        public void CorruptSelect()
        {
            List<InquiryElement> numberList = new List<InquiryElement>();

            var sImage = "<img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">";
            var set3 = new TextObject("{=FoSchRm103}High").ToString();
            var set1 = new TextObject("{=FoSchRm104}Moderate").ToString();
            var set2 = new TextObject("{=FoSchRm105}Low").ToString();
            var set0 = new TextObject("{=FoCrimEnt93}Pay nothing").ToString();

            // Identifiers are numeric strings later parsed into the stored level: High stores 10,
            // Moderate 1, Low 2 and Pay nothing 3. The text after the crime icon shows each
            // level's daily rating change, -3 for High and +1 to +3 for the others.
            numberList.Add(new InquiryElement("10", set3 + "     " + sImage + "-3" , null, true));
            numberList.Add(new InquiryElement("1", set1 + "     " + sImage + "+1", null, true));
            numberList.Add(new InquiryElement("2", set2 + "     " + sImage + "+2", null, true));
            numberList.Add(new InquiryElement("3", set0 + "     " + sImage + "+3", null, true));

            var setTitle = new TextObject("{=FoCrimEnt89}Corruption level").ToString();
            var setContinue = new TextObject("{=DM6luo3c}Continue").ToString();


            MBInformationManager.ShowMultiSelectionInquiry(
                    new MultiSelectionInquiryData(
                        setTitle, // title
                        new TextObject("{=Fov123x04}Set the level of corruption to limit how much you pay to bribe the local authorities (Corruption Impact).{newline}The highest level will decrease your criminal rating, the others will increase it (daily).").ToString(), // text
                        numberList,
                        true,
                        1,
                        1,
                        setContinue,
                        null,
                        (List<InquiryElement> args) =>
                        {
                            if (args != null && args.Any())
                            {
                                InformationManager.HideInquiry();
                                string positionId = args.Select(element => element.Identifier as string).First();
                                // Parse cannot throw here because every identifier set above is a
                                // plain integer string.
                                var value = Int32.Parse(positionId); 
                                // Remove followed by Add replaces the entry; Add alone would throw
                                // when key 5 already exists.
                                FourberieBehavior._crimeValue.Remove(5);
                                FourberieBehavior._crimeValue.Add(5, value);

                                // Redraws the layer so the new corruption level is read again.
                                FourberieBehavior.layer.UpdateLayout();
                            }
                        }), false, false);

        }


        /// <summary>
        /// Shows, for information only, the hero prisoners held in fiefs of kingdoms that are
        /// neither the player's faction nor allied with it, and where the player's scheme network
        /// reaches at least 10.
        /// </summary>
        public void PrisoList()
        {
            List<InquiryElement> heroList = new List<InquiryElement>();

            var market = new TextObject("{=Fov90xx42}Member of the").ToString();
            var link = new TextObject("{=FoSchRm54}    Rel: ").ToString();

            // A kingdom with a SchemeNet value of 9 is left out even if its prisons hold heroes. A
            // kingdom must also own at least one fief with IsTown set to be scanned at all.
            IEnumerable<Kingdom> kingdoms = Kingdom.All.Where(k => k != Clan.PlayerClan.MapFaction && !FactionManager.IsAlliedWithFaction(k, Clan.PlayerClan.MapFaction)
                                            && FourberieBehavior.SchemeNet(k) >= 10 && k.Fiefs.Any(s => s.IsTown));

            if (kingdoms.Any())
            {
                foreach (var kingdom in kingdoms)
                {
                    // Every fief of a qualifying kingdom is scanned; the IsTown test above only
                    // decides whether the kingdom qualifies.
                    foreach (Town fief in kingdom.Fiefs)
                    {
                        List<CharacterObject> heroPris = fief.GetPrisonerHeroes();

                        // Fiefs without prisoner heroes add nothing, so the list can end up empty
                        // when no kingdom qualifies.
                        if (heroPris.Any())
                        {
                            var where = new TextObject("{=Fov90xx43}in {SET}").SetTextVariable("SET", fief.Name).ToString().ToString();

                            foreach (CharacterObject pris in heroPris)
                            {
                                // Entries are built disabled, so none can be chosen; the hint
                                // gives the prisoner's faction and current relation with the
                                // player.
                                heroList.Add(
                                    new InquiryElement(
                                        pris,
                                    pris.Name.ToString() + "   " + where,
                                        new ImageIdentifier(CampaignUIHelper.GetCharacterCode(pris, true)),
                                        false,
                                    market + pris.HeroObject.MapFaction.Name.ToString() + link + pris.HeroObject.GetRelationWithPlayer().ToString()));
                            }
                        }
                    }
                }
            }

            var sTheft = new TextObject("{=Fov90xx44}Spotted prisoners.").ToString();
            var sContinue = new TextObject("{=FoCom58}Continue").ToString();
            // The 10 shown in the text is the same threshold as the SchemeNet filter above, so
            // both must change together.
            var sNetwork = new TextObject("{=Fov90xx45}Your agents have reported the following heroes being held in city prisons.{newline}Only cities from a kingdom where you have a network of {VAL}% or higher are listed.").SetTextVariable("VAL", 10).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    sTheft, // title
                    sNetwork, // text
                    heroList,
                    true,
                    1,
                    1,
                    sContinue,
                    null,
                    (List<InquiryElement> args) =>
                    {
                        // Confirming only closes the inquiry and refreshes the layer; nothing
                        // about the listed prisoners changes.
                        if (args != null && args.Any())
                        {
                            InformationManager.HideInquiry();
                            FourberieBehavior.layer.UpdateLayout();
                        }
                    }), false, false);



        }

        /// <summary>
        /// First checks that the player is somewhere agent management is allowed, showing a refusal
        /// popup and returning if not. It then offers enlisting trainees, creating, disbanding or
        /// filling the saboteur party, followed by rows with the current agent counts.
        /// </summary>
        public void AgentsList()
        {

            Settlement fortress = Settlement.CurrentSettlement;
            if (fortress != null)
            {
                // The location checks run only while key 550 is absent from _crimeValue; with the
                // key present, any settlement is accepted.
                if (!FourberieBehavior._crimeValue.ContainsKey(550))
                {
                    // The crime base is always accepted. Other settlements go on to the town and
                    // castle checks, and a settlement that is neither passes unchecked.
                    if (FourberieBehavior._crimebase != null && fortress == FourberieBehavior._crimebase)
                    {
                        // do nothing
                    }
                    else if (fortress.IsTown)
                    {
                        // A town passes if its StringId is in _territoryList or it is one of the
                        // player clan's fiefs.
                        if (!FourberieBehavior._territoryList.Contains(fortress.StringId) && !Clan.PlayerClan.Fiefs.Contains(fortress.Town))
                        {
                            InformationManager.ShowInquiry(
                                new InquiryData(
                                    new TextObject("{=FoCom10}Not really").ToString(),
                                    new TextObject("{=Fov123x05}Only available in a fief you own, or a town that's part of your territory.").ToString(),
                                            true,
                                            false,
                                            new TextObject("{=FoCom01}Okay").ToString(),
                                            "",
                                            null,
                                            null
                                            ),
                                        false,
                                        false
                                    );
                            return;
                        }
                    }
                    else if (fortress.IsCastle)
                    {
                        // A castle passes only if the player clan owns it.
                        if (!Clan.PlayerClan.Settlements.Contains(fortress))
                        {
                            InformationManager.ShowInquiry(
                                new InquiryData(
                                    new TextObject("{=FoCom10}Not really").ToString(),
                                    new TextObject("{=Fov123x05}Only available in a fief you own, or a town that's part of your territory.").ToString(),
                                            true,
                                            false,
                                            new TextObject("{=FoCom01}Okay").ToString(),
                                            "",
                                            null,
                                            null
                                            ),
                                        false,
                                        false
                                    );
                            return;
                        }
                    }
                }
            }
            
            else if (fortress == null)
            {
                // Outside any settlement the menu needs the homesteads add-on, and
                // getIsNotCurrentHomestead must return false.
                if (!Main._homesteadsInstalled)
                {
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=FoCom10}Not really").ToString(),
                            new TextObject("{=Fov123x05}Only available in a fief you own, or a town that's part of your territory.").ToString(),
                                            true,
                                            false,
                                            new TextObject("{=FoCom01}Okay").ToString(),
                                            "",
                                            null,
                                            null
                                            ),
                                    false,
                                    false
                                );
                    return;
                }
                else if (HomesSteadsAddOn.getIsNotCurrentHomestead())
                {
                    var sHomesteads = new TextObject("{=Fov123x19}Homesteads").ToString();
                    InformationManager.ShowInquiry(
                        new InquiryData(
                            new TextObject("{=FoCom10}Not really").ToString(),
                            new TextObject("{=Fov123x05}Only available in a fief you own, or a town that's part of your territory.").SetTextVariable("HMD", " (+" + sHomesteads + ")").ToString(),
                                            true,
                                            false,
                                            new TextObject("{=FoCom01}Okay").ToString(),
                                            "",
                                            null,
                                            null
                                            ),
                                    false,
                                    false
                                );
                    return;
                }
            }

            List<InquiryElement> agentsList = new List<InquiryElement>();

            // TryGetValue leaves a missing key at 0, so a new game shows zero agents ready and
            // zero in training.
            FourberieBehavior._crimeValue.TryGetValue(300, out int @value);
            FourberieBehavior._crimeValue.TryGetValue(310, out int value1);
            FourberieBehavior._crimeValue.TryGetValue(320, out int value2);
            FourberieBehavior._crimeValue.TryGetValue(301, out int value3);
            FourberieBehavior._crimeValue.TryGetValue(311, out int value4);
            FourberieBehavior._crimeValue.TryGetValue(321, out int value5);

            agentsList.Add(new InquiryElement("enlistAgents", new TextObject("{=FoAgeOp11}Enlist and train agents").ToString(), null, true, new TextObject("{=FoAgeOp12}Tier 1-2 units become saboteurs (1 per day).{newline}Tier 3-4 units become spies (1 per day).{newline}Tier 4-5 units become assassins (1 per week).").ToString()));

            if (FourberieBehavior._agentsParty == null)
            {
                // Creating the party is enabled only with at least one ready saboteur; the hint
                // explains why the row is greyed out otherwise.
                agentsList.Add(new InquiryElement("createAgentsParty", new TextObject("{=FoAgeOp13}Create a saboteur party").ToString(), null, value > 0, value == 0 ? new TextObject("{=FoAgeOp06}You need saboteurs.").ToString() : string.Empty));
            }
            else
            {
                // With a party already out, the menu offers disbanding it or topping it up instead
                // of creating one.
                agentsList.Add(new InquiryElement("disbandAgentsParty", new TextObject("{=FoAgeOp14}Disband the saboteur party").ToString(), null, true, new TextObject("{=FoAgeOp15}You will recover the saboteurs and other troops will be added to the training queue").ToString()));
                var Maths = 0;
                // The saboteur party is capped at 20 men, so the offer is the smaller of the free
                // room and the ready saboteurs. For example, with 14 members and 9 ready, the room
                // is 6 and the label shows +6.
                var MathAgents = 20 - FourberieBehavior._agentsParty.MemberRoster.TotalManCount;
                if (@value > MathAgents)
                    {
                        Maths = MathAgents;
                    }
                    else
                    {
                        Maths = @value;
                    }
                agentsList.Add(new InquiryElement("addAgentsToParty", new TextObject("{=FoAgeOp16}Add agents to the saboteur party").ToString() + ": +" + Maths.ToString() + " <img src=\"General\\Icons\\Party@2x\" extend=\"8\">", null));
                }

            var sTrain = new TextObject("{=Fov123x107}Training").ToString();
            // The three count rows have a null identifier and are disabled, so they only display
            // numbers: the ready count next to the party icon and the training queue in brackets.
            agentsList.Add(new InquiryElement(null, new TextObject("{=FoAgeOp17}Saboteurs").ToString() + " <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + @value.ToString() + "  (" + sTrain + ": " + value3 + ")", new ImageIdentifier(CampaignUIHelper.GetCharacterCode(Game.Current.ObjectManager.GetObject<CharacterObject>("fb_saboteur_tier_1"), false)), false, new TextObject("{=FoAgeOp18}Agent used for tactic type schemes.").ToString()));
            agentsList.Add(new InquiryElement(null, new TextObject("{=FoAgeOp04}Spies").ToString() + " <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + value1.ToString() + "  (" + sTrain + ": " + value4 + ")", new ImageIdentifier(CampaignUIHelper.GetCharacterCode(Game.Current.ObjectManager.GetObject<CharacterObject>("hidden_hand_tier_3"), true)), false, new TextObject("{=FoAgeOp19}Agent used for destabilization type schemes.").ToString()));
            agentsList.Add(new InquiryElement(null, new TextObject("{=FoAgeOp05}Assassins").ToString() + " <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + value2.ToString() + "  (" + sTrain + ": " + value5 + ")", new ImageIdentifier(CampaignUIHelper.GetCharacterCode(Game.Current.ObjectManager.GetObject<CharacterObject>("fb_assassin_tier_1"), false)), false, new TextObject("{=FoAgeOp20}Agent used for murdering type schemes.").ToString()));

            var setSub = new TextObject("{=FoSafHou71}Choose an action").ToString();
            var setContinue = new TextObject("{=DM6luo3c}Continue").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(
                    setSub, // title
                    "", // text
                    agentsList,
                    true,
                    1,
                    1,
                    setContinue,
                    string.Empty,
                    (List<InquiryElement> args) =>
                    {
                        if (args != null && args.Any())
                        {
                            // A null identifier belongs to one of the display rows and is ignored.
                            string positionId = args.Select(element => element.Identifier as string).First();
                            if (positionId != null)
                            {
                                if (positionId == "enlistAgents")
                                {
                                    // With key 550 present, the view layer is deleted before the
                                    // party screen opens; otherwise it stays and is refreshed by
                                    // LadsOnDoneClicked.
                                    if (FourberieBehavior._crimeValue.ContainsKey(550))
                                    {
                                        FourberieBehavior.DeleteVMLayer();
                                    }
                                    FAgentsPartyCreate();
                                }
                                else if (positionId == "createAgentsParty")
                                {
                                    PackAgents();
                                    // The layer is redrawn after the call so that the agent counts
                                    // and menu rows are read again.
                                    FourberieBehavior.layer.UpdateLayout();
                                }
                                else if (positionId == "disbandAgentsParty")
                                {
                                    UnpackAgents();
                                    FourberieBehavior.layer.UpdateLayout();
                                }
                                else if (positionId == "addAgentsToParty")
                                {
                                    var caluc = 0;
                                    // Repeats the cap from the menu, using the saboteur count
                                    // captured when the menu was built. With 14 members and 9
                                    // ready, 6 join the party and 3 remain under key 300.
                                    var MathAgents = 20 - FourberieBehavior._agentsParty.MemberRoster.TotalManCount;
                                    if (@value > MathAgents)
                                    {
                                        caluc = MathAgents;
                                    }
                                    else
                                    {
                                        caluc = @value;
                                    }
                                    // The ready count drops by exactly the number of tier-1
                                    // saboteur troops added to the party roster on the next line.
                                    FourberieBehavior._crimeValue[300] = @value - caluc;
                                    FourberieBehavior._agentsParty.MemberRoster.AddToCounts(Game.Current.ObjectManager.GetObject<CharacterObject>("fb_saboteur_tier_1"), caluc, false, 0, 0, true, -1);
                                    FourberieBehavior.layer.UpdateLayout();
                                }
                            }
                        }
                    }), true, false);

        }

        public static void FAgentsPartyCreate()
        {
            // Opens a troop-management party screen titled as the player's agents, using the three
            // methods below as the transfer filter, done-button check and done handler.
            PartyScreenManager.OpenScreenWithCondition(AgentsIsTransferable, AgentssDoneButtonCondition, LadsOnDoneClicked, null, PartyScreenLogic.TransferState.Transferable, PartyScreenLogic.TransferState.NotTransferable, new TextObject("{=FoAgeOp22}Your agents"), 100, false, false, PartyScreenMode.TroopsManage, null, null);
        }

        /// <summary>
        /// A troop may be moved only if it is in the main party's member roster, is neither bandit
        /// nor outlaw, and has a tier from 1 to 6.
        /// </summary>
        public static bool AgentsIsTransferable(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase leftOwnerParty)
        {
            return (MobileParty.MainParty.MemberRoster.Contains(character) && character.Occupation != Occupation.Bandit && character.Occupation != Occupation.Outlaw && character.Tier > 0 && character.Tier < 7);
        }

        /// <summary>
        /// Counts the left member roster by tier with the same buckets LadsOnDoneClicked uses:
        /// below 3 as saboteurs, 3 and 4 as spies, above 4 as assassins. It only reports the totals
        /// and always lets the screen close.
        /// </summary>
        public static Tuple<bool, TextObject> AgentssDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            int count1 = 0;
            int count2 = 0;
            int count3 = 0;
            for(int i=0; i < leftMemberRoster.Count; i++)
            {
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier < 3)
                {
                    count1 += leftMemberRoster.GetElementNumber(i);
                }
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier > 2 && leftMemberRoster.GetCharacterAtIndex(i).Tier < 5)
                {
                    count2 += leftMemberRoster.GetElementNumber(i);
                }
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier > 4)
                { 
                    count3 += leftMemberRoster.GetElementNumber(i);
                }
            }
            // For example, 5 tier-2, 3 tier-4 and 1 tier-6 troops produce the message total 9 with
            // 5 saboteurs, 3 spies and 1 assassin.
            int value = count1 + count2 + count3;
            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoAgeOp21}You will send for training a total of {A} troops ({B} saboteurs, {C} spies and {D} assassins).").SetTextVariable("A", value).SetTextVariable("B", count1).SetTextVariable("C", count2).SetTextVariable("D", count3).ToString()));
            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// Adds each left-roster stack to the training queue for its tier bucket, with missing keys
        /// starting at 0 through TryGetValue. For example, 5 tier-2 troops raise key 301 by 5, 3
        /// tier-4 troops raise 311 by 3, and 1 tier-6 troop raises 321 by 1.
        /// </summary>
        public static bool LadsOnDoneClicked(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {
            for (int i = 0; i < leftMemberRoster.Count; i++)
            {
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier < 3)
                {
                    FourberieBehavior._crimeValue.TryGetValue(301, out int value);
                    FourberieBehavior._crimeValue[301] = value + leftMemberRoster.GetElementNumber(i);
                }
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier > 2 && leftMemberRoster.GetCharacterAtIndex(i).Tier < 5)
                {
                    FourberieBehavior._crimeValue.TryGetValue(311, out int value1);
                    FourberieBehavior._crimeValue[311] = value1 + leftMemberRoster.GetElementNumber(i);
                }
                if (leftMemberRoster.GetCharacterAtIndex(i).Tier > 4)
                {
                    FourberieBehavior._crimeValue.TryGetValue(321, out int value2);
                    FourberieBehavior._crimeValue[321] = value2 + leftMemberRoster.GetElementNumber(i);
                }
            }
            // The layer is refreshed only when key 550 is absent, because with the key present
            // AgentsList deleted the layer before this screen opened.
            if (!FourberieBehavior._crimeValue.ContainsKey(550))
            {
                FourberieBehavior.layer.UpdateLayout();
            }
            // Returning true accepts the transfer and lets the party screen close.
            return true;
        }

    }
}
