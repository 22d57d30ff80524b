// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem.CharacterDevelopment
{
    public class DefaultTraits
    {
    }

    public class PerkObject
    {
    }

    public class SkillEffect
    {
    }

    public static class SkillLevelingManager
    {
    }

    public static class TraitLevelingHelper
    {
    }

    public class TraitObject
    {
    }
}
