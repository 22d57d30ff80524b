// Stand-in for the game host: only what this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.Core;

namespace TaleWorlds.CampaignSystem.Roster
{
    public struct TroopRosterElement
    {
        public TroopRosterElement(CharacterObject character)
        {
            Character = character;
            Number = 0;
            WoundedNumber = 0;
            Xp = 0;
        }

        public CharacterObject Character { get; set; }

        public int Number { get; set; }

        public int WoundedNumber { get; set; }

        public int Xp { get; set; }
    }

    public class TroopRoster
    {
        private readonly List<TroopRosterElement> _elements = new List<TroopRosterElement>();

        public TroopRoster(PartyBase ownerParty)
        {
            OwnerParty = ownerParty;
        }

        public PartyBase OwnerParty { get; private set; }

        public static TroopRoster CreateDummyTroopRoster()
        {
            return new TroopRoster(null);
        }

        public int Count => _elements.Count;

        public int TotalManCount => _elements.Sum(e => e.Number);

        public int TotalWounded => _elements.Sum(e => e.WoundedNumber);

        public int TotalHealthyCount => TotalManCount - TotalWounded;

        public int TotalHeroes => _elements.Where(e => e.Character.IsHero).Sum(e => e.Number);

        public int TotalRegulars => TotalManCount - TotalHeroes;

        public int TotalWoundedRegulars => _elements.Where(e => !e.Character.IsHero).Sum(e => e.WoundedNumber);

        public List<TroopRosterElement> GetTroopRoster()
        {
            return new List<TroopRosterElement>(_elements);
        }

        public int FindIndexOfTroop(CharacterObject character)
        {
            return _elements.FindIndex(e => e.Character == character);
        }

        public bool Contains(CharacterObject character)
        {
            return FindIndexOfTroop(character) >= 0;
        }

        public int GetTroopCount(CharacterObject character)
        {
            int index = FindIndexOfTroop(character);
            return index >= 0 ? _elements[index].Number : 0;
        }

        public CharacterObject GetCharacterAtIndex(int index)
        {
            return _elements[index].Character;
        }

        public TroopRosterElement GetElementCopyAtIndex(int index)
        {
            return _elements[index];
        }

        public int GetElementNumber(int index)
        {
            return _elements[index].Number;
        }

        public int GetElementWoundedNumber(int index)
        {
            return _elements[index].WoundedNumber;
        }

        public int GetElementXp(int index)
        {
            return _elements[index].Xp;
        }

        public void SetElementXp(int index, int xp)
        {
            TroopRosterElement element = _elements[index];
            element.Xp = Math.Max(0, xp);
            _elements[index] = element;
        }

        public void AddXpToTroopAtIndex(int xpAmount, int index)
        {
            SetElementXp(index, _elements[index].Xp + xpAmount);
        }

        public int AddXpToTroop(int xpAmount, CharacterObject character)
        {
            int index = FindIndexOfTroop(character);
            if (index >= 0)
            {
                AddXpToTroopAtIndex(xpAmount, index);
            }
            return index;
        }

        public int AddToCounts(CharacterObject character, int count, bool insertAtFront = false, int woundedCount = 0, int xpChange = 0, bool removeDepleted = true, int index = -1)
        {
            if (character == null)
            {
                return -1;
            }
            if (index < 0)
            {
                index = FindIndexOfTroop(character);
            }
            if (index < 0)
            {
                if (count <= 0 && woundedCount <= 0)
                {
                    return -1;
                }
                index = insertAtFront ? 0 : _elements.Count;
                _elements.Insert(index, new TroopRosterElement(character));
            }
            return AddToCountsAtIndex(index, count, woundedCount, xpChange, removeDepleted);
        }

        public int AddToCountsAtIndex(int index, int countChange, int woundedCountChange = 0, int xpChange = 0, bool withUpgradeTracking = true, bool removeDepleted = true)
        {
            TroopRosterElement element = _elements[index];
            element.Number = Math.Max(0, element.Number + countChange);
            element.WoundedNumber = Math.Max(0, Math.Min(element.Number, element.WoundedNumber + woundedCountChange));
            element.Xp = Math.Max(0, element.Xp + xpChange);
            if (element.Number == 0 && removeDepleted)
            {
                _elements.RemoveAt(index);
                return -1;
            }
            _elements[index] = element;
            return index;
        }

        public void Add(TroopRoster other)
        {
            foreach (TroopRosterElement element in other.GetTroopRoster())
            {
                AddToCounts(element.Character, element.Number, false, element.WoundedNumber, element.Xp);
            }
        }

        public void Add(TroopRosterElement element)
        {
            AddToCounts(element.Character, element.Number, false, element.WoundedNumber, element.Xp);
        }

        public void RemoveIf(Predicate<TroopRosterElement> match)
        {
            _elements.RemoveAll(match);
        }

        // Regular troops die one by one, each picked at random.
        public void KillNumberOfNonHeroTroopsRandomly(int numberOfMen)
        {
            for (int i = 0; i < numberOfMen; i++)
            {
                List<int> indices = Enumerable.Range(0, _elements.Count).Where(j => !_elements[j].Character.IsHero).ToList();
                if (indices.Count == 0)
                {
                    return;
                }
                int index = indices[MBRandom.RandomInt(indices.Count)];
                TroopRosterElement element = _elements[index];
                bool healthy = MBRandom.RandomInt(element.Number) >= element.WoundedNumber;
                AddToCountsAtIndex(index, -1, healthy ? 0 : -1);
            }
        }

