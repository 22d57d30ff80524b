// Stand-in for the game host: only what this project calls.
using System;
using System.Collections.Generic;
using System.Linq;

namespace TaleWorlds.SaveSystem
{
    // A module's saveable types. The host calls Load for each definer of the loaded modules;
    // a save can then ask whether a container type is defined.
    public abstract class SaveableTypeDefiner
    {
        public static readonly List<SaveableTypeDefiner> Loaded = new List<SaveableTypeDefiner>();

        private readonly Dictionary<Type, int> _classDefinitions = new Dictionary<Type, int>();
        private readonly List<Type> _containerDefinitions = new List<Type>();

        protected SaveableTypeDefiner(int saveBaseId)
        {
            SaveBaseId = saveBaseId;
        }

        public int SaveBaseId { get; }

        public static void Load(SaveableTypeDefiner definer)
        {
            definer.DefineClassTypes();
            definer.DefineContainerDefinitions();
            Loaded.Add(definer);
        }

        public static bool IsContainerDefined(Type type)
        {
            return Loaded.Any(definer => definer._containerDefinitions.Contains(type));
        }

        protected virtual void DefineClassTypes()
        {
        }

        protected virtual void DefineContainerDefinitions()
        {
        }

        // The saved id is the definer's base id plus the local id.
        protected void AddClassDefinition(Type type, int saveId)
        {
            _classDefinitions[type] = SaveBaseId + saveId;
        }

        protected void ConstructContainerDefinition(Type type)
        {
            _containerDefinitions.Add(type);
        }
    }
}
