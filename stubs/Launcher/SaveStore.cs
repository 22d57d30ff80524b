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
using TaleWorlds.CampaignSystem.Party;
using TaleWorlds.CampaignSystem.Roster;
using TaleWorlds.CampaignSystem.Settlements;
using TaleWorlds.Core;
using TaleWorlds.ObjectSystem;
using TaleWorlds.SaveSystem;

namespace Launcher
{
    // Saves and loads the campaign behaviours' SyncData as a JSON file:
    // { "Behaviors": { "<behaviour type>": { "<key>": value, ... }, ... } }.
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

        public static void Save(string path)
        {
            JsonObject behaviors = new JsonObject();
            foreach (CampaignBehaviorBase behavior in Behaviors())
            {
                DataStore store = new DataStore(behavior, new JsonObject(), true);
                behavior.SyncData(store);
                behaviors[behavior.GetType().FullName] = store.Section;
            }
            JsonObject root = new JsonObject { ["Behaviors"] = behaviors };
            File.WriteAllText(path, root.ToJsonString(new JsonSerializerOptions { WriteIndented = true }));
        }

        // Assigns the stored values back, then tells the behaviours the game was loaded.
        public static void Load(string path)
        {
            JsonObject behaviors = JsonNode.Parse(File.ReadAllText(path))["Behaviors"].AsObject();
            foreach (CampaignBehaviorBase behavior in Behaviors())
            {
                JsonObject section = behaviors[behavior.GetType().FullName] as JsonObject ?? new JsonObject();
                behavior.SyncData(new DataStore(behavior, section, false));
            }
            CampaignEventDispatcher.Instance.OnGameLoaded(Campaign.Current.CampaignGameStarter);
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
