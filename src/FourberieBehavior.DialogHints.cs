/*
 * Builds the hint texts and availability checks for several conversation options, and runs two map
 * actions: gathering bandit follower parties into the player's party, and finishing a successful
 * prison break. Hint methods read the shared `_crimeValue` and `_stringHeroDico` dictionaries and
 * the current settlement to work out the numbers they show. Each returns true to enable its
 * option, or false with the reason as the hint to disable it. `GatherBanditsRequest` opens a
 * multi-selection popup of nearby follower parties and passes the choice to `FAddGatherInternal`,
 * which moves their troops and prisoners into the player's party, removes them and reopens the
 * fitting menu.
 */
using System.Linq;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;


namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        private bool fb_contract_hint(out TextObject hintText)

        {
            // `TryGetValue` leaves `kingkilling` at 0 when key 200 is absent, so a missing entry
            // behaves like 0 and selects the "kill any member" wording.
            _crimeValue.TryGetValue(200, out int kingkilling);

            _stringHeroDico.TryGetValue("contractTarget", out Hero _temptarget);

            if (kingkilling == 0)
            {
                // The inner `TextObject` is turned into a string after its variables are set, so
                // the returned hint holds already-substituted text; `REL` is the player's current
                // relation with the stored contract target hero, shown as that clan's relation.
                hintText = new TextObject(new TextObject("{=FoSafHou46}Kill any member of the {CLAN} clan of {KING} (your relation with this clan is {REL}).").SetTextVariable("CLAN", _temptarget.Clan.Name).SetTextVariable("KING", _temptarget.MapFaction.Name).SetTextVariable("REL", _temptarget.GetRelationWithPlayer()).ToString());
            }
            else
            {
                hintText = new TextObject(new TextObject("{=FoSafHou47}Destabilize the {CLAN} clan of {KING} (your relation with this clan is {REL}).").SetTextVariable("CLAN", _temptarget.Clan.Name).SetTextVariable("KING", _temptarget.MapFaction.Name).SetTextVariable("REL", _temptarget.GetRelationWithPlayer()).ToString());
            }


            // The contract hint always enables its option; only the wording changes with key 200.
            return true;
        }

        private bool fb_gangrecom_hint(out TextObject hintText)
        {
            hintText = new TextObject("{=FoDiagm78}Recommendation allows a +10 relation bonus with a gang leader of your choice in another town (single use).");

            return true;
        }
        private bool fb_extoconv_hint(out TextObject hintText)
        {
            hintText = new TextObject("{=FoEx01}Notable extortion");
            return true;
        }

        /// <summary>
        /// Pays half of 1400 plus the village hearth, both truncated to int before the integer
        /// division: a hearth of 600.7 gives (1400 + 600) / 2 = 1000.
        /// </summary>
        private bool fb_extoconv_hint1(out TextObject hintText)
        {
            int hearth;
            hearth = (int)Settlement.CurrentSettlement.Village.Hearth;
            var villpay1 = (1400 + hearth) / 2;

            hintText = new TextObject("{=FoEx28}Receive {VAL}{GOLD_ICON}, relation with notables of this village +2, relation with the gang leader -2, no criminal rating penalty.").SetTextVariable("VAL", villpay1.ToString());
            return true;
        }
        private bool fb_extoconv_hint2(out TextObject hintText)
        {
            int hearth;
            hearth = (int)Settlement.CurrentSettlement.Village.Hearth;
            // Pays the full 1400 plus hearth, so with hearth 600 this shows 2000, twice option 1
            // up to rounding.
            var villpay2 = 1400 + hearth;
            hintText = new TextObject("{=FoEx29}Receive {VAL}{GOLD_ICON}, relation with notables of this village -1, relation with the gang leader +4, criminal rating +5.").SetTextVariable("VAL", villpay2.ToString());
            return true;
        }

        private bool fb_extoconv_hint3(out TextObject hintText)
        {
            int hearth;
            hearth = (int)Settlement.CurrentSettlement.Village.Hearth;
            // Pays 1600 plus hearth (2200 for hearth 600) and names a good. The good comes from
            // `_extovillage`'s primary production, not from the current settlement, with the
            // "grain" item used when that production is null.
            var villpay3 = 1600 + hearth;
            var villpayGood = _extovillage.VillageType.PrimaryProduction ?? MBObjectManager.Instance.GetObject<ItemObject>("grain");
            hintText = new TextObject("{=FoEx30}Receive {VAL}{GOLD_ICON} and +10 {VAL2}, relation with notables of this village -3, relation with the gang leader +4, criminal rating +10.").SetTextVariable("VAL", villpay3.ToString()).SetTextVariable("VAL2", villpayGood.Name.ToString());
            return true;
        }

        private bool fb_messconv_hint1(out TextObject hintText)
        {
            int prosp;
            // Prosperity is truncated to int and then divided by 10 with integer division:
            // prosperity 5000.9 gives 500.
            prosp = (int)(((int)Settlement.CurrentSettlement.Town.Prosperity) / 10);
            // The first option is a payment by the player: (2000 + 500) / 2 = 1250 at prosperity
            // 5000.
            var payC1 = (2000 + prosp) / 2;
            // Key 105 of `_crimeValue` picks the notable group named in the text: 2 means
            // artisans, and any other value, including a missing key read as 0, means merchants.
            _crimeValue.TryGetValue(105, out int _gangType);
            string type = new TextObject("{=Fov90xx21}merchants").ToString();
            if (_gangType == 2)
            {
                type = new TextObject("{=Fov90xx22}artisans").ToString();
            }

            // Only this option checks the player's gold, because it is the only one that costs
            // money; returning false shows it disabled with the reason as its hint.
            if (Hero.MainHero.Gold < payC1)
            {
                hintText = new TextObject("{=QOWyEJrm}You don't have enough denars.");
                return false;
            }

            var txtPay = new TextObject("{=Fov90xx23}You pay {VAL}{GOLD_ICON}").SetTextVariable("VAL", payC1).ToString();
            var txtCrime = new TextObject("{=Fov90xx24}no criminal rating penalty.").ToString();

            // The relation and crime effects in these three hints are fixed numbers, not computed.
            // The `NOTREL` formatting prefixes non-negative values with "+", so 2 shows as "+2"
            // and -1 stays "-1".
            int chacha = 2;

            int gangT = 1;
            hintText = new TextObject("{=Fov90xx25}{PAYGET}, relation with the {TYPE} of this town {NOTREL}, relation with the gang leader {GANGREL}, {CRIME}").SetTextVariable("PAYGET", txtPay).SetTextVariable("TYPE", type).SetTextVariable("NOTREL", chacha >= 0 ? "+" + chacha : chacha.ToString()).SetTextVariable("GANGREL", gangT >= 0 ? "+" + gangT : "-" + gangT).SetTextVariable("CRIME", txtCrime);
            return true;

        }

        private bool fb_messconv_hint2(out TextObject hintText)
        {
            int prosp;
            prosp = (int)(((int)Settlement.CurrentSettlement.Town.Prosperity) / 10);
            // The second option pays the player (2000 + prosperity / 10) / 12: at prosperity 5000
            // that is 2500 / 12 = 208.
            var payC2 = (2000 + prosp) / 12;
            _crimeValue.TryGetValue(105, out int _gangType);
            string type = new TextObject("{=Fov90xx21}merchants").ToString();
            if (_gangType == 2)
            {
                type = new TextObject("{=Fov90xx22}artisans").ToString();
            }

            var txtGet = new TextObject("{=Fov90xx26}Receive {VAL}{GOLD_ICON}").SetTextVariable("VAL", payC2).ToString();
            int cr = 3;
            var txtCrime = new TextObject("{=Fov90xx27}criminal rating: {CRIMERATE}").SetTextVariable("CRIMERATE", cr >= 0 ? "+" + cr : "-" + cr).ToString();

            int chacha = -1;

            int gangT = 2;
            hintText = new TextObject("{=Fov90xx25}{PAYGET}, relation with the {TYPE} of this town {NOTREL}, relation with the gang leader {GANGREL}, {CRIME}").SetTextVariable("PAYGET", txtGet).SetTextVariable("TYPE", type).SetTextVariable("NOTREL", chacha >= 0 ? "+" + chacha : chacha.ToString()).SetTextVariable("GANGREL", gangT >= 0 ? "+" + gangT : "-" + gangT).SetTextVariable("CRIME", txtCrime);
            return true;

        }

        private bool fb_messconv_hint3(out TextObject hintText)
        {
            int prosp;
            prosp = (int)(((int)Settlement.CurrentSettlement.Town.Prosperity) / 10);
            // The third option divides by 7 instead of 12, so at prosperity 5000 it pays 2500 / 7
            // = 357. It is the largest payout of the three, with the larger crime rating and
            // notable relation costs.
            var payC3 = (2000 + prosp) / 7;
            _crimeValue.TryGetValue(105, out int _gangType);
            string type = new TextObject("{=Fov90xx21}merchants").ToString();
            if (_gangType == 2)
            {
                type = new TextObject("{=Fov90xx22}artisans").ToString();
            }

            var txtGet = new TextObject("{=Fov90xx26}Receive {VAL}{GOLD_ICON}").SetTextVariable("VAL", payC3).ToString();
            int cr = 6;
            var txtCrime = new TextObject("{=Fov90xx27}criminal rating: {CRIMERATE}").SetTextVariable("CRIMERATE", cr >= 0 ? "+" + cr : "-" + cr).ToString();

            int chacha = -2;

            int gangT = 3;
            hintText = new TextObject("{=Fov90xx25}{PAYGET}, relation with the {TYPE} of this town {NOTREL}, relation with the gang leader {GANGREL}, {CRIME}").SetTextVariable("PAYGET", txtGet).SetTextVariable("TYPE", type).SetTextVariable("NOTREL", chacha >= 0 ? "+" + chacha : chacha.ToString()).SetTextVariable("GANGREL", gangT >= 0 ? "+" + gangT : "-" + gangT).SetTextVariable("CRIME", txtCrime);
            return true;

        }



        /// <summary>
        /// Decides whether the gang recommendation option appears. Every true result needs the same
        /// four things: the conversation hero is in a settlement, is a gang leader, is not in the
        /// player clan, and `_crimeValue` holds key 90.
        /// </summary>
        private bool fb_gangrecom_cond2()
        {
            if (!_stringHeroDico.ContainsKey("recomGl"))
            {

                // With no `recomGl` entry yet, only the gang leader test applies.
                if (Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan && _crimeValue.ContainsKey(90))
                {
                    return true;
                }
                return false;
            }

            // Once a recommended gang leader is stored, the option appears only when the player is
            // in a settlement other than the one that gang leader is in. Being in the same town,
            // or either settlement being null, gives false.
            if (_stringHeroDico.TryGetValue("recomGl", out Hero recomGl) && Settlement.CurrentSettlement != null && recomGl.CurrentSettlement != null && Settlement.CurrentSettlement != recomGl.CurrentSettlement)
            {
                if (Hero.OneToOneConversationHero.CurrentSettlement != null && Hero.OneToOneConversationHero.IsGangLeader && Hero.OneToOneConversationHero.Clan != Clan.PlayerClan && _crimeValue.ContainsKey(90))
                {
                    return true;
                }
                return false;
            }
            return false;
        }




        private bool fb_gangrecom_hint2(out TextObject hintText)
        {
            // An enemy gang leader gets a disabled option whose hint names the reason; otherwise
            // the hint promises the +10 relation.
            if (Hero.OneToOneConversationHero.IsEnemy(Hero.MainHero))
            {


                hintText = new TextObject("{=FoDiagm76}{GL} hates you, recommendation is not possible...").SetTextVariable("GL", Hero.OneToOneConversationHero.Name.ToString());

                return false;
            }
            hintText = new TextObject("{=FoDiagm77}Increase your relation with {GL} by +10.").SetTextVariable("GL", Hero.OneToOneConversationHero.Name.ToString());
            return true;
        }


        private void GatherBanditsRequest()
        {
            var inquiryElements = new List<InquiryElement>();
            var mobelem = new List<MobileParty>();

            int compte = 0;

            // A follower qualifies when its track distance to the main agent is at most 15, it is
            // not engaging, and it is either in no map event or in the player's map event.
            // `compte` sums the healthy members of qualifying parties only.
            if (_banditsFollowers != null && _banditsFollowers.Any())
            {

                foreach (var partyban in _banditsFollowers)
                {
                    if (partyban.GetTrackDistanceToMainAgent() <= 15 && !partyban.IsEngaging && (partyban.MapEvent == null || (partyban.MapEvent != null && partyban.MapEvent.IsPlayerMapEvent)))
                    {
                        mobelem.Add(partyban);
                        compte = compte + partyban.Party.MemberRoster.TotalHealthyCount;
                    }
                }
            }



            // The first entry uses the main party as its identifier and stands for "add all". Its
            // text shows the count of every follower party but the troop total of qualifying ones
            // only.
            inquiryElements.Add(new InquiryElement(MobileParty.MainParty, new TextObject("{=FoSafHou68}Add all your followers: ").ToString() + _banditsFollowers.Count.ToString() + "    <img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + compte.ToString(), null, true, new TextObject("{=FoSafHou69}Add all your followers to your party.{newline}You will receive their prisoners as well.").ToString()));



            if (mobelem.Any())
            {
                // Listed from largest to smallest healthy troop count, each with troop count,
                // truncated speed and prisoner count.
                foreach (var party in mobelem.OrderByDescending(x => x.Party.MemberRoster.TotalHealthyCount))
                {
                    var tc = party.Party.MemberRoster.TotalHealthyCount;
                    var tp = party.Party.PrisonRoster.TotalManCount;


                    inquiryElements.Add(new InquiryElement(party, "<img src=\"General\\Icons\\Party@2x\" extend=\"8\"> " + tc.ToString() + "    <img src=\"General\\Icons\\Speed@2x\" extend=\"8\"> " + ((int)party.Speed).ToString() + "    Prisoners: " + tp.ToString(), new ImageIdentifier(party.MapFaction.Banner), true, new TextObject("{=FoSafHou70}Select and click continue to add those bandits to your party.{newline}You will receive their prisoners as well.").ToString()));


                }
            }
            var title = new TextObject("{=FoSafHou71}Choose an action").ToString();

            var continueText = new TextObject("{=DM6luo3c}Continue").ToString();

            // At least 1 and at most 50 entries can be selected; the callback runs with the chosen
            // elements when the player continues.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(title, "", inquiryElements, true, 1, 50, continueText, null, args =>
            {
                if (args != null && args.Any())
                {
                    // Only the first selected element is tested. If it is the "add all" entry, the
                    // whole list built above goes to `FAddGatherInternal`, including the main
                    // party entry, which that method skips. Otherwise only the selected entries
                    // go.
                    var mobileParty = args.Select(element => element.Identifier as MobileParty).First();
                    if (mobileParty != null && mobileParty.IsMainParty)
                    {
                        FAddGatherInternal(inquiryElements);
                    }
                    else
                    {
                        FAddGatherInternal(args);
                    }
                }
            }, null, "", false), true, false);
        }

        /// <summary>
        /// Moves each listed non-main party's members and prisoners into the player's party,
        /// collects prisoners in a temporary roster, then removes the party. Entries are walked
        /// from last to first over a copy of the list.
        /// </summary>
        private void FAddGatherInternal(List<InquiryElement> inquiryElements)
        {

            var temproster = new List<InquiryElement>(inquiryElements);
            var newroster = TroopRoster.CreateDummyTroopRoster();
            for (int i = temproster.Count - 1; i >= 0; i--)
            {
                var party = (MobileParty)temproster[i].Identifier;
                if (party != null && !party.IsMainParty)
                {
                    // All members, including wounded, are added to the player's member roster in
                    // one call.
                    PartyBase.MainParty.MemberRoster.Add(party.MemberRoster);     //add members 


                    if (party.PrisonRoster.TotalManCount > 0)
                    {
                        // A prison roster without heroes is copied whole. With heroes, each
                        // element is checked: heroes whose faction is at war with the player's
                        // faction stay prisoners, other heroes are released with +5 relation to
                        // the player, and non-hero troops are kept.
                        if (party.PrisonRoster.TotalHeroes == 0)
                        {
                            newroster.Add(party.PrisonRoster);
                        }
                        else
                        {
                            // Elements are read by index from last to first.
                            for (int j = party.PrisonRoster.Count - 1; j >= 0; j--)
                            {
                                if (party.PrisonRoster.GetCharacterAtIndex(j).IsHero)
                                {
                                    var Chero = party.PrisonRoster.GetCharacterAtIndex(j).HeroObject;
                                    if (Chero.MapFaction.IsAtWarWith(Hero.MainHero.MapFaction))
                                    {
                                        newroster.AddToCounts(party.PrisonRoster.GetCharacterAtIndex(j), party.PrisonRoster.GetElementNumber(j));
                                    }
                                    else
                                    {
                                        EndCaptivityAction.ApplyByReleasedByChoice(Chero, Hero.MainHero);
                                        ChangeRelationAction.ApplyPlayerRelation(Chero, 5, true, true);
                                    }
                                }
                                else
                                {
                                    newroster.AddToCounts(party.PrisonRoster.GetCharacterAtIndex(j), party.PrisonRoster.GetElementNumber(j));
                                }
                            }
                        }
                        // The prison roster is emptied once its contents have been copied or
                        // released, so they are not left on the party being removed.
                        party.PrisonRoster.Reset();
                    }

                    try
                    {

                        // If removing the party throws, it is dropped from `_banditsFollowers`,
                        // other parties ignore it for one hour, and its AI may make decisions
                        // again and recalculates its short-term plan.
                        DestroyPartyAction.Apply(null, party);

                    }
                    catch
                    {
                        _banditsFollowers.Remove(party);
                        party.IgnoreByOtherPartiesTill(CampaignTime.HoursFromNow(1));

                        party.Ai.SetDoNotMakeNewDecisions(false);
                        party.Ai.RecalculateShortTermAi();


                    }

                }
            }
            // Collected prisoners join the player's prison roster in one batch. The message gives
            // the total, adding the hero count when above 0, for example "Added 12 prisoners
            // (Hero: 1)."
            if (newroster.TotalManCount > 0)
            {
                MobileParty.MainParty.PrisonRoster.Add(newroster);
                var thero = newroster.TotalHeroes;
                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoSafHou72}Added {VAL} prisoners{HER}.").SetTextVariable("VAL", newroster.TotalManCount).SetTextVariable("HER", thero > 0 ? " (Hero: " + thero + ")" : "").ToString(), Colors.Green));
            }


            // The follow-up menu depends on the situation: nothing changes during a player raid, a
            // waiting player encounter returns to the encounter menu, and a siege the player leads
            // returns to the siege strategies menu.
            if (MobileParty.MainParty.MapEvent != null && MobileParty.MainParty.MapEvent.IsRaid) // player raid
            {
            }
            else if (PlayerEncounter.Current != null && PlayerEncounter.Current.EncounterState == PlayerEncounterState.Wait)
            {
                GameMenu.SwitchToMenu("encounter");
            }
            else if (MobileParty.MainParty.BesiegedSettlement != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent.BesiegerCamp != null && MobileParty.MainParty.BesiegedSettlement.SiegeEvent.BesiegerCamp.LeaderParty == MobileParty.MainParty) // player in siege
            {
                GameMenu.SwitchToMenu("menu_siege_strategies");
            }
        }


        private bool game_menu_continue_on_condition(MenuCallbackArgs args)
        {
            // Marks the option with the continue icon and keeps it always available.
            args.optionLeaveType = GameMenuOption.LeaveType.Continue;
            return true;
        }

        private void settlement_prison_break_success_continue_on_consequence(MenuCallbackArgs args)
        {
            Settlement currentSettlement = Settlement.CurrentSettlement;

            // Removing first lets the `Add` record the current time even when an entry for this
            // settlement already exists.
            _InfiltrationAlertTiming.Remove(currentSettlement.StringId);
            _InfiltrationAlertTiming.Add(currentSettlement.StringId, CampaignTime.Now);



            // Prisoners of the settlement party and, if present, of the garrison are combined.
            // Non-heroes are then removed, so only hero prisoners are freed.
            FlattenedTroopRoster flattenedTroopRosterMain = currentSettlement.Party.PrisonRoster.ToFlattenedRoster();

            if (currentSettlement.Town.GarrisonParty != null)
            {
                flattenedTroopRosterMain.Add(currentSettlement.Town.GarrisonParty.PrisonRoster.GetTroopRoster());
            }


            flattenedTroopRosterMain.RemoveIf((FlattenedTroopRosterElement x) => !x.Troop.IsHero);
            var inquiryElements = new List<InquiryElement>();


            foreach (FlattenedTroopRosterElement flattenedTroopRosterElement in flattenedTroopRosterMain)
            {
                Hero heroObject = flattenedTroopRosterElement.Troop.HeroObject;
                // Each freed hero escapes. Heroes the player has not met are marked as met, and
                // companions of the player clan are made active and rejoin the main party.
                EndCaptivityAction.ApplyByEscape(heroObject, Hero.MainHero);


                if (!heroObject.HasMet)
                {
                    heroObject.SetHasMet();
                }
                if (heroObject.CompanionOf == Clan.PlayerClan)
                {
                    heroObject.ChangeState(Hero.CharacterStates.Active);
                    AddHeroToPartyAction.Apply(heroObject, MobileParty.MainParty, true);
                }



                InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=FoDiagm82}{HERO} of {CLAN} escaped from prison!").SetTextVariable("HERO", heroObject.Name).SetTextVariable("CLAN", heroObject.Clan.Name).ToString(), Colors.Green));



                // The relation gain comes from the campaign's prison break model for each hero,
                // and skill progress for the prison break is granted per hero.
                ChangeRelationAction.ApplyPlayerRelation(heroObject, Campaign.Current.Models.PrisonBreakModel.GetRelationRewardOnPrisonBreak(heroObject), true, true);
                SkillLevelingManager.OnPrisonBreakEnd(heroObject, true);


                // For each freed hero, security and loyalty each drop by 5 only while above 10.
                // With security 22 and three heroes: 22 to 17 to 12 to 7, and a fourth hero would
                // leave 7 unchanged.
                if (currentSettlement != null && currentSettlement.Town.Security > 10f)
                {
                    currentSettlement.Town.Security -= 5;
                }
                if (currentSettlement != null && currentSettlement.Town.Loyalty > 10f)
                {
                    currentSettlement.Town.Loyalty -= 5;
                }
            }


            // Key 113 of `_crimeValue` is cleared before the player leaves the settlement and the
            // encounter ends.
            _crimeValue.Remove(113);
            PlayerEncounter.LeaveSettlement();
            PlayerEncounter.Finish(true);

        }


    }
}
