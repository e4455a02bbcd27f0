// Stand-in for the host: the game's DestroyOnTimer, which destroys its object after a while (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class DestroyOnTimer : MonoBehaviour
    {
        public float duration;
        private float age;

        private void FixedUpdate()
        {
            age += Time.fixedDeltaTime;
            if (age >= duration) Destroy(gameObject);
        }
    }
}
