// Stand-in for the host: the game's ContentPack, one provider's content by kind (the game can't be had here).
using System;
using System.Reflection;
using RoR2.Skills;
using UnityEngine;

namespace RoR2.ContentManagement
{
    public partial class ContentPack
    {
        public string identifier;

        public NamedAssetCollection<GameObject> bodyPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<GameObject> masterPrefabs = new NamedAssetCollection<GameObject>();
        public NamedAssetCollection<SurvivorDef> survivorDefs = new NamedAssetCollection<SurvivorDef>();
        public NamedAssetCollection<SkillDef> skillDefs = new NamedAssetCollection<SkillDef>();
        public NamedAssetCollection<SkillFamily> skillFamilies = new NamedAssetCollection<SkillFamily>();
        public NamedAssetCollection<Type> entityStateTypes = new NamedAssetCollection<Type>();
        public NamedAssetCollection<BuffDef> buffDefs = new NamedAssetCollection<BuffDef>();
        public NamedAssetCollection<EffectDef> effectDefs = new NamedAssetCollection<EffectDef>();

        /// <summary>Copies every collection of src into dest, replacing what dest held.</summary>
        public static void Copy(ContentPack src, ContentPack dest)
        {
            dest.identifier = src.identifier;
            foreach (FieldInfo field in typeof(ContentPack).GetFields())
                if (field.GetValue(src) is NamedAssetCollection collection)
                    ((NamedAssetCollection)field.GetValue(dest)).CopyFrom(collection);
        }
    }
}
