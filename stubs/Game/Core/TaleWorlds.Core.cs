// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Core
{
    public class AgentData
    {
    }

    public enum AgentState
    {
    }

    public class BasicCharacterObject
    {
    }

    public enum BattleSideEnum
    {
    }

    public class CharacterCode
    {
    }

    public enum DamageTypes
    {
    }

    public class Equipment
    {
    }

    public class FaceGen
    {
    }

    public class Game
    {
    }

    public abstract class GameModel
    {
    }

    public interface IDataStore
    {
    }

    public interface IGameStarter
    {
    }

    public interface IMission
    {
    }

    public class ImageIdentifier
    {
    }

    public class ImageIdentifierVM
    {
    }

    public class InstrumentData
    {
    }

    public class ItemObject
    {
    }

    public struct ItemRosterElement
    {
    }

    public struct KillingBlow
    {
    }

    public enum MissionMode
    {
    }

    public class SettlementMusicData
    {
    }

    public class SiegeEngineType
    {
    }

    public class WeaponComponentData
    {
    }

    public class ActionSetCode
    {
    }

    public class Banner
    {
    }

    public enum BoneBodyPartType
    {
    }

    public class DefaultItems
    {
    }

    public class DefaultSkills
    {
    }

    public struct EquipmentElement
    {
    }

    public enum EquipmentIndex
    {
    }

    public class GameStateManager
    {
    }

    public static class GameTexts
    {
    }

    public static class MBInformationManager
    {
    }

    public static class MBRandom
    {
    }

    public class Monster
    {
    }

    public class SkillObject
    {
    }

    public enum TerrainType
    {
    }

    public struct UniqueTroopDescriptor
    {
    }

    public enum WeaponClass
    {
    }
}
