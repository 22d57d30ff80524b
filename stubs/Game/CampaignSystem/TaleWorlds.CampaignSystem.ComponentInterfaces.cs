// Stand-in for the game host: only what this project calls.
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.ComponentInterfaces
{
    public abstract class ClanFinanceModel : GameModel
    {
        public abstract int PartyGoldLowerThreshold { get; }

        public abstract ExplainedNumber CalculateClanGoldChange(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false);

        public abstract ExplainedNumber CalculateClanIncome(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false);

        public abstract ExplainedNumber CalculateClanExpenses(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false);

        public abstract int CalculateNotableDailyGoldChange(Hero hero, bool applyWithdrawals);

        public abstract int CalculateOwnerIncomeFromCaravan(MobileParty caravan);

        public abstract int CalculateOwnerIncomeFromWorkshop(Workshop workshop);

        public abstract int CalculateTownIncomeFromProjects(Town town);

        public abstract ExplainedNumber CalculateTownIncomeFromTariffs(Clan clan, Town town, bool applyWithdrawals = false);

        public abstract int CalculateVillageIncome(Clan clan, Village village, bool applyWithdrawals = false);

        public abstract float RevenueSmoothenFraction();
    }

    public abstract class CrimeModel : GameModel
    {
        public enum PaymentMethod
        {
            Gold,
            Influence
        }

        public abstract int DeclareWarCrimeRatingThreshold { get; }

        public abstract bool DoesPlayerHaveAnyCrimeRating(IFaction faction);

        public abstract float GetCost(IFaction faction, PaymentMethod paymentMethod, float minimumCrimeRating);

        public abstract ExplainedNumber GetDailyCrimeRatingChange(IFaction faction, bool includeDescriptions = false);

        public abstract float GetMaxCrimeRating();

        public abstract float GetMinAcceptableCrimeRating(IFaction faction);

        public abstract bool IsPlayerCrimeRatingMild(IFaction faction);

        public abstract bool IsPlayerCrimeRatingModerate(IFaction faction);

        public abstract bool IsPlayerCrimeRatingSevere(IFaction faction);
    }

    public abstract class ItemDiscardModel : GameModel
    {
        public abstract int GetXpBonusForDiscardingItem(ItemObject item, int amount = 1);

        public abstract int GetXpBonusForDiscardingItems(ItemRoster itemRoster);

        public abstract bool PlayerCanDonateItem(ItemObject item);
    }

    public abstract class MobilePartyFoodConsumptionModel : GameModel
    {
        public abstract int NumberOfMenOnMapToEatOneFood { get; }

        public abstract ExplainedNumber CalculateDailyBaseFoodConsumptionf(MobileParty party, bool includeDescription = false);

        public abstract ExplainedNumber CalculateDailyFoodConsumptionf(MobileParty party, ExplainedNumber baseConsumption);

        public abstract bool DoesPartyConsumeFood(MobileParty mobileParty);
    }

    public abstract class PartyHealingModel : GameModel
    {
        public abstract int GetBattleEndHealingAmount(MobileParty party, Hero hero);

        public abstract ExplainedNumber GetDailyHealingForRegulars(MobileParty party, bool includeDescriptions = false);

        public abstract ExplainedNumber GetDailyHealingHpForHeroes(MobileParty party, bool includeDescriptions = false);

        public abstract int GetHeroesEffectedHealingAmount(Hero hero, float healingRate);

        public abstract float GetSiegeBombardmentHitSurgeryChance(PartyBase party);

        public abstract int GetSkillXpFromHealingTroop(PartyBase party);

        public abstract float GetSurgeryChance(PartyBase party);

        public abstract float GetSurvivalChance(PartyBase party, CharacterObject agentCharacter, DamageTypes damageType, bool canDamageKillEvenIfBlunt, PartyBase enemyParty = null);
    }

    public abstract class SettlementAccessModel : GameModel
    {
        public abstract bool CanMainHeroAccessLocation(Settlement settlement, string locationId, out bool disableOption, out TextObject disabledText);
    }

    public abstract class SettlementLoyaltyModel : GameModel
    {
        public abstract int SettlementLoyaltyChangeDueToSecurityThreshold { get; }

        public abstract int MaximumLoyaltyInSettlement { get; }

        public abstract int LoyaltyDriftMedium { get; }

        public abstract float HighLoyaltyProsperityEffect { get; }

        public abstract int LowLoyaltyProsperityEffect { get; }

        public abstract int MilitiaBoostPercentage { get; }

        public abstract float HighSecurityLoyaltyEffect { get; }

        public abstract float LowSecurityLoyaltyEffect { get; }

        public abstract float GovernorSameCultureLoyaltyEffect { get; }

        public abstract float GovernorDifferentCultureLoyaltyEffect { get; }

        public abstract float SettlementOwnerDifferentCultureLoyaltyEffect { get; }

        public abstract int ThresholdForTaxBoost { get; }

        public abstract int RebellionStartLoyaltyThreshold { get; }

        public abstract int ThresholdForTaxCorruption { get; }

        public abstract int ThresholdForHigherTaxCorruption { get; }

        public abstract int ThresholdForProsperityBoost { get; }

        public abstract int ThresholdForProsperityPenalty { get; }

        public abstract int AdditionalStarvationPenaltyStartDay { get; }

        public abstract int AdditionalStarvationLoyaltyEffect { get; }

        public abstract int RebelliousStateStartLoyaltyThreshold { get; }

        public abstract int LoyaltyBoostAfterRebellionStartValue { get; }

        public abstract float ThresholdForNotableRelationBonus { get; }

        public abstract int DailyNotableRelationBonus { get; }

        public abstract void CalculateGoldCutDueToLowLoyalty(Town town, ref ExplainedNumber explainedNumber);

        public abstract void CalculateGoldGainDueToHighLoyalty(Town town, ref ExplainedNumber explainedNumber);

        public abstract ExplainedNumber CalculateLoyaltyChange(Town town, bool includeDescriptions = false);
    }

    public abstract class SettlementSecurityModel : GameModel
    {
        public abstract int MaximumSecurityInSettlement { get; }

        public abstract int SecurityDriftMedium { get; }

        public abstract float MapEventSecurityEffectRadius { get; }

        public abstract float HideoutClearedSecurityEffectRadius { get; }

        public abstract int HideoutClearedSecurityGain { get; }

        public abstract int ThresholdForTaxCorruption { get; }

        public abstract int ThresholdForHigherTaxCorruption { get; }

        public abstract int ThresholdForTaxBoost { get; }

        public abstract int SettlementTaxBoostPercentage { get; }

        public abstract int SettlementTaxPenaltyPercentage { get; }

        public abstract int ThresholdForNotableRelationBonus { get; }

        public abstract int ThresholdForNotableRelationPenalty { get; }

        public abstract int DailyNotableRelationBonus { get; }

        public abstract int DailyNotableRelationPenalty { get; }

        public abstract int DailyNotablePowerBonus { get; }

        public abstract int DailyNotablePowerPenalty { get; }

        public abstract void CalculateGoldCutDueToLowSecurity(Town town, ref ExplainedNumber explainedNumber);

        public abstract void CalculateGoldGainDueToHighSecurity(Town town, ref ExplainedNumber explainedNumber);

        public abstract ExplainedNumber CalculateSecurityChange(Town town, bool includeDescriptions = false);

        public abstract float GetLootedNearbyPartySecurityEffect(Town town, float sumOfAttackedPartyStrengths);

        public abstract float GetNearbyBanditPartyDefeatedSecurityEffect(Town town, float sumOfAttackedPartyStrengths);
    }

    public abstract class PartyTroopUpgradeModel : GameModel
    {
        public abstract bool IsTroopUpgradeable(PartyBase party, CharacterObject character);
    }

    // The models below are only reached through Campaign.Current.Models.
    public abstract class AgeModel : GameModel
    {
        public abstract void GetAgeLimitForLocation(CharacterObject character, out int minimumAge, out int maximumAge, string additionalTags = "");
    }

    public abstract class BanditDensityModel : GameModel
    {
        public abstract int NumberOfMaximumBanditPartiesAroundEachHideout { get; }
    }

    public abstract class BattleRewardModel : GameModel
    {
        public abstract float GetExpectedLootedItemValue(CharacterObject character);

        public abstract EquipmentElement GetLootedItemFromTroop(CharacterObject character, float targetValue);
    }

    public abstract class CombatXpModel : GameModel
    {
        public abstract SkillObject GetSkillForWeapon(WeaponComponentData weapon, bool isSiegeEngineHit);
    }

    public abstract class ExecutionRelationModel : GameModel
    {
        public abstract int GetRelationChangeForExecutingHero(Hero victim, Hero hero, out bool showQuickNotification);
    }

    public abstract class MapDistanceModel : GameModel
    {
        public abstract float GetDistance(Settlement fromSettlement, Settlement toSettlement);

        public abstract float GetDistance(MobileParty fromParty, Settlement toSettlement);

        public abstract bool GetDistance(Settlement fromSettlement, Settlement toSettlement, float maximumDistance, out float distance);
    }

    public abstract class MilitaryPowerModel : GameModel
    {
        public abstract float GetDefaultTroopPower(CharacterObject troop);
    }

    public abstract class PartyTrainingModel : GameModel
    {
        public abstract int GetXpReward(CharacterObject character);
    }

    public abstract class PartyWageModel : GameModel
    {
        public abstract int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false);
    }

    public abstract class PrisonBreakModel : GameModel
    {
        public abstract int GetRelationRewardOnPrisonBreak(Hero hero);
    }

    public abstract class RansomValueCalculationModel : GameModel
    {
        public abstract int PrisonerRansomValue(CharacterObject prisoner, Hero sellerHero = null);
    }

    public abstract class WorkshopModel : GameModel
    {
        public abstract int GetMaxWorkshopCountForClanTier(int tier);

        public abstract Hero GetNotableOwnerForWorkshop(Workshop workshop);
    }
}
