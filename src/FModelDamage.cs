/*
 * Replaces unarmed damage and knockdown decisions while the shared static flag
 * _HandToHandBonusActive is on, and defers to the sandbox damage model and the engine's knockdown
 * helper otherwise. CalculateDamage multiplies the base damage of empty-handed human hits by 3.5
 * and adds an Athletics bonus chosen by body part. It then grants the player Athletics XP, or
 * scales damage taken by the player by difficulty. DecideAgentKnockedDownByBlow turns every
 * unarmed headshot into a knockdown under the same flag.
 */
using SandBox.GameComponents;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FModelDamage : SandboxAgentApplyDamageModel
    {
        /// <summary>
        /// Public and static, so any code can toggle it, and both overrides read it on every hit.
        /// </summary>
        public static bool _HandToHandBonusActive = false;

        public override float CalculateDamage(in AttackInformation attackInformation, in AttackCollisionData collisionData, in MissionWeapon weapon, float baseDamage)
        {
            if (_HandToHandBonusActive && weapon.IsEmpty)
            {
                float bonusDamage = 0f;
                // A non-human attacker skips the whole bonus block and gets baseDamage back
                // unchanged, without going through the base model.
                if (attackInformation.IsAttackerAgentHuman)
                {
                    if (collisionData.VictimHitBodyPart == BoneBodyPartType.Head)
                    {
                        // GetSkillValue returns an int, so the division truncates: Athletics 125
                        // gives 12 here, 8 for the abdomen and 3 for any other part.
                        bonusDamage += attackInformation.AttackerAgentCharacter.GetSkillValue(DefaultSkills.Athletics)/10;
                        (sbyte, sbyte) valueTuple = attackInformation.VictimAgent.GetRandomPairOfRealBloodBurstBoneIndices();
                        // An index of -1 in either slot means there is no usable bone pair, so no
                        // blood bursts are made.
                        if (valueTuple.Item1 != -1 && valueTuple.Item2 != -1)
                        {
                            attackInformation.VictimAgent.CreateBloodBurstAtLimb(valueTuple.Item1, 0.1f + MBRandom.RandomFloat * 0.1f);
                            attackInformation.VictimAgent.CreateBloodBurstAtLimb(valueTuple.Item2, 0.2f + MBRandom.RandomFloat * 0.2f);
                        }
                    }
                    else if (collisionData.VictimHitBodyPart == BoneBodyPartType.Abdomen)
                    {
                        bonusDamage += attackInformation.AttackerAgentCharacter.GetSkillValue(DefaultSkills.Athletics) / 15;
                    }
                    else
                    {
                        bonusDamage += attackInformation.AttackerAgentCharacter.GetSkillValue(DefaultSkills.Athletics) / 40;
                    }
                    // The multiplier is applied before the bonus, so a base of 10 with the head
                    // bonus of 12 gives 10 * 3.5 + 12 = 47.
                    baseDamage *= 3.5f;
                    baseDamage += bonusDamage;
                    if (attackInformation.IsAttackerPlayer)
                    {
                        // XP is a third of the final damage, so the 47 example grants about 15.7
                        // Athletics XP.
                        Hero.MainHero.AddSkillXp(DefaultSkills.Athletics, baseDamage/3f);
                    }
                    else if (attackInformation.IsVictimPlayer)
                    {
                        // On the easier settings this lowers fist damage taken by the player,
                        // dividing it by 1.5 up to 1.75.
                        baseDamage *= GetDamageToPlayerMultiplier();
                    }
                }
                return baseDamage;
            }
            return base.CalculateDamage(in attackInformation, in collisionData, in weapon, baseDamage);
        }

        public override bool DecideAgentKnockedDownByBlow(Agent attackerAgent, Agent victimAgent, in AttackCollisionData collisionData, WeaponComponentData attackerWeapon, in Blow blow)
        {
            // A null attacker weapon marks an unarmed blow here, the counterpart of weapon.IsEmpty
            // in CalculateDamage.
            if (_HandToHandBonusActive && attackerWeapon == null)
            {
                if (blow.IsHeadShot())
                {
                    return true;
                }
                return MissionCombatMechanicsHelper.DecideAgentKnockedDownByBlow(attackerAgent, victimAgent, in collisionData, attackerWeapon, in blow);
            }
            return MissionCombatMechanicsHelper.DecideAgentKnockedDownByBlow(attackerAgent, victimAgent, in collisionData, attackerWeapon, in blow);
        }

        /// <summary>
        /// Realistic and every other setting leave damage at 1. With Easy, the 47 example becomes
        /// about 31.3.
        /// </summary>
        private float GetDamageToPlayerMultiplier()
        {
            switch (CampaignOptions.PlayerReceivedDamage)
            {
                case CampaignOptions.Difficulty.VeryEasy:
                    return 1f / 1.75f;

                case CampaignOptions.Difficulty.Easy:
                    return 1f / 1.5f;

                case CampaignOptions.Difficulty.Realistic:
                    return 1;

                default:
                    return 1;
            }
        }
    }
}
