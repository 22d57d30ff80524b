// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Core;
using TaleWorlds.Library;

namespace TaleWorlds.MountAndBlade
{
    public struct MissionWeapon
    {
        public MissionWeapon(ItemObject item, ItemModifier itemModifier, Banner banner, short amount = 1)
        {
            Item = item;
            ItemModifier = itemModifier;
            Banner = banner;
            Amount = amount;
        }

        public ItemObject Item { get; }

        public ItemModifier ItemModifier { get; }

        public Banner Banner { get; }

        public short Amount { get; }

        /// <summary>
        /// Always usage index 0, where the game follows the weapon's current usage.
        /// </summary>
        public WeaponComponentData CurrentUsageItem => Item?.GetWeaponWithUsageIndex(0);

        public bool IsEmpty => Item == null;
    }

    public struct Blow
    {
        public int OwnerId;

        public DamageTypes DamageType;

        public float BaseMagnitude;

        public int InflictedDamage;

        public BoneBodyPartType VictimBodyPart;

        public Vec3 GlobalPosition;

        public bool IsKnockedDown;

        public Blow(int ownerId)
        {
            OwnerId = ownerId;
            DamageType = DamageTypes.Invalid;
            BaseMagnitude = 0f;
            InflictedDamage = 0;
            VictimBodyPart = BoneBodyPartType.None;
            GlobalPosition = Vec3.Zero;
            IsKnockedDown = false;
        }

        public bool IsHeadShot()
        {
            return VictimBodyPart == BoneBodyPartType.Head;
        }

        // A critical blow takes at least half of the given hit points.
        public bool IsBlowCrit(int maxHitPointsOfVictim)
        {
            return InflictedDamage * 2 >= maxHitPointsOfVictim;
        }
    }

    public struct AttackCollisionData
    {
        public AttackCollisionData(BoneBodyPartType victimHitBodyPart)
        {
            VictimHitBodyPart = victimHitBodyPart;
        }

        public BoneBodyPartType VictimHitBodyPart { get; }
    }

    public struct AttackInformation
    {
        public AttackInformation(Agent attackerAgent, Agent victimAgent)
        {
            AttackerAgent = attackerAgent;
            VictimAgent = victimAgent;
        }

        public Agent AttackerAgent { get; }

        public Agent VictimAgent { get; }

        public BasicCharacterObject AttackerAgentCharacter => AttackerAgent?.Character;

        public bool IsAttackerAgentHuman => AttackerAgent != null && AttackerAgent.IsHuman;

        public bool IsAttackerPlayer => AttackerAgent != null && AttackerAgent.IsMainAgent;

        public bool IsVictimPlayer => VictimAgent != null && VictimAgent.IsMainAgent;
    }

    public static class MissionCombatMechanicsHelper
    {
        // A blunt blow that takes a quarter of the victim's health limit knocks it down.
        public static bool DecideAgentKnockedDownByBlow(Agent attackerAgent, Agent victimAgent, in AttackCollisionData collisionData, WeaponComponentData attackerWeapon, in Blow blow)
        {
            // The attacker, the collision data and the weapon are ignored; only damage type and
            // amount decide.
            return victimAgent != null && blow.DamageType == DamageTypes.Blunt && blow.InflictedDamage * 4 >= victimAgent.HealthLimit;
        }
    }
}
