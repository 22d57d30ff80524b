/*
 * View model for a management screen over the player's criminal operation, working almost entirely
 * through static state on FourberieBehavior: the role-keyed hero dictionary _stringHeroDico, the
 * integer map _crimeValue, the base settlement _crimebase, its party _crimebprty and the UI layer.
 * Buttons either call FourberieBehavior helpers directly or first show a confirmation or selection
 * inquiry whose callback edits _crimeValue. Most callbacks then call layer.UpdateLayout so the
 * screen shows the changed numbers. Screen switches delete the current layer before the next
 * screen is opened. Several actions that touch the base's troops, stash or paymaster check that
 * the player is standing in _crimebase first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Inventory;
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
        /// Portraits for the paymaster, enforcer and two victim slots, set once in the constructor;
        /// a field stays null when its key is missing from _stringHeroDico.
        /// </summary>
        private ImageIdentifierVM _assign1;
        private ImageIdentifierVM _assign4;
        private ImageIdentifierVM _assign7;
        private ImageIdentifierVM _assign8;

        /// <summary>
        /// Each slot is filled from the hero's CharacterCode only if that role key is present, so
        /// the screen can be built with any subset of roles assigned.
        /// </summary>
        public CriminalVM()
        {
            Hero hero;
            if (FourberieBehavior._stringHeroDico.TryGetValue("paymaster", out hero))
            {
                CharacterCode characterCode1 = CampaignUIHelper.GetCharacterCode(hero.CharacterObject);
                this.Assign1 = new ImageIdentifierVM(characterCode1);
            }
            Hero hero2;
            if (FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out hero2))
            {
                CharacterCode characterCode1 = CampaignUIHelper.GetCharacterCode(hero2.CharacterObject);
                this.Assign4 = new ImageIdentifierVM(characterCode1);
            }
            Hero hero7;
            if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out hero7))
            {
                CharacterCode characterCode13 = CampaignUIHelper.GetCharacterCode(hero7.CharacterObject);
                this.Assign7 = new ImageIdentifierVM(characterCode13);
            }
            Hero hero8;
            if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out hero8))
            {
                CharacterCode characterCode13 = CampaignUIHelper.GetCharacterCode(hero8.CharacterObject);
                this.Assign8 = new ImageIdentifierVM(characterCode13);
            }

            this.RefreshValues();
        }

        public override void RefreshValues()
        {
            base.RefreshValues();
        }

        /// <summary>
        /// Requires a clan tier of at least 2 (Tier &gt; 1); lower tiers get only an inquiry and
        /// the current screen stays open.
        /// </summary>
        public void OpenSub()
        {
            if (Hero.MainHero.Clan.Tier > 1)
            {
                // The victim clans are cached only while the fields are still null, so a clan
                // stored on an earlier call is kept even if the victim entries change later.
                if (FourberieBehavior._clanval == null)
                {
                    if (FourberieBehavior._stringHeroDico.TryGetValue("victim7", out Hero hero13))
                    {
                        FourberieBehavior._clanval = hero13.Clan;

                        // The kingdom is taken from the first victim that supplies it: victim7 if
                        // present, otherwise victim8, since the second assignment runs only while
                        // _kingval is still null.
                        if (FourberieBehavior._kingval == null)
                        {
                            FourberieBehavior._kingval = hero13.Clan.Kingdom;
                        }
                    }
                }
                if (FourberieBehavior._clanval2 == null)
                {
                    if (FourberieBehavior._stringHeroDico.TryGetValue("victim8", out Hero hero14))
                    {
                        FourberieBehavior._clanval2 = hero14.Clan;

                        if (FourberieBehavior._kingval == null)
                        {
                            FourberieBehavior._kingval = hero14.Clan.Kingdom;
                        }
                    }
                }
                // The current layer is deleted before the scheme room is opened, so the two
                // screens are never shown at once.
                FourberieBehavior.DeleteVMLayer();
                FourberieBehavior.SchemeRoomVM();
            }
            else
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCom78}You must be a tier 2 clan or higher to set up a scheme room.").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
            }
        }

        public void Close()
        {
            FourberieBehavior.DeleteVMLayer();
        }

        /// <summary>
        /// Returns to the screen that matches the base type: the criminal-entity screen for a town,
        /// the safe house screen for a hideout.
        /// </summary>
        public void Close2()
        {
            FourberieBehavior.DeleteVMLayer();

            if (FourberieBehavior._crimebase.IsTown)
            {
                // When PaymasterCond fails, the paymaster assignment is dropped before the town
                // screen is rebuilt, so that screen no longer finds a paymaster.
                if (!FourberieBehavior.PaymasterCond())
                {
                    FourberieBehavior._stringHeroDico.Remove("paymaster");
                }
                FourberieBehavior.CriminalEntVM();
            }

            if (FourberieBehavior._crimebase.IsHideout)
            {
                FourberieBehavior.SafeHouseVM();
            }
        }

        public void ButAssign1()
        {
            Settlement currentSettlement = Settlement.CurrentSettlement;
            // The location check applies only when a base exists; with no base, assignment goes
            // straight through.
            if (FourberieBehavior._crimebase != null)
            {
                // This is true whenever the player is not inside the base, including when they are
                // in no settlement at all.
                if (currentSettlement == null || (currentSettlement != null && currentSettlement != FourberieBehavior._crimebase))
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                    return;
                }
            }

            FourberieBehavior.Comparole("paymaster");
        }

        public void ButRemove1()
        {
            Settlement currentSettlement = Settlement.CurrentSettlement;
            if (FourberieBehavior._crimebase != null)
            {
                if (currentSettlement == null || (currentSettlement != null && currentSettlement != FourberieBehavior._crimebase))
                {
                    InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                    return;
                }
            }

            FourberieBehavior.RemoveCompa("paymaster");
        }

        /// <summary>
        /// Unlike the paymaster buttons, the enforcer assign and remove buttons work from any
        /// location.
        /// </summary>
        public void ButAssign4()
        {
            FourberieBehavior.Comparole("enforcer");
        }

        public void ButRemove4()
        {
            FourberieBehavior.RemoveCompa("enforcer");
        }

        /// <summary>
        /// Offers six bonus levels, 0 to 5; each option's identifier is its level as a string, and
        /// level 0 carries no cost text.
        /// </summary>
        public void UpInvest()
        {
            List<InquiryElement> list = new List<InquiryElement>();
            int i = 0;
            int k = 0;
            // InvImpact is read once, so every option's cost uses the same per-level value; with
            // an impact of 40, level 3 shows a daily cost of 120.
            int impact = FourberieBehavior.InvImpact();

            while (i <= 5)
            {
                string text1 = new TextObject("{=FoCrimEnt08}No bonus", null).ToString();
                string text2 = new TextObject("{=Fov123x01}+ {INV} daily cost: {COST}").SetTextVariable("INV", k.ToString()).SetTextVariable("COST", (k * impact).ToString()).ToString();
                string text = k > 0 ? text2 : text1;
                list.Add(new InquiryElement(k.ToString(), text, null));
                k++;
                i++;
            }

            string text3 = new TextObject("{=Fov123x02}Upgrade bonus", null).ToString();
            string text4 = new TextObject("{=FoCrimEnt11}Bonus selection will be cancelled if you cannot pay!", null).ToString();
            string text5 = new TextObject("{=FoCom79}Confirm", null).ToString();
            // Exactly one option must be chosen, as both the minimum and maximum selection count
            // are 1.
            MBInformationManager.ShowMultiSelectionInquiry(new MultiSelectionInquiryData(text3, text4, list, true, 1, 1, text5, null, delegate (List<InquiryElement> args)
            {
                if (args != null && args.Any<InquiryElement>())
                {
                    InformationManager.HideInquiry();
                    string value = args.Select((InquiryElement element) => element.Identifier as string).First<string>();

                    // Removing before adding makes this an overwrite: Remove is a no-op on a
                    // missing key, so the following Add finds no existing key for 61.
                    FourberieBehavior._crimeValue.Remove(61);
                    // The identifier is k.ToString from the loop above, so parsing yields the
                    // chosen level from 0 to 5.
                    FourberieBehavior._crimeValue.Add(61, int.Parse(value));

                    FourberieBehavior.layer.UpdateLayout();
                }
            }, null, "", false), false, false);
        }

        /// <summary>
        /// The presence of key 1 marks the smuggling business as started; once started, the button
        /// upgrades it, otherwise it offers to open it.
        /// </summary>
        public void UpSmugglers()
        {
            if (FourberieBehavior._crimeValue.TryGetValue(1, out int value))
            {
                // The upgrade cost grows with the organisation's size: two partnerships and four
                // territories give (2 + 4) * 3 = 18.
                int temp = (FourberieBehavior._partnershipList.Count() + FourberieBehavior._territoryList.Count()) * 3;
                FourberieBehavior.BizUpgrades(6, 11, temp);
            }
            else
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCrimEnt12}New business").ToString(), new TextObject("{=FoCrimEnt13}Do you want to start a smuggling business?").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoCom03}Nah, I'm good").ToString(), delegate
                {
                    // Key 60 counts businesses started; TryGetValue leaves temp at 0 when the key
                    // is absent, so the first business sets it to 1.
                    FourberieBehavior._crimeValue.TryGetValue(60, out int temp);
                    FourberieBehavior._crimeValue[60] = temp + 1;

                    // Opening smuggling costs no gold, unlike workers and servants; it marks the
                    // business at key 1 and starts its level at key 11 with 1.
                    FourberieBehavior._crimeValue.Add(1, 0);
                    FourberieBehavior._crimeValue.Add(11, 1);

                    FourberieBehavior.layer.UpdateLayout();
                },
                delegate { }, "", 0f, null, null, null), true, false);
            }
        }

        /// <summary>
        /// Downgrade calls pass the same key pair as the matching upgrade, here 6 and 11.
        /// </summary>
        public void DownSmugglers()
        {
            FourberieBehavior.BizDowngrades(6, 11);
        }

        /// <summary>
        /// Logistics upgrades use a fixed cost of 100 and are not gated on the business being
        /// started.
        /// </summary>
        public void UpLogistic()
        {
            int temp = 100;
            FourberieBehavior.BizUpgrades(6, 12, temp);
        }

        public void DownLogistic()
        {
            FourberieBehavior.BizDowngrades(6, 12);
        }

        /// <summary>
        /// Key 2 marks the workers business; once started, its upgrade cost is the comfort level at
        /// key 22 divided by 5 with integer division, so 37 gives 7 and a missing key gives 0.
        /// </summary>
        public void UpWorkers()
        {
            if (FourberieBehavior._crimeValue.TryGetValue(2, out int value))
            {
                FourberieBehavior._crimeValue.TryGetValue(22, out int temp22);
                FourberieBehavior.BizUpgrades(6, 21, temp22 / 5);
            }
            else
            {
                // Starting the business costs 20000 gold, checked against the player's purse only
                // after they accept the first inquiry.
                int cost = 20000;
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCrimEnt12}New business").ToString(), new TextObject("{=FoCrimEnt14}Do you want to invest {COST} denars in this new business?").SetTextVariable("COST", cost.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoMa17}Forget it").ToString(), delegate
                {
                    // If the player cannot pay, only a second inquiry is shown and no state
                    // changes, so the button can be used again later.
                    if (Hero.MainHero.Gold < cost)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                    }

                    else
                    {
                        FourberieBehavior._crimeValue.TryGetValue(60, out int temp);
                        FourberieBehavior._crimeValue[60] = temp + 1;

                        // With no receiving hero, the gold is taken from the player and given to
                        // nobody.
                        GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, cost, false);

                        // Key 2 marks the business as started and key 21 starts its level at 1,
                        // the same pattern as smuggling.
                        FourberieBehavior._crimeValue.Add(2, 0);
                        FourberieBehavior._crimeValue.Add(21, 1);

                        FourberieBehavior.layer.UpdateLayout();
                    }
                },
                delegate { }, "", 0f, null, null, null), true, false);
            }
        }

        private void OpenLadsParty()
        {
            // The screen works on the base party's own MemberRoster, so transfers change that
            // party directly.
            TroopRoster troopRosterHeroes = FourberieBehavior._crimebprty.MemberRoster;
            TextObject textObject = new TextObject("{=FoSafHou23}Your lads");
            // 2000 is the party limit for any base that is not a town, a hideout for example.
            int num = 2000;

            if (FourberieBehavior._crimebase.IsTown)
            {

                FourberieBehavior._crimeValue.TryGetValue(22, out int value1);
                FourberieBehavior._crimeValue.TryGetValue(32, out int value2);
                // A town base's limit grows with the two comfort levels: 40 and 35 give 50 + 75 /
                // 3 = 75.
                num = 50 + (value1 + value2) / 3;
            }

            // Regular members can move between the base and the player, prisoners cannot, and the
            // computed limit applies to the left roster.
            PartyScreenManager.OpenScreenWithCondition(new IsTroopTransferableDelegate(this.TroopTransferableDelegate), new PartyPresentationDoneButtonConditionDelegate(this.RecruitDoneButtonCondition), new PartyPresentationDoneButtonDelegate(this.YourLadsManagedDone), null, PartyScreenLogic.TransferState.Transferable, PartyScreenLogic.TransferState.NotTransferable, textObject, num, false, false, PartyScreenMode.QuestTroopManage, troopRosterHeroes, null);
        }

        private Tuple<bool, TextObject> RecruitDoneButtonCondition(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, int leftLimitNum, int rightLimitNum)
        {
            // The capacity limit blocks Done for a hideout base and for a town base.
            if (FourberieBehavior._crimebase.IsHideout || FourberieBehavior._crimebase.IsTown)
            {
                // A roster exactly at the limit is accepted; only a count above it disables Done
                // and shows the limit.
                if (leftMemberRoster.TotalManCount > leftLimitNum)
                {
                    TextObject textObject = new TextObject("{=Fov123x243}Party maximum capacity is {LIMITREC} units.").SetTextVariable("LIMITREC", leftLimitNum);
                    return new Tuple<bool, TextObject>(false, textObject);
                }
            }

            return new Tuple<bool, TextObject>(true, null);
        }

        /// <summary>
        /// Transfers have already been applied to the rosters when this runs; it only refreshes the
        /// layout and always accepts.
        /// </summary>
        private bool YourLadsManagedDone(TroopRoster leftMemberRoster, TroopRoster leftPrisonRoster, TroopRoster rightMemberRoster, TroopRoster rightPrisonRoster, FlattenedTroopRoster takenPrisonerRoster, FlattenedTroopRoster releasedPrisonerRoster, bool isForced, PartyBase leftParty, PartyBase rightParty)
        {
            FourberieBehavior.layer.UpdateLayout();
            return true;
        }

        /// <summary>
        /// Only non-hero regular troops can be moved, so companions and prisoners stay where they
        /// are.
        /// </summary>
        private bool TroopTransferableDelegate(CharacterObject character, PartyScreenLogic.TroopType type, PartyScreenLogic.PartyRosterSide side, PartyBase LeftOwnerParty)
        {
            return type == PartyScreenLogic.TroopType.Member && !character.IsHero;
        }

        public void FOpenparty()
        {
            // Both null checks are needed so that a player outside any settlement is refused even
            // when no base is set.
            if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement == FourberieBehavior._crimebase)
            {
                try
                {
                    // Any exception thrown while the party screen opens is discarded, so a failure
                    // leaves this screen as it was, with no message.
                    this.OpenLadsParty();
                }

                catch { }
            }

            else
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
            }
        }

        public void FRefrparty()
        {
            if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement == FourberieBehavior._crimebase)
            {
                // Dismissing the lads needs a confirmation; declining does nothing.
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom80}No use").ToString(), new TextObject("{=FoCrimEnt15}Do you want to request that all your lads leave?").ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoMa17}Forget it").ToString(), delegate
                {
                    if (FourberieBehavior._crimebprty != null)
                    {
                        // Dismissing the lads removes the whole party, then replaces it with a
                        // fresh virtual party under the same id, so later code that reads
                        // _crimebprty still finds a party. Warehouse goods move to the new party.
                        ItemRoster stash = new ItemRoster(FourberieBehavior._crimebprty.ItemRoster);
                        // The stash copy is taken before this call, so the goods survive the old
                        // party's removal.
                        FourberieBehavior._crimebprty.RemoveParty();
                        FourberieBehavior._crimebprty = null;
                        FourberieBehavior._crimebprty = FourberieBehavior.CreateVirtualParty("fb_crimebase_party", new TextObject("{=FoSafHou23}Your lads"));
                        FourberieBehavior._crimebprty.ItemRoster.Add(stash);

                    }
                    // The layout is refreshed even when no base party existed.
                    FourberieBehavior.layer.UpdateLayout();

                },
                delegate{}, "", 0f, null, null, null), true, false);
            }

            else
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
            }
        }

        public void FOpenStash()
        {
            if (Settlement.CurrentSettlement != null && Settlement.CurrentSettlement == FourberieBehavior._crimebase)
            {
                // The flag is raised before the inventory opens so FourbBanditBehavior can tell
                // this screen apart from other inventory screens.
                FourbBanditBehavior._isStashing = true;
                // The warehouse is the base party's own ItemRoster, so items moved in or out
                // change that party's stock directly.
                InventoryManager.OpenScreenAsReceiveItems(FourberieBehavior._crimebprty.ItemRoster, new TextObject("{=FoCrimEnt61}Warehouse"), new InventoryManager.DoneLogicExtrasDelegate(this.DoneInventory));
            }
            else
            {
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom10}Not really").ToString(), new TextObject("{=FoCrimEnt07}Only available in your main base at {BASE}.").SetTextVariable("BASE", FourberieBehavior._crimebase.ToString()).ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
            }
        }

        /// <summary>
        /// Called when the inventory screen finishes, so the screen's numbers reflect the new
        /// stock.
        /// </summary>
        private void DoneInventory()
        {
            FourberieBehavior.layer.UpdateLayout();
        }

        public void DownWorkers()
        {
            FourberieBehavior.BizDowngrades(6, 21);
        }

        /// <summary>
        /// Key 22 is the workers' comfort level; besides its fixed upgrade cost of 100, it also
        /// feeds the worker upgrade cost and the town party limit.
        /// </summary>
        public void UpComfort()
        {
            int temp = 100;
            FourberieBehavior.BizUpgrades(6, 22, temp);
        }

        public void DownComfort()
        {
            FourberieBehavior.BizDowngrades(6, 22);
        }

        /// <summary>
        /// Key 3 marks the servants business; upgrades cost the second comfort level at key 32
        /// divided by 5, with integer division.
        /// </summary>
        public void UpServants()
        {
            if (FourberieBehavior._crimeValue.TryGetValue(3, out int value))
            {
                FourberieBehavior._crimeValue.TryGetValue(32, out int temp32);
                FourberieBehavior.BizUpgrades(6, 31, temp32 / 5);
            }
            else
            {
                // Servants cost 30000 gold to start, checked and paid the same way as workers.
                int cost = 30000;
                InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCrimEnt12}New business").ToString(), new TextObject("{=FoCrimEnt14}Do you want to invest {COST} denars in this new business?").SetTextVariable("COST", cost.ToString()).ToString(), true, true, new TextObject("{=FoCom02}Yeah").ToString(), new TextObject("{=FoMa17}Forget it").ToString(), delegate
                {
                    if (Hero.MainHero.Gold < cost)
                    {
                        InformationManager.ShowInquiry(new InquiryData(new TextObject("{=FoCom31}Not enough money.").ToString(), new TextObject("{=FoCom32}Come back when you have the money!").ToString(), true, false, new TextObject("{=FoCom01}Okay").ToString(), "", null, null, "", 0f, null, null, null), false, false);
                    }

                    else
                    {
                        FourberieBehavior._crimeValue.TryGetValue(60, out int temp);
                        FourberieBehavior._crimeValue[60] = temp + 1;

                        GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, cost, false);

                        // Key 3 marks the business as started and key 31 starts its level at 1.
                        FourberieBehavior._crimeValue.Add(3, 0);
                        FourberieBehavior._crimeValue.Add(31, 1);

                        FourberieBehavior.layer.UpdateLayout();
                    }
                },
                delegate { }, "", 0f, null, null, null), true, false);
            }

        }

        public void DownServants()
        {
            FourberieBehavior.BizDowngrades(6, 31);
        }

        /// <summary>
        /// Key 32 is the second comfort level; it costs a fixed 200 per upgrade and also feeds the
        /// servant upgrade cost and the town party limit.
        /// </summary>
        public void UpComfort2()
        {
            int temp = 200;
            FourberieBehavior.BizUpgrades(6, 32, temp);
        }

        public void DownComfort2()
        {
            FourberieBehavior.BizDowngrades(6, 32);
        }
    }
}
