// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public class TraitObject : MBObjectBase
    {
        public TraitObject(string stringId, int minValue, int maxValue) : base(stringId)
        {
            Name = new TextObject(stringId);
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public TextObject Name { get; set; }

        public int MinValue { get; }

        public int MaxValue { get; }

        public override string ToString()
        {
            return StringId;
        }
    }

    public static class DefaultTraits
    {
        public static TraitObject Honor { get; } = new TraitObject("Honor", -2, 2);

        public static TraitObject Mercy { get; } = new TraitObject("Mercy", -2, 2);

        public static TraitObject Generosity { get; } = new TraitObject("Generosity", -2, 2);

        public static TraitObject Valor { get; } = new TraitObject("Valor", -2, 2);

        public static TraitObject Calculating { get; } = new TraitObject("Calculating", -2, 2);
    }

    /// <summary>
    /// Empty here, whereas the game's perks carry a skill, a required level and their bonuses.
    /// </summary>
    public class PerkObject
    {
    }

    // A bonus that grows with a skill: PrimaryBonus per skill point, for the holder of PrimaryRole.
    public class SkillEffect
    {
        public enum PerkRole
        {
            None,
            PartyLeader,
            Surgeon,
            Engineer,
            Scout,
            Quartermaster,
            Personal
        }

        public SkillEffect(string stringId, SkillObject skill, PerkRole primaryRole, float primaryBonus)
        {
            StringId = stringId;
            Skill = skill;
            PrimaryRole = primaryRole;
            PrimaryBonus = primaryBonus;
        }

        public string StringId { get; }

        public SkillObject Skill { get; }

        public PerkRole PrimaryRole { get; }

        public float PrimaryBonus { get; }

        public float GetPrimaryValue(int skillLevel)
        {
            return skillLevel * PrimaryBonus;
        }
    }

    // The xp the host grants the player for things the module triggers.
    public static class SkillLevelingManager
    {
        public const float AlleyClearedRogueryXp = 1000f;
        public const float PrisonBreakRogueryXp = 500f;

        public static void OnAlleyCleared(Alley alley)
        {
            if (Hero.MainHero != null)
            {
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, AlleyClearedRogueryXp);
            }
        }

        public static void OnPrisonBreakEnd(Hero prisonerHero, bool isSucceeded)
        {
            if (isSucceeded && Hero.MainHero != null)
            {
                Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, PrisonBreakRogueryXp);
            }
        }
    }

    public static class TraitLevelingHelper
    {
        public const int LordExecutedMercyXp = -1000;

        public static void OnIssueSolvedThroughQuest(Hero hero, Tuple<TraitObject, int>[] effectedTraits)
        {
            foreach (Tuple<TraitObject, int> trait in effectedTraits)
            {
                hero.TraitDeveloper.AddTraitXp(trait.Item1, trait.Item2);
            }
        }

        public static void OnLordExecuted()
        {
            Hero.MainHero.TraitDeveloper.AddTraitXp(DefaultTraits.Mercy, LordExecutedMercyXp);
        }
    }
}
