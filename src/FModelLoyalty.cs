/*
 * Supplies the campaign's settlement loyalty rules by wrapping another SettlementLoyaltyModel and
 * forwarding to it. The wrapped model is fixed in the constructor, with the game's default model
 * used when none is given, so every later call has a target. Each threshold and effect property,
 * and both gold calculations, return exactly what the wrapped model returns. Only the loyalty
 * change differs: the wrapped model computes it first, then
 * FModelHelperLoyalty.CalculateLoyaltyChangeFourberie works on that same ExplainedNumber before it
 * is returned.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Settlements;

namespace Fourberie
{
    public class FModelLoyalty : SettlementLoyaltyModel
    {
        /// <summary>
        /// Takes the model that was in place before this one, so its results stay the base for
        /// loyalty; null is accepted.
        /// </summary>
        public FModelLoyalty(SettlementLoyaltyModel previousModel)
        {
            _previousModel = previousModel;
            // Without this fallback every member would throw a NullReferenceException on first
            // use, since none of them checks the field.
            if (_previousModel == null) _previousModel = new DefaultSettlementLoyaltyModel();
        }

        /// <summary>
        /// Assigned only in the constructor and never null afterwards; every member reads through
        /// it.
        /// </summary>
        SettlementLoyaltyModel _previousModel;

        /// <summary>
        /// Like this one, each property override below returns the wrapped model's value unchanged,
        /// so no tuning constant is altered here.
        /// </summary>
        public override int SettlementLoyaltyChangeDueToSecurityThreshold
        {
            get => _previousModel.SettlementLoyaltyChangeDueToSecurityThreshold;
        }
        public override int MaximumLoyaltyInSettlement
        {
            get => _previousModel.MaximumLoyaltyInSettlement;
        }
        public override int LoyaltyDriftMedium
        {
            get => _previousModel.LoyaltyDriftMedium;
        }
        public override float HighLoyaltyProsperityEffect
        {
            get => _previousModel.HighLoyaltyProsperityEffect;
        }
        public override int LowLoyaltyProsperityEffect
        {
            get => _previousModel.LowLoyaltyProsperityEffect;
        }
        public override int MilitiaBoostPercentage
        {
            get => _previousModel.MilitiaBoostPercentage;
        }
        public override float HighSecurityLoyaltyEffect
        {
            get => _previousModel.HighSecurityLoyaltyEffect;
        }
        public override float LowSecurityLoyaltyEffect
        {
            get => _previousModel.LowSecurityLoyaltyEffect;
        }
        public override float GovernorSameCultureLoyaltyEffect
        {
            get => _previousModel.GovernorSameCultureLoyaltyEffect;
        }
        public override float GovernorDifferentCultureLoyaltyEffect
        {
            get => _previousModel.GovernorDifferentCultureLoyaltyEffect;
        }
        public override float SettlementOwnerDifferentCultureLoyaltyEffect
        {
            get => _previousModel.SettlementOwnerDifferentCultureLoyaltyEffect;
        }
        public override int ThresholdForTaxBoost
        {
            get => _previousModel.ThresholdForTaxBoost;
        }
        public override int RebellionStartLoyaltyThreshold
        {
            get => _previousModel.RebellionStartLoyaltyThreshold;
        }
        public override int ThresholdForTaxCorruption
        {
            get => _previousModel.ThresholdForTaxCorruption;
        }
        public override int ThresholdForHigherTaxCorruption
        {
            get => _previousModel.ThresholdForHigherTaxCorruption;
        }
        public override int ThresholdForProsperityBoost
        {
            get => _previousModel.ThresholdForProsperityBoost;
        }
        public override int ThresholdForProsperityPenalty
        {
            get => _previousModel.ThresholdForProsperityPenalty;
        }
        public override int AdditionalStarvationPenaltyStartDay
        {
            get => _previousModel.AdditionalStarvationPenaltyStartDay;
        }
        public override int AdditionalStarvationLoyaltyEffect
        {
            get => _previousModel.AdditionalStarvationLoyaltyEffect;
        }
        public override int RebelliousStateStartLoyaltyThreshold
        {
            get => _previousModel.RebelliousStateStartLoyaltyThreshold;
        }
        public override int LoyaltyBoostAfterRebellionStartValue
        {
            get => _previousModel.LoyaltyBoostAfterRebellionStartValue;
        }
        public override float ThresholdForNotableRelationBonus
        {
            get => _previousModel.ThresholdForNotableRelationBonus;
        }
        public override int DailyNotableRelationBonus
        {
            get => _previousModel.DailyNotableRelationBonus;
        }
        /// <summary>
        /// Gold effects of loyalty are left wholly to the wrapped model, which alone writes into
        /// the ref number.
        /// </summary>
        public override void CalculateGoldCutDueToLowLoyalty(Town town, ref ExplainedNumber explainedNumber)
        {
            _previousModel.CalculateGoldCutDueToLowLoyalty( town, ref explainedNumber);
        }
        public override void CalculateGoldGainDueToHighLoyalty(Town town, ref ExplainedNumber explainedNumber)
        {
            _previousModel.CalculateGoldGainDueToHighLoyalty(town, ref explainedNumber);
        }
        public override ExplainedNumber CalculateLoyaltyChange(Town town, bool includeDescriptions = false)
        {
            // includeDescriptions is passed on so the base result carries its explanation lines
            // when they are asked for.
            var explainedNumber = _previousModel.CalculateLoyaltyChange(town, includeDescriptions);
            // Runs after the base calculation and receives the number by ref, so its changes act
            // on the wrapped model's result and are kept in the local that is returned.
            FModelHelperLoyalty.CalculateLoyaltyChangeFourberie(ref explainedNumber, town, includeDescriptions);
            return explainedNumber;
        }
    }
}
