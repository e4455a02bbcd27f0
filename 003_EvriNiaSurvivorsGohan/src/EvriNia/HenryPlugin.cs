using BepInEx;
using EvriNia.Modules;
using EvriNia.Survivors.Gohan;
using RoR2.ContentManagement;

namespace EvriNia
{
    /// <summary>
    /// The survivor's plugin: the loader creates it and its Awake starts everything else.
    /// </summary>
    [BepInPlugin(GUID, "Beast Gohan", "1.0.0")]
    public class HenryPlugin : BaseUnityPlugin
    {
        public const string GUID = "com.velbenix.BeastGohan";

        public static HenryPlugin instance;

        private void Awake()
        {
            instance = this;
            Log.Init(Logger);

            // The game asks for content packs when it loads its content, after every plugin's
            // Awake, so everything registered below is in the pack by then.
            ContentManager.collectContentPackProviders += addContentPackProvider => addContentPackProvider(new Content.Provider());

            // Runs to its first yield right here; the survivor below reads what has loaded by then.
            StartCoroutine(VanillaAssets.Preload());

            new GohanSurvivor().Initialize();
        }
    }
}
