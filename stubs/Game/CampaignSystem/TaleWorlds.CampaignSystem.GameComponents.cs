// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.GameComponents;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.Core;
using TaleWorlds.Localization;

namespace TaleWorlds.CampaignSystem.GameComponents
{
    // The plain models the stand-in registers: small rules on the world's own values.
    public static class DefaultGameModels
    {
        // One default model of each kind the campaign is asked for.
        public static List<GameModel> Create()
        {
            return new List<GameModel>
            {
                new DefaultAgeModel(),
                new DefaultBanditDensityModel(),
                new DefaultBattleRewardModel(),
                new DefaultClanFinanceModel(),
                new DefaultCombatXpModel(),
                new DefaultCrimeModel(),
                new DefaultExecutionRelationModel(),
                new DefaultItemDiscardModel(),
                new DefaultMapDistanceModel(),
                new DefaultMilitaryPowerModel(),
                new DefaultMobilePartyFoodConsumptionModel(),
                new DefaultPartyHealingModel(),
                new DefaultPartyTrainingModel(),
                new DefaultPartyTroopUpgradeModel(),
                new DefaultPartyWageModel(),
                new DefaultPrisonBreakModel(),
                new DefaultRansomValueCalculationModel(),
                new DefaultSettlementAccessModel(),
                new DefaultSettlementLoyaltyModel(),
                new DefaultSettlementSecurityModel(),
                new DefaultWorkshopModel(),
                new SandboxAgentApplyDamageModel()
            };
        }
    }

    public class DefaultSettlementAccessModel : SettlementAccessModel
    {
        // The lord's hall and the prison are closed to strangers from hostile or foreign realms.
        public override bool CanMainHeroAccessLocation(Settlement settlement, string locationId, out bool disableOption, out TextObject disabledText)
        {
            disableOption = false;
            disabledText = TextObject.Empty;
            if (locationId != "lordshall" && locationId != "prison")
            {
                return true;
            }
            IFaction playerFaction = Hero.MainHero.MapFaction;
            bool allowed = settlement.MapFaction == playerFaction || (Clan.PlayerClan.Tier >= 2 && !settlement.MapFaction.IsAtWarWith(playerFaction));
            if (!allowed)
            {
                disableOption = true;
                disabledText = new TextObject("You are not allowed to enter.");
            }
            return allowed;
        }
    }

    public class DefaultClanFinanceModel : ClanFinanceModel
    {
        private static readonly TextObject TariffsText = new TextObject("Town tariffs");
        private static readonly TextObject VillagesText = new TextObject("Village taxes");
        private static readonly TextObject WorkshopsText = new TextObject("Workshops");
        private static readonly TextObject WagesText = new TextObject("Party wages");

        public override int PartyGoldLowerThreshold => 5000;

        public override ExplainedNumber CalculateClanGoldChange(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            ExplainedNumber result = CalculateClanIncome(clan, includeDescriptions, applyWithdrawals, includeDetails);
            result.AddFromExplainedNumber(CalculateClanExpenses(clan, includeDescriptions, applyWithdrawals, includeDetails), WagesText);
            return result;
        }

        public override ExplainedNumber CalculateClanIncome(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, includeDescriptions, null);
            foreach (Town town in clan.Fiefs)
            {
                result.Add(CalculateTownIncomeFromTariffs(clan, town, applyWithdrawals).ResultNumber + CalculateTownIncomeFromProjects(town), TariffsText, null);
            }
            foreach (Settlement settlement in clan.Settlements.Where(s => s.IsVillage))
            {
                result.Add(CalculateVillageIncome(clan, settlement.Village, applyWithdrawals), VillagesText, null);
            }
            foreach (Hero hero in clan.Heroes)
            {
                foreach (Workshop workshop in hero.OwnedWorkshops)
                {
                    result.Add(CalculateOwnerIncomeFromWorkshop(workshop), WorkshopsText, null);
                }
            }
            return result;
        }

