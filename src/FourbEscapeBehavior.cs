/*
 * Adds a night-time "Break free" option to the prisoner and settlement waiting menus and runs the
 * escape that follows. Starting an escape backs up both equipment sets, dresses the hero as a
 * captive with a dagger, and opens either a camp scene attached by reflection to the nearest
 * village or the settlement's prison. Progress is kept as integers in the shared
 * FourberieBehavior._crimeValue dictionary: key 400 holds the escape state, 403 the captive-day
 * count before the next attempt, and keys 110 and 4000 are also written. Mission end and the next
 * game menu read state 400 to restore gear, grant Roguery XP or return the hero to captivity.
 */
using System.Collections.Generic;
using System.Reflection;
using SandBox;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Actions;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.GameMenus;
using TaleWorlds.CampaignSystem.Map;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.CampaignSystem.Settlements.Locations;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.MountAndBlade;
using TaleWorlds.ObjectSystem;

namespace Fourberie
{
    public partial class FourbEscapeBehavior : CampaignBehaviorBase
    {

        /// <summary>
        /// One shared Location for the escape camp, reused by every attempt and attached to a
        /// village complex each time. Its four scene names are picked by index, so index 1, chosen
        /// on desert or dune terrain, gives the second name and the other indexes give the first.
        /// </summary>
        public static Location _escapePhase = new Location("fo_escapecamp", new TextObject("{=noTXT}Army camp"), new TextObject("{=NoTXT}Army camp"), 30, isMidMap: true, isInside: false, "CanAlways", "CanAlways", "CanAlways", "CanAlways", new string[4] { "fb_escape_battania_1", "fb_escape_aserai_1", "fb_escape_battania_1", "fb_escape_battania_1" }, (LocationComplex)null);

        /// <summary>
        /// Captor party saved when a field escape starts; it supplies the camp's troops and takes
        /// the hero prisoner again when state 400 reaches 1.
        /// </summary>
        public static MobileParty _partyTempEscape;
        /// <summary>
        /// All listeners are non-serialized, so they are registered again on each session launch
        /// and carry no saved state.
        /// </summary>
        public override void RegisterEvents()
        {
            CampaignEvents.DailyTickEvent.AddNonSerializedListener(this, DailyTickF);
            CampaignEvents.OnAfterSessionLaunchedEvent.AddNonSerializedListener(this, FourbEscapMenu);
            CampaignEvents.GameMenuOpened.AddNonSerializedListener(this, EscOnGaMenOpened);
            CampaignEvents.OnMissionEndedEvent.AddNonSerializedListener(this, EscOnMissionEnded);
            CampaignEvents.LocationCharactersAreReadyToSpawnEvent.AddNonSerializedListener(this, EscLocationCharactersAreReadyToSpawn);            
            CampaignEvents.HeroPrisonerReleased.AddNonSerializedListener(this, EscOnheroReleased);
        }

        /// <summary>
        /// Drops the attempt wait once captivity has lasted long enough: with 403 = 3 and 3 days
        /// captive the difference is 0, so the key is removed and neither the menu check nor the
        /// tooltip uses it any more.
        /// </summary>
        private void DailyTickF()
        {
            if (PlayerCaptivity.IsCaptive && FourberieBehavior._crimeValue.TryGetValue(403, out var res))
            {
                int time = res - PlayerCaptivity.CaptiveTimeInDays;
                if (time <= 0)
                {
                    FourberieBehavior._crimeValue.Remove(403);
                }
            }
        }
        /// <summary>
        /// When the player hero is released by any means, the wait, the escape state and key 110
        /// are dropped so a later captivity starts with none of them set.
        /// </summary>
        private void EscOnheroReleased(Hero hero, PartyBase party, IFaction faction, EndCaptivityDetail detail)
        {
            if (hero != null && hero.IsHumanPlayerCharacter)
            {
                FourberieBehavior._crimeValue.Remove(403);
                FourberieBehavior._crimeValue.Remove(400);
                FourberieBehavior._crimeValue.Remove(110);
            }
        }
        

        private void FourbEscapMenu(CampaignGameStarter obj)
        {
            MenuEscape(obj);
        }

