// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.CharacterDevelopment;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;

namespace Helpers
{
    public static class CharacterHelper
    {
        // The first weapon of the character's battle equipment.
        public static ItemObject GetDefaultWeapon(CharacterObject character)
        {
            Equipment equipment = character.FirstBattleEquipment;
            for (EquipmentIndex index = EquipmentIndex.WeaponItemBeginSlot; index < EquipmentIndex.NumAllWeaponSlots; index++)
            {
                ItemObject item = equipment.GetEquipmentFromSlot(index).Item;
                if (item != null)
                {
                    return item;
                }
            }
            return null;
        }
    }

    public static class HeroHelper
    {
        // The hero's occupation in words, e.g. "Gang leader".
        public static TextObject GetCharacterTypeName(Hero hero)
        {
            string words = Regex.Replace(hero.Occupation.ToString(), "(?<=[a-z])([A-Z])", " $1");
            return new TextObject(words.Substring(0, 1) + words.Substring(1).ToLowerInvariant());
        }

        // A clan of the faction of the notable's settlement (of any faction if none), picked at random.
        public static Clan GetRandomClanForNotable(Hero hero)
        {
            IFaction faction = hero.CurrentSettlement?.MapFaction;
            List<Clan> clans = Clan.NonBanditFactions.Where(c => c != Clan.PlayerClan && (faction == null || c.MapFaction == faction)).ToList();
            return clans.Count == 0 ? null : clans[MBRandom.RandomInt(clans.Count)];
        }
    }

    public static class MenuHelper
    {
        // An option the player can take is shown; one he cannot is shown disabled with the reason, or hidden.
        public static bool SetOptionProperties(MenuCallbackArgs args, bool canPlayerDo, bool shouldBeDisabled, TextObject disabledText)
        {
            if (canPlayerDo)
            {
                return true;
            }
            if (!shouldBeDisabled)
            {
                return false;
            }
            args.IsEnabled = false;
            args.Tooltip = disabledText;
            return true;
        }
    }

    public static class MobilePartyHelper
    {
        // A random point between the two distances from the center.
        public static Vec2 FindReachablePointAroundPosition(Vec2 centerPosition, float maxDistance, float minDistance = 0f)
        {
            // This stub returns any point in the ring without checking that a party can reach it,
            // unlike the game's helper, which looks for a reachable point on the map's navigation
            // mesh.
            double angle = MBRandom.RandomFloat * 2.0 * Math.PI;
            float distance = MBRandom.RandomFloatRanged(Math.Min(minDistance, maxDistance), maxDistance);
            return new Vec2(centerPosition.x + (float)Math.Cos(angle) * distance, centerPosition.y + (float)Math.Sin(angle) * distance);
        }

        // Parties carry no weight here: the party is slowed to the target speed.
        public static void TryMatchPartySpeedWithItemWeight(MobileParty party, float targetPartySpeed, ItemObject itemToUse = null)
        {
            if (party.Speed > targetPartySpeed)
            {
                party.Speed = targetPartySpeed;
            }
        }

        // A troop stack can gain xp until it can pay for upgrading all its men.
        public static bool CanTroopGainXp(PartyBase owner, CharacterObject character, out int gainableMaxXp)
        {
            gainableMaxXp = 0;
            int index = owner.MemberRoster.FindIndexOfTroop(character);
            if (index < 0 || character.UpgradeTargets == null || character.UpgradeTargets.Length == 0)
            {
                return false;
            }
            int maxCost = 0;
            for (int i = 0; i < character.UpgradeTargets.Length; i++)
            {
                maxCost = Math.Max(maxCost, character.GetUpgradeXpCost(owner, i));
            }
            gainableMaxXp = maxCost * owner.MemberRoster.GetElementNumber(index) - owner.MemberRoster.GetElementXp(index);
            return gainableMaxXp > 0;
        }
    }

    public static class SettlementHelper
    {
        public static Settlement FindNearestSettlement(Func<Settlement, bool> condition, IMapPoint toMapPoint = null)
        {
            Vec2 position = toMapPoint != null ? toMapPoint.Position2D : (MobileParty.MainParty != null ? MobileParty.MainParty.Position2D : Vec2.Zero);
            return Settlement.All.Where(s => condition == null || condition(s)).OrderBy(s => s.Position2D.DistanceSquared(position)).FirstOrDefault();
        }

        public static Settlement FindNearestTown(Func<Settlement, bool> condition = null, IMapPoint toMapPoint = null)
        {
            return FindNearestSettlement(s => s.IsTown && (condition == null || condition(s)), toMapPoint);
        }

        public static Settlement FindNearestVillage(Func<Settlement, bool> condition = null, IMapPoint toMapPoint = null)
        {
            return FindNearestSettlement(s => s.IsVillage && (condition == null || condition(s)), toMapPoint);
        }

        public static Settlement FindNearestHideout(Func<Settlement, bool> condition = null, IMapPoint toMapPoint = null)
        {
            return FindNearestSettlement(s => s.IsHideout && (condition == null || condition(s)), toMapPoint);
        }

        public static Settlement FindRandomSettlement(Func<Settlement, bool> condition = null)
        {
            List<Settlement> settlements = Settlement.All.Where(s => condition == null || condition(s)).ToList();
            return settlements.Count == 0 ? null : settlements[MBRandom.RandomInt(settlements.Count)];
        }
    }

    public static class SkillHelper
    {
        public static CharacterObject GetEffectivePartyLeaderForSkill(PartyBase party)
        {
            return party?.LeaderHero?.CharacterObject;
        }

        // Adds the effect's bonus for the character's level in the skill.
        public static void AddSkillBonusForCharacter(SkillObject skill, SkillEffect skillEffect, CharacterObject character, ref ExplainedNumber stat, int baseSkillOverride = -1, bool isBonusPositive = true, int extraBaseSkill = 0)
        {
            int skillLevel = (baseSkillOverride >= 0 ? baseSkillOverride : character.GetSkillValue(skill)) + extraBaseSkill;
            float value = skillEffect.GetPrimaryValue(skillLevel);
            stat.Add(isBonusPositive ? value : -value, skill.Name);
        }
    }

    public static class StringHelpers
    {
        // Gives the text (or the global texts) a variable for the character with its NAME, LINK and GENDER.
        public static TextObject SetCharacterProperties(string tag, CharacterObject character, TextObject textObject = null, bool includeDetails = false)
        {
            // In this stub LINK is the plain name and includeDetails is ignored, unlike the game's
            // helper, which sets LINK to an encyclopedia hyperlink with the name and adds more of
            // the character's details when includeDetails is true.
            TextObject characterText = new TextObject(character.Name.ToString());
            characterText.SetTextVariable("NAME", character.Name);
            characterText.SetTextVariable("LINK", character.Name);
            characterText.SetTextVariable("GENDER", character.IsFemale ? 1 : 0);
            if (textObject != null)
            {
                textObject.SetTextVariable(tag, characterText);
            }
            else
            {
                MBTextManager.SetTextVariable(tag, characterText);
            }
            return characterText;
        }
    }
}
