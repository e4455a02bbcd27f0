// Stand-in for the host: the game's EntityStateCatalog, the registry of entity state types (the game can't be had here).
using System;
using System.Collections.Generic;
using EntityStates;

namespace RoR2
{
    public static partial class EntityStateCatalog
    {
        private static readonly Dictionary<string, Type> registered = new Dictionary<string, Type>();

        // The content loader registers every content pack's entity state types here.
        internal static void Register(IEnumerable<Type> stateTypes)
        {
            foreach (Type type in stateTypes)
                if (type != null && type.IsSubclassOf(typeof(EntityState))) registered[type.FullName] = type;
        }

        // A registered type by its full name, else any loaded EntityState type of that name.
        internal static Type FindStateType(string typeName)
        {
            if (string.IsNullOrEmpty(typeName)) return null;
            if (registered.TryGetValue(typeName, out Type found)) return found;
            Type type = Type.GetType(typeName);
            if (type == null)
                foreach (var assembly in AppDomain.CurrentDomain.GetAssemblies())
                    if ((type = assembly.GetType(typeName)) != null) break;
            return type != null && type.IsSubclassOf(typeof(EntityState)) ? type : null;
        }

        internal static EntityState InstantiateState(Type stateType) => (EntityState)Activator.CreateInstance(stateType);
    }
}
