/*
 * Loads a fixed set of vanilla prefabs and one shader through Unity Addressables, reached only by
 * reflection, and stores them in static fields. Preload queues one Request per asset, starts each
 * load with StartLoad, then polls the handles once per frame with IsDone. Finished handles are
 * unpacked with Result and passed to the request's assign delegate. A load that cannot start,
 * fails or runs past the timeout leaves its field null and is logged. Preload is a coroutine, so
 * the fields are filled only once its enumeration has run to the end.
 */
using RoR2;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Modules
{
    // Loads the vanilla assets the mod borrows.
    internal static class VanillaAssets
    {
        /// <summary>
        /// Measured on real time since startup, so a slowed or paused time scale does not stretch
        /// it; after 90 s every unfinished request is given null.
        /// </summary>
        private const float TimeoutSeconds = 90f;

        /// <summary>
        /// Null until Preload assigns them, and still null if their load failed; beamTracer,
        /// beamImpact and rushBurst get fallbacks at the end of Preload.
        /// </summary>
        internal static GameObject commandoBody;
        internal static GameObject mercMaster;
        internal static GameObject lightningBomb;
        internal static GameObject survivorPod;
        internal static GameObject crosshair;
        internal static GameObject tracer;
        internal static GameObject explosion;
        internal static GameObject footstepDust;
        internal static GameObject punchSwing;
        internal static GameObject punchImpact;
        internal static GameObject beamTracer;
        internal static GameObject beamImpact;
        internal static GameObject rushBurst;
        internal static GameObject masenkoCharge;
        internal static GameObject masenkoMuzzle;
        internal static GameObject beamCharge;
        internal static GameObject guardFlash;

        public static IEnumerator Preload()
        {
            var requests = new List<Request>();
            // Wraps a typed setter so every prefab request shares the untyped assign signature;
            // the as cast turns a non-GameObject result into null instead of throwing.
            System.Action<string, System.Action<GameObject>> addPrefab = delegate (string address, System.Action<GameObject> assign)
            {
                requests.Add(new Request
                {
                    address = address,
                    type = typeof(GameObject),
                    assign = delegate (Object o) { assign(o as GameObject); }
                });
            };

            addPrefab("RoR2/Base/Commando/CommandoBody.prefab", delegate (GameObject v) { commandoBody = v; });
            addPrefab("RoR2/Base/Merc/MercMonsterMaster.prefab", delegate (GameObject v) { mercMaster = v; });
            addPrefab("RoR2/Base/Mage/MageLightningBombProjectile.prefab", delegate (GameObject v) { lightningBomb = v; });
            addPrefab("RoR2/Base/SurvivorPod/SurvivorPod.prefab", delegate (GameObject v) { survivorPod = v; });
            addPrefab("RoR2/Base/UI/StandardCrosshair.prefab", delegate (GameObject v) { crosshair = v; });
            addPrefab("RoR2/Base/Golem/TracerGolem.prefab", delegate (GameObject v) { tracer = v; });
            addPrefab("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab", delegate (GameObject v) { explosion = v; });
            addPrefab("RoR2/Base/Common/VFX/GenericFootstepDust.prefab", delegate (GameObject v) { footstepDust = v; });
            addPrefab("RoR2/Base/Loader/LoaderSwingBasic.prefab", delegate (GameObject v) { punchSwing = v; });
            addPrefab("RoR2/Base/Loader/OmniImpactVFXLoader.prefab", delegate (GameObject v) { punchImpact = v; });
            addPrefab("RoR2/DLC1/Railgunner/TracerRailgunSuper.prefab", delegate (GameObject v) { beamTracer = v; });
            addPrefab("RoR2/DLC1/Railgunner/ImpactRailgun.prefab", delegate (GameObject v) { beamImpact = v; });
            addPrefab("RoR2/Base/Loader/LoaderGroundSlam.prefab", delegate (GameObject v) { rushBurst = v; });
            addPrefab("RoR2/Base/Mage/ChargeMageLightningBomb.prefab", delegate (GameObject v) { masenkoCharge = v; });
            addPrefab("RoR2/Base/Mage/MuzzleflashMageLightningLarge.prefab", delegate (GameObject v) { masenkoMuzzle = v; });
            addPrefab("RoR2/Base/Golem/ChargeGolem.prefab", delegate (GameObject v) { beamCharge = v; });
            addPrefab("RoR2/Base/Loader/OmniImpactVFXLoaderLightning.prefab", delegate (GameObject v) { guardFlash = v; });

            requests.Add(new Request
            {
                address = "RoR2/Base/Shaders/HGStandard.shader",
                type = typeof(Shader),
                assign = delegate (Object o) { Materials.hotpoo = o as Shader; }
            });

            // Start every request first so Unity can load the whole list together.
            foreach (var item in requests)
            {
                item.handle = StartLoad(item.address, item.type);
                // A null handle means the load never started, so the request is closed at once
                // with null and the poll loop skips it.
                if (item.handle == null)
                {
                    item.done = true;
                    item.assign(null);
                }
            }

            float started = Time.realtimeSinceStartup;

            // Poll every frame until all requests finish or the timeout passes.
            while (true)
            {
                // Stays false only when every request was already done or finished during this
                // pass, which ends the loop.
                bool waiting = false;

                foreach (var item in requests)
                {
                    if (item.done) continue;

                    if (IsDone(item.handle))
                    {
                        item.done = true;
                        // Result returns null on a failed status or any exception, so a failed
                        // load still reaches its field as null.
                        item.assign(Result(item.handle, item.address));
                    }
                    else
                    {
                        waiting = true;
                    }
                }

                if (!waiting) break;

                // Checked only after a full pass, so a request that completes in the last frame is
                // still collected before the timeout applies.
                if (Time.realtimeSinceStartup - started > TimeoutSeconds)
                {
                    // Each request still pending is logged and given null, then the loop ends
                    // without waiting further.
                    foreach (var item in requests.FindAll(delegate (Request value) { return !value.done; }))
                    {
                        Log.Error("Timed out loading " + item.address);
                        item.assign(null);
                    }
                    break;
                }

                yield return null;
            }

            // If the beam assets are missing, fall back to other visuals.
            if (!beamTracer) beamTracer = tracer;
            // The fallbacks copy whatever the other field holds, so they are null too if tracer or
            // explosion also failed.
            if (!beamImpact) beamImpact = explosion;
            if (!rushBurst) rushBurst = explosion;

            // Elapsed time is formatted to one decimal, so 3.46 s prints as 3.5s; each listed
            // asset shows True or False for whether it loaded.
            Log.Info(
                "Vanilla assets ready in " + (Time.realtimeSinceStartup - started).ToString("0.0") + "s. " +
                "body=" + (commandoBody != null) + " " +
                "master=" + (mercMaster != null) + " " +
                "bomb=" + (lightningBomb != null) + " " +
                "pod=" + (survivorPod != null) + " " +
                "crosshair=" + (crosshair != null) + " " +
                "swing=" + (punchSwing != null) + " " +
                "impact=" + (punchImpact != null) + " " +
                "beam=" + (beamTracer != null) + " " +
                "shader=" + (Materials.hotpoo != null));
        }

        /// <summary>
        /// One pending load: the address and asset type to request, the setter for its result, the
        /// handle once started, and whether it has been settled.
        /// </summary>
        private class Request
        {
            public string address;
            public System.Type type;
            public System.Action<Object> assign;
            public object handle;
            public bool done;
        }

        /// <summary>
        /// Returns the handle from Addressables.LoadAssetAsync&lt;T&gt;, or null when the
        /// Addressables assembly or method cannot be found or the call throws.
        /// </summary>
        private static object StartLoad(string address, System.Type assetType)
        {
            // Resolved by assembly-qualified name, so no compile-time reference is needed; GetType
            // returns null when that assembly is not loaded.
            var addressables = System.Type.GetType("UnityEngine.AddressableAssets.Addressables, Unity.Addressables");
            if (addressables == null)
            {
                Log.Error("Unity.Addressables is not loaded, so " + address + " was skipped.");
                return null;
            }

            // Find the Addressables method by its single string or object parameter.
            System.Reflection.MethodInfo loadMethod = null;
            foreach (var method in addressables.GetMethods(System.Reflection.BindingFlags.Public | System.Reflection.BindingFlags.Static))
            {
                // Only an open generic overload can be closed over the requested asset type below;
                // the first one with a single string or object parameter is taken.
                if (method.Name != "LoadAssetAsync" || !method.IsGenericMethodDefinition) continue;

                var parameters = method.GetParameters();
                if (parameters.Length != 1) continue;

                var parameter = parameters[0].ParameterType;
                if (parameter == typeof(object) || parameter == typeof(string))
                {
                    loadMethod = method;
                    break;
                }
            }

            if (loadMethod == null)
            {
                Log.Error("Addressables.LoadAssetAsync was not found.");
                return null;
            }

            try
            {
                // For typeof(Shader) this calls LoadAssetAsync<Shader>(address) and returns its
                // handle as object.
                return loadMethod.MakeGenericMethod(assetType).Invoke(null, new object[] { address });
            }
            catch (System.Exception e)
            {
                // Reflection wraps an exception thrown inside the invoked method in an outer one,
                // so the inner exception is logged when present.
                Log.Error("Could not start loading " + address + ": " + (e.InnerException ?? e));
                return null;
            }
        }

        /// <summary>
        /// A handle with no IsDone property, or one whose read throws, counts as finished, so
        /// Preload passes it to Result instead of polling it until the timeout.
        /// </summary>
        private static bool IsDone(object handle)
        {
            try
            {
                var property = handle.GetType().GetProperty("IsDone");
                return property == null || (bool)property.GetValue(handle, null);
            }
            catch
            {
                return true;
            }
        }

        /// <summary>
        /// Reads Status, OperationException and Result by name; any status text other than
        /// Succeeded, or any exception, logs an error and yields null.
        /// </summary>
        private static Object Result(object handle, string address)
        {
            try
            {
                var handleType = handle.GetType();
                var status = handleType.GetProperty("Status");
                var value = status != null ? status.GetValue(handle, null) : null;

                // A missing Status property leaves value null, which skips this check and goes
                // straight to Result.
                if (value != null && value.ToString() != "Succeeded")
                {
                    var error = handleType.GetProperty("OperationException");
                    var detail = error != null ? error.GetValue(handle, null) : null;
                    Log.Error("Failed to load " + address + ": " + value + (detail != null ? " " + detail : ""));
                    return null;
                }

                // The as cast makes a result that is not a UnityEngine.Object come back as null.
                var result = handleType.GetProperty("Result");
                return result.GetValue(handle, null) as Object;
            }
            catch (System.Exception e)
            {
                Log.Error("Failed to load " + address + ": " + (e.InnerException ?? e));
                return null;
            }
        }
    }
}
