/*
 * Builds the agents that populate the safe house and, at night, the town centre. Troop spawners
 * draw from shared static lists, FourbSafeHouseBehavior._listTroopsToSpawn and
 * FourberieBehavior._garrisonTroops, weighting each pick by troop level. Each draw uses up one
 * from the chosen entry's count and removes the entry at its last unit; an empty list falls back
 * to a culture's basic troop. The Create methods return a LocationCharacter for the caller to
 * place, while the Add methods add characters straight to the given location.
 * TakeLadsFromTroopRoster moves healthy troops from FourberieBehavior._crimebprty into the main
 * party.
 */
using SandBox;
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Issues;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public class FourbSafeHouseSpawner
    {
        /////////////////////////NANAs////////////////////////
        public static void AddCompanionsAndClanMembersToSafehouse(Location location, string spawntag)
        {
            // If no enforcer is stored, enforcer stays null, and no party hero matches it, because
            // every hero here has a HeroObject.
            FourberieBehavior._stringHeroDico.TryGetValue("enforcer", out Hero enforcer);
            // Takes the heroes in the main party other than the player. ToList copies them before
            // the loop.
            foreach (TroopRosterElement enumerator in MobileParty.MainParty.MemberRoster.GetTroopRoster().Where((TroopRosterElement h) => ((BasicCharacterObject)h.Character).IsHero && !((BasicCharacterObject)h.Character).IsPlayerCharacter).ToList())
            {
                CharacterObject character = enumerator.Character;
                // Under "fb_evening" every hero keeps that tag. Otherwise spawntag is reassigned
                // in place, so a hero that is neither the enforcer nor a companion keeps the tag
                // set for the previous hero, or the caller's tag if it comes first.
                if (spawntag != "fb_evening")
                {
                    if (character.HeroObject == enforcer)
                    {
                        spawntag = "fb_enforcer";
                    }
                    else if (character.HeroObject.IsPlayerCompanion)
                    {
                        spawntag = "fb_companion";
                    }
                }

                // Uses a party origin tied to the main party, so the agent stands for that party
                // member. The monster comes from the hero's race, and no horses are spawned.
                AgentData agentData = new AgentData(new PartyAgentOrigin(PartyBase.MainParty, character, -1, default(UniqueTroopDescriptor), false)).Monster(FaceGen.GetBaseMonsterFromRace(((BasicCharacterObject)character).Race)).NoHorses(noHorses: true);
                location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), spawntag, true, LocationCharacter.CharacterRelations.Neutral, null, false, false, null, false, true, true));
            }
        }
        public static AgentData TakeLadsFromTroopList()
        {
            // Each call spawns one lad and uses up one unit of the shared list, so repeated spawns
            // in a visit work through the list until the basic-troop fallback takes over.
            CharacterObject rndm;
            if (FourbSafeHouseBehavior._listTroopsToSpawn.Count > 0)
            {
                // The weighted list is built in the same order as _listTroopsToSpawn, so
                // randomindex points at the same entry in both lists. For example, levels 10 and
                // 30 are drawn 25% and 75% of the time.
                List<((CharacterObject, int), float)> m = new List<((CharacterObject, int), float)>();
                foreach ((CharacterObject, int) item in FourbSafeHouseBehavior._listTroopsToSpawn)
                {
                    m.Add(((item.Item1, item.Item2), (float)item.Item1.Level));
                }

                var (sujet, index) = MBRandom.ChooseWeighted(m, out int randomindex);
                rndm = sujet;
                // An entry with a count of 3 goes down to 2. An entry at 1 or lower is removed, so
                // a drawn troop with count 1 is spawned and then gone from the list.
                if (index <= 1)
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn.RemoveAt(randomindex);
                }
                else
                {
                    FourbSafeHouseBehavior._listTroopsToSpawn[randomindex] = (sujet, index - 1);
                }
            }
            else 
            { 
                // The fallback uses the culture of FourberieBehavior._crimebase, not the current
                // settlement's culture.
                rndm = FourberieBehavior._crimebase.Culture.BasicTroop;
            }
            Monster monster = FaceGen.GetMonsterWithSuffix(rndm.Race, "_settlement");
            // The lads carry the player clan's banner as secondary banner data.
            Banner secondaryBannerData = Hero.MainHero.ClanBanner;

            return new AgentData(new SimpleAgentOrigin(rndm, -1, secondaryBannerData, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
        }
        public static void TakeLadsFromTroopRoster()
        {
            // The total counts healthy troops only and sets how many can be moved.
            int healthyTotal = 0;
            List<((CharacterObject, int), float)> pool = new List<((CharacterObject, int), float)>();

            foreach (TroopRosterElement troop in FourberieBehavior._crimebprty.MemberRoster.GetTroopRoster())
            {
                CharacterObject troopCharacter = troop.Character;

                // Only unwounded troops count; a stack with 5 men and 2 wounded adds 3, weighted
                // by level.
                int healthy = troop.Number - troop.WoundedNumber;
                pool.Add(((troopCharacter, healthy), (float)troopCharacter.Level));
                healthyTotal += healthy;
            }
            // Key 1000 is the percentage held back in the crime party, and 0 when missing, so
            // everyone is moved then. For example, 40 healthy troops with 25 held back gives 40 *
            // 75 / 100 = 30 moved, with integer division rounding down.
            FourberieBehavior._crimeValue.TryGetValue(1000, out int heldBackPercent);
            int liberate = healthyTotal * (100 - heldBackPercent)/100;
            // The loop stops once the count reaches 0. If the list empties while the count is
            // still above 0, it never ends, because the count is lowered only when a troop moves.
            while (liberate > 0)
            {
                if (pool.Count > 0)
                {
                    var (drawnTroop, healthyLeft) = MBRandom.ChooseWeighted(pool, out int randomindex);
                    // The last unit of an entry is removed from the pool and still transferred;
                    // an entry with no healthy unit is only removed.
                    if (healthyLeft <= 1)
                    {
                        pool.RemoveAt(randomindex);
                    }
                    else
                    {
                        pool[randomindex] = ((drawnTroop, healthyLeft - 1), (float)drawnTroop.Level);
                    }
                    if (healthyLeft >= 1)
                    {
                        // Moves one unhealthy-excluded troop at a time: one is taken from the
                        // crime party and one added to the main party, both as unwounded.
                        FourberieBehavior._crimebprty.MemberRoster.AddToCounts(drawnTroop, -1, false, 0, 0, true, -1);
                        MobileParty.MainParty.MemberRoster.AddToCounts(drawnTroop, 1, false, 0, 0, true, -1);
                        liberate--;
                    }
                }
            }

        }
        ////////////////////PNJs////////////////
        public static LocationCharacter CreateMasterAssassin(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // The master assassin is always the same character, looked up by id; the culture
            // argument plays no part.
            CharacterObject characterObject = MBObjectManager.Instance.GetObject<CharacterObject>("fb_assassin_master");

            Monster monstertype = FaceGen.GetMonsterWithSuffix(characterObject.Race, "_settlement");

            // The action set name uses the "_villain" suffix for this character's monster and sex;
            // the tuple only carries that name with the monster into the constructor.
            Tuple<string, Monster> monsterWithSuffix = new Tuple<string, Monster>(ActionSetCode.GenerateActionSetNameWithSuffix(monstertype, characterObject.IsFemale, "_villain"), monstertype);
            AgentData agentData = new AgentData(new SimpleAgentOrigin(characterObject, -1, null, default(UniqueTroopDescriptor))).Monster(monsterWithSuffix.Item2);
            // The spawn tag "fb_agent_duel" decides where in the scene this character appears.
            return new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "fb_agent_duel", true, relation, monsterWithSuffix.Item1, true, false, null, false, true, false);
        }
        /// <summary>
        /// One emissary for each supported bandit culture with at least 500 strength (as the safe
        /// house upgrade list says): a man-at-arms of that culture, level 26 when there is one. The
        /// "_unarmed_guard" action set is what the emissary dialog looks for.
        /// </summary>
        public static void AddEmissariesToSafehouse(Location location, string spawntag)
        {
            foreach (string cult in FourberieBehavior._supportedBandits.Where(b => b.Value >= 500).Select(b => b.Key))
            {
                // The first match in CharacterObject.All order is used, so the same culture always
                // sends the same emissary.
                CharacterObject emissary = CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Occupation == Occupation.ManAtArms && t.Level == 26 && t.Culture.StringId == cult);
                if (emissary == null)
                {
                    emissary = CharacterObject.All.FirstOrDefault(t => !t.IsHero && t.Occupation == Occupation.ManAtArms && t.Culture.StringId == cult);
                }
                // A culture without any man-at-arms sends nobody.
                if (emissary != null)
                {
                    Monster monster = FaceGen.GetMonsterWithSuffix(emissary.Race, "_settlement");
                    AgentData agentData = new AgentData(new SimpleAgentOrigin(emissary, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
                    location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), spawntag, true, LocationCharacter.CharacterRelations.Neutral, ActionSetCode.GenerateActionSetNameWithSuffix(monster, emissary.IsFemale, "_unarmed_guard"), true, false, null, false, false, true));
                }
            }
        }

        public static void AddIntendantToSafehouse(Location location, string spawntag)
        {
            // The intendant is a fixed character looked up by id, spawned with fixed-character
            // behaviours at the caller's tag.
            CharacterObject intendant = MBObjectManager.Instance.GetObject<CharacterObject>("fb_intendant");
            Monster monster = FaceGen.GetMonsterWithSuffix(intendant.Race, "_settlement");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(intendant, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
            location.AddCharacter(new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), spawntag, true, LocationCharacter.CharacterRelations.Neutral, null, true, false, null, false, false, true));
        }

        /// <summary>
        /// The trader is any character whose id contains "fb_crooked", as the trader dialogs match
        /// it.
        /// </summary>
        public static LocationCharacter CreateCrookedTrader(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            List<CharacterObject> traders = CharacterObject.All.Where(t => t.StringId.Contains("fb_crooked")).ToList();
            // Picks uniformly among all matching traders, so different visits can show different
            // traders.
            CharacterObject trader = traders[MBRandom.RandomInt(traders.Count)];
            Monster monster = FaceGen.GetMonsterWithSuffix(trader.Race, "_settlement");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(trader, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
            return new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "fb_crooked", true, relation, null, true, false, null, false, false, true);
        }

        /////////////////////////LADs////////////////////////
        public static LocationCharacter CreateGuarding(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // Each guard takes one troop from the safe house list through TakeLadsFromTroopList,
            // with the "_guard" action set.
            return CreateTroop(TakeLadsFromTroopList(), relation, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "fb_lads_guarding", "_guard");
        }

        /// <summary>
        /// The safe house patrols with its lads. A town centre at night patrols with the garrison
        /// guards that FourberieBehavior lists just before adding them.
        /// </summary>
        public static LocationCharacter CreatePatrollingGuard(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // The choice rests only on the current location's id: "fo_safehouse" uses the lads,
            // and any other location uses the garrison list.
            AgentData agentData = CampaignMission.Current.Location.StringId == "fo_safehouse" ? TakeLadsFromTroopList() : TakeGuardsFromGarrisonList(culture);
            return CreateTroop(agentData, relation, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "sp_guard_patrol", "_guard");
        }

        public static LocationCharacter CreateLadsRelax(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // The relaxing, wounded and banditry lads differ only by spawn tag; all three draw
            // from the same list and use the "_warrior_in_tavern" action set.
            return CreateTroop(TakeLadsFromTroopList(), relation, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "fb_lads", "_warrior_in_tavern");
        }

        public static LocationCharacter CreateWoundedLads(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateTroop(TakeLadsFromTroopList(), relation, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "fb_lads_wounded", "_warrior_in_tavern");
        }

        public static LocationCharacter CreateBanditry(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateTroop(TakeLadsFromTroopList(), relation, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "fb_lads_banditry", "_warrior_in_tavern");
        }

        /// <summary>
        /// Shared by all troop spawners. The action set name is built from the agent data's monster
        /// and sex plus the given suffix, so the drawn troop's race decides the animations.
        /// </summary>
        private static LocationCharacter CreateTroop(AgentData agentData, LocationCharacter.CharacterRelations relation, LocationCharacter.AddBehaviorsDelegate addBehaviorsDelegate, string spawnTag, string actionSet)
        {
            return new LocationCharacter(agentData, addBehaviorsDelegate, spawnTag, true, relation, ActionSetCode.GenerateActionSetNameWithSuffix(agentData.AgentMonster, agentData.AgentIsFemale, actionSet), false, false, null, false, false, true);
        }

        /// <summary>
        /// Draws one guard weighted by level from the garrison list, using up one from its count.
        /// When the list is empty, the culture's basic troop is used.
        /// </summary>
        private static AgentData TakeGuardsFromGarrisonList(CultureObject culture)
        {
            CharacterObject rndm;
            if (FourberieBehavior._garrisonTroops.Count > 0)
            {
                List<((CharacterObject, int), float)> m = new List<((CharacterObject, int), float)>();
                foreach ((CharacterObject, int) item in FourberieBehavior._garrisonTroops)
                {
                    m.Add(((item.Item1, item.Item2), (float)item.Item1.Level));
                }

                // Uses the same draw-and-use-up rule as TakeLadsFromTroopList, but on
                // FourberieBehavior._garrisonTroops.
                var (sujet, index) = MBRandom.ChooseWeighted(m, out int randomindex);
                rndm = sujet;
                if (index <= 1)
                {
                    FourberieBehavior._garrisonTroops.RemoveAt(randomindex);
                }
                else
                {
                    FourberieBehavior._garrisonTroops[randomindex] = (sujet, index - 1);
                }
            }
            else
            {
                rndm = culture.BasicTroop;
            }
            Monster monster = FaceGen.GetMonsterWithSuffix(rndm.Race, "_settlement");
            // Garrison guards carry the banner of the current settlement's map faction, unlike the
            // lads, who carry the player's clan banner.
            Banner banner = Settlement.CurrentSettlement.MapFaction.Banner;

            return new AgentData(new SimpleAgentOrigin(rndm, -1, banner, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
        }

        /////////////////////////SLAVEs////////////////////////
        public static LocationCharacter CreateSlaveServing(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // RandomInt(0, 2) returns 0 or 1, so half of the serving slaves are women.
            return CreateSlave(MBRandom.RandomInt(0, 2) == 0, relation, "fb_slave_serving");
        }

        public static LocationCharacter CreateVillageManCarryingStuff(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            // Carriers are always men, while tavern wenches and dancers are always women; workers,
            // musicians and night workers are a coin flip.
            return CreateSlave(false, relation, "fb_slave_carry");
        }

        public static LocationCharacter CreateSlaveWorker(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateSlave(MBRandom.RandomInt(0, 2) == 0, relation, "fb_slave_worker");
        }

        public static LocationCharacter CreateTavernWench(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateSlave(true, relation, "sp_tavern_wench");
        }

        public static LocationCharacter CreateDancer(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateSlave(true, relation, "npc_dancer");
        }

        public static LocationCharacter CreateMusician(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateSlave(MBRandom.RandomInt(0, 2) == 0, relation, "musician");
        }

        public static LocationCharacter CreateSlaveWorkerNight(CultureObject culture, LocationCharacter.CharacterRelations relation)
        {
            return CreateSlave(MBRandom.RandomInt(0, 2) == 0, relation, "fb_nightslave");
        }

        /// <summary>
        /// Slaves are the beggars of the current settlement's culture (during the walk, the village
        /// whose encounter hosts the safe house), which is how the slave dialog and
        /// FourbSafeHouseController.AfterStart recognise them.
        /// </summary>
        private static LocationCharacter CreateSlave(bool isWoman, LocationCharacter.CharacterRelations relation, string spawnTag)
        {
            CultureObject culture = Settlement.CurrentSettlement.Culture;
            CharacterObject slave = isWoman ? culture.FemaleBeggar : culture.Beggar;
            // The "_settlement_slow" monster gives slaves a different movement set from the other
            // spawns, which use "_settlement".
            Monster monster = FaceGen.GetMonsterWithSuffix(slave.Race, "_settlement_slow");
            AgentData agentData = new AgentData(new SimpleAgentOrigin(slave, -1, null, default(UniqueTroopDescriptor))).Monster(monster).NoHorses(noHorses: true);
            // Slaves get fixed-character behaviours and no action set override, and are placed at
            // the given spawn tag.
            return new LocationCharacter(agentData, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), spawnTag, true, relation, null, true, false, null, false, false, true);
        }
    }
}
