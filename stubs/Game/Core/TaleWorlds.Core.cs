// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;

namespace TaleWorlds.Core
{
    public enum AgentState
    {
        None,
        Active,
        Routed,
        Unconscious,
        Killed
    }

    public enum BattleSideEnum
    {
        None = -1,
        Defender = 0,
        Attacker = 1
    }

    public enum DamageTypes
    {
        Invalid = -1,
        Cut,
        Pierce,
        Blunt
    }

    public enum BoneBodyPartType
    {
        None = -1,
        Head,
        Abdomen
    }

    public enum MissionMode
    {
        StartUp,
        Conversation,
        Battle,
        Stealth
    }

    public enum TerrainType
    {
        Plain,
        Desert,
        Dune,
        Forest,
        Mountain,
        Canyon
    }

    public enum WeaponClass
    {
        Undefined,
        Dagger,
        OneHandedSword,
        OneHandedAxe,
        Mace,
        TwoHandedSword,
        TwoHandedAxe,
        TwoHandedMace,
        OneHandedPolearm,
        TwoHandedPolearm,
        Bow,
        Crossbow,
        Stone,
        ThrowingAxe,
        ThrowingKnife,
        Javelin
    }

    /// <summary>
    /// This stub holds no data, unlike the game's KillingBlow, which records details of the fatal
    /// blow such as its damage type.
    /// </summary>
    public struct KillingBlow
    {
    }

    public struct UniqueTroopDescriptor
    {
    }

    public class SiegeEngineType
    {
    }

    public class Banner
    {
        public Banner(string code)
        {
            Code = code;
        }

        public string Code { get; }
    }

    public class ImageIdentifier
    {
        public ImageIdentifier(CharacterCode characterCode)
        {
            Id = characterCode.Code;
        }

        public ImageIdentifier(Banner banner)
        {
            Id = banner.Code;
        }

        public string Id { get; }
    }

    public interface IMission
    {
    }
}
