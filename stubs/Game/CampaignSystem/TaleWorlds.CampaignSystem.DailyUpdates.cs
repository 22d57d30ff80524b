// Stand-in for the game host: only what this project calls.
using System;
using System.Linq;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem
{
    // What the host changes once a day from the registered models' results.
    internal static class DailyUpdates
    {
        public static void Apply()
        {
            GameModels models = Campaign.Current.Models;
            ApplyClanFinance(models.ClanFinanceModel);
            ApplyCrimeRatings(models.CrimeModel);
            ApplyTownChanges(models.SettlementLoyaltyModel, models.SettlementSecurityModel);
            if (MobileParty.MainParty != null)
            {
                ApplyFoodConsumption(MobileParty.MainParty);
            }
            foreach (MobileParty party in MobileParty.All.ToList())
            {
                ApplyHealing(party, models.PartyHealingModel);
            }
        }

        // Each clan's leader gets (or pays) the clan's daily gold change, truncated to whole gold.
        private static void ApplyClanFinance(ClanFinanceModel model)
        {
            foreach (Clan clan in Clan.All)
            {
                if (clan.IsEliminated || clan.Leader == null || !clan.Leader.IsAlive)
                {
                    continue;
                }
                int change = (int)model.CalculateClanGoldChange(clan, false, true, false).ResultNumber;
                clan.Leader.ChangeHeroGold(change);
            }
        }

        // The main hero's crime rating with each map faction (kingdoms and independent clans).
        private static void ApplyCrimeRatings(CrimeModel model)
        {
            foreach (IFaction faction in Kingdom.All.Cast<IFaction>().Concat(Clan.All.Where(c => c.Kingdom == null)))
            {
                if (faction.IsEliminated)
                {
                    continue;
                }
                float change = model.GetDailyCrimeRatingChange(faction).ResultNumber;
                float rating = Math.Min(model.GetMaxCrimeRating(), Math.Max(0f, faction.MainHeroCrimeRating + change));
                faction.MainHeroCrimeRating = rating;
            }
        }

        private static void ApplyTownChanges(SettlementLoyaltyModel loyaltyModel, SettlementSecurityModel securityModel)
        {
            foreach (Settlement settlement in Settlement.All.ToList())
            {
                Town town = settlement.Town;
                if (town == null)
                {
                    continue;
                }
                float loyalty = town.Loyalty + loyaltyModel.CalculateLoyaltyChange(town).ResultNumber;
                float security = town.Security + securityModel.CalculateSecurityChange(town).ResultNumber;
                town.Loyalty = Math.Min(loyaltyModel.MaximumLoyaltyInSettlement, Math.Max(0f, loyalty));
                town.Security = Math.Min(securityModel.MaximumSecurityInSettlement, Math.Max(0f, security));
            }
        }

        // The party eats its daily consumption (FoodChange, from the food consumption model) from the
        // most plentiful food first; the fraction of a unit left over is carried to the next day.
        // With no food left the party starves.
        private static void ApplyFoodConsumption(MobileParty party)
        {
            float eaten = -party.FoodChange + party.UneatenFood;
            int units = (int)eaten;
            party.UneatenFood = Math.Max(0f, eaten - units);
            ItemRoster roster = party.ItemRoster;
            for (int i = 0; i < units; i++)
            {
                ItemRosterElement food = roster.Where(e => e.EquipmentElement.Item != null && e.EquipmentElement.Item.IsFood).OrderByDescending(e => e.Amount).FirstOrDefault();
                if (food.Amount <= 0)
                {
                    party.UneatenFood = 0f;
                    return;
                }
                roster.AddToCounts(food.EquipmentElement.Item, -1);
            }
        }

        // Heroes of the party heal the model's daily hit points; that many wounded regulars recover.
        private static void ApplyHealing(MobileParty party, PartyHealingModel model)
        {
            TroopRoster roster = party.MemberRoster;
            if (roster.TotalManCount == 0)
            {
                return;
            }
            foreach (TroopRosterElement element in roster.GetTroopRoster().Where(e => e.Character.IsHero).ToList())
            {
                Hero hero = element.Character.HeroObject;
                if (hero != null && hero.IsAlive && !hero.IsHealthFull())
                {
                    hero.Heal(model.GetHeroesEffectedHealingAmount(hero, model.GetDailyHealingHpForHeroes(party).ResultNumber));
                }
            }
            int toHeal = (int)model.GetDailyHealingForRegulars(party).ResultNumber;
            for (int index = roster.Count - 1; index >= 0 && toHeal > 0; index--)
            {
                int wounded = roster.GetElementWoundedNumber(index);
                if (wounded > 0 && !roster.GetCharacterAtIndex(index).IsHero)
                {
                    int healed = Math.Min(wounded, toHeal);
                    roster.AddToCountsAtIndex(index, 0, -healed);
                    toHeal -= healed;
                }
            }
        }
    }
}
