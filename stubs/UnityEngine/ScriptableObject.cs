// Stand-in for the host: UnityEngine's ScriptableObject (the engine can't be had here).
using System;

namespace UnityEngine
{
    // A data object; not on a game object, so the frame loop does not drive it.
    public class ScriptableObject : Object
    {
        public static T CreateInstance<T>() where T : ScriptableObject => (T)CreateInstance(typeof(T));

        public static ScriptableObject CreateInstance(Type type)
        {
            if (type == null || !typeof(ScriptableObject).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError("Instance of " + type + " couldn't be created because it is not a ScriptableObject.");
                return null;
            }
            return (ScriptableObject)Activator.CreateInstance(type, true);
        }
    }
}
