using EvriNia.Modules.Survivors;
using RoR2;
using System;
using System.IO;
using UnityEngine;

namespace EvriNia.Modules.Characters
{
    /// <summary>
    /// A survivor built from an asset bundle beside the plugin. The subclass names its parts;
    /// InitializeCharacter builds the body, model, display and survivor, and the subclass then
    /// adds its state machines, skills, skins and AI master itself.
    /// </summary>
    public abstract class SurvivorBase<T> where T : SurvivorBase<T>
    {
        public abstract string assetBundleName { get; }

        public abstract string bodyName { get; }

        public abstract string masterName { get; }

        public abstract string modelPrefabName { get; }

        public abstract string displayPrefabName { get; }

        public abstract string survivorTokenPrefix { get; }

        public abstract BodyInfo bodyInfo { get; }

        /// <summary>
        /// Read once the model is on the body, so it may list the model's own renderers.
        /// </summary>
        public abstract CustomRendererInfo[] customRendererInfos { get; }

        public abstract UnlockableDef characterUnlockableDef { get; }

        public abstract ItemDisplaysBase itemDisplays { get; }

        public abstract AssetBundle assetBundle { get; protected set; }

        public abstract GameObject bodyPrefab { get; protected set; }

        public abstract CharacterBody prefabCharacterBody { get; protected set; }

        public abstract GameObject characterModelObject { get; protected set; }

        public abstract CharacterModel prefabCharacterModel { get; protected set; }

        public abstract GameObject displayPrefab { get; protected set; }

        /// <summary>
        /// Loads the asset bundle from the plugin's folder and builds the survivor from it.
        /// Without the bundle nothing is built.
        /// </summary>
        public void Initialize()
        {
            string path = Path.Combine(Path.GetDirectoryName(HenryPlugin.instance.Info.Location), assetBundleName);
            assetBundle = AssetBundle.LoadFromFile(path);
            if (!assetBundle)
            {
                Log.Error("Asset bundle " + path + " could not be loaded, so " + bodyName + " was not added.");
                return;
            }

            InitializeCharacter();
        }

        public virtual void InitializeCharacter()
        {
            GameObject modelPrefab = assetBundle.LoadAsset<GameObject>(modelPrefabName);
            if (!modelPrefab)
                throw new InvalidOperationException("Model " + modelPrefabName + " is missing from " + assetBundleName + ".");

            // Read once: the subclass builds a new BodyInfo on every read.
            BodyInfo info = bodyInfo;

            bodyPrefab = Prefabs.CreateBodyPrefab(info);
            prefabCharacterBody = bodyPrefab.GetComponent<CharacterBody>();

            characterModelObject = Prefabs.SetupModel(bodyPrefab, modelPrefab, modelPrefabName);
            // Read after the model is set, since the renderer list comes from the model.
            CustomRendererInfo[] rendererInfos = customRendererInfos;
            prefabCharacterModel = Prefabs.SetupCharacterModel(characterModelObject, prefabCharacterBody, rendererInfos);
            Prefabs.SetupHurtBoxGroup(bodyPrefab, characterModelObject);

            GameObject displayModel = assetBundle.LoadAsset<GameObject>(displayPrefabName);
            if (displayModel) displayPrefab = Prefabs.CreateDisplayPrefab(displayModel, displayPrefabName, rendererInfos);
            else Log.Warning("Display model " + displayPrefabName + " is missing from " + assetBundleName + ", so the select screen shows no model.");

            Content.AddCharacterBodyPrefab(bodyPrefab);
            SurvivorDefs.Create(bodyPrefab, displayPrefab, info.bodyColor, survivorTokenPrefix, characterUnlockableDef, info.sortPosition);
        }

        public abstract void InitializeEntityStateMachines();

        public abstract void InitializeSkills();

        public abstract void InitializeSkins();

        public abstract void InitializeCharacterMaster();
    }
}
