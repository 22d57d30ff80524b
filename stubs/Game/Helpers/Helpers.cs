// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace Helpers
{
    public static class CharacterHelper
    {
    }

    public static class HeroHelper
    {
    }

    public static class MenuHelper
    {
    }

    public static class MobilePartyHelper
    {
    }

    public static class SettlementHelper
    {
    }

    public static class SkillHelper
    {
    }

    public static class StringHelpers
    {
    }
}
