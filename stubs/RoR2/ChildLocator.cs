// Stand-in for the host: the game's ChildLocator, a model's named child transforms (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    public partial class ChildLocator : MonoBehaviour
    {
        [Serializable]
        public struct NameTransformPair
        {
            public string name;
            public Transform transform;
        }

        public NameTransformPair[] transformPairs = new NameTransformPair[0];

        public int FindChildIndex(string childName)
        {
            for (int i = 0; i < transformPairs.Length; i++)
                if (transformPairs[i].name == childName) return i;
            return -1;
        }

        public Transform FindChild(string childName) => FindChild(FindChildIndex(childName));

        public Transform FindChild(int childIndex)
            => childIndex >= 0 && childIndex < transformPairs.Length ? transformPairs[childIndex].transform : null;
    }
}
