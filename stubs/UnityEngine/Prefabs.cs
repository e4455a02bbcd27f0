// Stand-in for the host: where the engine keeps prefabs, under one inactive object kept across scenes, so that they run no messages until instantiated (the engine can't be had here).
namespace UnityEngine
{
    internal static class Prefabs
    {
        private static GameObject holder;

        internal static Transform Holder
        {
            get
            {
                if (!holder)
                {
                    holder = new GameObject("Prefabs");
                    holder.SetActive(false);
                    Object.DontDestroyOnLoad(holder);
                }
                return holder.transform;
            }
        }

        /// <summary>Makes a prefab of a copy of the object, named as given.</summary>
        internal static GameObject Make(GameObject original, string name)
        {
            GameObject prefab = Object.Instantiate(original, Holder);
            prefab.name = name;
            return prefab;
        }

        /// <summary>Moves a newly built object under the holder, so that it is a prefab.</summary>
        internal static GameObject Keep(GameObject built)
        {
            built.transform.SetParent(Holder, false);
            return built;
        }
    }
}
