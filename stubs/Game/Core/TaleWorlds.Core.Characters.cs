// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class BasicCharacterObject : MBObjectBase
    {
        private readonly Dictionary<SkillObject, int> _skills = new Dictionary<SkillObject, int>();

        public BasicCharacterObject()
        {
        }

        public BasicCharacterObject(string stringId) : base(stringId)
        {
        }

        public virtual TextObject Name { get; set; }

        public virtual bool IsHero { get; set; }

        public virtual bool IsPlayerCharacter { get; set; }

        public virtual bool IsFemale { get; set; }

        public virtual float Age { get; set; }

        public virtual int Level { get; set; }

        public int Race { get; set; }

        public CultureObject Culture { get; set; }

        public List<Equipment> AllEquipments { get; } = new List<Equipment>();

        public IEnumerable<Equipment> BattleEquipments => AllEquipments.Where(e => !e.IsCivilian);

        public IEnumerable<Equipment> CivilianEquipments => AllEquipments.Where(e => e.IsCivilian);

        public Equipment FirstBattleEquipment => GetFirstEquipment(false);

        public Equipment FirstCivilianEquipment => GetFirstEquipment(true);

        public Equipment RandomCivilianEquipment
        {
            get
            {
                List<Equipment> civilian = AllEquipments.Where(e => e.IsCivilian).ToList();
                return civilian.Count > 0 ? civilian[MBRandom.RandomInt(civilian.Count)] : null;
            }
        }

        public virtual int GetSkillValue(SkillObject skill)
        {
            return _skills.TryGetValue(skill, out int value) ? value : 0;
        }

        public virtual void SetSkillValue(SkillObject skill, int value)
        {
            _skills[skill] = value;
        }

        public virtual Equipment GetFirstEquipment(bool civilianSet)
        {
            return AllEquipments.FirstOrDefault(e => e.IsCivilian == civilianSet);
        }
    }

    public class SkillObject : MBObjectBase
    {
        public SkillObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }
    }

    public static class DefaultSkills
    {
        public static SkillObject OneHanded { get; } = new SkillObject("OneHanded") { Name = new TextObject("One Handed") };

        public static SkillObject TwoHanded { get; } = new SkillObject("TwoHanded") { Name = new TextObject("Two Handed") };

        public static SkillObject Polearm { get; } = new SkillObject("Polearm") { Name = new TextObject("Polearm") };

        public static SkillObject Bow { get; } = new SkillObject("Bow") { Name = new TextObject("Bow") };

        public static SkillObject Crossbow { get; } = new SkillObject("Crossbow") { Name = new TextObject("Crossbow") };

        public static SkillObject Throwing { get; } = new SkillObject("Throwing") { Name = new TextObject("Throwing") };

        public static SkillObject Athletics { get; } = new SkillObject("Athletics") { Name = new TextObject("Athletics") };

        public static SkillObject Charm { get; } = new SkillObject("Charm") { Name = new TextObject("Charm") };

        public static SkillObject Engineering { get; } = new SkillObject("Engineering") { Name = new TextObject("Engineering") };

        public static SkillObject Medicine { get; } = new SkillObject("Medicine") { Name = new TextObject("Medicine") };

        public static SkillObject Roguery { get; } = new SkillObject("Roguery") { Name = new TextObject("Roguery") };

        public static SkillObject Steward { get; } = new SkillObject("Steward") { Name = new TextObject("Steward") };

        public static SkillObject Tactics { get; } = new SkillObject("Tactics") { Name = new TextObject("Tactics") };

        public static SkillObject Trade { get; } = new SkillObject("Trade") { Name = new TextObject("Trade") };
    }

    /// <summary>
    /// Code here is only the character's StringId, so two characters with the same id give equal
    /// codes in this stub; the game's CharacterCode encodes the character's appearance and
    /// equipment.
    /// </summary>
    public class CharacterCode
    {
        private CharacterCode(string code)
        {
            Code = code;
        }

        public string Code { get; }

        public static CharacterCode CreateFrom(BasicCharacterObject character)
        {
            return new CharacterCode(character.StringId);
        }
    }

    public class ImageIdentifierVM : ViewModel
    {
        public ImageIdentifierVM(CharacterCode characterCode)
        {
            Id = characterCode.Code;
        }

        public string Id { get; }
    }

    // The skeleton and animation set of a race; a placeholder without an engine.
    public class Monster
    {
        public Monster(string stringId, string raceName)
        {
            StringId = stringId;
            RaceName = raceName;
        }

        public string StringId { get; }

        public string RaceName { get; }
    }

    public class FaceGen
    {
        private static readonly Dictionary<string, Monster> Monsters = new Dictionary<string, Monster>();

        /// <summary>
        /// Holds only "human", so GetMonsterWithSuffix throws ArgumentOutOfRangeException for any
        /// race other than 0, while the game can define more than one race.
        /// </summary>
        public static List<string> RaceNames { get; } = new List<string> { "human" };

        public static Monster GetBaseMonsterFromRace(int race)
        {
            return GetMonsterWithSuffix(race, "");
        }

        public static Monster GetMonsterWithSuffix(int race, string suffix)
        {
            string raceName = RaceNames[race];
            string id = raceName + suffix;
            if (!Monsters.TryGetValue(id, out Monster monster))
            {
                monster = new Monster(id, raceName);
                Monsters[id] = monster;
            }
            return monster;
        }
    }

    public class ActionSetCode
    {
        public static string GenerateActionSetNameWithSuffix(Monster monster, bool isFemale, string suffix)
        {
            return "as_" + monster.RaceName + (isFemale ? "_female" : "") + suffix;
        }
    }

    public interface IAgentOriginBase
    {
        BasicCharacterObject Troop { get; }
    }

    public class AgentData
    {
        public AgentData(IAgentOriginBase agentOrigin)
        {
            AgentOrigin = agentOrigin;
            AgentCharacter = agentOrigin.Troop;
            AgentIsFemale = agentOrigin.Troop != null && agentOrigin.Troop.IsFemale;
            AgentAge = agentOrigin.Troop != null ? (int)agentOrigin.Troop.Age : 0;
        }

        public IAgentOriginBase AgentOrigin { get; }

        public BasicCharacterObject AgentCharacter { get; }

        public Monster AgentMonster { get; private set; }

        public bool AgentIsFemale { get; private set; }

        public int AgentAge { get; private set; }

        public bool AgentNoHorses { get; private set; }

        public AgentData Monster(Monster monster)
        {
            AgentMonster = monster;
            return this;
        }

        public AgentData NoHorses(bool noHorses)
        {
            AgentNoHorses = noHorses;
            return this;
        }

        public AgentData Age(int age)
        {
            AgentAge = age;
            return this;
        }
    }

    public class InstrumentData : MBObjectBase
    {
        public string Tag { get; set; }
    }

    public class SettlementMusicData : MBObjectBase
    {
        public string LocationId { get; set; }

        public string MusicPath { get; set; }

        public int Tempo { get; set; }

        public List<InstrumentData> Instruments { get; } = new List<InstrumentData>();
    }
}
