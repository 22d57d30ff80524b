// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;

namespace TaleWorlds.Core
{
    public class ItemObject : MBObjectBase
    {
        public enum ItemTypeEnum
        {
            Invalid,
            OneHandedWeapon,
            Thrown,
            Goods,
            HeadArmor,
            BodyArmor,
            LegArmor,
            HandArmor,
            Cape
        }

        public ItemObject()
        {
        }

        public ItemObject(string stringId) : base(stringId)
        {
        }

        public TextObject Name { get; set; }

        public int Value { get; set; }

        public ItemTypeEnum Type { get; set; }

        public ItemTypeEnum ItemType => Type;

        public bool IsFood { get; set; }

        public bool IsAnimal { get; set; }

        public bool NotMerchandise { get; set; }

        public List<WeaponComponentData> Weapons { get; } = new List<WeaponComponentData>();

        public WeaponComponentData GetWeaponWithUsageIndex(int usageIndex)
        {
            return usageIndex >= 0 && usageIndex < Weapons.Count ? Weapons[usageIndex] : null;
        }
    }

    public class WeaponComponentData
    {
        public WeaponClass WeaponClass { get; set; }
    }

    public class ItemModifier
    {
    }

    public struct EquipmentElement
    {
        public EquipmentElement(ItemObject item, ItemModifier itemModifier = null, ItemObject cosmeticItem = null, bool isQuestItem = false)
        {
            Item = item;
            ItemModifier = itemModifier;
            CosmeticItem = cosmeticItem;
            IsQuestItem = isQuestItem;
        }

        public ItemObject Item { get; }

        public ItemModifier ItemModifier { get; }

        public ItemObject CosmeticItem { get; }

        public bool IsQuestItem { get; }

        public bool IsEmpty => Item == null;

        public int ItemValue => Item?.Value ?? 0;
    }

    public struct ItemRosterElement
    {
        public ItemRosterElement(EquipmentElement equipmentElement, int amount)
        {
            EquipmentElement = equipmentElement;
            Amount = amount;
        }

        public EquipmentElement EquipmentElement { get; }

        public int Amount { get; }

        public bool IsEmpty => EquipmentElement.IsEmpty || Amount == 0;
    }

    public enum EquipmentIndex
    {
        WeaponItemBeginSlot = 0,
        Weapon0 = 0,
        Weapon1 = 1,
        Weapon2 = 2,
        Weapon3 = 3,
        NumAllWeaponSlots = 4,
        Head = 4,
        Body = 5,
        Leg = 6,
        Gloves = 7
    }

    public class Equipment
    {
        /// <summary>
        /// Eight slots: four weapons plus head, body, leg and gloves. The game's Equipment also has
        /// cape, horse and harness slots, which do not exist here.
        /// </summary>
        private readonly EquipmentElement[] _slots = new EquipmentElement[(int)EquipmentIndex.Gloves + 1];

        public Equipment(bool isCivilian = false)
        {
            IsCivilian = isCivilian;
        }

        public bool IsCivilian { get; private set; }

        public EquipmentElement GetEquipmentFromSlot(EquipmentIndex index)
        {
            return _slots[(int)index];
        }

        public void AddEquipmentToSlotWithoutAgent(EquipmentIndex index, EquipmentElement element)
        {
            _slots[(int)index] = element;
        }

        public void FillFrom(Equipment source, bool useSourceEquipmentType = true)
        {
            Array.Copy(source._slots, _slots, _slots.Length);
            if (useSourceEquipmentType)
            {
                IsCivilian = source.IsCivilian;
            }
        }

        public Equipment Clone(bool cloneWithoutWeapons = false)
        {
            Equipment clone = new Equipment(IsCivilian);
            clone.FillFrom(this);
            if (cloneWithoutWeapons)
            {
                for (int i = (int)EquipmentIndex.WeaponItemBeginSlot; i < (int)EquipmentIndex.NumAllWeaponSlots; i++)
                {
                    clone._slots[i] = default(EquipmentElement);
                }
            }
            return clone;
        }
    }

    public static class DefaultItems
    {
        public static ItemObject HardWood => MBObjectManager.Instance.GetObject<ItemObject>("hardwood");
    }
}
