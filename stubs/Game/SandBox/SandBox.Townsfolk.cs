// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using SandBox.Missions.AgentBehaviors;
using SandBox.Missions.MissionLogics;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.AgentOrigins;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Engine;
using TaleWorlds.Library;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace SandBox
{
    // The settlement's own people, put into a location when the player goes there (before the
    // modules add theirs), for that visit only: notables, alley gangsters, townsfolk, the barber,
    // shopkeepers, guards and watchmen in a town's centre; the tavern keeper, patrons and wanderers in the
    // tavern; the lords staying there and guards in the lord's hall; prison guards and held heroes
    // in the prison; notables and villagers in a village.
    internal static class Townsfolk
    {
        private const float PatrolAreaSpacing = 40f;

        // Opens the location's mission with its people in it; once they are spawned, they leave
        // the location's list (the next visit puts them in anew).
        public static Mission Open(Settlement settlement, Location location, Func<Mission> openMission)
        {
            List<LocationCharacter> added = Fill(settlement, location);
            Mission mission = openMission();
            SandBoxMissions.WhenStarted(mission, () =>
            {
                AddPatrolAreas(mission, location);
                foreach (LocationCharacter character in added)
                {
                    location.RemoveCharacter(character);
                }
            });
            return mission;
        }

        private static List<LocationCharacter> Fill(Settlement settlement, Location location)
        {
            List<LocationCharacter> added = new List<LocationCharacter>();
            if (settlement == null || location == null || location.OwnerComplex != settlement.LocationComplex)
            {
                return added;
            }
            CultureObject culture = settlement.Culture;
            string cultureId = culture?.StringId;
            List<Hero> heroes = settlement.HeroesWithoutParty.Where(h => h.IsActive && h != Hero.MainHero).ToList();
            switch (location.StringId)
            {
                case "center":
                    AddHeroes(added, heroes.Where(h => h.IsNotable), "sp_notable");
                    if (settlement.IsTown)
                    {
                        CharacterObject gangster = CharacterObject.All.FirstOrDefault(c => !c.IsHero && c.Occupation == Occupation.Gangster);
                        foreach (Alley alley in settlement.Alleys.Where(a => a.State == Alley.AreaState.OccupiedByGangster))
                        {
                            Add(added, gangster, 1, "sp_alley", "_villain", false, true, alley);
                        }
                        Add(added, culture?.Townsman, 3, "npc_common", "_villager", true, false, null);
                        Add(added, culture?.Townswoman, 3, "npc_common", "_villager", true, false, null);
                        Add(added, culture?.Beggar, 1, "npc_common", "_villager", true, false, null);
                        Add(added, culture?.FemaleBeggar, 1, "npc_common", "_villager", true, false, null);
                        Add(added, culture?.Barber, 1, "sp_barber", "_villager", true, false, null);
                        foreach (Occupation shop in new[] { Occupation.Weaponsmith, Occupation.Armorer, Occupation.Blacksmith, Occupation.GoodsTrader })
                        {
                            Add(added, CharacterObject.All.FirstOrDefault(c => !c.IsHero && c.Occupation == shop && c.Culture == culture), 1, "sp_merchant", "_villager", true, false, null);
                        }
                        Add(added, Troop("watchman_", cultureId), 2, "sp_guard_patrol", "_guard", false, true, null);
                    }
                    Add(added, Troop("guard_", cultureId), 2, "sp_guard", "_guard", false, true, null);
                    break;
                case "tavern":
                    Add(added, Troop("tavernkeeper_", cultureId), 1, "spawnpoint_tavernkeeper", "_villager", true, false, null);
                    Add(added, culture?.Townsman, 2, "npc_common", "_villager", true, false, null);
                    Add(added, culture?.Townswoman, 1, "npc_common", "_villager", true, false, null);
                    AddHeroes(added, heroes.Where(h => h.Occupation == Occupation.Wanderer), "npc_common");
                    break;
                case "lordshall":
                    IEnumerable<Hero> partyLords = settlement.Parties.Where(p => p != MobileParty.MainParty && p.IsLordParty).Select(p => p.LeaderHero).Where(h => h != null);
                    AddHeroes(added, heroes.Where(h => h.IsLord).Concat(partyLords).Distinct(), "sp_lord");
                    Add(added, Troop("guard_", cultureId), 2, "sp_guard", "_guard", false, true, null);
                    break;
                case "prison":
                    Add(added, Troop("prison_guard_", cultureId), 2, "sp_guard_patrol", "_guard", false, true, null);
                    IEnumerable<Hero> prisoners = settlement.Party.PrisonRoster.GetTroopRoster().Select(e => e.Character.HeroObject).Where(h => h != null && h != Hero.MainHero);
                    AddHeroes(added, prisoners, "sp_prisoner");
                    break;
                case "village_center":
                    AddHeroes(added, heroes.Where(h => h.IsNotable), "sp_notable");
                    Add(added, culture?.Villager, 3, "npc_common", "_villager", true, false, null);
                    break;
            }
            foreach (LocationCharacter character in added)
            {
                location.AddCharacter(character);
            }
            return added;
        }

        // The places a prison's guards patrol between, apart from each other and from the door.
        private static void AddPatrolAreas(Mission mission, Location location)
        {
            if (mission == null || location?.StringId != "prison")
            {
                return;
            }
            for (int i = 1; i <= 3; i++)
            {
                GameEntity entity = new GameEntity("patrol_area_" + i);
                entity.SetLocalPosition(new Vec3(PatrolAreaSpacing * i, PatrolAreaSpacing, 0f));
                mission.Scene.AddEntity(entity);
                mission.AddMissionObject(new AreaMarker { Tag = entity.Name, AreaIndex = i, GameEntity = entity });
            }
        }

        private static CharacterObject Troop(string prefix, string cultureId)
        {
            return cultureId == null ? null : MBObjectManager.Instance.GetObject<CharacterObject>(prefix + cultureId);
        }

        private static void AddHeroes(List<LocationCharacter> added, IEnumerable<Hero> heroes, string spawnTag)
        {
            foreach (Hero hero in heroes)
            {
                Add(added, hero.CharacterObject, 1, spawnTag, "_lord", true, false, null);
            }
        }

        private static void Add(List<LocationCharacter> added, CharacterObject character, int count, string spawnTag, string actionSetSuffix, bool civilian, bool fights, Alley alley)
        {
            if (character == null)
            {
                return;
            }
            for (int i = 0; i < count; i++)
            {
                Monster monster = FaceGen.GetMonsterWithSuffix(character.Race, "_settlement");
                AgentData agentData = new AgentData(new SimpleAgentOrigin(character)).Monster(monster).NoHorses(true);
                LocationCharacter.AddBehaviorsDelegate behaviors = agent => AddBehaviors((Agent)agent, fights, alley);
                added.Add(new LocationCharacter(agentData, behaviors, spawnTag, true, LocationCharacter.CharacterRelations.Neutral, ActionSetCode.GenerateActionSetNameWithSuffix(monster, character.IsFemale, actionSetSuffix), civilian));
            }
        }

        // They walk about; guards also stand guard and fight when alarmed, the others flee.
        private static void AddBehaviors(Agent agent, bool fights, Alley alley)
        {
            AgentNavigator navigator = agent.GetComponent<CampaignAgentComponent>().AgentNavigator;
            navigator.MemberOfAlley = alley;
            DailyBehaviorGroup daily = navigator.AddBehaviorGroup<DailyBehaviorGroup>();
            navigator.AddBehaviorGroup<InterruptingBehaviorGroup>();
            AlarmedBehaviorGroup alarmed = navigator.AddBehaviorGroup<AlarmedBehaviorGroup>();
            daily.AddBehavior<WalkingBehavior>();
            if (fights)
            {
                daily.AddBehavior<StandGuardBehavior>();
                alarmed.AddBehavior<FightBehavior>();
            }
            else
            {
                alarmed.AddBehavior<FleeBehavior>();
            }
        }
    }
}
