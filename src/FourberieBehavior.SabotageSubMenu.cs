/*
 * Builds the two sides of a riot fight in the current settlement and adds a "Sabotage tactics"
 * option to the town and castle outside menus. The guard side gets ten of one guard troop, rearmed
 * with a culture sword when the culture has its own guard. The player side gets townsmen and
 * townswomen, each armed with a random low-tier weapon. Both builders change shared template
 * equipment in place, but first store a clone of each set in _riotTemplateGear the first time they
 * see it. Both read Settlement.CurrentSettlement, so a settlement must be current when they run.
 */
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourberieBehavior : CampaignBehaviorBase
    {
        private TroopRoster CreateRosterRiotGuards()
        {
            TroopRoster troopRoster = TroopRoster.CreateDummyTroopRoster();

            // The troop id is built from the culture id, so a culture "vlandia" looks for
            // "guard_vlandia".
            var descr = CharacterObject.All.FirstOrDefault(t => t.StringId == "guard_" + Settlement.CurrentSettlement.Culture.StringId);
            // flagg is true only when the culture-specific guard was found, and only then are the
            // swords swapped in.
            bool flagg = true;
            if (descr == null)
            {
                flagg = false;
                // Fallback for cultures without their own guard: any level 21 troop with the Guard
                // occupation.
                descr = CharacterObject.All.GetRandomElementWithPredicate(t => t.Occupation == Occupation.Guard && t.Level == 21);
            }

            // All ten troops use one character, so index 0 below is that character.
            troopRoster.AddToCounts(descr, 10, false, default, default, true);

            if (flagg)
            {
                // Item id is the culture id plus "_sword_1_t2"; if no such item exists, the empire
                // sword with the same suffix is used.
                var xiphos = MBObjectManager.Instance.GetObject<ItemObject>(Settlement.CurrentSettlement.Culture.StringId + "_sword_1_t2");
                if (xiphos == null)
                {
                    xiphos = MBObjectManager.Instance.GetObject<ItemObject>("empire_sword_1_t2");
                }
                // Only non-hero characters have their equipment edited.
                if (troopRoster.GetCharacterAtIndex(0).IsHero==false)
                {
                    foreach (var o in troopRoster.GetCharacterAtIndex(0).BattleEquipments)
                    {
                        // Each battle equipment set of the roster's first character gets the
                        // culture sword in both the WeaponItemBeginSlot and Weapon1 slots, so
                        // every set carries it. The set is the culture's shared template, so its
                        // gear is kept for riot_after_fight_init to put back.
                        if (!_riotTemplateGear.ContainsKey(o))
                        {
                            _riotTemplateGear.Add(o, o.Clone());
                        }
                        o.AddEquipmentToSlotWithoutAgent(EquipmentIndex.WeaponItemBeginSlot, new EquipmentElement(xiphos, null, null, false));
                        o.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon1, new EquipmentElement(xiphos, null, null, false));
                    }
                }
            }


            return troopRoster;
        }

        private TroopRoster CreateRosterRiotPlayer()
        {
            TroopRoster troopRoster = TroopRoster.CreateDummyTroopRoster();
            try
            {
                var listLow = new List<string> { "peasant_hammer_1_t1", "throwing_stone", "peasant_pitchfork_2_t1" };
                // Each of the ten passes adds one townsman and one townswoman, for twenty troops.
                // Indices 0 and 1 are those two characters. Every pass picks new weapons for all
                // of their sets, so the last pass decides what they carry.
                for (int i = 0; i < 10; i++)
                {
                    troopRoster.AddToCounts(Settlement.CurrentSettlement.Culture.Townsman, 1, false, default, default, true);
                    troopRoster.AddToCounts(Settlement.CurrentSettlement.Culture.Townswoman, 1, false, default, default, true);
                    foreach (var item in troopRoster.GetElementCopyAtIndex(0).Character.BattleEquipments)
                    {
                        // RandomInt(0, 3) picks one of the three entries in listLow. Only the
                        // first pass keeps the shared template's own gear.
                        if (!_riotTemplateGear.ContainsKey(item))
                        {
                            _riotTemplateGear.Add(item, item.Clone());
                        }
                        var mace = MBObjectManager.Instance.GetObject<ItemObject>(listLow[MBRandom.RandomInt(0, 3)]);
                        item.AddEquipmentToSlotWithoutAgent(EquipmentIndex.WeaponItemBeginSlot, new EquipmentElement(mace, null, null, false));
                    }
                    foreach (var item in troopRoster.GetElementCopyAtIndex(1).Character.BattleEquipments)
                    {
                        if (!_riotTemplateGear.ContainsKey(item))
                        {
                            _riotTemplateGear.Add(item, item.Clone());
                        }
                        var mace2 = MBObjectManager.Instance.GetObject<ItemObject>(listLow[MBRandom.RandomInt(0, 3)]);
                        item.AddEquipmentToSlotWithoutAgent(EquipmentIndex.WeaponItemBeginSlot, new EquipmentElement(mace2, null, null, false));
                    }
                }
            }
            catch
            {
                // If anything above throws, thirty "townsman_" plus culture id troops are added on
                // top of whatever the loop had already added.
                troopRoster.AddToCounts(CharacterObject.All.FirstOrDefault(t => t.StringId == "townsman_" + Settlement.CurrentSettlement.Culture.StringId), 30, false, default, default, true);
            }


            return troopRoster;
        }
        private void SubMenuSabotageF(CampaignGameStarter campaignGameStarter)
        {
            // Shown on "town_outside" when ActionSabotage_cond allows it, and opens the
            // "sabotage_fourberie" menu.
            campaignGameStarter.AddGameMenuOption("town_outside", "town_visitcamp", "{=Fov123x67}Sabotage tactics", new GameMenuOption.OnConditionDelegate(this.ActionSabotage_cond), (_) => { GameMenu.SwitchToMenu("sabotage_fourberie"); }, false, 1, false);
            // Same option and target menu for "castle_outside", using the same condition.
            campaignGameStarter.AddGameMenuOption("castle_outside", "town_visitcamp", "{=Fov123x67}Sabotage tactics", new GameMenuOption.OnConditionDelegate(this.ActionSabotage_cond), (_) => { GameMenu.SwitchToMenu("sabotage_fourberie"); }, false, 1, false);
        }
    }
}
