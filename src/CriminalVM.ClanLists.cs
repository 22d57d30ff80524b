/*
 * Builds the popup lists for a criminal-management screen: a ranking of clans by a stored grudge
 * score, clan pickers for a chosen kingdom, the contract status, and the partnership and territory
 * towns. Each method reads static state on FourberieBehavior, such as dictionaries keyed by int or
 * string, stored clan, kingdom and base fields, and lists of town ids. It turns that state into
 * InquiryElement rows whose Identifier is the game object itself, so a selection callback can cast
 * it back. The clan pickers write the chosen clan into _clanval or _clanval2 and rebuild the
 * scheme room with DeleteVMLayer followed by SchemeRoomVM. The territory list's abandon action
 * removes the town id, then either deletes the base or reopens the screen that matches the base's
 * type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    public partial class CriminalVM : ViewModel
    {
        /// <summary>
        /// Lists clans from _stringClanDico, whose keys are clan StringIds and whose values are
        /// grudge scores, and lets the player pick one as a scheme target. An empty dictionary
        /// still opens the popup, just with no rows.
        /// </summary>
        public void ClanGruFdilter() // Get grudge meter per clan
        {
            List<InquiryElement> list = new List<InquiryElement>();

            if (FourberieBehavior._stringClanDico.Count > 0)
            {
                // Sorting by descending value puts the clans with the highest grudge at the top of
                // the popup.
                foreach (var entry in FourberieBehavior._stringClanDico.OrderByDescending(s => s.Value))
                {
                    // A key with no matching clan, for example a clan that no longer exists in the
                    // campaign, is skipped by the null check below.
                    var clan = Campaign.Current.Clans.FirstOrDefault(x => x.StringId == entry.Key);

                    // make sure the clan exists
                    if (clan != null)
                    {
                        var banditry = entry.Value;

                        // Scores of 4 or less and eliminated clans are left out. A clan scoring
                        // exactly 4 does not appear.
                        if (banditry > 4 && !clan.IsEliminated)
                        {

                            var text1 = new TextObject("{=FoSchRm103}High").ToString();
                            var text2 = new TextObject("{=FoSchRm104}Moderate").ToString();
                            var text3 = new TextObject("{=FoSchRm105}Low").ToString();
                            var kingm = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";

                            // Worked cases: a score of 31 gives High, 16 to 30 gives Moderate, and
                            // 5 to 15 gives Low. A score of exactly 30 is Moderate and exactly 15
                            // is Low, because every comparison is strict.
                            string compTxt = banditry > 30 ? text1 : banditry > 15 ? text2 : banditry > 4 ? text3 : "";

                            // The row title adds a crown icon when the clan leader is also its
                            // kingdom's leader, followed by the grudge label. The row is disabled
                            // for the player's own clan. The hint shows gold and influence, with
                            // influence truncated to an int.
                            list.Add(new InquiryElement(clan, clan.Name.ToString()+ (clan.Kingdom != null && clan.Leader == clan.Kingdom.Leader ? " " + kingm : "") +"       "  + compTxt, new ImageIdentifier(clan.Banner), clan != Clan.PlayerClan, "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">" + clan.Gold.ToString() + ", <img src=\"General\\Icons\\Influence@2x\" extend=\"8\">" + ((int) clan.Influence).ToString()));
                        }
                    }
                }
            }

            var tet1 = new TextObject("{=FoSchRm68}Grudge level per clan").ToString();
            var tet2 = new TextObject("{=FoSchRm69}Failing schemes, raiding villages, caravans, etc. will increase a clan's grudge level. Clans with a high grudge level may take hostile actions against your clan.").ToString();
            var tet3 = new TextObject("{=FoSchRm01}Select a scheme").ToString();

            // Allows exactly one selection. The affirmative action runs only when the player
            // confirms, not when this call is made.
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(tet1, tet2, list, isExitShown: true,
                    minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: tet3,
                    negativeText: null, affirmativeAction: delegate (List<InquiryElement> args)
                    {
                        if (args != null && args.Any())
                        {
                            InformationManager.HideInquiry();

                            // Because at most one option can be selected, First returns the single
                            // chosen clan.
                            var clan = args.Select(delegate (InquiryElement element)
                            {
                                return element.Identifier as Clan;
                            }).First();

                            // The target slot is chosen by which int keys are present in
                            // _crimeValue. If key 74 is absent, the clan goes to _clanval.
                            // Otherwise, if 84 is absent, it goes to _clanval2. If both keys
                            // exist, neither slot changes, but the screen is still rebuilt.
                            if (!FourberieBehavior._crimeValue.ContainsKey(74))
                            {
                                FourberieBehavior._clanval = clan;
                                // Clears any hero stored under victim7 so it is not kept together
                                // with the newly picked clan.
                                FourberieBehavior._stringHeroDico.Remove("victim7");
                            }
                            else if (!FourberieBehavior._crimeValue.ContainsKey(84))
                            {
                                FourberieBehavior._clanval2 = clan;
                                FourberieBehavior._stringHeroDico.Remove("victim8");
                            }

                            FourberieBehavior.DeleteVMLayer();
                            FourberieBehavior.SchemeRoomVM();
                        }
                    }, negativeAction: null, soundEventPath: ""));

            // These calls run straight after the popup is queued, without waiting for a choice.
            // The affirmative action repeats them once a clan has been picked.
            FourberieBehavior.DeleteVMLayer();
            FourberieBehavior.SchemeRoomVM();
        }

        /// <summary>
        /// Shows one of three contract dialogs, chosen by whether int key 203 exists in _crimeValue
        /// and whether a "contractGiver" hero entry exists. The three checks run in sequence within
        /// one call, but the button callbacks run later. Accepting the offer therefore does not
        /// trigger the second dialog in the same call.
        /// </summary>
        public void FContractCom() // contracts
        {
            int uux;

            // Start receiving offer

            if (!FourberieBehavior._crimeValue.TryGetValue(203, out uux))
            {
                InformationManager.ShowInquiry(
                    new InquiryData(new TextObject("{=FoSafHou54}Contract seeker").ToString(),
                        new TextObject("{=FoSafHou55}Do you want to receive contract proposals? Only kingdoms where you have a network will hear about your services. They will not contact you if you are at war with them, or if their ruler hates you.").ToString(),
                        true, true,
                        new TextObject("{=FoCom29}Let's do it!").ToString(),
                        new TextObject("{=FoCom26}Wait a second!").ToString(),
                        delegate ()
                        {
                            // Removing the key before adding it means the Add never meets an
                            // existing 203 entry. The stored value 0 only marks that offers are
                            // enabled.
                            FourberieBehavior._crimeValue.Remove(203);
                            FourberieBehavior._crimeValue.Add(203, 0);
                        }, delegate ()
                        {
                        }, "", 0f, null, null, null), true);
            }

            if (FourberieBehavior._crimeValue.TryGetValue(203, out uux) && !FourberieBehavior._stringHeroDico.TryGetValue("contractGiver", out _))
            {
                InformationManager.ShowInquiry(
                    new InquiryData(new TextObject("{=FoSafHou56}No contract").ToString(),
                        new TextObject("{=FoSafHou57}You currently have no running contracts. Expand your network to receive more proposals.").ToString(),
                        true, true,
                        new TextObject("{=FoCom01}Okay").ToString(),
                        new TextObject("{=FoSafHou62}Stop receiving").ToString(),
                        delegate ()
                        {
                        }, delegate ()
                        {
                            // Clearing key 203 returns the player to the first state, so the next
                            // call shows the offer dialog again.
                            FourberieBehavior._crimeValue.Remove(203);
                        }, "", 0f, null, null, null), true);
            }

            // running contract
            
            if (FourberieBehavior._crimeValue.TryGetValue(203, out uux) && FourberieBehavior._stringHeroDico.TryGetValue("contractGiver", out _))
            {
                // TryGetValue leaves asy and asz at 0 when keys 200 or 201 are absent. asy
                // therefore selects the kill text unless it is exactly 1, and the pay then shows
                // 0.
                FourberieBehavior._crimeValue.TryGetValue(200, out var asy);
                FourberieBehavior._stringHeroDico.TryGetValue("contractTarget", out var as10);
                FourberieBehavior._stringHeroDico.TryGetValue("contractGiver", out var as11);
                FourberieBehavior._crimeValue.TryGetValue(201, out var asz);

                // CLAN is the target hero's clan and KING is the target's map faction, while GIV
                // uses the contract giver's map faction rather than the giver's name. The resolved
                // string is wrapped in a new TextObject so that arc has a single type in both
                // branches.
                TextObject arc = new TextObject(new TextObject("{=FoSafHou58}You currently have a contract running with {GIV}. You have to kill any member of the {CLAN} clan of {KING}. You will receive {PAY}{GOLD_ICON} upon completion.", null).SetTextVariable("CLAN", as10.Clan.Name).SetTextVariable("KING", as10.MapFaction.Name).SetTextVariable("GIV", as11.MapFaction.Name).SetTextVariable("PAY", asz).ToString(), null);

                if (asy == 1)
                {
                    // A value of 1 under key 200 switches the description from killing a clan
                    // member to destabilizing the clan.
                    arc = new TextObject(new TextObject("{=FoSafHou59}You currently have a contract running with {GIV}. You have to destabilize the {CLAN} clan of {KING}. (Fabricate a scandal, blackmail them or incite a rebellion in their town). You will receive {PAY}{GOLD_ICON} upon completion.", null).SetTextVariable("CLAN", as10.Clan.Name).SetTextVariable("KING", as10.MapFaction.Name).SetTextVariable("GIV", as11.MapFaction.Name).SetTextVariable("PAY", asz).ToString(), null);
                }

                InformationManager.ShowInquiry(
                    new InquiryData(new TextObject("{=FoSafHou60}Current contract").ToString(),
                        arc.ToString(),
                        true, true,
                        new TextObject("{=FoCom01}Okay").ToString(),
                        new TextObject("{=FoSafHou61}Cancel this contract").ToString(), 
                        delegate ()
                        {
                        }, delegate ()
                        {
                            // Only the negative button cancels anything. The Okay button's action
                            // is empty.
                            FourberieBehavior.ContractAborted(true, 5);
                        }, "", 0f, null, null, null), true);
            }


        }

        /// <summary>
        /// Lists the clans of the stored kingdom _kingval, leaving out clans under mercenary
        /// service, and stores the pick in the first target slot. If _kingval is null, an empty
        /// popup still opens.
        /// </summary>
        public void ClanFilter() // filter
        {
            List<InquiryElement> list = new List<InquiryElement>();

            if (FourberieBehavior._kingval != null)
            {
                // make sure we display the clans in alphabetical order

                IOrderedEnumerable<Clan> sorted_factions = FourberieBehavior._kingval.Clans.OrderBy(s => s.Name.ToString());

                foreach (var clan in sorted_factions.Where(s => !s.IsUnderMercenaryService))
                {

                    var kingm = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";

                    // The row shows the clan's relation with the player clan after "Rel:". The
                    // player's own clan is listed but cannot be selected.
                    list.Add(new InquiryElement(clan, clan.Name.ToString() + (clan.Leader == clan.Kingdom.Leader ? " " + kingm : "") + "    Rel: " + clan.GetRelationWithClan(Clan.PlayerClan).ToString(), new ImageIdentifier(clan.Banner), clan != Clan.PlayerClan, "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">" + clan.Gold.ToString() + ", <img src=\"General\\Icons\\Influence@2x\" extend=\"8\">" + ((int)clan.Influence).ToString()));
                }
            }

            var text3 = new TextObject("{=FoSchRm70}Choose a clan").ToString();
            var text2 = new TextObject("{=FoCom58}Continue").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(text3, "", list, isExitShown: true,
                    minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: text2,
                    negativeText: null, affirmativeAction: delegate (List<InquiryElement> args)
                    {
                        if (args != null && args.Any())
                        {
                            InformationManager.HideInquiry();

                            var clan = args.Select(delegate (InquiryElement element)
                            {
                                return element.Identifier as Clan;
                            }).First();

                            // Writes to the first slot unconditionally, unlike the grudge list,
                            // and clears the hero under victim7 and int key 750 so that state tied
                            // to the previous clan does not carry over.
                            FourberieBehavior._clanval = clan;
                            FourberieBehavior._stringHeroDico.Remove("victim7");
                            FourberieBehavior._crimeValue.Remove(750);
                            FourberieBehavior.DeleteVMLayer();
                            FourberieBehavior.SchemeRoomVM();
                        }
                    }, negativeAction: null, soundEventPath: ""));

            // Runs immediately after the popup is queued, as in the grudge list. The affirmative
            // action rebuilds the screen again after a choice.
            FourberieBehavior.DeleteVMLayer();
            FourberieBehavior.SchemeRoomVM();
        }

        /// <summary>
        /// Same listing as ClanFilter, but the pick goes into the second slot, _clanval2.
        /// </summary>
        public void ClanFilter2() // filter
        {
            List<InquiryElement> list = new List<InquiryElement>();

            if (FourberieBehavior._kingval != null)
            {
                // make sure we display the clans in alphabetical order

                IOrderedEnumerable<Clan> sorted_factions = FourberieBehavior._kingval.Clans.OrderBy(s => s.Name.ToString());

                foreach (var clan in sorted_factions.Where(s => !s.IsUnderMercenaryService))
                {

                    var kingm = "<img src=\"SPGeneral\\SPScoreboard\\leader_crown_icon\" extend=\"8\">";

                    list.Add(new InquiryElement(clan, clan.Name.ToString() + (clan.Leader == clan.Kingdom.Leader ? " " + kingm : "") + "    Rel: " + clan.GetRelationWithClan(Clan.PlayerClan).ToString(), new ImageIdentifier(clan.Banner), clan != Clan.PlayerClan, "<img src=\"General\\Icons\\Coin@2x\" extend=\"8\">" + clan.Gold.ToString() + ", <img src=\"General\\Icons\\Influence@2x\" extend=\"8\">" + ((int)clan.Influence).ToString()));
                }
            }

            var text3 = new TextObject("{=FoSchRm70}Choose a clan").ToString();
            var text2 = new TextObject("{=FoCom58}Continue").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(text3, "", list, isExitShown: true,
                    minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: text2,
                    negativeText: null, affirmativeAction: delegate (List<InquiryElement> args)
                    {
                        if (args != null && args.Any())
                        {
                            InformationManager.HideInquiry();

                            var clan = args.Select(delegate (InquiryElement element)
                            {
                                return element.Identifier as Clan;
                            }).First();

                            // This is the second-slot counterpart of ClanFilter: it clears the
                            // hero under victim8 and int key 850 instead of victim7 and 750.
                            FourberieBehavior._clanval2 = clan;
                            FourberieBehavior._stringHeroDico.Remove("victim8");
                            FourberieBehavior._crimeValue.Remove(850);
                            FourberieBehavior.DeleteVMLayer();
                            FourberieBehavior.SchemeRoomVM();
                        }
                    }, negativeAction: null, soundEventPath: ""));

            FourberieBehavior.DeleteVMLayer();
            FourberieBehavior.SchemeRoomVM();
        }

        /// <summary>
        /// Shows partnership towns with their income, as a list that can be viewed but not acted
        /// on.
        /// </summary>
        public void ListPartnerF()
        {
            List<InquiryElement> list = new List<InquiryElement>();

            // Ids in _partnershipList that do not resolve to a settlement are silently skipped.
            foreach (var townSting in FourberieBehavior._partnershipList)
            {
                var _town = Settlement.FindFirst(x => x.StringId == townSting);

                // make sure we fetch all owned towns

                if (_town != null)
                {
                    int damo = FourberieBehavior.TownIncomePar(_town);

                    bool disa = false;

                    // Worked case: a gang leader relation of 39 marks the row as inactive, while
                    // 40 does not. This flag only swaps the hint text. Each row is still passed as
                    // enabled.
                    if (FourberieBehavior.GangLeaderPowerInSettlement(_town).GetRelationWithPlayer() < 40f)
                    {
                        disa = true;
                    }

                    var termspdg = new TextObject("{=Fov123x03}Speak with the gang leader").ToString();

                    // Towns missing from _partnerRecomList get an issue icon after their income in
                    // the title. Their hint adds a prompt to speak with the gang leader.
                    var duspdg = FourberieBehavior._partnerRecomList.Contains(_town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">";

                    var istring = FourberieBehavior._partnerRecomList.Contains(_town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">" + termspdg;

                    var rostring = new TextObject("{=Fov128x001}Partnership is inactive. You need a relation of {VAL} or higher with the most powerful gang leader of this town.").SetTextVariable("VAL", 40).ToString();

                    // The banner image is left null when the settlement has no owner clan.
                    list.Add(new InquiryElement(_town, _town.Name.ToString() + "     <img src=\"General\\Icons\\Coin@2x\" extend=\"6\">" + damo.ToString() + duspdg.ToString(), _town.OwnerClan != null ? new ImageIdentifier(_town.OwnerClan.Banner) : null, true, disa ? rostring : istring));
                }

            }

            var text3 = new TextObject("{=FoSchRm59}Partnerships in ").ToString();

            // With no affirmative text or action, the popup can only be closed. The scheme room is
            // not rebuilt here.
            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(text3, "", list, isExitShown: true,
                    minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: null,
                    negativeText: null, affirmativeAction: null, negativeAction: null, soundEventPath: ""));




        }

        /// <summary>
        /// Lists territory towns from _territoryList and lets the player abandon one. Ids that do
        /// not resolve to a settlement are skipped.
        /// </summary>
        public void ListTributeF()
        {
            List<InquiryElement> list = new List<InquiryElement>();

            foreach (var townStr in FourberieBehavior._territoryList)
            {
                var _town = Settlement.FindFirst(x => x.StringId == townStr);

                // make sure we fetch all owned towns

                if (_town != null)
                {
                    list.Add(AddTerritoryItem(_town));
                }
                
            }

            var text3 = new TextObject("{=FoSchRm71}Your territory").ToString();
            var text2 = new TextObject("{=FoSchRm72}Abandon this town").ToString();

            var tttext = new TextObject("{=Fov12xx63}A town where you have promoted a companion to gang leader is considered as part of your territory. You receive more income than alleys and partnerships, but will also greatly increase your criminal rating.").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(
                new MultiSelectionInquiryData(text3, tttext, list, isExitShown: true,
                    minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: text2,
                    negativeText: null, affirmativeAction: delegate (List<InquiryElement> args)
                    {
                        if (args != null && args.Any())
                        {
                            var selected = args.Select(delegate (InquiryElement element)
                            {
                                return element.Identifier as Settlement;
                            }).First();

                            // Abandoning the town that is the current base asks for confirmation
                            // first. Any other town is dropped at once.
                            if (selected == FourberieBehavior._crimebase)
                            {
                                // add warning

                                InformationManager.ShowInquiry(
                                    new InquiryData(new TextObject("{=FoSafHou33}A difficult choice.").ToString(),
                                        new TextObject("{=FoSafHou34}Do you want to abandon your base at {BASE}? You will keep your troops and warehouse supplies, but will lose all upgrades.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(),
                                        true, true,
                                        new TextObject("{=FoCom29}Let's do it!").ToString(),
                                        new TextObject("{=FoCom26}Wait a second!").ToString(),
                                        delegate ()
                                        {

                                            
                                            // The view layer is removed before the base is
                                            // deleted. The town id is also removed from the
                                            // territory list before DeleteBase(true) runs.
                                            FourberieBehavior.DeleteVMLayer();

                                            if (FourberieBehavior._territoryList.Contains(selected.StringId))
                                            {
                                                FourberieBehavior._territoryList.Remove(selected.StringId);
                                            }

                                            FourberieBehavior.DeleteBase(true);

                                            // Falls back to the town menu only when the player is
                                            // currently inside a town.
                                            if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement.IsTown)
                                            {
                                                GameMenu.SwitchToMenu("town");
                                            }
                                        }, delegate ()
                                        {
                                        }, "", 0f, null, null, null), true);
                            }
                            else
                            {

                                // leave territory property

                                if (FourberieBehavior._territoryList.Contains(selected.StringId))
                                {
                                    FourberieBehavior._territoryList.Remove(selected.StringId);
                                }

                                

                                // After dropping a non-base town, the screen is reopened according
                                // to the base's type: a town opens CriminalEntVM and a hideout
                                // opens SafeHouseVM. If the base is neither, no screen is
                                // reopened.
                                FourberieBehavior.DeleteVMLayer();

                                if (FourberieBehavior._crimebase.IsTown)
                                {
                                    FourberieBehavior.CriminalEntVM();
                                }

                                if (FourberieBehavior._crimebase.IsHideout)
                                {
                                    FourberieBehavior.SafeHouseVM();
                                }
                            }

                            
                        }
                    }, negativeAction: null, soundEventPath: ""));

        }

        /// <summary>
        /// Builds one territory row. _assignedGl maps a town StringId to the StringId of the hero
        /// who manages it. Income is computed only for assigned towns, and unassigned towns show 0.
        /// </summary>
        private InquiryElement AddTerritoryItem(Settlement set)
        {
            string terrical;
            // A house icon marks the town that is the current base.
            string terclip = set == FourberieBehavior._crimebase ? "   <img src=\"General\\Mission\\house\" extend=\"5\">" : "";

            var amogus = 0;

            // Every territory row shows the same fixed crime-rating marker, whatever the town.
            var terinfube = "   <img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">+0.5   ";

            if (FourberieBehavior._assignedGl.TryGetValue(set.StringId, out terrical))
            {
                amogus = FourberieBehavior.TownIncomeTri(set);
            }

            // When no hero is assigned, terrical is null, so no hero matches and onde stays null.
            // It is only read in the assigned branch below.
            var onde = Hero.AllAliveHeroes.FirstOrDefault(x => x.StringId == terrical);

            var tersure = new TextObject("{=Fov12xx64}Managed by ").ToString();
            var protecedText = new TextObject("{=Fov12xx65}You need to promote a companion to gang leader to manage this territory.").ToString();

            var teriss = "<img src=\"General\\Icons\\icon_issue_active_square\" extend =\"8\">";

            // Worked case: for an unassigned town, a gang leader whose relation with the player is
            // 46 replaces the default hint with that leader's message, while a relation of exactly
            // 45 does not.
            if ( terrical == null &&

                set.Notables.Any( x => x.IsGangLeader && x.GetRelationWithPlayer() > 45f) )
            {
                var termspcite = set.Notables.FirstOrDefault(x => x.IsGangLeader && x.GetRelationWithPlayer() > 45f);

                if (termspcite != null)
                {
                    protecedText = new TextObject("{=Fov12xx66}{SUC} would like to talk to you about your goodfella who suddenly disappeared...").SetTextVariable("SUC", termspcite.Name).ToString();
                }

            }

            // Unassigned towns get an issue icon before their name. The hint reads "Managed by"
            // plus the hero's name when the town is assigned, and otherwise shows the promotion
            // hint or the gang leader's message.
            return new InquiryElement(set, (terrical != null ? "" : teriss)+" "+set.Name.ToString() + "  <img src=\"General\\Icons\\Coin@2x\" extend=\"6\">" + amogus.ToString() + terinfube.ToString() + terclip.ToString(), set.OwnerClan != null ? new ImageIdentifier(set.OwnerClan.Banner) : null, true, terrical != null ? tersure+onde.Name.ToString() : protecedText);
        }
    }
}
