// Stand-in for the host: the game's ShakeEmitter, a camera shake around a point for a while (the game can't be had here).
using UnityEngine;

namespace RoR2
{
    public partial class ShakeEmitter : MonoBehaviour
    {
        public Wave wave;
        public float duration;
        public float radius;
        private float age;

        private void Update()
        {
            age += Time.deltaTime;
            if (age > duration) Destroy(gameObject);
        }

        public static ShakeEmitter CreateSimpleShakeEmitter(Vector3 position, Wave wave, float duration, float radius, bool scaleShakeRadiusWithLocalScale)
        {
            var go = new GameObject("ShakeEmitter");
            go.transform.position = position;
            ShakeEmitter emitter = go.AddComponent<ShakeEmitter>();
            emitter.wave = wave;
            emitter.duration = duration;
            emitter.radius = radius;
            return emitter;
        }
    }
}
