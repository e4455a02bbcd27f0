// Stand-in for the host: the game's application object, which loads the game's content and then raises onLoad (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    public class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;

        /// <summary>The host calls this once the plugins have started: the game's content loads, then onLoad fires.</summary>
        public static void LoadGame()
        {
            onLoad?.Invoke();
        }
    }
}
