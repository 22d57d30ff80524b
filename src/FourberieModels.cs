/*
 * Wraps two of the game's calculation models and adds helpers that adjust their results for this
 * mod. FModelClanFinance and FModelMobileFood each keep the model they replace, fall back to the
 * game's default when given null, and forward every call to it; a few members then change the
 * returned ExplainedNumber. The changes come from static helpers that take that number by ref and
 * add terms based on static state in FourberieBehavior: supported bandit counts per culture, the
 * list of bandit follower parties, and a string-keyed dictionary holding truce entries. The
 * loyalty and security helpers apply penalties to towns near spotted hideouts of strongly
 * supported bandit cultures; the security helper also grants a truce bonus.
 */
using Helpers;
using SandBox.View.Map;
using System;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Inventory;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Workshops;
using TaleWorlds.CampaignSystem.Siege;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Fourberie
{
    public class FModelClanFinance : ClanFinanceModel
    {
        /// <summary>
        /// The model being wrapped; the constructor swaps null for DefaultClanFinanceModel so every
        /// delegating member can call it without a null check.
        /// </summary>
        private ClanFinanceModel _previousModel;
        public FModelClanFinance(ClanFinanceModel previousModel)
        {
            _previousModel = previousModel;

            if (_previousModel == null) { _previousModel = new DefaultClanFinanceModel(); }
        }

        public override int PartyGoldLowerThreshold => _previousModel.PartyGoldLowerThreshold;

        public override ExplainedNumber CalculateClanExpenses(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            var result = _previousModel.CalculateClanExpenses(clan, includeDescriptions, applyWithdrawals, includeDetails);

            // Only the player clan gets extra terms; every other clan gets the previous model's
            // result unchanged.
            if(clan == Clan.PlayerClan)
            {
                FModelHelperFinance.CalculateClanExpenseFourberie(ref result, applyWithdrawals);
            }

            return result;
        }

        public override ExplainedNumber CalculateClanGoldChange(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            var result = _previousModel.CalculateClanGoldChange(clan, includeDescriptions, applyWithdrawals, includeDetails);

            // Both helpers run here so the gold change carries the same extra terms that
            // CalculateClanIncome and CalculateClanExpenses add on their own.
            if (clan == Clan.PlayerClan)
            {
                FModelHelperFinance.CalculateClanIncomeFourberie(ref result, applyWithdrawals);
                FModelHelperFinance.CalculateClanExpenseFourberie(ref result, applyWithdrawals);
            }

            return result;
        }

        public override ExplainedNumber CalculateClanIncome(Clan clan, bool includeDescriptions = false, bool applyWithdrawals = false, bool includeDetails = false)
        {
            var result = _previousModel.CalculateClanIncome(clan, includeDescriptions, applyWithdrawals, includeDetails);

            if (clan == Clan.PlayerClan)
            {
                FModelHelperFinance.CalculateClanIncomeFourberie(ref result, applyWithdrawals);
            }

            return result;
        }

        /// <summary>
        /// The members from here on forward straight to the wrapped model with no changes.
        /// </summary>
        public override int CalculateNotableDailyGoldChange(Hero hero, bool applyWithdrawals) => _previousModel.CalculateNotableDailyGoldChange(hero, applyWithdrawals);

        public override int CalculateOwnerIncomeFromCaravan(MobileParty caravan) => _previousModel.CalculateOwnerIncomeFromCaravan(caravan);

        public override int CalculateOwnerIncomeFromWorkshop(Workshop workshop) => _previousModel.CalculateOwnerIncomeFromWorkshop(workshop);
        
        public override int CalculateTownIncomeFromProjects(Town town) => _previousModel.CalculateTownIncomeFromProjects(town);

        public override ExplainedNumber CalculateTownIncomeFromTariffs(Clan clan, Town town, bool applyWithdrawals = false) => _previousModel.CalculateTownIncomeFromTariffs(clan, town, applyWithdrawals);

        public override int CalculateVillageIncome(Clan clan, Village village, bool applyWithdrawals = false) => _previousModel.CalculateVillageIncome(clan, village, applyWithdrawals);

        public override float RevenueSmoothenFraction() => _previousModel.RevenueSmoothenFraction();
    }

    public class FModelHelperLoyalty
    {
        private static readonly TextObject _banditStrengthStr = new TextObject("{=Fov123x46}(F) Bandits Strength");

        public static void CalculateLoyaltyChangeFourberie(ref ExplainedNumber loyaltyChange, Town town, Boolean includeDescriptions)
        {
            // Skips the hideout scan when no culture has a support count of at least 1000, which
            // is also the per-hideout threshold below.
            if (FourberieBehavior._supportedBandits.Any(x => x.Value >= 1000))
            {
                // Maximum distance handed to GetDistance; a pair for which the call returns false
                // is skipped, and any measured distance above 75 is ignored as well.
                var num = 100f;
                foreach (Hideout hideout in Hideout.All.Where((Hideout x) => x.IsSpotted))
                {
                    if (hideout != null)
                    {
                        Settlement settlement = hideout.Settlement;

                        if (settlement.Culture != null && FourberieBehavior._supportedBandits.TryGetValue(settlement.Culture.StringId, out int count) && count >= 1000)
                        {
                            if (Campaign.Current.Models.MapDistanceModel.GetDistance(town.Settlement, settlement, num, out float distTowns))
                            {
                                if (distTowns <= 75f)
                                {
                                    // Towns of rebel clans, of the player clan, or in a faction
                                    // led by the main hero take no penalty.
                                    if (town.OwnerClan != null && !town.OwnerClan.IsRebelClan && town.MapFaction != null && town.OwnerClan != Clan.PlayerClan && town.MapFaction.Leader != Hero.MainHero)
                                    {
                                        // The penalty scales with support, for example a count of
                                        // 1500 gives -0.5 and 3000 gives -1; the break means only
                                        // the first qualifying hideout in Hideout.All order
                                        // counts, so penalties never stack.
                                        loyaltyChange.Add(-(float)count / 3000f, includeDescriptions ? _banditStrengthStr : TextObject.Empty, null);
                                        break;
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

    }

    public class FModelHelperMobileFood
    {
        private static readonly TextObject _hordeUpkeepCostStr = new TextObject("{=Fov123x38}(F) The Horde");

        public static void CalculateMobileFoodChangeFourberie(ref ExplainedNumber baseComsuption, MobileParty party)
        {
            // Only the main party pays for the horde; every other party's base consumption is
            // returned as the previous model computed it.
            if (party.IsMainParty)
            {
                if (FourberieBehavior._banditsFollowers != null && FourberieBehavior._banditsFollowers.Any())
                {
                    float tempUpkeepCost = 0f;
                    foreach (MobileParty banditHorde in FourberieBehavior._banditsFollowers)
                    {
                        if (banditHorde != null)
                        {
                            // Sums the FoodChange of each follower party, skipping null entries,
                            // so the main party's figure carries the whole horde's food change.
                            tempUpkeepCost += banditHorde.FoodChange;
                        }
                    }

                    // The description is attached whether or not the caller asked for
                    // descriptions.
                    baseComsuption.Add(tempUpkeepCost, _hordeUpkeepCostStr);
                }
            }
        }
    }

    public class FModelHelperSecurity
    {
        private static readonly TextObject _banditStrengthStr = new TextObject("{=Fov123x46}(F) Bandits Strength");
        private static readonly TextObject _banditsTruceStr = new TextObject("{=Fov128x002}(F) Bandits Truce");

        public static void CalculateSecurityChangeFourberie(ref ExplainedNumber securityChange, Town town, Boolean includeDescriptions)
        {
            // Same bandit penalty as the loyalty helper: at least 1000 support, a spotted hideout
            // of that culture within 75 distance, and a town not owned by rebels or the player and
            // not in the main hero's faction.
            if (FourberieBehavior._supportedBandits.Any(x => x.Value >= 1000))
            {
                var num = 100f;
                foreach (Hideout hideout in Hideout.All.Where((Hideout x) => x.IsSpotted))
                {
                    if (hideout != null)
                    {
                        Settlement settlement = hideout.Settlement;

                        if( settlement.Culture != null && FourberieBehavior._supportedBandits.TryGetValue(settlement.Culture.StringId, out int count) && count >= 1000)
                        {
                            if (Campaign.Current.Models.MapDistanceModel.GetDistance(town.Settlement, settlement, num, out float distTowns))
                            {
                                if(distTowns <= 75f) 
                                {
                                    if (town.OwnerClan != null && !town.OwnerClan.IsRebelClan && town.MapFaction != null && town.OwnerClan != Clan.PlayerClan)
                                    {
                                        if (town.MapFaction.Leader != Hero.MainHero)
                                        {
                                            // For example a count of 2400 gives -0.8 security; the
                                            // break limits it to the first matching hideout.
                                            securityChange.Add(-(float)count / 3000f, includeDescriptions ? _banditStrengthStr : TextObject.Empty, null);
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            // The truce bonus only applies while the main hero leads a kingdom and at least one
            // key containing "FoTruce" exists.
            if (TaleWorlds.CampaignSystem.Hero.MainHero.IsKingdomLeader && FourberieBehavior._stringIntDico.Any(x => x.Key.Contains("FoTruce")))
            {
                var tempdist = 40f;
                // Compares squared distances to avoid a square root; a 40 radius becomes 1600.
                var distsqr = tempdist * tempdist;
                var tempcount = 0;
                if (town.MapFaction != null && town.MapFaction.Leader != null)
                {
                    // Only towns in the main hero's own faction can get the truce bonus.
                    if (town.MapFaction.Leader == Hero.MainHero)
                    {
                        foreach (Hideout hideout in Hideout.All)
                        {
                            // Uses infested hideouts here, not spotted ones as in the penalty scan
                            // above.
                            if (hideout.IsInfested && hideout.Settlement.Culture != null)
                            {
                                if (town.Settlement.Position2D.DistanceSquared(hideout.Settlement.Position2D) < distsqr)
                                {
                                    // Truce keys are "FoTruce" followed by the hideout culture's
                                    // StringId, so one truce covers every hideout of that culture.
                                    string text = string.Concat("FoTruce", hideout.Settlement.Culture.StringId);

                                    if (FourberieBehavior._stringIntDico.ContainsKey(text))
                                    {
                                        tempcount++;
                                        // Stops at the first nearby truce hideout, so tempcount is
                                        // only 0 or 1 and the bonus is a flat +2 however many
                                        // truces apply.
                                        break;
                                    }
                                }
                            }
                        }

                        if (tempcount > 0)
                        {
                            securityChange.Add(2f, _banditsTruceStr, null);
                        }
                    }
                }
            }
        }
    }

    public class FModelMobileFood : MobilePartyFoodConsumptionModel
    {
        /// <summary>
        /// The model being wrapped; null is replaced with DefaultMobilePartyFoodConsumptionModel in
        /// the constructor.
        /// </summary>
        private MobilePartyFoodConsumptionModel _previousModel;

        public FModelMobileFood(MobilePartyFoodConsumptionModel previousModel)
        {
            _previousModel = previousModel;

            if (_previousModel == null) { _previousModel = new DefaultMobilePartyFoodConsumptionModel(); }
        }

        public override int NumberOfMenOnMapToEatOneFood => _previousModel.NumberOfMenOnMapToEatOneFood;

        public override ExplainedNumber CalculateDailyBaseFoodConsumptionf(MobileParty party, bool includeDescription = false)
        {
            // The previous model's base consumption comes first, then the horde's food change is
            // added for the main party.
            var result = _previousModel.CalculateDailyBaseFoodConsumptionf(party, includeDescription);

            FModelHelperMobileFood.CalculateMobileFoodChangeFourberie(ref result, party);

            return result;
        }

        public override ExplainedNumber CalculateDailyFoodConsumptionf(MobileParty party, ExplainedNumber baseConsumption)
        {
            // Only parties with roster entries go through the previous model's daily calculation;
            // a null party, a null roster or an empty roster gets the base consumption back
            // unchanged.
            if (party != null && party.MemberRoster != null && party.MemberRoster.Count > 0)
            {
                return _previousModel.CalculateDailyFoodConsumptionf(party, baseConsumption);
            }

            return baseConsumption;
        }

        public override bool DoesPartyConsumeFood(MobileParty mobileParty) => _previousModel.DoesPartyConsumeFood(mobileParty);
    }
}
