/*
 * Builds the in-game single-choice popups for three kinds of list: the player's territory, the
 * armies, war parties and fiefs of the kingdom held in FourberieBehavior._kingval, and the war
 * parties and fiefs of the clan held in FourberieBehavior._clanval. Each method turns game objects
 * into InquiryElement rows and stores the object itself as the row identifier, so the selection
 * callback can cast it back. The callbacks write the chosen settlement or hero into static state
 * on FourberieBehavior: _crimebase, or the _clanval/_clanval2 fields and the "victim7"/"victim8"
 * entries of _stringHeroDico. Each callback then calls DeleteVMLayer before rebuilding a screen
 * with CriminalEntVM or SchemeRoomVM, so the new screen reads the updated state. FogOFwarThumb and
 * blockSeeK both use the kingdom's SchemeNet compared against 20.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterCreationContent;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.LogEntries;
using TaleWorlds.CampaignSystem.Overlay;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem.ViewModelCollection;

namespace Fourberie
{
    public partial class CriminalVM : ViewModel
    {

        /// <summary>
        /// Lists each settlement whose StringId appears in FourberieBehavior._territoryList and
        /// lets the player pick exactly one as the main base. Ids with no matching settlement are
        /// skipped silently, so the list can be shorter than _territoryList or even empty.
        /// </summary>
        public void ListTribute2F()
        {
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            foreach (string townStr in FourberieBehavior._territoryList)
            {
                Settlement city2 = Settlement.FindFirst((Settlement x) => x.StringId == townStr);
                if (city2 != null)
                {
                    dataItemElementList.Add(AddTerritoryItem(city2));
                }
            }
            var title = new TextObject("{=FoSchRm71}Your territory", null).ToString();
            var affirmativeAction = new TextObject("{=FoCrimEnt36}Make your main base", null).ToString();
            var description = new TextObject("{=Fov12xx63}A town where you have promoted a companion to gang leader is considered as part of your territory. You receive more income than alleys and partnerships, but will also greatly increase your criminal rating.", null).ToString();

            // The arguments true, 1, 1 show an exit button and require at least one and at most
            // one selection, so args holds a single element on confirm and First() takes it.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, description, dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                // Cancelling, or a null or empty result, leaves every piece of state untouched.
                if (args != null && args.Any<InquiryElement>())
                {
                    Settlement second = args.Select((InquiryElement element) => element.Identifier as Settlement).First();
                    FourberieBehavior._crimebase = second;
                    // Key 500 is removed before Add because Dictionary.Add throws on a duplicate
                    // key; together the two lines overwrite any earlier stamp with the current
                    // campaign time.
                    FourberieBehavior._campaignTimeDictio.Remove(500);
                    FourberieBehavior._campaignTimeDictio.Add(500, CampaignTime.Now);
                    // Changing the base clears the stored "paymaster" and "enforcer" heroes;
                    // Remove returns false rather than throwing when a key is absent.
                    FourberieBehavior._stringHeroDico.Remove("paymaster");
                    FourberieBehavior._stringHeroDico.Remove("enforcer");
                    // The current layer is removed before CriminalEntVM builds the screen again,
                    // so the new screen reflects the updated _crimebase.
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.CriminalEntVM();
                }
            }, null, ""), false);
        }


        /// <summary>
        /// Lists the armies of _kingval, largest first by TotalHealthyMembers, and on selection
        /// stores the army owner as a scheme target. With no kingdom or no armies, the popup still
        /// opens with an empty list.
        /// </summary>
        public void ListArmiesF()
        {
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            if (FourberieBehavior._kingval != null)
            {
                if (FourberieBehavior._kingval.Armies != null)
                {
                    IOrderedEnumerable<Army> army = from s in FourberieBehavior._kingval.Armies orderby s.TotalHealthyMembers descending select s;
                    // Computed once for the kingdom and passed as the fog argument for every
                    // portrait. For example, SchemeNet 15 gives true, while 20 or more gives
                    // false.
                    bool Noferimg = FourberieBehavior.SchemeNet(FourberieBehavior._kingval) < 20;
                    foreach (Army armyitem in army)
                    {
                        // The row text shows the army name, its party count and its healthy member
                        // count after icon tags. The fourth argument enables the row only when the
                        // owner's clan is not the player's clan, so the player's own armies are
                        // shown but cannot be picked.
                        dataItemElementList.Add(new InquiryElement(armyitem, armyitem.Name.ToString() + "     <img src=\"General\\Icons\\icon_tournament_square\" extend=\"6\"> " + armyitem.Parties.Count.ToString() + "     <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + armyitem.TotalHealthyMembers.ToString(), armyitem.ArmyOwner != null ? new ImageIdentifier(FogOFwarThumb(armyitem.ArmyOwner.CharacterObject, false, Noferimg)) : null, armyitem.ArmyOwner.Clan != Clan.PlayerClan, null));
                    }
                }
            }

            var title = new TextObject("{=FoSchRm73}Army list", null).ToString();
            var affirmativeAction = new TextObject("{=FoSchRm76}Owner details", null).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    Army second = args.Select((InquiryElement element) => element.Identifier as Army).First();
                    if (second != null && second.ArmyOwner != null)
                    {
                        Hero arma = second.ArmyOwner;
                        if (!arma.HasMet)
                        {
                            // The owner is marked as met as soon as the row is chosen, even if
                            // neither target slot is filled below.
                            arma.SetHasMet();
                        }


                        // Slot choice works as follows. While _crimeValue has no key 74, the pick
                        // fills the first slot (_clanval and "victim7"). Once 74 exists, it fills
                        // the second slot (_clanval2 and "victim8"), but only while key 84 is
                        // absent. With both keys present nothing is stored, yet the screen is
                        // still rebuilt.
                        if (!FourberieBehavior._crimeValue.ContainsKey(74))
                        {
                            FourberieBehavior._clanval = arma.Clan;
                            // The hero is not written to victim7 if already held as victim8, so
                            // one hero never fills both slots; _clanval is still updated in that
                            // case.
                            if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var value) && (arma == value)))
                            {
                                FourberieBehavior._stringHeroDico.Remove("victim7");
                                FourberieBehavior._stringHeroDico.Add("victim7", arma);
                            }
                        }
                        else
                        {
                            if (!FourberieBehavior._crimeValue.ContainsKey(84))
                            {
                                FourberieBehavior._clanval2 = arma.Clan;
                                // This mirrors the first slot's check: a hero already held as
                                // victim7 is not copied into victim8, though _clanval2 still takes
                                // the clan.
                                if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var value) && (arma == value)))
                                {
                                    FourberieBehavior._stringHeroDico.Remove("victim8");
                                    FourberieBehavior._stringHeroDico.Add("victim8", arma);
                                }
                            }
                        }
                        // Runs whether or not a slot was written, so confirming always returns to
                        // a freshly built scheme room.
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();
                    }
                }
            }, null, ""), false);
        }

        /// <summary>
        /// Same flow as ListArmiesF, but over the kingdom's war party components, sorted by healthy
        /// troop count in descending order.
        /// </summary>
        public void ListKPartiesF()
        {
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            if (FourberieBehavior._kingval != null)
            {
                if (FourberieBehavior._kingval.WarPartyComponents != null)
                {
                    bool Noferimg = FourberieBehavior.SchemeNet(FourberieBehavior._kingval) < 20;
                    IOrderedEnumerable<WarPartyComponent> warParty = from s in FourberieBehavior._kingval.WarPartyComponents orderby s.Party.MemberRoster.TotalHealthyCount descending select s;
                    // Parties with no clan, whose clan is in mercenary service, or with no owner
                    // are left out. Every listed row therefore has an owner hero for the portrait
                    // and for the callback.
                    foreach (PartyComponent part in from s in warParty where s.Clan != null && !s.Clan.IsUnderMercenaryService && s.PartyOwner != null select s)
                    {
                        int power = part.Party.MemberRoster.TotalHealthyCount;
                        // The enabled flag again disables rows whose owner belongs to the player's
                        // clan.
                        dataItemElementList.Add(new InquiryElement(part, part.Name.ToString() + "     <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + power.ToString(), new ImageIdentifier(FogOFwarThumb(part.PartyOwner.CharacterObject, false, Noferimg)), part.PartyOwner.Clan != Clan.PlayerClan, null));
                    }
                }
            }
            var title = new TextObject("{=FoSchRm75}War party list", null).ToString();
            var affirmativeAction = new TextObject("{=FoSchRm76}Owner details", null).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    PartyComponent second = args.Select((InquiryElement element) => element.Identifier as PartyComponent).First();
                    if (second != null)
                    {
                        Hero arma = second.PartyOwner;
                        if (!arma.HasMet)
                        {
                            arma.SetHasMet();
                        }


                        // Same two-slot assignment as ListArmiesF, keyed on _crimeValue entries 74
                        // and 84, with the same guard against one hero filling both slots.
                        if (!FourberieBehavior._crimeValue.ContainsKey(74))
                        {
                            FourberieBehavior._clanval = arma.Clan;
                            if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var value) && (arma == value)))
                            {
                                FourberieBehavior._stringHeroDico.Remove("victim7");
                                FourberieBehavior._stringHeroDico.Add("victim7", arma);
                            }
                        }
                        else
                        {
                            if (!FourberieBehavior._crimeValue.ContainsKey(84))
                            {
                                FourberieBehavior._clanval2 = arma.Clan;
                                if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var value) && (arma == value)))
                                {
                                    FourberieBehavior._stringHeroDico.Remove("victim8");
                                    FourberieBehavior._stringHeroDico.Add("victim8", arma);
                                }
                            }
                        }
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();
                    }
                }
            }, null, ""), false);

        }
        /// <summary>
        /// Builds the portrait code for an inquiry row. With fog and civilianOutfit both true, it
        /// returns the civilian-outfit code without touching HasMet. With only civilianOutfit true,
        /// it first marks the hero as met. With civilianOutfit false, it returns
        /// CharacterCode.CreateFrom whatever fog is.
        /// </summary>
        private CharacterCode FogOFwarThumb(CharacterObject charaThumb, bool civilianOutfit, bool fog)
        {
            if (fog && civilianOutfit)
            {
                return CampaignUIHelper.GetCharacterCode(charaThumb, civilianOutfit);
            }
            else
            {
                if (civilianOutfit)
                {
                    // HeroObject is null for characters that are not heroes, so the met flag is
                    // set only for heroes.
                    if (charaThumb.HeroObject != null && !charaThumb.HeroObject.HasMet)
                    {
                        charaThumb.HeroObject.SetHasMet();
                    }
                    return CampaignUIHelper.GetCharacterCode(charaThumb, civilianOutfit);
                }
                else
                {
                    return CharacterCode.CreateFrom(charaThumb);
                }
            }
        }
        /// <summary>
        /// True only when a kingdom is set and its SchemeNet is at least 20. For example, 25 gives
        /// true, 19 gives false, and a null _kingval gives false without calling SchemeNet. For a
        /// set kingdom it is the exact opposite of the Noferimg flag in the list methods.
        /// </summary>
        public bool blockSeeK
        {
            get { return FourberieBehavior._kingval != null && !(FourberieBehavior.SchemeNet(FourberieBehavior._kingval) < 20); }
        }
        /// <summary>
        /// Lists every fief of _kingval ordered by prosperity, highest first, and on selection
        /// targets the owner clan and its leader. Every row is enabled, unlike the army and party
        /// lists.
        /// </summary>
        public void KingFiefsF()
        {
            Kingdom arma = FourberieBehavior._kingval;
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            if (arma != null && arma.Fiefs.Count > 0)
            {

                IOrderedEnumerable<Town> fiefs = from s in arma.Fiefs orderby s.Prosperity descending select s;

                foreach (Town tow in fiefs)
                {
                    // Prosperity and loyalty are cast to int, which truncates, so a prosperity of
                    // 4321.7 shows as 4321.
                    string strg4 = " <img src=\"General\\Icons\\Prosperity\" extend=\"6\">" + ((int)tow.Prosperity).ToString();
                    string strg1 = " <img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_loyalty\" extend =\"6\">" + ((int)tow.Loyalty).ToString();
                    string strg2 = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">0";
                    // The test uses TotalManCount but the shown value is TotalHealthyCount. A
                    // garrison of 10 men who are all wounded passes the test yet shows 0, the same
                    // as having no garrison.
                    if (tow.GarrisonParty != null && tow.GarrisonParty.MemberRoster.TotalManCount > 0)
                    {
                        strg2 = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">" + tow.GarrisonParty.MemberRoster.TotalHealthyCount.ToString();
                    }
                    string strg3 = " <img src=\"General\\Icons\\Militia\" extend=\"6\">" + ((int)tow.Militia).ToString();
                    string strg5 = " <img src=\"General\\Icons\\Walls\" extend=\"6\">" + tow.GetWallLevel().ToString();
                    // Name, prosperity and loyalty form the row title, while garrison, militia and
                    // wall level go into the hint passed as the last argument. The image is the
                    // owner clan's banner, or none when the fief has no owner clan.
                    dataItemElementList.Add(new InquiryElement(tow, tow.Name.ToString() + strg4 + strg1, tow.OwnerClan != null ? new ImageIdentifier(tow.OwnerClan.Banner) : null, true, strg2 + strg3 + strg5));
                }

            }
            var title = new TextObject("{=FoSafHou40}Fief(s) of this kingdom", null).ToString();
            var affirmativeAction = new TextObject("{=FoSchRm76}Owner details", null).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    // Here the hero target is the owner clan's Leader, and no met flag is set,
                    // unlike the army and party lists.
                    Town fief = args.Select((InquiryElement element) => element.Identifier as Town).First();
                    // Same two-slot rule as the army list: key 74 decides between the first and
                    // second slot, and key 84 blocks the second.
                    if (!FourberieBehavior._crimeValue.ContainsKey(74))
                    {
                        FourberieBehavior._clanval = fief.OwnerClan;
                        if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var value) && (fief.OwnerClan.Leader == value)))
                        {
                            FourberieBehavior._stringHeroDico.Remove("victim7");
                            FourberieBehavior._stringHeroDico.Add("victim7", fief.OwnerClan.Leader);
                        }
                    }
                    else
                    {
                        if (!FourberieBehavior._crimeValue.ContainsKey(84))
                        {
                            FourberieBehavior._clanval2 = fief.OwnerClan;
                            if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim7", out var value) && (fief.OwnerClan.Leader == value)))
                            {
                                FourberieBehavior._stringHeroDico.Remove("victim8");
                                FourberieBehavior._stringHeroDico.Add("victim8", fief.OwnerClan.Leader);
                            }
                        }
                    }
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();
                }
            }, null, ""), false);
        }
        /// <summary>
        /// Lists the war parties of _clanval, largest first, with the same filter and row layout as
        /// ListKPartiesF.
        /// </summary>
        public void ClanPartiesF()
        {
            Clan gn = FourberieBehavior._clanval;
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            if (gn != null)
            {
                if (gn.WarPartyComponents != null)
                {
                    // A clan without a kingdom keeps int1 at 0, so dg4 is true. With a kingdom,
                    // dg4 is true only when that kingdom's SchemeNet is below 20.
                    int int1 = 0;
                    if (gn.Kingdom != null)
                    {
                        int1 = FourberieBehavior.SchemeNet(gn.Kingdom);
                    }
                    bool dg4 = int1 < 20;
                    IOrderedEnumerable<WarPartyComponent> warParty = from s in gn.WarPartyComponents orderby s.Party.MemberRoster.TotalHealthyCount descending select s;
                    foreach (PartyComponent part in from s in warParty where s.Clan != null && !s.Clan.IsUnderMercenaryService && s.PartyOwner != null select s)
                    {
                        int power = part.Party.MemberRoster.TotalHealthyCount;
                        dataItemElementList.Add(new InquiryElement(part, part.Name.ToString() + "     <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + power.ToString(), new ImageIdentifier(FogOFwarThumb(part.PartyOwner.CharacterObject, false, dg4)), part.PartyOwner.Clan != Clan.PlayerClan, null));
                    }
                }
            }
            var title = new TextObject("{=FoSchRm75}War party list", null).ToString();
            var affirmativeAction = new TextObject("{=FoSchRm76}Owner details", null).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    PartyComponent second = args.Select((InquiryElement element) => element.Identifier as PartyComponent).First();
                    if (second != null)
                    {
                        Hero arma = second.PartyOwner;
                        if (!arma.HasMet)
                        {
                            arma.SetHasMet();
                        }
                        // Unlike the kingdom lists, this callback always targets the first slot.
                        // It ignores _crimeValue keys 74 and 84, leaves _clanval unchanged, and
                        // writes victim7 unless the hero is already victim8.
                        if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var value) && (arma == value)))
                        {
                            FourberieBehavior._stringHeroDico.Remove("victim7");
                            FourberieBehavior._stringHeroDico.Add("victim7", arma);
                        }
                        FourberieBehavior.DeleteVMLayer();
                        FourberieBehavior.SchemeRoomVM();
                    }
                }
            }, null, ""), false);
        }
        /// <summary>
        /// Lists the fiefs of _clanval, ordered by prosperity, with the same row layout as
        /// KingFiefsF.
        /// </summary>
        public void ClanFiefsF()
        {
            Clan gn = FourberieBehavior._clanval;
            List<InquiryElement> dataItemElementList = new List<InquiryElement>();
            if (gn != null && gn.Fiefs.Count > 0)
            {

                IOrderedEnumerable<Town> fiefs = from s in gn.Fiefs orderby s.Prosperity descending select s;
                foreach (Town tow in fiefs)
                {
                    string strg4 = " <img src=\"General\\Icons\\Prosperity\" extend=\"6\">" + ((int)tow.Prosperity).ToString();
                    string strg1 = " <img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_loyalty\" extend =\"6\">" + ((int)tow.Loyalty).ToString();
                    string strg2 = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">0";
                    if (tow.GarrisonParty != null && tow.GarrisonParty.MemberRoster.TotalManCount > 0)
                    {
                        strg2 = " <img src=\"General\\Icons\\Garrison\" extend=\"6\">" + tow.GarrisonParty.MemberRoster.TotalHealthyCount.ToString();
                    }
                    string strg3 = " <img src=\"General\\Icons\\Militia\" extend=\"6\">" + ((int)tow.Militia).ToString();
                    string strg5 = " <img src=\"General\\Icons\\Walls\" extend=\"6\">" + tow.GetWallLevel().ToString();
                    dataItemElementList.Add(new InquiryElement(tow, tow.Name.ToString() + strg4 + strg1, tow.OwnerClan != null ? new ImageIdentifier(tow.OwnerClan.Banner) : null, true, strg2 + strg3 + strg5));
                }
            }
            var title = new TextObject("{=Fov123x250}Fief(s) of this clan", null).ToString();
            var affirmativeAction = new TextObject("{=FoSchRm76}Owner details", null).ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", dataItemElementList, true, 1, 1, affirmativeAction, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    Town fief = args.Select((InquiryElement element) => element.Identifier as Town).First();
                    // As in ClanPartiesF, only victim7 is written, here with the owner clan's
                    // leader. The write is skipped if that leader is already held as victim8.
                    if (!(FourberieBehavior._stringHeroDico.TryGetValue("victim8", out var value) && (fief.OwnerClan.Leader == value)))
                    {
                        FourberieBehavior._stringHeroDico.Remove("victim7");
                        FourberieBehavior._stringHeroDico.Add("victim7", fief.OwnerClan.Leader);
                    }
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();
                }
            }, null, ""), false);
        }
    }
}
