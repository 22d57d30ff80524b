// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.CampaignSystem
{
    public abstract class CampaignBehaviorBase
    {
    }

    public class CampaignGameStarter
    {
    }

    public struct CampaignTime
    {
    }

    public class CharacterObject
    {
    }

    public class Clan
    {
    }

    public class CultureObject
    {
    }

    public struct ExplainedNumber
    {
    }

    public class Hero
    {
    }

    public interface IFaction
    {
    }

    public class Kingdom
    {
    }

    public class Army
    {
    }

    public class Campaign
    {
    }

    public class CampaignEventDispatcher
    {
    }

    public class CampaignEvents
    {
    }

    public enum CampaignGameMode
    {
    }

    public static class CampaignMission
    {
    }

    public static class CampaignOptions
    {
    }

    public class CharacterRelationManager
    {
    }

    public class DefaultSkillEffects
    {
    }

    public static class EncounterManager
    {
    }

    public class FactionManager
    {
    }

    public class LocatableSearchData<T>
    {
    }

    public enum Occupation
    {
    }

    public abstract class PartyComponent
    {
    }

    public static class PlayerCaptivity
    {
    }
}