        /// <summary>
        /// State 0 is written when the camp mission opens; if nothing changed it by mission end it
        /// becomes 1, which the next game menu handles by returning the hero to captivity.
        /// </summary>
        private void EscOnMissionEnded(IMission obj)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(400, out var res) && res == 0)
            {
                if (_escapePhase != null)
                {
                    FourberieBehavior._crimeValue[400] = 1;
                }
            }
        }

        /// <summary>
        /// Acts only while in a settlement, where the escape's encounter leaves the player after a
        /// mission. States 1, 2 and 4 restore the backed-up equipment and close the village
        /// encounter; state 3 restores gear only in a town or castle.
        /// </summary>
        private void EscOnGaMenOpened(MenuCallbackArgs obj)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(400, out var res2) && Settlement.CurrentSettlement != null)
            {
                if (res2 == 1)
                {
                    Hero.MainHero.CivilianEquipment.FillFrom(FourberieBehavior._equipbckup, true);
                    Hero.MainHero.BattleEquipment.FillFrom(FourberieBehavior._equipbckup2, true);
                    // Leaving and finishing the encounter, then detaching the camp from the
                    // village complex, undoes what OpenMissionWithSettingPreviousLocation set up.
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish(false);
                    _escapePhase.SetOwnerComplex(null);
                    // The wait before the next attempt drops one day per 100 Roguery, floored at
                    // 1: Roguery 0 gives 3, 150 gives 2, 200 or more gives 1.
                    int result3 = System.Math.Max(1, 3 - Hero.MainHero.GetSkillValue(DefaultSkills.Roguery) / 100);
                    FourberieBehavior._crimeValue.Remove(400);
                    // Each key is removed before Add because Dictionary.Add throws on an existing
                    // key; the new value is later compared with CaptiveTimeInDays by the daily
                    // tick and the menu.
                    FourberieBehavior._crimeValue.Remove(403);
                    FourberieBehavior._crimeValue.Add(403, result3);
                    // The hero goes back to the remembered captor, so this needs _partyTempEscape
                    // set by the field escape.
                    TakePrisonerAction.Apply(_partyTempEscape.Party, Hero.MainHero);

                }
                else if (res2 == 2)
                {
                    Hero.MainHero.CivilianEquipment.FillFrom(FourberieBehavior._equipbckup, true);
                    Hero.MainHero.BattleEquipment.FillFrom(FourberieBehavior._equipbckup2, true);
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish(false);
                    _escapePhase.SetOwnerComplex(null);
                    // State 2 grants 2500 to 4000 Roguery XP; state 4 below grants 7000 to 10000.
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(2500, 4000));
                    FourberieBehavior._crimeValue.Remove(400);
                }
                else if (res2 == 3)
                {
                    // State 3 comes from the settlement escape; gear is restored only if the hero
                    // is still in a town or castle, and the encounter is left as it is.
                    if (Settlement.CurrentSettlement.IsTown || Settlement.CurrentSettlement.IsCastle)
                    {
                        Hero.MainHero.CivilianEquipment.FillFrom(FourberieBehavior._equipbckup, true);
                        Hero.MainHero.BattleEquipment.FillFrom(FourberieBehavior._equipbckup2, true);
                    }
                    FourberieBehavior._crimeValue.Remove(400);
                }
                else if (res2 == 4)
                {
                    Hero.MainHero.CivilianEquipment.FillFrom(FourberieBehavior._equipbckup, true);
                    Hero.MainHero.BattleEquipment.FillFrom(FourberieBehavior._equipbckup2, true);
                    PlayerEncounter.LeaveSettlement();
                    PlayerEncounter.Finish(false);
                    _escapePhase.SetOwnerComplex(null);
                    Hero.MainHero.AddSkillXp(DefaultSkills.Roguery, MBRandom.RandomInt(7000, 10000));
                    FourberieBehavior._crimeValue.Remove(400);
                }
            }
        }

        private void MenuEscape(CampaignGameStarter obj)
        {
            // Field escape from a captor party: the click is refused with a message if the wait in
            // key 403 has not run out, or if the hour is from 5 to 22 inclusive, so attempts work
            // only when the hour is below 5 or above 22.
            obj.AddGameMenuOption("prisoner_wait", "fourb_escape_party", "{=Fov12xx73}Break free", breakFree_cond, delegate
            {
                if (PlayerCaptivity.IsCaptive && PlayerCaptivity.CaptorParty != null && PlayerCaptivity.CaptorParty.MapEvent != null)
                {

                }
                else
                {
                    if (FourberieBehavior._crimeValue.TryGetValue(403, out var res))
                    {
                        int time = res - PlayerCaptivity.CaptiveTimeInDays;
                        if (time > 0)
                        {
                            InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x223}Too early to try... Your captors are watching you closely.").ToString(), Colors.Red));
                            return;
                        }
                    }
                    float h = CampaignTime.Now.CurrentHourInDay;
                    if (5 <= h && h <= 22)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx75}Wait until nightfall before trying to break free...").ToString(), Colors.Red));
                        return;
                    }
                    // The captor is read before EndCaptivity ends the captivity it comes from.
                    MobileParty captorParty = PlayerCaptivity.CaptorParty.MobileParty;
                    PlayerCaptivity.EndCaptivity();
                    // Both sets are cloned before being overwritten, so the game menu handler can
                    // restore them with FillFrom.
                    FourberieBehavior._equipbckup = Hero.MainHero.CivilianEquipment.Clone(false);
                    FourberieBehavior._equipbckup2 = Hero.MainHero.BattleEquipment.Clone(false);
                    // Here the battle set takes the captive's civilian outfit, with the dagger in
                    // the first weapon slot.
                    Hero.MainHero.BattleEquipment.FillFrom(MBObjectManager.Instance.GetObject<CharacterObject>("fb_slave_empire").FirstCivilianEquipment, true);
                    ItemObject item = MBObjectManager.Instance.GetObject<ItemObject>("pugio");
                    Hero.MainHero.BattleEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, new EquipmentElement(item));
                    int item40 = 0;
                    int result = 0;
                    // Desert or dune terrain under the main party sets biome 1 and stores a
                    // RandomInt(1, 5) roll in key 4000.
                    TerrainType res2 = Campaign.Current.MapSceneWrapper.GetFaceTerrainType(MobileParty.MainParty.CurrentNavigationFace);
                    if (res2 == TerrainType.Desert || res2 == TerrainType.Dune)
                    {
                        item40 = 1;
                        int result2 = MBRandom.RandomInt(1, 5);
                        FourberieBehavior._crimeValue.Remove(4000);
                        FourberieBehavior._crimeValue.Add(4000, result2);
                    }
                    // Level passed to the mission: 1 for bandit captors, 2 for any other captor,
                    // in an army or not and whatever its size, and 0 if the captor has no mobile
                    // party.
                    if (captorParty != null)
                    {
                        _partyTempEscape = captorParty;
                        if (captorParty.IsBandit)
                        {
                            result = 1;
                        }
                        else if (captorParty.Army != null)
                        {
                            int helper3 = captorParty.Army.TotalHealthyMembers;
                            if (helper3 >= 150)
                            {
                                result = 2;
                            }
                            else
                            {
                                result = 2;
                            }
                        }
                        else
                        {
                            int helper3 = captorParty.MemberRoster.TotalHealthyCount;
                            if (helper3 >= 150)
                            {
                                result = 2;
                            }
                            else
                            {
                                result = 2;
                            }
                        }
                    }
                    OpenMissionWithSettingPreviousLocation("fo_escapecamp", result, item40);
                }
            });

            // Escape from a settlement prison: the same wait and night checks apply, then the
            // civilian set takes the captive's outfit and dagger, and the current settlement's
            // prison location opens as a mission.
            obj.AddGameMenuOption("settlement_wait", "fourb_escape_set", "{=Fov12xx73}Break free", breakFree_cond, delegate
            {
                if (FourberieBehavior._crimeValue.TryGetValue(403, out var res))
                {
                    int time = res - PlayerCaptivity.CaptiveTimeInDays;
                    if (time > 0)
                    {
                        InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov123x223}Too early to try... Your captors are watching you closely.").ToString(), Colors.Red));
                        return;
                    }
                }
                float h = CampaignTime.Now.CurrentHourInDay;
                if (5 <= h && h <= 22)
                {
                    InformationManager.DisplayMessage(new InformationMessage(new TextObject("{=Fov12xx78}Wait until nightfall before trying to break free...").ToString(), Colors.Red));
                    return;
                }
                Settlement curSet = Settlement.CurrentSettlement;
                PlayerCaptivity.EndCaptivity();
                FourberieBehavior._equipbckup = Hero.MainHero.CivilianEquipment.Clone(false);
                FourberieBehavior._equipbckup2 = Hero.MainHero.BattleEquipment.Clone(false);
                Hero.MainHero.CivilianEquipment.FillFrom(MBObjectManager.Instance.GetObject<CharacterObject>("fb_slave_empire").FirstCivilianEquipment, true);
                ItemObject item = MBObjectManager.Instance.GetObject<ItemObject>("pugio");
                Hero.MainHero.CivilianEquipment.AddEquipmentToSlotWithoutAgent(EquipmentIndex.Weapon0, new EquipmentElement(item));
                LocationComplex locationComplex = curSet.LocationComplex;
                // Towns and castles get a fresh location encounter; other settlement types keep
                // whatever LocationEncounter was already set.
                if (curSet.IsTown)
                {
                    PlayerEncounter.LocationEncounter = new TownEncounter(curSet);
                }
                else if (curSet.IsCastle)
                {
                    PlayerEncounter.LocationEncounter = new CastleEncounter(curSet);
                }
                EncounterManager.StartSettlementEncounter(MobileParty.MainParty, curSet);
                // LocationComplex.Current is read after StartSettlementEncounter has entered the
                // settlement.
                PlayerEncounter.LocationEncounter.CreateAndOpenMissionController(LocationComplex.Current.GetLocationWithId("prison"));
                FourberieBehavior._crimeValue.Remove(110);
                // State 3 makes the next game menu restore equipment without leaving the
                // encounter; key 110 is reset to 0 first.
                FourberieBehavior._crimeValue.Add(110, 0);

                FourberieBehavior._crimeValue.Remove(400);
                FourberieBehavior._crimeValue.Add(400, 3);
            });
        }

        /// <summary>
        /// Shared by both Break free options: the tooltip shows the wait stored in key 403, and the
        /// option stays visible but disabled when the captor is a lord party with fewer than 50
        /// healthy troops.
        /// </summary>
        private bool breakFree_cond(MenuCallbackArgs args)
        {
            if (FourberieBehavior._crimeValue.TryGetValue(403, out var res))
            {
                args.Tooltip = new TextObject("{=Fov12xx76}One attempt every {DAY} day(s) of captivity (-1 day per 100 in Roguery).").SetTextVariable("DAY", res);
            }
            args.optionLeaveType = GameMenuOption.LeaveType.Escape;
            bool flag = false;
            bool item = true;
            TextObject item2 = new TextObject("OK");
            if (PlayerCaptivity.IsCaptive && PlayerCaptivity.CaptorParty != null)
            {
                MobileParty captorParty = PlayerCaptivity.CaptorParty.MobileParty;
                if (captorParty != null && captorParty.IsLordParty && captorParty.MemberRoster.TotalHealthyCount < 50)
                {
                    flag = true;
                    item = false;
                    item2 = new TextObject("{=Fov12xx77}The guards have been ordered to watch you closely (captor party must be above 50 troops).");
                }
            }
            return Helpers.MenuHelper.SetOptionProperties(args, item, flag, item2);
        }

        /// <summary>
        /// Fills the escape camp with the captor's troops: guards, hostile to the player, on the
        /// patrol points, then resting troops, neutral sub agents, on the common points. Both
        /// groups are capped by the healthy troops listed, and by the free points of their tag.
        /// </summary>
        private void EscLocationCharactersAreReadyToSpawn(Dictionary<string, int> unusedUsablePointCount)
        {
            // The spawn event fires for every location, so only the escape camp gets these troops.
            if (Settlement.CurrentSettlement != null && CampaignMission.Current.Location != null && CampaignMission.Current.Location.StringId == "fo_escapecamp")
            {
                PrepareGuardsToSpawn(_partyTempEscape);
                int troops = 0;
                foreach ((CharacterObject, int) item in FourbSafeHouseBehavior._listTroopsToSpawn)
                {
                    troops += item.Item2;
                }
                // TryGetValue leaves 0 when a tag is absent, so that group spawns nobody. Example:
                // 30 healthy troops, 20 patrol points and 40 common points give 20 guards and 10
                // resting troops.
                unusedUsablePointCount.TryGetValue("sp_guard_patrol", out int patrolPoints);
                int guards = System.Math.Min(troops, patrolPoints);
                FourbEscapeSpawner.AddEscapeCharacters(LocationCharacter.CharacterRelations.Enemy, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddStandGuardBehaviors), "sp_guard_patrol", "_guard", guards, _escapePhase);
                unusedUsablePointCount.TryGetValue("npc_common", out int commonPoints);
                FourbEscapeSpawner.AddEscapeCharacters(LocationCharacter.CharacterRelations.Neutral, new LocationCharacter.AddBehaviorsDelegate(FBehaviorSets.FourbAddFixedCharacterBehaviors), "npc_common", "_warrior_in_tavern", System.Math.Min(troops - guards, commonPoints), _escapePhase);
            }
        }

        /// <summary>
        /// Rebuilds the shared FourbSafeHouseBehavior._listTroopsToSpawn from the party, or from
        /// every party of its army, as (troop, healthy count) pairs with heroes skipped; a troop
        /// whose members are all wounded is still listed with 0. Returns the healthy count of
        /// troops above tier 5.
        /// </summary>
        public static int PrepareGuardsToSpawn(MobileParty mobileParty)
        {
            Fourberie.FourbSafeHouseBehavior._listTroopsToSpawn.Clear();
            int num = 0;
            if (mobileParty.Army != null)
            {
                foreach (MobileParty party in mobileParty.Army.Parties)
                {
                    if (party == null)
                    {
                        continue;
                    }
                    foreach (TroopRosterElement item in party.MemberRoster.GetTroopRoster())
                    {
                        if (!item.Character.IsHero)
                        {
                            int num2 = item.Number - item.WoundedNumber;
                            Fourberie.FourbSafeHouseBehavior._listTroopsToSpawn.Add((item.Character, num2));
                            if (item.Character.Tier > 5)
                            {
                                num += num2;
                            }
                        }
                    }
                }
            }
            else
            {
                foreach (TroopRosterElement item2 in mobileParty.MemberRoster.GetTroopRoster())
                {
                    if (!item2.Character.IsHero)
                    {
                        int num3 = item2.Number - item2.WoundedNumber;
                        Fourberie.FourbSafeHouseBehavior._listTroopsToSpawn.Add((item2.Character, num3));
                        if (item2.Character.Tier > 5)
                        {
                            num += num3;
                        }
                    }
                }
            }
            return num;
        }
        /// <summary>
        /// Uses the nearest village as the host for the escape camp, enters it through a village
        /// encounter and opens the camp mission with the given level and biome.
        /// </summary>
        private static void OpenMissionWithSettingPreviousLocation(string missionLocationId, int lvl, int biome)
        {
            Settlement nearest = Helpers.SettlementHelper.FindNearestVillage(null, null);

            LocationComplex complex = nearest.LocationComplex;
            // The private _locations dictionary is read by reflection, any earlier camp entry is
            // replaced, and the shared location is attached to this complex so GetLocationWithId
            // can find it.
            FieldInfo field = complex.GetType().GetField("_locations", BindingFlags.NonPublic | BindingFlags.Instance);
            Dictionary<string, Location> _locations = (Dictionary<string, Location>)field.GetValue(complex);
            if (_locations.ContainsKey("fo_escapecamp"))
            {
                _locations.Remove("fo_escapecamp");
            }
            _escapePhase.SetOwnerComplex(complex);
            _locations.Add("fo_escapecamp", _escapePhase);
            if (field != null)
            {
                field.SetValue(complex, _locations);
            }

            PlayerEncounter.LocationEncounter = new VillageEncounter(nearest);
            // State 0 is set before the mission opens; EscOnMissionEnded turns it into 1 unless
            // something else changed it first.
            FourberieBehavior._crimeValue.Remove(400);
            FourberieBehavior._crimeValue.Add(400, 0);

            EncounterManager.StartSettlementEncounter(MobileParty.MainParty, nearest);

            Campaign.Current.GameMenuManager.NextLocation = complex.GetLocationWithId(missionLocationId);

            CreateAndOpenMissionController(Campaign.Current.GameMenuManager.NextLocation, lvl, biome);
            Campaign.Current.GameMenuManager.NextLocation = null;
            Campaign.Current.GameMenuManager.PreviousLocation = null;
        }

        /// <summary>
        /// Handles only the escape camp. lvl 0 to 3 chooses the tag passed to OpenVillageMission,
        /// "" for 0 and "civilian level_N" otherwise, and biome is used as the scene index. Any
        /// other location or level returns null.
        /// </summary>
        public static IMission CreateAndOpenMissionController(Location nextLocation, int lvl, int biome, Location previousLocation = null, CharacterObject talkToChar = null, string playerSpecialSpawnTag = null)
        {
            IMission result = null;
            if (nextLocation.StringId == "fo_escapecamp")
            {
                if (lvl == 0)
                {
                    result = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation, talkToChar, "");
                }
                else
                {
                    if (lvl == 1)
                    {
                        result = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation, talkToChar, "civilian level_1");
                    }
                    else
                    {
                        if (lvl == 2)
                        {
                            result = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation, talkToChar, "civilian level_2");
                        }
                        else
                        {
                            if (lvl == 3)
                            {
                                result = SandBoxMissions.OpenVillageMission(nextLocation.GetSceneName(biome), nextLocation, talkToChar, "civilian level_3");
                            }
                        }
                    }
                }
            }
            return result;
        }
        /// <summary>
        /// Saves nothing, so the static camp location and captor party are not kept across save and
        /// load.
        /// </summary>
        public override void SyncData(IDataStore dataStore)
        {
        }
    }
}
