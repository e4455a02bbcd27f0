// Stand-in for the host: the game's application object, which loads the game's content and then raises onLoad (the game can't be had here).
using System;
using RoR2.ContentManagement;
using UnityEngine;

namespace RoR2
{
    public partial class RoR2Application : MonoBehaviour
    {
        public static event Action onLoad;

        /// <summary>True while no other player is in the game.</summary>
        public static bool isInSinglePlayer => NetworkUser.readOnlyInstancesList.Count < 2;

        /// <summary>The host calls this once the plugins have started: the game's content loads into the catalogs, then onLoad fires.</summary>
        public static void LoadGame()
        {
            ContentManager.LoadContent();
            onLoad?.Invoke();
        }
    }
}
