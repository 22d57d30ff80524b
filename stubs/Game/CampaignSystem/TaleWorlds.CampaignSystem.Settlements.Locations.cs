// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;

namespace TaleWorlds.CampaignSystem.Settlements.Locations
{
    // A place inside a settlement (center, tavern, lord's hall...) and the characters waiting there.
    public class Location
    {
        private readonly string[] _sceneNames;

        private readonly List<LocationCharacter> _characters = new List<LocationCharacter>();

        /// <summary>
        /// This stub keeps only the id, name, scene names and owner complex. The door name,
        /// prosperity limit, mid-map and indoor flags and the four access settings are taken and
        /// then dropped, while the game's Location keeps them.
        /// </summary>
        public Location(string stringId, TextObject name, TextObject doorName, int prosperityMax, bool isMidMap, bool isInside, string playerCanEnter, string playerCanSee, string aiCanExit, string aiCanEnter, string[] sceneNames, LocationComplex ownerComplex)
        {
            StringId = stringId;
            Name = name;
            _sceneNames = sceneNames ?? new string[0];
            OwnerComplex = ownerComplex;
        }

        public string StringId { get; }

        public TextObject Name { get; }

        public LocationComplex OwnerComplex { get; private set; }

        public IEnumerable<LocationCharacter> GetCharacterList()
        {
            return _characters;
        }

        public void SetOwnerComplex(LocationComplex complex)
        {
            OwnerComplex = complex;
        }

        public string GetSceneName(int upgradeLevel)
        {
            if (_sceneNames.Length == 0)
            {
                return null;
            }
            return _sceneNames[Math.Max(0, Math.Min(upgradeLevel, _sceneNames.Length - 1))];
        }

        public void AddCharacter(LocationCharacter locationCharacter)
        {
            _characters.Add(locationCharacter);
        }

        public void AddLocationCharacters(Func<CultureObject, LocationCharacter.CharacterRelations, LocationCharacter> createDelegate, CultureObject culture, LocationCharacter.CharacterRelations relation, int count)
        {
            for (int i = 0; i < count; i++)
            {
                LocationCharacter locationCharacter = createDelegate(culture, relation);
                if (locationCharacter != null)
                {
                    AddCharacter(locationCharacter);
                }
            }
        }

        public void RemoveAllCharacters()
        {
            _characters.Clear();
        }

        internal void RemoveCharacter(LocationCharacter locationCharacter)
        {
            _characters.Remove(locationCharacter);
        }

        // The characters put in for one visit leave with it; the fixed ones stay.
        internal void RemoveVisitCharacters()
        {
            _characters.RemoveAll(c => !c.IsFixedCharacter);
        }
    }

    public class LocationCharacter
    {
        public delegate void AddBehaviorsDelegate(IAgent agent);

        public enum CharacterRelations
        {
            Neutral,
            Friendly,
            Enemy
        }

        /// <summary>
        /// In this stub fixedLocation, specialItem, isVisualTracked and overrideBehaviors are
        /// accepted and then dropped, unlike the game's LocationCharacter, which keeps them.
        /// </summary>
        public LocationCharacter(AgentData agentData, AddBehaviorsDelegate addBehaviors, string spawnTag, bool fixedLocation, CharacterRelations characterRelation, string actionSetCode, bool useCivilianEquipment, bool isFixedCharacter = false, ItemObject specialItem = null, bool isHidden = false, bool isVisualTracked = false, bool overrideBehaviors = false)
        {
            AgentData = agentData;
            AddBehaviors = addBehaviors;
            SpawnTag = spawnTag;
            CharacterRelation = characterRelation;
            ActionSetCode = actionSetCode;
            UseCivilianEquipment = useCivilianEquipment;
            IsFixedCharacter = isFixedCharacter;
            IsHidden = isHidden;
        }

        public AgentData AgentData { get; }

        public BasicCharacterObject Character => AgentData.AgentCharacter;

        public AddBehaviorsDelegate AddBehaviors { get; }

        public string SpawnTag { get; }

        public CharacterRelations CharacterRelation { get; }

        public string ActionSetCode { get; }

        public bool UseCivilianEquipment { get; }

        public bool IsFixedCharacter { get; }

        public bool IsHidden { get; set; }
    }

    // The locations of one settlement, by id.
    public class LocationComplex
    {
        private Dictionary<string, Location> _locations = new Dictionary<string, Location>();

        public LocationComplex(IEnumerable<Location> locations)
        {
            foreach (Location location in locations)
            {
                location.SetOwnerComplex(this);
                _locations[location.StringId] = location;
            }
        }

        public static LocationComplex Current => Settlement.CurrentSettlement?.LocationComplex;

        public Location GetLocationWithId(string id)
        {
            return id != null && _locations.TryGetValue(id, out Location location) ? location : null;
        }

        public string GetScene(string stringId, int upgradeLevel)
        {
            return GetLocationWithId(stringId)?.GetSceneName(upgradeLevel);
        }
    }
}
