/*
 * Replaces the campaign crime model by wrapping the model registered before it and forwarding
 * every query to it unchanged, except the daily crime rating change. That value is first computed
 * by the wrapped model, then passed by reference to
 * FModelHelperCrime.CalculateCrimechangeFourberie, which appends its own entries before the total
 * is returned.
 */
using TaleWorlds.Core;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    public class FModelCrime : CrimeModel
    {
		private CrimeModel _previousModel;

		public FModelCrime(CrimeModel previousModel)
		{
			this._previousModel = previousModel;
			// A null previous model falls back to DefaultCrimeModel, so every forwarded call below
			// has a target.
			if (this._previousModel == null)
			{
				this._previousModel = new DefaultCrimeModel();
			}
		}

		public override int DeclareWarCrimeRatingThreshold
		{
			get
			{
				return this._previousModel.DeclareWarCrimeRatingThreshold;
			}
		}

		public override bool DoesPlayerHaveAnyCrimeRating(IFaction faction)
		{
			return this._previousModel.DoesPlayerHaveAnyCrimeRating(faction);
		}

		public override float GetCost(IFaction faction, CrimeModel.PaymentMethod paymentMethod, float minimumCrimeRating)
		{
			return this._previousModel.GetCost(faction, paymentMethod, minimumCrimeRating);
		}

		public override ExplainedNumber GetDailyCrimeRatingChange(IFaction faction, bool includeDescriptions = false)
		{
			// The wrapped model's entries come first, and the extra terms are added on top of
			// them, so its explanation lines stay intact in the result.
			ExplainedNumber result = this._previousModel.GetDailyCrimeRatingChange(faction, includeDescriptions);
			FModelHelperCrime.CalculateCrimechangeFourberie(ref result, faction, includeDescriptions);
			return result;
		}

		public override float GetMaxCrimeRating()
		{
			return _previousModel.GetMaxCrimeRating();
		}

		public override float GetMinAcceptableCrimeRating(IFaction faction)
		{
			return this._previousModel.GetMinAcceptableCrimeRating(faction);
		}

		public override bool IsPlayerCrimeRatingMild(IFaction faction)
		{
			return this._previousModel.IsPlayerCrimeRatingMild(faction);
		}

		public override bool IsPlayerCrimeRatingModerate(IFaction faction)
		{
			return this._previousModel.IsPlayerCrimeRatingModerate(faction);
		}

		public override bool IsPlayerCrimeRatingSevere(IFaction faction)
		{
			return this._previousModel.IsPlayerCrimeRatingSevere(faction);
		}
	}
}
