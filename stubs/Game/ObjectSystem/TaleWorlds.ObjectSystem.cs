// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;
using TaleWorlds.Library;

namespace TaleWorlds.ObjectSystem
{
    // A world object known by its string id.
    public class MBObjectBase
    {
        public MBObjectBase()
        {
        }

        public MBObjectBase(string stringId)
        {
            StringId = stringId;
        }

        public string StringId { get; set; }

        public override string ToString()
        {
            return StringId;
        }
    }

    // One registry per object type, keyed by string id.
    public class MBObjectManager
    {
        private readonly Dictionary<Type, Dictionary<string, MBObjectBase>> _registries = new Dictionary<Type, Dictionary<string, MBObjectBase>>();

        /// <summary>
        /// In this stub a manager exists from the start and any caller may replace it, whereas the
        /// game creates its instance through MBObjectManager.Init.
        /// </summary>
        public static MBObjectManager Instance { get; set; } = new MBObjectManager();

        public T RegisterObject<T>(T obj) where T : MBObjectBase
        {
            Type type = obj.GetType();
            if (!_registries.TryGetValue(type, out Dictionary<string, MBObjectBase> registry))
            {
                registry = new Dictionary<string, MBObjectBase>();
                _registries.Add(type, registry);
            }
            registry[obj.StringId] = obj;
            return obj;
        }

        public T GetObject<T>(string stringId) where T : MBObjectBase
        {
            if (stringId != null && _registries.TryGetValue(typeof(T), out Dictionary<string, MBObjectBase> registry) && registry.TryGetValue(stringId, out MBObjectBase obj))
            {
                return (T)obj;
            }
            return null;
        }

        public MBList<T> GetObjectTypeList<T>() where T : MBObjectBase
        {
            MBList<T> list = new MBList<T>();
            if (_registries.TryGetValue(typeof(T), out Dictionary<string, MBObjectBase> registry))
            {
                list.AddRange(registry.Values.Cast<T>());
            }
            return list;
        }
    }
}