        public override ExplainedNumber CalculateClanExpenses(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, includeDescriptions, null);
            foreach (WarPartyComponent component in clan.WarPartyComponents)
            {
                MobileParty party = component.Party?.MobileParty;
                if (party != null)
                {
                    result.Add(-party.TotalWage, WagesText, null);
                }
            }
            return result;
        }

        public override int CalculateNotableDailyGoldChange(Hero hero, bool applyWithdrawals)
        {
            return (int)(hero.Power / 10f);
        }

        public override int CalculateOwnerIncomeFromCaravan(MobileParty caravan)
        {
            return caravan.MemberRoster.TotalManCount * 2;
        }

        // The stand-in keeps no workshop accounts: each workshop yields a flat daily profit.
        public override int CalculateOwnerIncomeFromWorkshop(Workshop workshop)
        {
            return 100;
        }

        public override int CalculateTownIncomeFromProjects(Town town)
        {
            return (int)(town.Prosperity / 200f);
        }

        public override ExplainedNumber CalculateTownIncomeFromTariffs(Clan clan, Town town, bool applyWithdrawals = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, false, null);
            result.Add(town.Prosperity / 20f, TariffsText, null);
            Campaign.Current.Models.SettlementLoyaltyModel.CalculateGoldCutDueToLowLoyalty(town, ref result);
            Campaign.Current.Models.SettlementLoyaltyModel.CalculateGoldGainDueToHighLoyalty(town, ref result);
            Campaign.Current.Models.SettlementSecurityModel.CalculateGoldCutDueToLowSecurity(town, ref result);
            Campaign.Current.Models.SettlementSecurityModel.CalculateGoldGainDueToHighSecurity(town, ref result);
            return result;
        }

        public override int CalculateVillageIncome(Clan clan, Village village, bool applyWithdrawals = false)
        {
            bool plundered = village.VillageState == Village.VillageStates.Looted || village.VillageState == Village.VillageStates.BeingRaided;
            return plundered ? 0 : (int)(village.Hearth / 20f);
        }

        public override float RevenueSmoothenFraction()
        {
            return 0.2f;
        }
    }

    public class DefaultCrimeModel : CrimeModel
    {
        private static readonly TextObject DecayText = new TextObject("Forgotten over time");

        public override int DeclareWarCrimeRatingThreshold => 60;

        public override bool DoesPlayerHaveAnyCrimeRating(IFaction faction)
        {
            return faction.MainHeroCrimeRating > 0f;
        }

        public override float GetCost(IFaction faction, PaymentMethod paymentMethod, float minimumCrimeRating)
        {
            float excess = Math.Max(0f, faction.MainHeroCrimeRating - minimumCrimeRating);
            return paymentMethod == PaymentMethod.Gold ? excess * 50f : excess * 0.5f;
        }

        // A small daily decay while the rating is above zero.
        public override ExplainedNumber GetDailyCrimeRatingChange(IFaction faction, bool includeDescriptions = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, includeDescriptions, null);
            if (faction.MainHeroCrimeRating > 0f)
            {
                result.Add(-Math.Min(0.5f, faction.MainHeroCrimeRating), DecayText, null);
            }
            return result;
        }

        public override float GetMaxCrimeRating()
        {
            return 100f;
        }

        public override float GetMinAcceptableCrimeRating(IFaction faction)
        {
            return faction == Hero.MainHero.MapFaction ? 0f : 10f;
        }

        public override bool IsPlayerCrimeRatingMild(IFaction faction)
        {
            return faction.MainHeroCrimeRating > 10f && faction.MainHeroCrimeRating <= 30f;
        }

        public override bool IsPlayerCrimeRatingModerate(IFaction faction)
        {
            return faction.MainHeroCrimeRating > 30f && faction.MainHeroCrimeRating <= 60f;
        }

        public override bool IsPlayerCrimeRatingSevere(IFaction faction)
        {
            return faction.MainHeroCrimeRating > 60f;
        }
    }

    public class DefaultItemDiscardModel : ItemDiscardModel
    {
        public override int GetXpBonusForDiscardingItem(ItemObject item, int amount = 1)
        {
            return PlayerCanDonateItem(item) ? item.Value * amount / 20 : 0;
        }

        public override int GetXpBonusForDiscardingItems(ItemRoster itemRoster)
        {
            int xp = 0;
            foreach (ItemRosterElement element in itemRoster)
            {
                xp += GetXpBonusForDiscardingItem(element.EquipmentElement.Item, element.Amount);
            }
            return xp;
        }

        // Equipment can be donated; food, animals and trade goods cannot.
        public override bool PlayerCanDonateItem(ItemObject item)
        {
            return item != null && !item.IsFood && !item.IsAnimal && item.Type != ItemObject.ItemTypeEnum.Goods;
        }
    }

    public class DefaultMobilePartyFoodConsumptionModel : MobilePartyFoodConsumptionModel
    {
        private static readonly TextObject MenText = new TextObject("Party members and prisoners");

        public override int NumberOfMenOnMapToEatOneFood => 20;

        public override ExplainedNumber CalculateDailyBaseFoodConsumptionf(MobileParty party, bool includeDescription = false)
        {
            int men = party.MemberRoster.TotalManCount + party.PrisonRoster.TotalManCount;
            ExplainedNumber result = new ExplainedNumber(0f, includeDescription, null);
            result.Add(-(float)men / NumberOfMenOnMapToEatOneFood, MenText, null);
            return result;
        }

        public override ExplainedNumber CalculateDailyFoodConsumptionf(MobileParty party, ExplainedNumber baseConsumption)
        {
            return baseConsumption;
        }

        public override bool DoesPartyConsumeFood(MobileParty mobileParty)
        {
            return mobileParty.IsActive && mobileParty.MemberRoster.TotalManCount > 0;
        }
    }

    public class DefaultPartyHealingModel : PartyHealingModel
    {
        private static readonly TextObject BaseText = new TextObject("Base");
        private static readonly TextObject MedicineText = new TextObject("Medicine");

        public override int GetBattleEndHealingAmount(MobileParty party, Hero hero)
        {
            return Medicine(party) / 10;
        }

        public override ExplainedNumber GetDailyHealingForRegulars(MobileParty party, bool includeDescriptions = false)
        {
            return Healing(5f, party, includeDescriptions);
        }

        public override ExplainedNumber GetDailyHealingHpForHeroes(MobileParty party, bool includeDescriptions = false)
        {
            return Healing(7f, party, includeDescriptions);
        }

        // The whole part of the rate heals for sure, the fraction by chance.
        public override int GetHeroesEffectedHealingAmount(Hero hero, float healingRate)
        {
            int amount = (int)healingRate;
            if (MBRandom.RandomFloat < healingRate - amount)
            {
                amount++;
            }
            return amount;
        }

        public override float GetSiegeBombardmentHitSurgeryChance(PartyBase party)
        {
            return GetSurgeryChance(party) * 0.5f;
        }

        public override int GetSkillXpFromHealingTroop(PartyBase party)
        {
            return 5;
        }

        public override float GetSurgeryChance(PartyBase party)
        {
            return party == null ? 0f : Medicine(party.MobileParty) * 0.0015f;
        }

        // Blunt blows that may not kill always leave the troop alive; otherwise surgery decides.
        public override float GetSurvivalChance(PartyBase party, CharacterObject agentCharacter, DamageTypes damageType, bool canDamageKillEvenIfBlunt, PartyBase enemyParty = null)
        {
            if (damageType == DamageTypes.Blunt && !canDamageKillEvenIfBlunt)
            {
                return 1f;
            }
            return Math.Min(1f, 0.25f + GetSurgeryChance(party));
        }

        private static int Medicine(MobileParty party)
        {
            Hero leader = party?.LeaderHero;
            return leader == null ? 0 : leader.GetSkillValue(DefaultSkills.Medicine);
        }

        private static ExplainedNumber Healing(float baseRate, MobileParty party, bool includeDescriptions)
        {
            ExplainedNumber result = new ExplainedNumber(baseRate, includeDescriptions, BaseText);
            result.Add(Medicine(party) / 20f, MedicineText, null);
            return result;
        }
    }

    public class DefaultSettlementLoyaltyModel : SettlementLoyaltyModel
    {
        private static readonly TextObject DriftText = new TextObject("Drift");
        private static readonly TextObject SecurityText = new TextObject("Security");
        private static readonly TextObject CultureText = new TextObject("Owner culture");
        private static readonly TextObject StarvationText = new TextObject("Starvation");
        private static readonly TextObject TaxText = new TextObject("Loyalty");

        public override int SettlementLoyaltyChangeDueToSecurityThreshold => 50;

        public override int MaximumLoyaltyInSettlement => 100;

        public override int LoyaltyDriftMedium => 50;

        public override float HighLoyaltyProsperityEffect => 0.5f;

        public override int LowLoyaltyProsperityEffect => -1;

        public override int MilitiaBoostPercentage => 20;

        public override float HighSecurityLoyaltyEffect => 1f;

        public override float LowSecurityLoyaltyEffect => -2f;

        public override float GovernorSameCultureLoyaltyEffect => 1f;

        public override float GovernorDifferentCultureLoyaltyEffect => -1f;

        public override float SettlementOwnerDifferentCultureLoyaltyEffect => -3f;

        public override int ThresholdForTaxBoost => 75;

        public override int RebellionStartLoyaltyThreshold => 15;

        public override int ThresholdForTaxCorruption => 30;

        public override int ThresholdForHigherTaxCorruption => 10;

        public override int ThresholdForProsperityBoost => 75;

        public override int ThresholdForProsperityPenalty => 25;

        public override int AdditionalStarvationPenaltyStartDay => 14;

        public override int AdditionalStarvationLoyaltyEffect => -1;

        public override int RebelliousStateStartLoyaltyThreshold => 25;

        public override int LoyaltyBoostAfterRebellionStartValue => 5;

        public override float ThresholdForNotableRelationBonus => 75f;

        public override int DailyNotableRelationBonus => 1;

        public override void CalculateGoldCutDueToLowLoyalty(Town town, ref ExplainedNumber explainedNumber)
        {
            if (town.Loyalty < ThresholdForTaxCorruption)
            {
                float cut = town.Loyalty < ThresholdForHigherTaxCorruption ? 0.5f : 0.25f;
                explainedNumber.Add(-explainedNumber.ResultNumber * cut, TaxText, null);
            }
        }

        public override void CalculateGoldGainDueToHighLoyalty(Town town, ref ExplainedNumber explainedNumber)
        {
            if (town.Loyalty > ThresholdForTaxBoost)
            {
                explainedNumber.Add(explainedNumber.ResultNumber * 0.1f, TaxText, null);
            }
        }

        public override ExplainedNumber CalculateLoyaltyChange(Town town, bool includeDescriptions = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, includeDescriptions, null);
            result.Add((LoyaltyDriftMedium - town.Loyalty) / 20f, DriftText, null);
            if (town.Security >= SettlementLoyaltyChangeDueToSecurityThreshold)
            {
                result.Add(HighSecurityLoyaltyEffect, SecurityText, null);
            }
            else if (town.Security < SettlementLoyaltyChangeDueToSecurityThreshold / 2f)
            {
                result.Add(LowSecurityLoyaltyEffect, SecurityText, null);
            }
            if (town.OwnerClan != null && town.OwnerClan.Culture != town.Settlement.Culture)
            {
                result.Add(SettlementOwnerDifferentCultureLoyaltyEffect, CultureText, null);
            }
            if (town.FoodStocks <= 0f)
            {
                result.Add(AdditionalStarvationLoyaltyEffect, StarvationText, null);
            }
            return result;
        }
    }

    public class DefaultSettlementSecurityModel : SettlementSecurityModel
    {
        private static readonly TextObject DriftText = new TextObject("Drift");
        private static readonly TextObject GarrisonText = new TextObject("Garrison");
        private static readonly TextObject TaxText = new TextObject("Security");

        public override int MaximumSecurityInSettlement => 100;

        public override int SecurityDriftMedium => 50;

        public override float MapEventSecurityEffectRadius => 50f;

        public override float HideoutClearedSecurityEffectRadius => 100f;

        public override int HideoutClearedSecurityGain => 6;

        public override int ThresholdForTaxCorruption => 30;

        public override int ThresholdForHigherTaxCorruption => 10;

        public override int ThresholdForTaxBoost => 75;

        public override int SettlementTaxBoostPercentage => 5;

        public override int SettlementTaxPenaltyPercentage => 10;

        public override int ThresholdForNotableRelationBonus => 75;

        public override int ThresholdForNotableRelationPenalty => 50;

        public override int DailyNotableRelationBonus => 1;

        public override int DailyNotableRelationPenalty => -1;

        public override int DailyNotablePowerBonus => 1;

        public override int DailyNotablePowerPenalty => -1;

        public override void CalculateGoldCutDueToLowSecurity(Town town, ref ExplainedNumber explainedNumber)
        {
            if (town.Security < ThresholdForTaxCorruption)
            {
                int percentage = town.Security < ThresholdForHigherTaxCorruption ? SettlementTaxPenaltyPercentage * 2 : SettlementTaxPenaltyPercentage;
                explainedNumber.Add(-explainedNumber.ResultNumber * percentage / 100f, TaxText, null);
            }
        }

        public override void CalculateGoldGainDueToHighSecurity(Town town, ref ExplainedNumber explainedNumber)
        {
            if (town.Security > ThresholdForTaxBoost)
            {
                explainedNumber.Add(explainedNumber.ResultNumber * SettlementTaxBoostPercentage / 100f, TaxText, null);
            }
        }

        public override ExplainedNumber CalculateSecurityChange(Town town, bool includeDescriptions = false)
        {
            ExplainedNumber result = new ExplainedNumber(0f, includeDescriptions, null);
            result.Add((SecurityDriftMedium - town.Security) / 20f, DriftText, null);
            if (town.GarrisonParty != null)
            {
                result.Add(town.GarrisonParty.MemberRoster.TotalHealthyCount / 100f, GarrisonText, null);
            }
            return result;
        }

        public override float GetLootedNearbyPartySecurityEffect(Town town, float sumOfAttackedPartyStrengths)
        {
            return -sumOfAttackedPartyStrengths / 100f;
        }

        public override float GetNearbyBanditPartyDefeatedSecurityEffect(Town town, float sumOfAttackedPartyStrengths)
        {
            return sumOfAttackedPartyStrengths / 100f;
        }
    }

    public class DefaultPartyTroopUpgradeModel : PartyTroopUpgradeModel
    {
        // Upgradeable when the troop has somewhere to go and its stack holds the experience for it.
        public override bool IsTroopUpgradeable(PartyBase party, CharacterObject character)
        {
            if (character.IsHero || character.UpgradeTargets == null || character.UpgradeTargets.Length == 0)
            {
                return false;
            }
            int index = party.MemberRoster.FindIndexOfTroop(character);
            return index >= 0 && party.MemberRoster.GetElementXp(index) >= character.GetUpgradeXpCost(party, 0);
        }
    }

    public class DefaultAgeModel : AgeModel
    {
        public override void GetAgeLimitForLocation(CharacterObject character, out int minimumAge, out int maximumAge, string additionalTags = "")
        {
            minimumAge = 18;
            maximumAge = additionalTags == "TavernVisitor" ? 45 : 60;
        }
    }

    public class DefaultBanditDensityModel : BanditDensityModel
    {
        public override int NumberOfMaximumBanditPartiesAroundEachHideout => 8;
    }

    public class DefaultBattleRewardModel : BattleRewardModel
    {
        public override float GetExpectedLootedItemValue(CharacterObject character)
        {
            List<EquipmentElement> items = EquipmentItems.Of(character);
            return items.Count == 0 ? 0f : (float)items.Average(e => e.Item.Value);
        }

        // The piece of the troop's gear whose value is closest to the target.
        public override EquipmentElement GetLootedItemFromTroop(CharacterObject character, float targetValue)
        {
            return EquipmentItems.Of(character).OrderBy(e => Math.Abs(e.Item.Value - targetValue)).FirstOrDefault();
        }
    }

    public class DefaultCombatXpModel : CombatXpModel
    {
        // Siege engines train engineering; a weapon trains the skill of its class (athletics
        // for none).
        public override SkillObject GetSkillForWeapon(WeaponComponentData weapon, bool isSiegeEngineHit)
        {
            if (isSiegeEngineHit)
            {
                return DefaultSkills.Engineering;
            }
            switch (weapon?.WeaponClass)
            {
                case WeaponClass.Dagger:
                case WeaponClass.OneHandedSword:
                case WeaponClass.OneHandedAxe:
                case WeaponClass.Mace:
                    return DefaultSkills.OneHanded;
                case WeaponClass.TwoHandedSword:
                case WeaponClass.TwoHandedAxe:
                case WeaponClass.TwoHandedMace:
                    return DefaultSkills.TwoHanded;
                case WeaponClass.OneHandedPolearm:
                case WeaponClass.TwoHandedPolearm:
                    return DefaultSkills.Polearm;
                case WeaponClass.Bow:
                    return DefaultSkills.Bow;
                case WeaponClass.Crossbow:
                    return DefaultSkills.Crossbow;
                case WeaponClass.Stone:
                case WeaponClass.ThrowingAxe:
                case WeaponClass.ThrowingKnife:
                case WeaponClass.Javelin:
                    return DefaultSkills.Throwing;
                default:
                    return DefaultSkills.Athletics;
            }
        }
    }

    public class DefaultExecutionRelationModel : ExecutionRelationModel
    {
        public override int GetRelationChangeForExecutingHero(Hero victim, Hero hero, out bool showQuickNotification)
        {
            bool sameClan = victim.Clan != null && victim.Clan == hero.Clan;
            showQuickNotification = sameClan;
            return sameClan ? -60 : -30;
        }
    }

    public class DefaultMapDistanceModel : MapDistanceModel
    {
        /// <summary>
        /// Distances here are the straight line between the two map positions. The game's model
        /// uses path distances it caches between settlements, so results differ wherever the route
        /// bends around terrain.
        /// </summary>
        public override float GetDistance(Settlement fromSettlement, Settlement toSettlement)
        {
            return fromSettlement.Position2D.Distance(toSettlement.Position2D);
        }

        public override float GetDistance(MobileParty fromParty, Settlement toSettlement)
        {
            return fromParty.Position2D.Distance(toSettlement.Position2D);
        }

        public override bool GetDistance(Settlement fromSettlement, Settlement toSettlement, float maximumDistance, out float distance)
        {
            distance = GetDistance(fromSettlement, toSettlement);
            return distance <= maximumDistance;
        }
    }

    public class DefaultMilitaryPowerModel : MilitaryPowerModel
    {
        public override float GetDefaultTroopPower(CharacterObject troop)
        {
            return (troop.Tier + 1) * (troop.IsHero ? 2f : 1f);
        }
    }

    public class DefaultPartyTrainingModel : PartyTrainingModel
    {
        public override int GetXpReward(CharacterObject character)
        {
            return 10 + character.Level;
        }
    }

    public class DefaultPartyWageModel : PartyWageModel
    {
        public override int GetTroopRecruitmentCost(CharacterObject troop, Hero buyerHero, bool withoutItemCost = false)
        {
            int cost = 10 * (troop.Tier + 1) * (troop.Tier + 1);
            if (!withoutItemCost)
            {
                cost += EquipmentItems.Of(troop).Sum(e => e.Item.Value) / 10;
            }
            return cost;
        }
    }

    public class DefaultPrisonBreakModel : PrisonBreakModel
    {
        public override int GetRelationRewardOnPrisonBreak(Hero hero)
        {
            return 10;
        }
    }

    public class DefaultRansomValueCalculationModel : RansomValueCalculationModel
    {
        public override int PrisonerRansomValue(CharacterObject prisoner, Hero sellerHero = null)
        {
            return prisoner.IsHero ? 1000 + prisoner.Level * 100 : 10 * (prisoner.Tier + 1) * (prisoner.Tier + 1);
        }
    }

    public class DefaultWorkshopModel : WorkshopModel
    {
        public override int GetMaxWorkshopCountForClanTier(int tier)
        {
            return tier + 1;
        }

        // A notable of the settlement the player is in, the one owning the fewest workshops.
        public override Hero GetNotableOwnerForWorkshop(Workshop workshop)
        {
            Settlement settlement = Settlement.CurrentSettlement;
            return settlement?.Notables.OrderBy(h => h.OwnedWorkshops.Count).FirstOrDefault();
        }
    }

    internal static class EquipmentItems
    {
        // The non-empty pieces of a character's first battle equipment.
        public static List<EquipmentElement> Of(CharacterObject character)
        {
            List<EquipmentElement> items = new List<EquipmentElement>();
            Equipment equipment = character.FirstBattleEquipment;
            if (equipment == null)
            {
                return items;
            }
            for (EquipmentIndex index = EquipmentIndex.WeaponItemBeginSlot; index <= EquipmentIndex.Gloves; index++)
            {
                EquipmentElement element = equipment.GetEquipmentFromSlot(index);
                if (!element.IsEmpty && element.Item != null)
                {
                    items.Add(element);
                }
            }
            return items;
        }
    }
}
