/*
 * Wraps another party healing model and changes only survival chances, forwarding every other call
 * unchanged to the wrapped model. GetSurvivalChance returns 1 for the player, or for certain
 * non-player characters, when state held in FourberieBehavior's static collections matches.
 * Otherwise it asks the wrapped model. The result therefore depends on whatever flags, crime keys
 * and stored heroes FourberieBehavior holds at the moment of the call.
 */
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.ComponentInterfaces;
using TaleWorlds.CampaignSystem.GameComponents;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;

namespace Fourberie
{
    public class FModelDeath : PartyHealingModel
    {
        /// <summary>
        /// This is never null after construction, because a null argument falls back to a new
        /// DefaultPartyHealingModel, so every forwarded call has a target.
        /// </summary>
        private PartyHealingModel _previousModel;

        public FModelDeath(PartyHealingModel previousModel)
        {
            _previousModel = previousModel;
            if (_previousModel == null)
            {
                _previousModel = new DefaultPartyHealingModel();
            }
        }

        public override int GetBattleEndHealingAmount(MobileParty party, Hero hero)
        {
            return _previousModel.GetBattleEndHealingAmount(party, hero);
        }

        public override ExplainedNumber GetDailyHealingForRegulars(MobileParty party, bool includeDescriptions = false)
        {
            return _previousModel.GetDailyHealingForRegulars(party, includeDescriptions);
        }

        public override ExplainedNumber GetDailyHealingHpForHeroes(MobileParty party, bool includeDescriptions = false)
        {
            return _previousModel.GetDailyHealingHpForHeroes(party, includeDescriptions);
        }

        public override int GetHeroesEffectedHealingAmount(Hero hero, float healingRate)
        {
            return _previousModel.GetHeroesEffectedHealingAmount(hero, healingRate);
        }

        public override float GetSiegeBombardmentHitSurgeryChance(PartyBase party)
        {
            return _previousModel.GetSiegeBombardmentHitSurgeryChance(party);
        }

        public override int GetSkillXpFromHealingTroop(PartyBase party)
        {
            return _previousModel.GetSkillXpFromHealingTroop(party);
        }

        public override float GetSurgeryChance(PartyBase party)
        {
            return _previousModel.GetSurgeryChance(party);
        }

        /// <summary>
        /// A null character skips every check and goes straight to the wrapped model.
        /// </summary>
        public override float GetSurvivalChance(PartyBase party, CharacterObject agentCharacter, DamageTypes damageType, bool canDamageKillEvenIfBlunt, PartyBase enemyParty = null)
        {
            if (agentCharacter != null)
            {
                if (agentCharacter.IsPlayerCharacter)
                {
                    // Any one of these is enough to keep the player alive: the banditry-mission
                    // flag or one of the crime keys 900, 910, 400, 110 and 550.
                    if (FourberieBehavior._isBanditryMission || FourberieBehavior._crimeValue.ContainsKey(900) || FourberieBehavior._crimeValue.ContainsKey(910) || FourberieBehavior._crimeValue.ContainsKey(400) || FourberieBehavior._crimeValue.ContainsKey(110) || FourberieBehavior._crimeValue.ContainsKey(550))
                    {
                        return 1f;
                    }
                }
                else
                {
                    // Key 900 takes priority. When it is present, only tavernkeepers are spared,
                    // and the highPowerGl lookup is not consulted at all.
                    if (FourberieBehavior._crimeValue.ContainsKey(900))
                    {
                        if (agentCharacter.Occupation == Occupation.Tavernkeeper)
                        {
                            return 1f;
                        }
                    }
                    else if (FourberieBehavior._stringHeroDico.TryGetValue("highPowerGl", out var helper))
                    {
                        // This is reached only when key 900 is absent and a highPowerGl entry
                        // exists. A match with that hero's character spares the agent.
                        if (helper.CharacterObject != null && agentCharacter == helper.CharacterObject)
                        {
                            return 1f;
                        }
                    }
                }
            }
            // This also handles the case where a listed condition holds but the character does not
            // qualify.
            return _previousModel.GetSurvivalChance(party, agentCharacter, damageType, canDamageKillEvenIfBlunt, enemyParty);
        }
    }
}
