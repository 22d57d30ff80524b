// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.Inventory
{
    // The open inventory screen: the other side's roster against the main party's, and its callbacks.
    public static class InventoryManager
    {
        public delegate void DoneLogicExtrasDelegate();

        public enum InventoryCategoryType
        {
            None
        }

        private static List<(ItemRosterElement, int)> _purchased;

        private static List<(ItemRosterElement, int)> _sold;

        // Items the player gives away on a receive-items screen: discarded when the screen closes.
        private static ItemRoster _discarded;

        private static bool _isReceiving;

        public static bool IsOpen => LeftRoster != null;

        public static ItemRoster LeftRoster { get; private set; }

        public static TextObject LeftRosterName { get; private set; }

        public static SettlementComponent Merchant { get; private set; }

        public static bool IsTrading => Merchant != null;

        public static DoneLogicExtrasDelegate DoneLogicExtras { get; private set; }

        /// <summary>
        /// Opening here only records the rosters, name, merchant and callback in static fields; in
        /// the game, opening the inventory pushes an inventory screen state for the player.
        /// </summary>
        public static void OpenScreenAsStash(ItemRoster stash)
        {
            Open(stash, new TextObject("Stash"), null, null);
        }

        public static void OpenScreenAsReceiveItems(ItemRoster items, TextObject leftRosterName, DoneLogicExtrasDelegate doneLogicDelegate = null)
        {
            Open(items, leftRosterName, null, doneLogicDelegate);
            _isReceiving = true;
        }

        public static void OpenScreenAsTrade(ItemRoster leftRoster, SettlementComponent settlementComponent, InventoryCategoryType merchantItemType = InventoryCategoryType.None, DoneLogicExtrasDelegate doneLogicExtrasDelegate = null)
        {
            Open(leftRoster, settlementComponent.Name, settlementComponent, doneLogicExtrasDelegate);
        }

        private static void Open(ItemRoster leftRoster, TextObject leftName, SettlementComponent merchant, DoneLogicExtrasDelegate doneLogicExtras)
        {
            LeftRoster = leftRoster;
            LeftRosterName = leftName;
            Merchant = merchant;
            DoneLogicExtras = doneLogicExtras;
            _purchased = new List<(ItemRosterElement, int)>();
            _sold = new List<(ItemRosterElement, int)>();
            _discarded = new ItemRoster();
            _isReceiving = false;
        }

        // Moves items between the two sides; when trading, the buyer pays the item's value.
        public static int TransferItem(ItemObject item, int amount, bool toMainParty)
        {
            ItemRoster from = toMainParty ? LeftRoster : MobileParty.MainParty.ItemRoster;
            ItemRoster to = toMainParty ? MobileParty.MainParty.ItemRoster : LeftRoster;
            int moved = Math.Min(amount, from.GetItemNumber(item));
            if (moved <= 0)
            {
                return 0;
            }
            // Prices here are the item's flat value times the count, and selling is capped by the
            // merchant's gold; in the game, trade prices come from the settlement's market.
            int price = item.Value * moved;
            if (IsTrading)
            {
                if (toMainParty)
                {
                    if (Hero.MainHero.Gold < price)
                    {
                        return 0;
                    }
                    GiveGoldAction.ApplyBetweenCharacters(Hero.MainHero, null, price, true);
                    Merchant.ChangeGold(price);
                }
                else
                {
                    price = Math.Min(price, Merchant.Gold);
                    Merchant.ChangeGold(-price);
                    GiveGoldAction.ApplyBetweenCharacters(null, Hero.MainHero, price, true);
                }
            }
            from.AddToCounts(item, -moved);
            to.AddToCounts(item, moved);
            (toMainParty ? _purchased : _sold).Add((new ItemRosterElement(new EquipmentElement(item), moved), price));
            if (_isReceiving)
            {
                _discarded.AddToCounts(item, toMainParty ? -Math.Min(moved, _discarded.GetItemNumber(item)) : moved);
            }
            return moved;
        }

        // Closes the screen: discarded items give the discard model's xp to the main party's
        // regular troops, the exchange is reported and the done callback runs.
        public static void Done()
        {
            if (!IsOpen)
            {
                return;
            }
            if (_discarded.Count > 0)
            {
                GiveDiscardXp(Campaign.Current.Models.ItemDiscardModel.GetXpBonusForDiscardingItems(_discarded));
            }
            DoneLogicExtrasDelegate doneLogicExtras = DoneLogicExtras;
            List<(ItemRosterElement, int)> purchased = _purchased;
            List<(ItemRosterElement, int)> sold = _sold;
            bool isTrading = IsTrading;
            LeftRoster = null;
            LeftRosterName = null;
            Merchant = null;
            DoneLogicExtras = null;
            CampaignEventDispatcher.Instance.OnPlayerInventoryExchange(purchased, sold, isTrading);
            doneLogicExtras?.Invoke();
        }

        // The xp is shared evenly between the stacks of regular troops.
        private static void GiveDiscardXp(int xp)
        {
            TroopRoster roster = MobileParty.MainParty?.MemberRoster;
            if (xp <= 0 || roster == null || roster.TotalRegulars == 0)
            {
                return;
            }
            List<int> stacks = new List<int>();
            for (int index = 0; index < roster.Count; index++)
            {
                if (!roster.GetCharacterAtIndex(index).IsHero)
                {
                    stacks.Add(index);
                }
            }
            foreach (int index in stacks)
            {
                roster.AddToCountsAtIndex(index, 0, 0, xp / stacks.Count);
            }
        }
    }
}
