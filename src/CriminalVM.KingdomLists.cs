/*
 * These CriminalVM members build read-only selection popups about the player's criminal network.
 * Most of them are scoped to the kingdom held in FourberieBehavior._kingval, and a few cover every
 * kingdom. Each method gathers InquiryElement rows from campaign data and from FourberieBehavior's
 * static lists. It then opens them with MBInformationManager.ShowMultiSelectionInquiry, allowing
 * exactly one pick. Only KingdomFilter passes an affirmative action: its callback replaces
 * _kingval, clears some pending scheme values and rebuilds the scheme screen. The kingdom-scoped
 * lists read whatever kingdom that callback last stored.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ViewModelCollection;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using ViewModel = TaleWorlds.Library.ViewModel;
using System.Runtime.CompilerServices;
using TaleWorlds.Engine;
using Color = TaleWorlds.Library.Color;
using Fourberie;
using TaleWorlds.CampaignSystem.Settlements;
using SandBox.View.Map;
using TaleWorlds.CampaignSystem.Extensions;
using Helpers;
using TaleWorlds.SaveSystem;
using TaleWorlds.ScreenSystem;
using TaleWorlds.LinQuick;
using intString = System.String;
using Path = System.IO.Path;

namespace Fourberie
{
    //201005 Criminal Entreprise control

    public partial class CriminalVM : ViewModel
    {
        /// <summary>
        /// Lists friendly gang leaders first, then other friendly notables, each group sorted by
        /// name. Only heroes whose current settlement's owner clan belongs to _kingval are
        /// included. Heroes not in any settlement are skipped. When _kingval is null, the popup
        /// opens with no rows.
        /// </summary>
        public void ListGangFrie()
        {
            List<InquiryElement> ieGangF = new List<InquiryElement>();

            if (FourberieBehavior._kingval != null)
            {

                // Sorting is applied separately in each loop, so every gang leader appears above
                // every other notable rather than being mixed by name.
                foreach (Hero h in Hero.AllAliveHeroes.OrderBy(s => s.Name.ToString()).Where(x => x.IsGangLeader && x.IsFriend(Hero.MainHero)))
                {

                    if (h.CurrentSettlement != null && h.CurrentSettlement.OwnerClan.Kingdom == FourberieBehavior._kingval)
                    {

                        intString textrel = new TextObject("{=FoSchRm54}    Rel: ").ToString();
                        intString textlocat = new TextObject("{=FoSchRm55x}{VAL} in ").SetTextVariable("VAL", Helpers.HeroHelper.GetCharacterTypeName(h).ToString()).ToString();
                        // GangLeaderPowerInSettlement is called once per listed leader, and its
                        // result is compared by reference with h to choose the "Most powerful" or
                        // "NOT the most powerful" label.
                        Hero mostGrou = FourberieBehavior.GangLeaderPowerInSettlement(h.CurrentSettlement);

                        intString text1 = new TextObject("{=FoCrimEnt77}Most powerful").ToString();
                        intString text2 = new TextObject("{=FoCrimEnt78}NOT the most powerful").ToString();

                        // The description reads as label, character type, "in", the settlement
                        // link, then "Rel:" and the relation. The float relation is cast to int,
                        // which truncates toward zero, so 23.8 shows 23 and -5.7 shows -5.
                        ieGangF.Add(new InquiryElement(h, h.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(h.CharacterObject, true)), true, (h == mostGrou ? text1 : text2) + " " + textlocat + h.CurrentSettlement.EncyclopediaLinkWithName?.ToString() + textrel + ((int)h.GetRelationWithPlayer()).ToString()));
                    }
                }

                // Gang leaders are excluded here so that no hero gets a second row from this loop.
                foreach (Hero townie in Hero.AllAliveHeroes.OrderBy(s => s.Name.ToString()).Where(x => x.IsNotable && !x.IsGangLeader && x.IsFriend(Hero.MainHero)))
                {
                    if (townie.CurrentSettlement != null && townie.CurrentSettlement.OwnerClan.Kingdom == FourberieBehavior._kingval)
                    {

                        intString textrel = new TextObject("{=FoSchRm54}    Rel: ").ToString();
                        intString textlocat = new TextObject("{=FoSchRm55x}{VAL} in ").SetTextVariable("VAL", Helpers.HeroHelper.GetCharacterTypeName(townie).ToString()).ToString();

                        ieGangF.Add(new InquiryElement(townie, townie.Name.ToString(), new ImageIdentifier(CampaignUIHelper.GetCharacterCode(townie.CharacterObject, true)), true, textlocat + townie.CurrentSettlement.EncyclopediaLinkWithName?.ToString() + textrel + ((int)townie.GetRelationWithPlayer()).ToString()));
                    }
                }
            }

            string titleText = new TextObject("{=FoSchRm56}Friendly notables in ").ToString();

            // When _kingval is null, the ?. yields null and string concatenation treats it as
            // empty, so the title is just the label text.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText + FourberieBehavior._kingval?.ToString(), "", ieGangF, true, 1, 1, null, null));
        }




        /// <summary>
        /// Shows the player's owned alleys that lie in towns whose owner clan belongs to _kingval.
        /// Each alley gets one row, labelled with its town name and carrying the alley name as
        /// hint. The row identifier is the town, so two alleys in one town give two rows with the
        /// same identifier.
        /// </summary>
        public void ListKingAlleyF()
        {

            List<InquiryElement> inquiryElements = new List<InquiryElement>();

            foreach (Alley alley in Hero.MainHero.OwnedAlleys)
            {

                if (FourberieBehavior._kingval != null && alley.Settlement.OwnerClan.Kingdom == FourberieBehavior._kingval)
                {
                    Settlement town = alley.Settlement;


                    // The owner clan banner is used as the image only when the town has an owner
                    // clan; otherwise the row has no image.
                    inquiryElements.Add(new InquiryElement(town, town.Name.ToString() + "   <img src=\"General\\Mission\\common_area\" extend=\"8\"> ",
                         town.OwnerClan != null ? new ImageIdentifier(town.OwnerClan.Banner) : null, true, alley.Name.ToString()));

                }
            }
            string titleText = new TextObject("{=Fov12xx62}Owned Alleys").ToString();
            string descText = new TextObject("{=Fov123x07}Alleys you own and control in towns.{newline}*Excluded are towns where you have a partnership or towns that are part of your territory.").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText + "  " + FourberieBehavior._kingval?.ToString(), descText, inquiryElements, true, 1, 1, null, null));
        }

        /// <summary>
        /// Same rows as ListKingAlleyF but with no kingdom filter, covering every alley in
        /// Hero.MainHero.OwnedAlleys. The title carries no kingdom name.
        /// </summary>
        public void ListAllAlleysF()
        {

            List<InquiryElement> inquiryElements = new List<InquiryElement>();

            foreach (Alley alley in Hero.MainHero.OwnedAlleys)
            {

                Settlement town = alley.Settlement;


                inquiryElements.Add(new InquiryElement(town, town.Name.ToString() + "   <img src=\"General\\Mission\\common_area\" extend=\"8\"> ",
                     town.OwnerClan != null ? new ImageIdentifier(town.OwnerClan.Banner) : null, true, alley.Name.ToString()));

            }
            string titleText = new TextObject("{=Fov12xx62}Owned Alleys").ToString();
            string descText = new TextObject("{=Fov123x07}Alleys you own and control in towns.{newline}*Excluded are towns where you have a partnership or towns that are part of your territory.").ToString();
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, descText, inquiryElements, true, 1, 1, null, null));

        }



        /// <summary>
        /// Builds the town network for _kingval. Territory towns come first, made by
        /// AddTerritoryItem, followed by partnership towns showing their income. The kingdom's
        /// towns are walked twice so that all territory rows sit above all partnership rows. A town
        /// present in both lists gets two rows.
        /// </summary>
        public void ListKingTribF()
        {

            List<InquiryElement> sieges = new List<InquiryElement>();
            intString siegeText = new TextObject("{=FoSchRm121}Town network").ToString();

            if (FourberieBehavior._kingval != null)
            {

                foreach (var town in FourberieBehavior._kingval.Settlements.Where(x => x.IsTown))
                {
                    // Membership in the stored lists is tested by the settlement's StringId, not
                    // by object reference.
                    if (FourberieBehavior._territoryList.Contains(town.StringId))
                    {
                        sieges.Add(AddTerritoryItem(town));
                    }
                }
                foreach (var town in FourberieBehavior._kingval.Settlements.Where(x => x.IsTown))
                {
                    if (FourberieBehavior._partnershipList.Contains(town.StringId))
                    {
                        // TownIncomePar's value is printed after the coin icon in the row label,
                        // for example "Town     <coin>120".
                        int net = FourberieBehavior.TownIncomePar(town);
                        bool isLocked = false;

                        // The partnership is shown as inactive when the town's most powerful gang
                        // leader has a relation below 40 with the player. A relation of 39.5 is
                        // locked, while 40 is not. The same 40 is written into the hint text at
                        // textrel3, so both must change together.
                        if (FourberieBehavior.GangLeaderPowerInSettlement(town).GetRelationWithPlayer() < 40)
                        {
                            isLocked = true;
                        }
                        intString textrel2 = new TextObject("{=Fov123x03}Speak with the gang leader").ToString();
                        // Towns listed in _partnerRecomList get no marker. Every other partnership
                        // town gets an issue icon in its label and a "Speak with the gang leader"
                        // hint.
                        intString recomIcon = FourberieBehavior._partnerRecomList.Contains(town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">";
                        intString recomHint = FourberieBehavior._partnerRecomList.Contains(town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">" + textrel2;
                        intString textrel3 = new TextObject("{=Fov128x001}Partnership is inactive. You need a relation of {VAL} or higher with the most powerful gang leader of this town.").SetTextVariable("VAL", 40).ToString();

                        // In the hint, the inactive-partnership message takes precedence over the
                        // recommendation hint; an unlocked, recommended town gets an empty hint.
                        sieges.Add(new InquiryElement(town, town.Name.ToString() + "     <img src=\"General\\Icons\\Coin@2x\" extend=\"6\">" + net.ToString() + recomIcon,
                            town.OwnerClan != null ? new ImageIdentifier(town.OwnerClan.Banner) : null, true, isLocked ? textrel3 : recomHint));

                    }
                }
            }



            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(siegeText + "  " + FourberieBehavior._kingval?.ToString(), "", sieges, true, 1, 1, null, null));
        }

        /// <summary>
        /// Produces the same row layout as ListKingTribF across all kingdoms. Each stored StringId
        /// is resolved with Settlement.FindFirst, and ids that match no settlement are skipped
        /// without notice. Rows follow the order of the stored lists rather than kingdom
        /// membership, and empty lists simply leave the popup without rows.
        /// </summary>
        public void ListToTownNet()
        {

            List<InquiryElement> sieges = new List<InquiryElement>();
            intString siegeText = new TextObject("{=FoSchRm121}Town network").ToString();

            if (FourberieBehavior._territoryList.Any())
            {
                foreach (var townStr in FourberieBehavior._territoryList)
                {
                    // FindFirst scans the settlements once for each stored id.
                    Settlement town = Settlement.FindFirst(x => x.StringId == townStr);

                    if (town != null)
                    {
                        sieges.Add(AddTerritoryItem(town));

                    }
                }
            }
            if (FourberieBehavior._partnershipList.Any())
            {

                foreach (var townStr in FourberieBehavior._partnershipList)
                {
                    Settlement town = Settlement.FindFirst(x => x.StringId == townStr);

                    if (town != null)
                    {
                        int net = FourberieBehavior.TownIncomePar(town);
                        bool isLocked = false;

                        // Uses the same 40 relation threshold and the same hint precedence as
                        // ListKingTribF.
                        if (FourberieBehavior.GangLeaderPowerInSettlement(town).GetRelationWithPlayer() < 40)
                        {
                            isLocked = true;
                        }
                        intString textrel2 = new TextObject("{=Fov123x03}Speak with the gang leader").ToString();
                        intString recomIcon = FourberieBehavior._partnerRecomList.Contains(town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">";
                        intString recomHint = FourberieBehavior._partnerRecomList.Contains(town.StringId) ? "" : "   <img src=\"General\\Icons\\icon_issue_active_square\" extend =\"6\">" + textrel2;
                        intString textrel3 = new TextObject("{=Fov128x001}Partnership is inactive. You need a relation of {VAL} or higher with the most powerful gang leader of this town.").SetTextVariable("VAL", 40).ToString();

                        sieges.Add(new InquiryElement(town, town.Name.ToString() + "     <img src=\"General\\Icons\\Coin@2x\" extend=\"6\">" + net.ToString() + recomIcon,
                            town.OwnerClan != null ? new ImageIdentifier(town.OwnerClan.Banner) : null, true, isLocked ? textrel3 : recomHint));
                    }
                }
            }


            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(siegeText, "", sieges, true, 1, 1, null, null));
        }

        /// <summary>
        /// Lists towns of _kingval where at least one party-less hero passes IsPlayerClanMember,
        /// showing how many such heroes stay there.
        /// </summary>
        public void ListKingEmiF()
        {

            List<InquiryElement> ieEmi = new List<InquiryElement>();

            if (FourberieBehavior._kingval != null)
            {

                foreach (var town in FourberieBehavior._kingval.Settlements.Where(s => s.IsTown))
                {
                    if (town.HeroesWithoutParty.Any(h => FourberieBehavior.IsPlayerClanMember(h)))
                    {
                        // Because of the Any check above, amount is at least 1 here. One member
                        // gives "Has an emissary", while 3 gives the note that the bonus is
                        // limited to 1 per town, so the empty-hint branch is not reached.
                        int amount = town.HeroesWithoutParty.Count(s => FourberieBehavior.IsPlayerClanMember(s));

                        intString text = "     <img src=\"General\\Mission\\PersonalKillfeed\\friendly_fire_icon\" extend =\"8\">" + amount.ToString();
                        intString textrel1 = new TextObject("{=FoSchRm63}Has an emissary").ToString();
                        intString textrel2 = new TextObject("{=FoSchRm64}You have {EMI} clan members here but the emissary bonus is limited to 1 per town").SetTextVariable("EMI", amount.ToString()).ToString();
                        intString textrel3 = new TextObject("{=FoSchRm55}Staying in ").ToString();


                        ieEmi.Add(new InquiryElement(town, textrel3 + town.Name.ToString() + text, new ImageIdentifier(town.OwnerClan.Banner), true, amount == 1 ? textrel1 : amount > 1 ? textrel2 : ""));

                    }
                }
            }
            intString siegeText5 = new TextObject("{=FoSchRm65}Emissaries in ").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(siegeText5 + FourberieBehavior._kingval?.ToString(), "", ieEmi, true, 1, 1, null, null));
        }



        /// <summary>
        /// Lists clans of _kingval that are not mercenary, are not the player clan, and have a
        /// relation above 10 with the player clan. A relation of 11 qualifies, while 10 does not.
        /// The title carries no kingdom name.
        /// </summary>
        public void ListKingClanNetF()
        {

            List<InquiryElement> sieges = new List<InquiryElement>();

            if (FourberieBehavior._kingval != null)
            {
                foreach (var clan in FourberieBehavior._kingval.Clans.Where(s => !s.IsClanTypeMercenary && (s != Clan.PlayerClan)))
                {
                    if (clan.GetRelationWithClan(Clan.PlayerClan) > 10)
                    {
                        sieges.Add(new InquiryElement(clan, clan.Name.ToString(), new ImageIdentifier(clan.Banner), true, string.Empty));
                    }
                }
            }


            string titleText = new TextObject("{=FoAgeOp26}Friendly clans").ToString();

            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(titleText, "", sieges, true, 1, 1, null, null));
        }



        /// <summary>
        /// Shows every kingdom sorted by name. Each row label holds the crime icon with
        /// MainHeroCrimeRating truncated to int, plus a war icon when the kingdom is at war with
        /// the player's map faction. The hint gives the clan count.
        /// </summary>
        public void KingdomFilter()
        {

            List<InquiryElement> tami = new List<InquiryElement>();
            intString text2 = "<img src=\"SPGeneral\\MapOverlay\\Encounter\\WarIcon\" extend=\"4\">";
            intString text3 = "<img src=\"SPGeneral\\MapOverlay\\Settlement\\icon_crime\" extend=\"8\">";


            foreach (var king in Kingdom.All.OrderBy(s => s.Name.ToString()))
            {
                // SchemeNet only decides whether the row can be selected; rows with a value of 0
                // or less are listed but disabled.
                int amount = FourberieBehavior.SchemeNet(king);
                intString textnet = new TextObject("{=FoSchRm66}Has {CLAN} clans").SetTextVariable("CLAN", king.Clans.Count.ToString()).ToString();


                tami.Add(new InquiryElement(king, king.Name.ToString() + "  " + text3 + ((int)king.MainHeroCrimeRating).ToString() + (king.IsAtWarWith(Hero.MainHero.MapFaction) ? "  " + text2 : ""), new ImageIdentifier(king.Banner), (amount > 0), textnet));
            }

            intString text1 = new TextObject("{=FoSchRm67}Choose a kingdom").ToString();
            intString text55 = new TextObject("{=FoCom58}Continue").ToString();
            intString text56 = new TextObject("{=Fov123x08}Only kingdoms where you have a network are available for selection.").ToString();


            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text1, text56, tami, isExitShown: true, minSelectableOptionCount: 1, maxSelectableOptionCount: 1, affirmativeText: text55, negativeText: null, affirmativeAction: delegate (List<InquiryElement> args)
            {

                // The callback acts only when a row was chosen; with a maximum of one selection,
                // First returns that single kingdom.
                if (args != null && args.Any())
                {
                    InformationManager.HideInquiry();
                    Kingdom kingdom = args.Select((InquiryElement element) => element.Identifier as Kingdom).First();

                    // Before the kingdom changes, scheme state is discarded in pairs. If key 74 is
                    // absent, _clanval, the "victim7" entry and key 750 are cleared. If key 84 is
                    // absent, _clanval2, "victim8" and key 850 are cleared.
                    if (!FourberieBehavior._crimeValue.ContainsKey(74))
                    {
                        FourberieBehavior._clanval = null;
                        FourberieBehavior._stringHeroDico.Remove("victim7");
                        FourberieBehavior._crimeValue.Remove(750);
                    }
                    if (!FourberieBehavior._crimeValue.ContainsKey(84))
                    {
                        FourberieBehavior._clanval2 = null;
                        FourberieBehavior._stringHeroDico.Remove("victim8");
                        FourberieBehavior._crimeValue.Remove(850);
                    }


                    // _kingval is assigned only after the clearing, and before the screen rebuild
                    // so the new scheme screen reads the chosen kingdom.
                    FourberieBehavior._kingval = kingdom;

                    // The old view model layer is removed before a new one is created, so the
                    // scheme screen is rebuilt from current state.
                    FourberieBehavior.DeleteVMLayer();
                    FourberieBehavior.SchemeRoomVM();
                }

            }, negativeAction: null, soundEventPath: "", shouldInputBeDarkened: false));

            // These two calls run as soon as the popup is requested, not after a choice, so the
            // scheme screen is rebuilt once here and again if a kingdom is confirmed.
            FourberieBehavior.DeleteVMLayer();
            FourberieBehavior.SchemeRoomVM();
        }

    }
}
