// Stand-in for the host: the game's ModelLocator, which points a body at its model (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class ModelLocator : MonoBehaviour
    {
        [SerializeField]
        private Transform _modelTransform;
        public Transform modelBaseTransform;

        public Transform modelTransform
        {
            get => _modelTransform;
            set => _modelTransform = value;
        }
    }
}