        // Healthy regular troops are wounded one by one, each picked at random.
        public void WoundNumberOfTroopsRandomly(int numberOfMen)
        {
            for (int i = 0; i < numberOfMen; i++)
            {
                List<int> indices = Enumerable.Range(0, _elements.Count).Where(j => !_elements[j].Character.IsHero && _elements[j].Number > _elements[j].WoundedNumber).ToList();
                if (indices.Count == 0)
                {
                    return;
                }
                AddToCountsAtIndex(indices[MBRandom.RandomInt(indices.Count)], 0, 1);
            }
        }

        public void RemoveTroop(CharacterObject troop, int numberToRemove = 1, UniqueTroopDescriptor troopSeed = default(UniqueTroopDescriptor), int xp = 0)
        {
            int index = FindIndexOfTroop(troop);
            if (index < 0)
            {
                return;
            }
            TroopRosterElement element = _elements[index];
            int healthy = element.Number - element.WoundedNumber;
            int woundedRemoved = Math.Max(0, numberToRemove - healthy);
            AddToCountsAtIndex(index, -numberToRemove, -woundedRemoved, -xp);
        }

        public void WoundTroop(CharacterObject troop, int numberToWound = 1, UniqueTroopDescriptor troopSeed = default(UniqueTroopDescriptor))
        {
            int index = FindIndexOfTroop(troop);
            if (index >= 0)
            {
                AddToCountsAtIndex(index, 0, numberToWound);
            }
        }

        public void Clear()
        {
            _elements.Clear();
        }

        public void Reset()
        {
            _elements.Clear();
        }

        public TroopRoster CloneRosterData()
        {
            TroopRoster clone = new TroopRoster(null);
            clone.Add(this);
            return clone;
        }

        public FlattenedTroopRoster ToFlattenedRoster()
        {
            FlattenedTroopRoster flattened = new FlattenedTroopRoster();
            flattened.Add(_elements);
            return flattened;
        }
    }

    public struct FlattenedTroopRosterElement
    {
        public FlattenedTroopRosterElement(CharacterObject troop, bool isWounded, int xp)
        {
            Troop = troop;
            IsWounded = isWounded;
            Xp = xp;
        }

        public CharacterObject Troop { get; }

        public bool IsWounded { get; }

        public int Xp { get; }
    }

    public class FlattenedTroopRoster : IEnumerable<FlattenedTroopRosterElement>
    {
        private readonly List<FlattenedTroopRosterElement> _elements = new List<FlattenedTroopRosterElement>();

        public int Count => _elements.Count;

        public void Add(CharacterObject troop, bool isWounded = false, int xp = 0)
        {
            _elements.Add(new FlattenedTroopRosterElement(troop, isWounded, xp));
        }

        public void Add(IEnumerable<TroopRosterElement> elements)
        {
            foreach (TroopRosterElement element in elements)
            {
                for (int i = 0; i < element.Number; i++)
                {
                    Add(element.Character, i < element.WoundedNumber, i == 0 ? element.Xp : 0);
                }
            }
        }

        public void RemoveIf(Predicate<FlattenedTroopRosterElement> match)
        {
            _elements.RemoveAll(match);
        }

        public IEnumerator<FlattenedTroopRosterElement> GetEnumerator()
        {
            return _elements.GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }

    public class ItemRoster : IReadOnlyList<ItemRosterElement>
    {
        private readonly List<ItemRosterElement> _elements = new List<ItemRosterElement>();

        public ItemRoster()
        {
        }

        public ItemRoster(ItemRoster other)
        {
            Add(other);
        }

        public int Count => _elements.Count;

        public ItemRosterElement this[int index] => _elements[index];

        public int TotalFood => _elements.Where(e => e.EquipmentElement.Item != null && e.EquipmentElement.Item.IsFood).Sum(e => e.Amount);

        private int FindIndexOfItem(ItemObject item)
        {
            return _elements.FindIndex(e => e.EquipmentElement.Item == item);
        }

        public int AddToCounts(ItemObject item, int number)
        {
            return AddToCounts(new EquipmentElement(item), number);
        }

        public int AddToCounts(EquipmentElement element, int number)
        {
            if (element.Item == null)
            {
                return -1;
            }
            // Elements are matched by item alone, so the same item with another modifier adds to
            // the existing count, and the stored element is replaced by the one passed in. The
            // game's item roster keeps elements with different modifiers apart.
            int index = FindIndexOfItem(element.Item);
            if (index < 0)
            {
                if (number <= 0)
                {
                    return -1;
                }
                _elements.Add(new ItemRosterElement(element, number));
                return _elements.Count - 1;
            }
            int amount = _elements[index].Amount + number;
            if (amount <= 0)
            {
                _elements.RemoveAt(index);
                return -1;
            }
            _elements[index] = new ItemRosterElement(element, amount);
            return index;
        }

        public int GetItemNumber(ItemObject item)
        {
            int index = FindIndexOfItem(item);
            return index >= 0 ? _elements[index].Amount : 0;
        }

        public ItemObject GetItemAtIndex(int index)
        {
            return _elements[index].EquipmentElement.Item;
        }

        public int GetElementNumber(int index)
        {
            return _elements[index].Amount;
        }

        public ItemRosterElement GetElementCopyAtIndex(int index)
        {
            return _elements[index];
        }

        public void Add(IEnumerable<ItemRosterElement> elements)
        {
            foreach (ItemRosterElement element in elements)
            {
                AddToCounts(element.EquipmentElement, element.Amount);
            }
        }

        public void Clear()
        {
            _elements.Clear();
        }

        // Walks a copy: callers change counts while they walk the roster.
        public IEnumerator<ItemRosterElement> GetEnumerator()
        {
            return _elements.ToList().GetEnumerator();
        }

        IEnumerator IEnumerable.GetEnumerator()
        {
            return GetEnumerator();
        }
    }
}
