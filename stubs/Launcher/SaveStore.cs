// Stand-in for the game host: only what this project calls.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.Json;
using System.Text.Json.Nodes;
using TaleWorlds.CampaignSystem;
using TaleWorlds.CampaignSystem.Encounters;
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Party.PartyComponents;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.Library;
using TaleWorlds.Localization;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Launcher
{
    // Saves and loads the campaign behaviours' SyncData as a JSON file:
    // { "World": { ... }, "Behaviors": { "<behaviour type>": { "<key>": value, ... }, ... } }.
    // "World" is the campaign state that the module's jobs create, change or refer to (see SaveWorld),
    // world objects by their string ids; a load puts it back before the behaviours' SyncData.
    // Values: primitives and strings as JSON values, enums by name, CampaignTime as its hours,
    // world objects as { "Type": "<type>", "Id": "<string id>" } (a settlement component by its
    // settlement's id), lists as arrays, dictionaries as arrays of [key, value] pairs,
    // item rosters as arrays of { "Item", "Amount" }, equipment as { "IsCivilian", "Slots" }.
    public static class SaveStore
    {
        // Loads every non-abstract SaveableTypeDefiner of the given module assemblies, once each.
        public static void LoadDefiners(IEnumerable<Assembly> moduleAssemblies)
        {
            foreach (Assembly assembly in moduleAssemblies)
            {
                foreach (Type type in assembly.GetTypes().Where(t => typeof(SaveableTypeDefiner).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    if (!SaveableTypeDefiner.Loaded.Any(d => d.GetType() == type))
                    {
                        SaveableTypeDefiner.Load((SaveableTypeDefiner)Activator.CreateInstance(type, true));
                    }
                }
            }
        }

        /// <summary>
        /// The behaviours' data and the world are written as indented JSON text. The game's own
        /// save files are binary, written by its save system.
        /// </summary>
        public static void Save(string path)
        {
            JsonObject behaviors = new JsonObject();
            foreach (CampaignBehaviorBase behavior in Behaviors())
            {
                DataStore store = new DataStore(behavior, new JsonObject(), true);
                behavior.SyncData(store);
                behaviors[behavior.GetType().FullName] = store.Section;
            }
            JsonObject root = new JsonObject { ["World"] = SaveWorld(), ["Behaviors"] = behaviors };
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        // Assigns the stored values back, then tells the behaviours the game was loaded.
        public static void Load(string path)
        {
            JsonNode root = JsonNode.Parse(File.ReadAllText(path));
            JsonObject behaviors = root["Behaviors"].AsObject();
            LoadWorld(root["World"]);
            foreach (CampaignBehaviorBase behavior in Behaviors())
            {
                JsonObject section = behaviors[behavior.GetType().FullName] as JsonObject ?? new JsonObject();
                behavior.SyncData(new DataStore(behavior, section, false));
            }
            CampaignEventDispatcher.Instance.OnGameLoaded(Campaign.Current.CampaignGameStarter);
            // As in the game, it loads where it was saved: inside a settlement at its menu (the host
            // opens it), else on the map.
            PlayerEncounter.Finish(false);
            MobileParty main = MobileParty.MainParty;
            if (main.CurrentSettlement != null)
            {
                EncounterManager.StartSettlementEncounter(main, main.CurrentSettlement);
            }
        }

        // The clock; the parties (kind, rosters, items, gold, owner, home, name, place and orders;
        // the main party its rosters, items, food, morale, position and settlement); heroes' gold,
        // health, state, relations, skills and the settlement they stay in (the party a hero is in
        // is its roster's); clans' kingdoms, crime ratings and stances; settlements' values
        // (a village's state), owners, market and prisoners.
        private static JsonObject SaveWorld()
        {
            MobileParty main = MobileParty.MainParty;
            JsonObject mainParty = SaveContents(main);
            mainParty["Food"] = main.UneatenFood;
            mainParty["Morale"] = main.RecentEventsMorale;
            mainParty["Position"] = SaveVec(main.Position2D);
            mainParty["Settlement"] = main.CurrentSettlement?.StringId;
            List<IFaction> factions = Kingdom.All.Cast<IFaction>().Concat(Clan.All.Where(c => c.Kingdom == null)).ToList();
            return new JsonObject
            {
                ["Hours"] = Campaign.Current.HoursNow,
                ["MainParty"] = mainParty,
                ["Parties"] = Array(MobileParty.All.Where(p => !p.IsMainParty), SaveParty),
                ["Heroes"] = Array(MBObjectManager.Instance.GetObjectTypeList<Hero>(), h => new JsonObject
                {
                    ["Id"] = h.StringId,
                    ["Gold"] = h.Gold,
                    ["HitPoints"] = h.HitPoints,
                    ["State"] = h.HeroState.ToString(),
                    ["Settlement"] = h.StayingInSettlement?.StringId,
                    ["Relations"] = new JsonObject(h.Relations.Select(r => KeyValuePair.Create(r.Key.StringId, (JsonNode)r.Value))),
                    ["Skills"] = new JsonObject(h.Skills.Select(k => KeyValuePair.Create(k.StringId, (JsonNode)new JsonArray(h.GetSkillValue(k), h.GetSkillXp(k)))))
                }),
                ["Clans"] = Array(Clan.All, c => new JsonObject { ["Id"] = c.StringId, ["Kingdom"] = c.Kingdom?.StringId, ["Crime"] = c.MainHeroCrimeRating }),
                ["Kingdoms"] = Array(Kingdom.All, k => new JsonObject { ["Id"] = k.StringId, ["Crime"] = k.MainHeroCrimeRating }),
                ["Stances"] = Array(factions.SelectMany((a, i) => factions.Skip(i + 1).Select(b => FactionManager.GetStance(a, b))), l => new JsonArray(l.Faction1.StringId, l.Faction2.StringId, l.StanceType.ToString())),
                ["Settlements"] = Array(Settlement.All, SaveSettlement)
            };
        }

        private static JsonObject SaveContents(MobileParty party)
        {
            return new JsonObject { ["Id"] = party.StringId, ["Members"] = SaveTroops(party.MemberRoster), ["Prisoners"] = SaveTroops(party.PrisonRoster), ["Items"] = Encode(party.ItemRoster, typeof(ItemRoster), null), ["Gold"] = party.PartyTradeGold };
        }

        // A party is made again from its kind, clan, owner, home and boss flag.
        private static JsonObject SaveParty(MobileParty party)
        {
            JsonObject o = SaveContents(party);
            o["Kind"] = party.PartyComponent?.GetType().Name;
            o["Clan"] = party.ActualClan?.StringId;
            o["Owner"] = party.PartyComponent?.PartyOwner?.StringId;
            o["Home"] = party.HomeSettlement?.StringId;
            o["Boss"] = party.IsBanditBossParty;
            o["Name"] = party.CustomName?.ToString();
            o["Position"] = SaveVec(party.Position2D);
            o["Settlement"] = party.CurrentSettlement?.StringId;
            o["Visible"] = party.IsVisible;
            o["Quest"] = party.IsCurrentlyUsedByAQuest;
            o["Orders"] = party.DefaultBehavior.ToString();
            o["TargetParty"] = party.TargetParty?.StringId;
            o["TargetSettlement"] = party.TargetSettlement?.StringId;
            o["TargetPosition"] = SaveVec(party.TargetPosition);
            o["Aggressiveness"] = party.Aggressiveness;
            o["IgnoredUntil"] = party.IgnoredUntil.ToHours;
            o["AiDisabled"] = party.Ai.IsDisabled;
            o["AiDisabledUntil"] = party.Ai.DisabledUntil.ToHours;
            o["NoDecisions"] = party.Ai.DoNotMakeNewDecisions;
            o["NoAttackUntil"] = party.Ai.DoNotAttackMainPartyUntil.ToHours;
            return o;
        }

        private static JsonObject SaveSettlement(Settlement s)
        {
            JsonObject o = new JsonObject
            {
                ["Id"] = s.StringId,
                ["Militia"] = s.Militia,
                ["Walls"] = Array(s.SettlementWallSectionHitPointsRatioList, r => r),
                ["Alleys"] = Array(s.Alleys, a => a.Owner?.StringId),
                ["Market"] = Encode(s.ItemRoster, typeof(ItemRoster), null),
                ["Prisoners"] = SaveTroops(s.Party.PrisonRoster)
            };
            if (s.Town != null)
            {
                o["Security"] = s.Town.Security;
                o["Prosperity"] = s.Town.Prosperity;
                o["Loyalty"] = s.Town.Loyalty;
                o["Food"] = s.Town.FoodStocks;
                o["Workshops"] = Array(s.Town.Workshops, w => w.Owner?.StringId);
            }
            if (s.Village != null)
            {
                o["VillageState"] = s.Village.VillageState.ToString();
            }
            return o;
        }

        private static JsonArray SaveTroops(TroopRoster roster)
        {
            return Array(roster.GetTroopRoster(), e => new JsonObject { ["Troop"] = e.Character.StringId, ["Number"] = e.Number, ["Wounded"] = e.WoundedNumber, ["Xp"] = e.Xp });
        }

        private static JsonArray SaveVec(Vec2 v)
        {
            return new JsonArray(v.x, v.y);
        }

        private static JsonArray Array<T>(IEnumerable<T> items, Func<T, JsonNode> encode)
        {
            return new JsonArray(items.Select(encode).ToArray());
        }

        // Puts the saved world back: parties not in the save leave, missing ones are made again.
        private static void LoadWorld(JsonNode world)
        {
            Campaign.Current.HoursNow = (double)world["Hours"];
            JsonArray parties = world["Parties"].AsArray();
            foreach (MobileParty gone in MobileParty.All.Where(p => !p.IsMainParty && !parties.Any(o => (string)o["Id"] == p.StringId)).ToList())
            {
                gone.RemoveParty();
            }
            foreach (JsonNode o in parties.Where(o => FindParty(o["Id"]) == null))
            {
                CreateParty(o);
            }
            foreach (JsonNode o in parties)
            {
                LoadParty(FindParty(o["Id"]), o);
            }
            MobileParty main = MobileParty.MainParty;
            LoadContents(main, world["MainParty"]);
            main.UneatenFood = (float)world["MainParty"]["Food"];
            main.RecentEventsMorale = (float)world["MainParty"]["Morale"];
            main.Position2D = LoadVec(world["MainParty"]["Position"]);
            main.CurrentSettlement = Get<Settlement>(world["MainParty"]["Settlement"]);
            foreach (JsonNode o in world["Heroes"].AsArray())
            {
                Hero hero = Get<Hero>(o["Id"]);
                hero.Gold = (int)o["Gold"];
                hero.HitPoints = (int)o["HitPoints"];
                hero.ChangeState(Enum.Parse<Hero.CharacterStates>((string)o["State"]));
                hero.StayingInSettlement = Get<Settlement>(o["Settlement"]);
                foreach (KeyValuePair<string, JsonNode> relation in o["Relations"].AsObject())
                {
                    hero.SetRelation(Get<Hero>(relation.Key), (int)relation.Value);
                }
                foreach (KeyValuePair<string, JsonNode> skill in o["Skills"].AsObject())
                {
                    SkillObject skillObject = (SkillObject)typeof(DefaultSkills).GetProperty(skill.Key).GetValue(null);
                    hero.SetSkillValue(skillObject, (int)skill.Value[0]);
                    hero.SetSkillXp(skillObject, (float)skill.Value[1]);
                }
            }
            foreach (JsonNode o in world["Clans"].AsArray())
            {
                Clan clan = Get<Clan>(o["Id"]);
                clan.Kingdom = Get<Kingdom>(o["Kingdom"]);
                clan.MainHeroCrimeRating = (float)o["Crime"];
            }
            foreach (JsonNode o in world["Kingdoms"].AsArray())
            {
                Get<Kingdom>(o["Id"]).MainHeroCrimeRating = (float)o["Crime"];
            }
            foreach (JsonNode link in world["Stances"].AsArray())
            {
                FactionManager.GetStance(FindFaction(link[0]), FindFaction(link[1])).StanceType = Enum.Parse<StanceType>((string)link[2]);
            }
            foreach (JsonNode o in world["Settlements"].AsArray())
            {
                LoadSettlement(Get<Settlement>(o["Id"]), o);
            }
        }

        private static void CreateParty(JsonNode o)
        {
            string id = (string)o["Id"];
            switch ((string)o["Kind"])
            {
                case nameof(BanditPartyComponent):
                    BanditPartyComponent.CreateLooterParty(id, Get<Clan>(o["Clan"]), Get<Settlement>(o["Home"]), (bool)o["Boss"]);
                    break;
                case nameof(CaravanPartyComponent):
                    CaravanPartyComponent.CreateCaravanParty(Get<Hero>(o["Owner"]), Get<Settlement>(o["Home"])).StringId = id;
                    break;
                default:
                    MobileParty.CreateParty(id);
                    break;
            }
        }

        private static void LoadContents(MobileParty party, JsonNode o)
        {
            LoadTroops(party.MemberRoster, o["Members"]);
            LoadTroops(party.PrisonRoster, o["Prisoners"]);
            LoadItems(party.ItemRoster, o["Items"]);
            party.PartyTradeGold = (int)o["Gold"];
        }

        private static void LoadParty(MobileParty party, JsonNode o)
        {
            LoadContents(party, o);
            party.ActualClan = Get<Clan>(o["Clan"]);
            Settlement home = Get<Settlement>(o["Home"]);
            if (party.HomeSettlement != home)
            {
                party.SetCustomHomeSettlement(home);
            }
            party.SetCustomName(o["Name"] == null ? null : new TextObject((string)o["Name"]));
            party.Position2D = LoadVec(o["Position"]);
            party.CurrentSettlement = Get<Settlement>(o["Settlement"]);
            party.IsVisible = (bool)o["Visible"];
            party.SetPartyUsedByQuest((bool)o["Quest"]);
            party.DefaultBehavior = Enum.Parse<AiBehavior>((string)o["Orders"]);
            party.TargetParty = FindParty(o["TargetParty"]);
            party.TargetSettlement = Get<Settlement>(o["TargetSettlement"]);
            party.TargetPosition = LoadVec(o["TargetPosition"]);
            party.Aggressiveness = (float)o["Aggressiveness"];
            party.IgnoreByOtherPartiesTill(LoadTime(o["IgnoredUntil"]));
            party.Ai.IsDisabled = (bool)o["AiDisabled"];
            party.Ai.DisabledUntil = LoadTime(o["AiDisabledUntil"]);
            party.Ai.SetDoNotMakeNewDecisions((bool)o["NoDecisions"]);
            party.Ai.DoNotAttackMainPartyUntil = LoadTime(o["NoAttackUntil"]);
        }

        private static void LoadSettlement(Settlement s, JsonNode o)
        {
            s.Militia = (float)o["Militia"];
            JsonArray walls = o["Walls"].AsArray();
            for (int i = 0; i < walls.Count; i++)
            {
                s.SetWallSectionHitPointsRatioAtIndex(i, (float)walls[i]);
            }
            JsonArray alleys = o["Alleys"].AsArray();
            for (int i = 0; i < alleys.Count; i++)
            {
                s.Alleys[i].SetOwner(Get<Hero>(alleys[i]));
            }
            if (s.Village != null)
            {
                s.Village.VillageState = Enum.Parse<Village.VillageStates>((string)o["VillageState"]);
            }
            LoadItems(s.ItemRoster, o["Market"]);
            LoadTroops(s.Party.PrisonRoster, o["Prisoners"]);
            if (s.Town != null)
            {
                s.Town.Security = (float)o["Security"];
                s.Town.Prosperity = (float)o["Prosperity"];
                s.Town.Loyalty = (float)o["Loyalty"];
                s.Town.FoodStocks = (float)o["Food"];
                JsonArray workshops = o["Workshops"].AsArray();
                for (int i = 0; i < workshops.Count; i++)
                {
                    s.Town.Workshops[i].Owner = Get<Hero>(workshops[i]);
                }
            }
        }

        private static void LoadTroops(TroopRoster roster, JsonNode node)
        {
            roster.Clear();
            foreach (JsonNode e in node.AsArray())
            {
                roster.AddToCounts(Get<CharacterObject>(e["Troop"]), (int)e["Number"], false, (int)e["Wounded"], (int)e["Xp"]);
            }
        }

        private static void LoadItems(ItemRoster roster, JsonNode node)
        {
            roster.Clear();
            roster.Add((ItemRoster)Decode(node, typeof(ItemRoster), null));
        }

        private static Vec2 LoadVec(JsonNode node)
        {
            return new Vec2((float)node[0], (float)node[1]);
        }

        private static CampaignTime LoadTime(JsonNode node)
        {
            return (CampaignTime)Decode(node, typeof(CampaignTime), null);
        }

        private static T Get<T>(JsonNode id) where T : MBObjectBase
        {
            return MBObjectManager.Instance.GetObject<T>((string)id);
        }

        private static MobileParty FindParty(JsonNode id)
        {
            return MobileParty.All.FirstOrDefault(p => p.StringId == (string)id);
        }

        private static IFaction FindFaction(JsonNode id)
        {
            return (IFaction)Get<Kingdom>(id) ?? Get<Clan>(id);
        }

        private static List<CampaignBehaviorBase> Behaviors()
        {
            if (Campaign.Current?.CampaignGameStarter == null)
            {
                throw new InvalidOperationException("No campaign is running: there is nothing to save or load.");
            }
            return Campaign.Current.CampaignGameStarter.CampaignBehaviors.ToList();
        }

        private class DataStore : IDataStore
        {
            private readonly CampaignBehaviorBase _behavior;
            private readonly bool _isSaving;

            public DataStore(CampaignBehaviorBase behavior, JsonObject section, bool isSaving)
            {
                _behavior = behavior;
                Section = section;
                _isSaving = isSaving;
            }

            public JsonObject Section { get; }

            public bool SyncData<T>(string key, ref T data)
            {
                string where = "'" + key + "' of " + _behavior.GetType().FullName;
                CheckDefined(typeof(T), where);
                if (_isSaving)
                {
                    Section[key] = Encode(data, typeof(T), where);
                    return true;
                }
                if (!Section.ContainsKey(key))
                {
                    return false;
                }
                data = (T)Decode(Section[key], typeof(T), where);
                return true;
            }
        }

        // A List or Dictionary type must be defined by a loaded definer; the game defines none itself.
        private static void CheckDefined(Type type, string where)
        {
            if (IsContainer(type))
            {
                if (!SaveableTypeDefiner.IsContainerDefined(type))
                {
                    throw new InvalidOperationException("Cannot save " + where + ": the container type " + Name(type) + " is not defined by any loaded SaveableTypeDefiner.");
                }
                foreach (Type argument in type.GetGenericArguments())
                {
                    CheckDefined(argument, where);
                }
            }
            else if (!IsPlain(type) && !IsWorldObject(type) && type != typeof(ItemRoster) && type != typeof(Equipment))
            {
                throw new NotSupportedException("Cannot save " + where + ": the type " + Name(type) + " is not a saveable type.");
            }
        }

        private static bool IsContainer(Type type)
        {
            return type.IsGenericType && (type.GetGenericTypeDefinition() == typeof(List<>) || type.GetGenericTypeDefinition() == typeof(Dictionary<,>));
        }

        private static bool IsPlain(Type type)
        {
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(CampaignTime);
        }

        private static bool IsWorldObject(Type type)
        {
            return typeof(MBObjectBase).IsAssignableFrom(type) || typeof(MobileParty).IsAssignableFrom(type) || typeof(SettlementComponent).IsAssignableFrom(type);
        }

        private static string Name(Type type)
        {
            if (!type.IsGenericType)
            {
                return type.FullName;
            }
            string name = type.GetGenericTypeDefinition().FullName;
            return name.Substring(0, name.IndexOf('`')) + "<" + string.Join(", ", type.GetGenericArguments().Select(Name)) + ">";
        }

        private static JsonNode Encode(object value, Type type, string where)
        {
            if (value == null)
            {
                return null;
            }
            if (type.IsEnum)
            {
                return JsonValue.Create(value.ToString());
            }
            if (value is CampaignTime time)
            {
                return JsonValue.Create(time.ToHours);
            }
            if (IsPlain(type))
            {
                return JsonSerializer.SerializeToNode(value, type);
            }
            if (IsWorldObject(type))
            {
                string id = value is MBObjectBase obj ? obj.StringId : value is MobileParty party ? party.StringId : ((SettlementComponent)value).Settlement.StringId;
                return new JsonObject { ["Type"] = value.GetType().FullName, ["Id"] = id };
            }
            if (value is ItemRoster roster)
            {
                return new JsonArray(roster.Select(e => (JsonNode)new JsonObject { ["Item"] = Encode(e.EquipmentElement.Item, typeof(ItemObject), where), ["Amount"] = e.Amount }).ToArray());
            }
            if (value is Equipment equipment)
            {
                JsonArray slots = new JsonArray();
                for (int i = 0; i <= (int)EquipmentIndex.Gloves; i++)
                {
                    slots.Add(Encode(equipment.GetEquipmentFromSlot((EquipmentIndex)i).Item, typeof(ItemObject), where));
                }
                return new JsonObject { ["IsCivilian"] = equipment.IsCivilian, ["Slots"] = slots };
            }
            Type[] arguments = type.GetGenericArguments();
            JsonArray array = new JsonArray();
            if (type.GetGenericTypeDefinition() == typeof(List<>))
            {
                foreach (object item in (IList)value)
                {
                    array.Add(Encode(item, arguments[0], where));
                }
            }
            else
            {
                foreach (DictionaryEntry entry in (IDictionary)value)
                {
                    array.Add(new JsonArray(Encode(entry.Key, arguments[0], where), Encode(entry.Value, arguments[1], where)));
                }
            }
            return array;
        }

        private static object Decode(JsonNode node, Type type, string where)
        {
            if (node == null)
            {
                return type.IsValueType ? Activator.CreateInstance(type) : null;
            }
            if (type.IsEnum)
            {
                return Enum.Parse(type, node.GetValue<string>());
            }
            if (type == typeof(CampaignTime))
            {
                return typeof(CampaignTime).GetConstructor(BindingFlags.Instance | BindingFlags.NonPublic, new[] { typeof(double) }).Invoke(new object[] { node.GetValue<double>() });
            }
            if (IsPlain(type))
            {
                return node.Deserialize(type);
            }
            if (IsWorldObject(type))
            {
                return Resolve(node["Type"].GetValue<string>(), node["Id"].GetValue<string>());
            }
            if (type == typeof(ItemRoster))
            {
                ItemRoster roster = new ItemRoster();
                foreach (JsonNode element in node.AsArray())
                {
                    roster.AddToCounts((ItemObject)Decode(element["Item"], typeof(ItemObject), where), element["Amount"].GetValue<int>());
                }
                return roster;
            }
            if (type == typeof(Equipment))
            {
                Equipment equipment = new Equipment(node["IsCivilian"].GetValue<bool>());
                JsonArray slots = node["Slots"].AsArray();
                for (int i = 0; i < slots.Count; i++)
                {
                    equipment.AddEquipmentToSlotWithoutAgent((EquipmentIndex)i, new EquipmentElement((ItemObject)Decode(slots[i], typeof(ItemObject), where)));
                }
                return equipment;
            }
            Type[] arguments = type.GetGenericArguments();
            if (type.GetGenericTypeDefinition() == typeof(List<>))
            {
                IList list = (IList)Activator.CreateInstance(type);
                foreach (JsonNode item in node.AsArray())
                {
                    list.Add(Decode(item, arguments[0], where));
                }
                return list;
            }
            IDictionary dictionary = (IDictionary)Activator.CreateInstance(type);
            foreach (JsonNode pair in node.AsArray())
            {
                object key = Decode(pair[0], arguments[0], where);
                if (key != null)
                {
                    dictionary[key] = Decode(pair[1], arguments[1], where);
                }
            }
            return dictionary;
        }

        // Finds a world object again by its type and string id; an id no longer in the world gives null.
        private static object Resolve(string typeName, string id)
        {
            Type type = AppDomain.CurrentDomain.GetAssemblies().Select(a => a.GetType(typeName)).First(t => t != null);
            if (typeof(MobileParty).IsAssignableFrom(type))
            {
                return MobileParty.All.FirstOrDefault(p => p.StringId == id);
            }
            if (typeof(SettlementComponent).IsAssignableFrom(type))
            {
                return Settlement.Find(id)?.SettlementComponent;
            }
            MethodInfo getObject = typeof(MBObjectManager).GetMethod(nameof(MBObjectManager.GetObject)).MakeGenericMethod(type);
            return getObject.Invoke(MBObjectManager.Instance, new object[] { id });
        }
    }
}
