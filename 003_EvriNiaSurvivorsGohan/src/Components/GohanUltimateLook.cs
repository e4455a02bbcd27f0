/*
 * Switches a character model between two looks by turning Ultimate parts on, hiding Beast hair,
 * swapping eye materials and holding some hair bones still. CaptureHairRest fills the shared
 * static hairRest table from an Ultimate renderer's bind poses. Apply then adds this component to
 * the model, records each change it makes and finds the bones to hold by matching transform names
 * against that table, so the capture has to run first or no bones are held. LateUpdate rewrites
 * those bones every frame until Restore undoes the recorded changes once and removes the
 * component, and destroying the component runs Restore as well.
 */
using System;
using System.Collections.Generic;
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    // Switches the model to the Ultimate look: Ultimate parts on, Beast hair off, Ultimate eyes,
    // and the Ultimate hair bones held on their captured rest pose each frame after animation.
    // Restore puts the original look back.
    [DefaultExecutionOrder(32000)]
    public class GohanUltimateLook : MonoBehaviour
    {
        /// <summary>
        /// Set from outside this class; while it is null, Apply leaves the eyes unchanged.
        /// </summary>
        public static Material ultEyes;

        private CharacterModel characterModel;
        private bool restored;

        // Rest pose of each Ultimate hair bone relative to its parent, taken from the bind poses
        // of the Ultimate renderer.

        public struct Pose3
        {
            public Vector3 position;
            public Quaternion rotation;
            public Vector3 scale;
        }

        /// <summary>
        /// Keyed by bone name and shared by all instances. Each call to CaptureHairRest clears it
        /// first, so an early return leaves it empty.
        /// </summary>
        public static readonly Dictionary<string, Pose3> hairRest = new Dictionary<string, Pose3>();

        public static void CaptureHairRest(Transform model)
        {
            hairRest.Clear();
            if (!model) return;
            SkinnedMeshRenderer ultRenderer = null;
            // Inactive children are searched too, and only the first renderer whose name starts
            // with "Ult" and that has a mesh is used.
            foreach (SkinnedMeshRenderer smr in model.GetComponentsInChildren<SkinnedMeshRenderer>(true))
            {
                if (smr.name.StartsWith("Ult", StringComparison.Ordinal) && smr.sharedMesh)
                {
                    ultRenderer = smr;
                    break;
                }
            }
            if (!ultRenderer)
            {
                Log.Warning("[GohanIntro] no Ultimate hair renderer to read the hair's bind pose from");
                return;
            }
            Transform[] bones = ultRenderer.bones;
            Matrix4x4[] bindposes = ultRenderer.sharedMesh.bindposes;
            // Pairing bone i with bind pose i depends on the two arrays having the same length.
            if (bones == null || bindposes == null || bones.Length != bindposes.Length) return;
            var index = new Dictionary<Transform, int>();
            for (int i = 0; i < bones.Length; i++)
            {
                // If a transform appears more than once, its first index is the one kept as its
                // parent index.
                if (bones[i] && !index.ContainsKey(bones[i])) index[bones[i]] = i;
            }
            for (int i = 0; i < bones.Length; i++)
            {
                Transform b = bones[i];
                // Only bones whose names start with "HAIR0200" and whose parent is one of this
                // renderer's bones get a rest pose.
                if (!b || !b.name.StartsWith("HAIR0200", StringComparison.Ordinal) || !b.parent) continue;
                if (!index.TryGetValue(b.parent, out int parentIndex)) continue;
                // Bone space to its parent's space: parentBind * inverse(childBind).
                Matrix4x4 local = bindposes[parentIndex] * bindposes[i].inverse;
                // Scale is the length of each basis column; a column of (0, 2, 0) gives 2 on that
                // axis.
                Vector3 sx = local.GetColumn(0);
                Vector3 sy = local.GetColumn(1);
                Vector3 sz = local.GetColumn(2);
                Vector3 scale = new Vector3(sx.magnitude, sy.magnitude, sz.magnitude);
                // The forward and up axes are normalised before LookRotation, and the 1e-6 floor
                // stops a zero-length axis from causing a division by zero.
                Quaternion rot = Quaternion.LookRotation(sz / Mathf.Max(scale.z, 1e-6f), sy / Mathf.Max(scale.y, 1e-6f));
                // Column 3 holds the translation. If two bones share a name, the later one
                // overwrites the earlier.
                hairRest[b.name] = new Pose3 { position = local.GetColumn(3), rotation = rot, scale = scale };
            }
            Log.Info("[GohanIntro] Ultimate hair bind pose read for " + hairRest.Count + " bones");
        }

        private void LateUpdate()
        {
            // After Restore the bones are left free for the animator again.
            if (restored) return;
            foreach (var pair in hairBones)
            {
                if (!pair.Key) continue;
                pair.Key.localPosition = pair.Value.position;
                pair.Key.localRotation = pair.Value.rotation;
                pair.Key.localScale = pair.Value.scale;
            }
        }

        public static GohanUltimateLook Apply(Transform model)
        {
            if (!model) return null;
            // The component is added before any check, so the branch below has to destroy it when
            // the model has no Ultimate parts.
            GohanUltimateLook look = model.gameObject.AddComponent<GohanUltimateLook>();
            foreach (Renderer r in model.GetComponentsInChildren<Renderer>(true))
            {
                if (r is ParticleSystemRenderer || r is TrailRenderer) continue;
                string n = r.gameObject.name;
                // A name that starts with "Ult" is always sorted as an Ultimate part, because it
                // is checked before "Hair".
                if (n.StartsWith("Ult")) look.ultParts.Add(r.gameObject);
                else if (n.StartsWith("Hair")) look.beastHair.Add(r.gameObject);
            }
            // Without Ultimate parts in the model the look is left unchanged.
            if (look.ultParts.Count == 0)
            {
                Log.Warning("[GohanIntro] no Ultimate Gohan parts in the model; staying Beast");
                UnityEngine.Object.Destroy(look);
                return null;
            }
            foreach (Transform t in model.GetComponentsInChildren<Transform>(true))
            {
                // Every transform with a matching name is held, including inactive ones and
                // duplicates, and all share the same pose.
                if (hairRest.TryGetValue(t.name, out Pose3 rest))
                {
                    look.hairBones.Add(new KeyValuePair<Transform, Pose3>(t, rest));
                }
            }
            foreach (GameObject p in look.ultParts) p.SetActive(true);
            foreach (GameObject h in look.beastHair) h.SetActive(false);
            // The eye material is swapped in the model's renderer infos and on the renderer itself;
            // the original materials are kept for Restore.
            look.characterModel = model.GetComponent<CharacterModel>();
            if (ultEyes && look.characterModel && look.characterModel.baseRendererInfos != null)
            {
                CharacterModel.RendererInfo[] infos = look.characterModel.baseRendererInfos;
                for (int i = 0; i < infos.Length; i++)
                {
                    Renderer r = infos[i].renderer;
                    if (!r || !r.gameObject.name.StartsWith("Eyes")) continue;
                    // The slot index and its previous default material are saved so that Restore
                    // can put them back.
                    look.eyes.Add(new KeyValuePair<int, Material>(i, infos[i].defaultMaterial));
                    infos[i].defaultMaterial = ultEyes;
                    // The renderer's material is also set here, so the change shows without
                    // waiting for the model to reapply its renderer infos.
                    r.sharedMaterial = ultEyes;
                }
            }
            Log.Info("[GohanIntro] Ultimate look on: " + look.ultParts.Count + " parts, "
                     + look.beastHair.Count + " Beast hair parts hidden, " + look.eyes.Count + " eyes, "
                     + look.hairBones.Count + " hair bones held");
            return look;
        }

        public void Restore()
        {
            if (restored) return;
            // The flag is set before Destroy so that the OnDestroy call this triggers returns at
            // once instead of restoring twice.
            restored = true;
            foreach (GameObject p in ultParts) if (p) p.SetActive(false);
            foreach (GameObject h in beastHair) if (h) h.SetActive(true);
            if (characterModel && characterModel.baseRendererInfos != null)
            {
                CharacterModel.RendererInfo[] infos = characterModel.baseRendererInfos;
                foreach (KeyValuePair<int, Material> e in eyes)
                {
                    // Saved indices past the current end of the infos array are skipped.
                    if (e.Key >= infos.Length) continue;
                    infos[e.Key].defaultMaterial = e.Value;
                    if (infos[e.Key].renderer) infos[e.Key].renderer.sharedMaterial = e.Value;
                }
            }
            if (this) Destroy(this);
        }

        /// <summary>
        /// Destroying the component or its object directly still brings back the original look.
        /// </summary>
        private void OnDestroy() { Restore(); }

        /// <summary>
        /// Each pair holds a bone and the local pose written to it every frame.
        /// </summary>
        private readonly List<KeyValuePair<Transform, Pose3>> hairBones = new List<KeyValuePair<Transform, Pose3>>();
        private readonly List<GameObject> ultParts = new List<GameObject>();
        private readonly List<GameObject> beastHair = new List<GameObject>();
        /// <summary>
        /// Each pair holds a renderer-info index and the material it had before the swap.
        /// </summary>
        private readonly List<KeyValuePair<int, Material>> eyes = new List<KeyValuePair<int, Material>>();
    }
}
