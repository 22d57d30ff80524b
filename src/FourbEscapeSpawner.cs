/*
 * Spawns extra characters into a settlement location, taking each one's troop type from a shared
 * pool of troops waiting to spawn. AddEscapeCharacters calls TakeGuardsFromTroopList once per
 * character. That method picks a troop weighted by level and uses up one unit of it in
 * FourbSafeHouseBehavior._listTroopsToSpawn, so repeated calls drain the pool. When the pool is
 * empty it falls back to the basic troop of the culture of FourbEscapeBehavior._partyTempEscape's
 * faction, so that party must be set before spawning.
 */
using System;
using System.Collections.Generic;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    internal class FourbEscapeSpawner
    {
        public static void AddEscapeCharacters(LocationCharacter.CharacterRelations relation, LocationCharacter.AddBehaviorsDelegate addBehaviorsDelegate, string spawnTag, string actionSet, int count, Location location)
        {
            // A count of zero or less adds no characters.
            for (int i = 0; i < count; i++)
            {
                // Each pass consumes one unit from the shared troop pool, so spawning count
                // characters can take up to count units.
                AgentData agentData = FourbEscapeSpawner.TakeGuardsFromTroopList();
                LocationCharacter locationCharacter = new LocationCharacter(agentData, addBehaviorsDelegate, spawnTag, true, relation, ActionSetCode.GenerateActionSetNameWithSuffix(agentData.AgentMonster, agentData.AgentIsFemale, actionSet), false, false, null, false, false, true);
                location.AddCharacter(locationCharacter);
            }
        }

        public static AgentData TakeGuardsFromTroopList()
        {
            CharacterObject characterObject;
            if (FourbSafeHouseBehavior._listTroopsToSpawn.Count > 0)
            {
                // The weighted list is built in the same order as the pool, so the index that
                // ChooseWeighted returns also points at the matching entry in the pool.
                List<ValueTuple<ValueTuple<CharacterObject, int>, float>> list = new List<ValueTuple<ValueTuple<CharacterObject, int>, float>>();
                using (List<ValueTuple<CharacterObject, int>>.Enumerator enumerator = FourbSafeHouseBehavior._listTroopsToSpawn.GetEnumerator())
                {
                    while (enumerator.MoveNext())
                    {
                        ValueTuple<CharacterObject, int> valueTuple = enumerator.Current;
                        // The weight is the troop's level, so a level 20 troop is twice as likely
                        // to be picked as a level 10 troop.
                        list.Add(new ValueTuple<ValueTuple<CharacterObject, int>, float>(new ValueTuple<CharacterObject, int>(valueTuple.Item1, valueTuple.Item2), (float)valueTuple.Item1.Level));
                    }
                }
                int num;
                ValueTuple<CharacterObject, int> valueTuple2 = MBRandom.ChooseWeighted<ValueTuple<CharacterObject, int>>(list, out num);
                characterObject = valueTuple2.Item1;
                // An entry (troop, 3) becomes (troop, 2), while an entry with one unit left is
                // removed, so the picked entry does not stay in the pool at zero.
                if (valueTuple2.Item2 > 1)
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn[num] = new ValueTuple<CharacterObject, int>(valueTuple2.Item1, valueTuple2.Item2 - 1);
                }
                else
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn.RemoveAt(num);
                }
            }
            else
            {
                characterObject = FourbEscapeBehavior._partyTempEscape.MapFaction.Culture.BasicTroop;
            }
            Monster monsterWithSuffix = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");
            Banner banner = FourbEscapeBehavior._partyTempEscape.MapFaction.Banner;
            // A leader hero's clan banner takes precedence over the faction banner.
            if (FourbEscapeBehavior._partyTempEscape.LeaderHero != null)
            {
                banner = FourbEscapeBehavior._partyTempEscape.LeaderHero.ClanBanner;
            }
            return new AgentData(new global::TaleWorlds.CampaignSystem.AgentOrigins.SimpleAgentOrigin(characterObject, -1, banner, default(global::TaleWorlds.Core.UniqueTroopDescriptor))).Monster(monsterWithSuffix).NoHorses(true);
        }
    }
}
