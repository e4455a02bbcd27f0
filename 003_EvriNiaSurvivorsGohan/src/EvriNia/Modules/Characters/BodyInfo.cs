using UnityEngine;

namespace EvriNia.Modules.Characters
{
    /// <summary>
    /// Plain settings holder for a survivor's body; what is left unset keeps these defaults.
    /// </summary>
    public class BodyInfo
    {
        public string bodyName;
        public string bodyNameToken;
        public string subtitleNameToken;

        public Texture characterPortrait;
        public Color bodyColor = Color.white;
        /// <summary>
        /// Place among the survivors on the select screen; lower comes first.
        /// </summary>
        public float sortPosition = 100f;

        public GameObject crosshair;
        public GameObject podPrefab;

        public float maxHealth = 100f;
        public float healthRegen = 1f;
        public float armor;

        public int jumpCount = 1;
    }
}
