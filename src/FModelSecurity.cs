/*
 * Wraps another settlement security model and passes every constant and calculation through to it
 * unchanged, except the daily security change. For that, the wrapped model computes its result
 * first and CalculateSecurityChangeFourberie then adjusts the same ExplainedNumber. The
 * constructor swaps a null argument for the game's default security model, so every later
 * delegation has a model to call.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.GameState;
using TaleWorlds.CampaignSystem.MapEvents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using SandBox.Issues;
using System.Runtime.CompilerServices;
using static Fourberie.FModelHelperSecurity;
using TaleWorlds.Localization;
using TaleWorlds.Library;

namespace Fourberie
{
    public class FModelSecurity : SettlementSecurityModel
    {
        /// <summary>
        /// Takes the model that was registered before this one, so its values and any changes it
        /// makes are kept rather than replaced.
        /// </summary>
        public FModelSecurity(SettlementSecurityModel previousModel)
        {
            _previousModel = previousModel;
            if (_previousModel == null)
            {
                // This fallback is what lets every member below call _previousModel without a null
                // check.
                _previousModel = new DefaultSettlementSecurityModel();
            }
        }
        /// <summary>
        /// The constants below copy the wrapped model's values as they are: thresholds, radii,
        /// drift and notable relation or power amounts.
        /// </summary>
        public override int MaximumSecurityInSettlement => _previousModel.MaximumSecurityInSettlement;
        public override int SecurityDriftMedium => _previousModel.SecurityDriftMedium;
        public override float MapEventSecurityEffectRadius => _previousModel.MapEventSecurityEffectRadius;
        public override float HideoutClearedSecurityEffectRadius => _previousModel.HideoutClearedSecurityEffectRadius;
        public override int HideoutClearedSecurityGain => _previousModel.HideoutClearedSecurityGain;

        public override int ThresholdForTaxCorruption => _previousModel.ThresholdForTaxCorruption;
        public override int ThresholdForHigherTaxCorruption => _previousModel.ThresholdForHigherTaxCorruption;
        public override int ThresholdForTaxBoost => _previousModel.ThresholdForTaxBoost;
        public override int SettlementTaxBoostPercentage => _previousModel.SettlementTaxBoostPercentage;
        public override int SettlementTaxPenaltyPercentage => _previousModel.SettlementTaxPenaltyPercentage;

        public override int ThresholdForNotableRelationBonus => _previousModel.ThresholdForNotableRelationBonus;
        public override int ThresholdForNotableRelationPenalty => _previousModel.ThresholdForNotableRelationPenalty;
        public override int DailyNotableRelationBonus => _previousModel.DailyNotableRelationBonus;
        public override int DailyNotableRelationPenalty => _previousModel.DailyNotableRelationPenalty;
        public override int DailyNotablePowerBonus => _previousModel.DailyNotablePowerBonus;
        public override int DailyNotablePowerPenalty => _previousModel.DailyNotablePowerPenalty;

        /// <summary>
        /// The gold cut and gold gain both add to the caller's ExplainedNumber by ref, and nothing
        /// is added on top of the wrapped model.
        /// </summary>
        public override void CalculateGoldCutDueToLowSecurity(Town town, ref ExplainedNumber explainedNumber)
        {
            _previousModel.CalculateGoldCutDueToLowSecurity(town, ref explainedNumber);
        }

        public override void CalculateGoldGainDueToHighSecurity(Town town, ref ExplainedNumber explainedNumber)
        {
            _previousModel.CalculateGoldGainDueToHighSecurity(town, ref explainedNumber);
        }

        /// <summary>
        /// The order matters: the adjustment runs on the wrapped model's result by ref, so it can
        /// add to that base value. The includeDescriptions flag is passed on so both stages build
        /// their explanation lines the same way.
        /// </summary>
        public override ExplainedNumber CalculateSecurityChange(Town town, bool includeDescriptions = false)
        {
            ExplainedNumber securityChange = _previousModel.CalculateSecurityChange(town, includeDescriptions);
            CalculateSecurityChangeFourberie(ref securityChange, town, includeDescriptions);
            return securityChange;
        }

        /// <summary>
        /// The security effects of looted nearby parties and defeated bandit parties come from the
        /// wrapped model as they are.
        /// </summary>
        public override float GetLootedNearbyPartySecurityEffect(Town town, float sumOfAttackedPartyStrengths)
        {
            return _previousModel.GetLootedNearbyPartySecurityEffect(town, sumOfAttackedPartyStrengths);
        }

        public override float GetNearbyBanditPartyDefeatedSecurityEffect(Town town, float sumOfAttackedPartyStrengths)
        {
            return _previousModel.GetNearbyBanditPartyDefeatedSecurityEffect(town, sumOfAttackedPartyStrengths);
        }

        /// <summary>
        /// Set only in the constructor and never null after it.
        /// </summary>
        private SettlementSecurityModel _previousModel;
    }
}
