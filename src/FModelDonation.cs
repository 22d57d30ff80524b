/*
 * Wraps the previous item discard model, or DefaultItemDiscardModel when given null, and forwards
 * every call to it, except that roster discards earn no experience while stashing is flagged.
 */
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.Core;

namespace Fourberie
{
	internal class FModelDonation : ItemDiscardModel
	{
		private ItemDiscardModel _previousModel;

		public FModelDonation(ItemDiscardModel previousModel)
		{
			this._previousModel = previousModel;
			if (this._previousModel == null)
			{
				this._previousModel = new DefaultItemDiscardModel();
			}
		}
		public override int GetXpBonusForDiscardingItem(ItemObject item, int amount = 1)
		{
			return _previousModel.GetXpBonusForDiscardingItem(item, amount);
		}

		public override int GetXpBonusForDiscardingItems(ItemRoster itemRoster)
		{
			// Only the roster overload checks this flag; GetXpBonusForDiscardingItem forwards
			// regardless of stashing.
			if (FourbBanditBehavior._isStashing)
			{
				return 0;
			}
			return _previousModel.GetXpBonusForDiscardingItems(itemRoster);
		}

		public override bool PlayerCanDonateItem(ItemObject item)
		{
			return _previousModel.PlayerCanDonateItem(item);
		}

	}
}
