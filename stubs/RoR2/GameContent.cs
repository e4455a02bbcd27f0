// Stand-in for the host: the game's own content that the plugins load by address or resource path (bodies, a master, the pod, the crosshair, effects, a projectile, the HGStandard shader), built as plain objects (the game can't be had here).
using System;
using System.Collections;
using System.Collections.Generic;
using EntityStates;
using RoR2.CharacterAI;
using RoR2.ContentManagement;
using RoR2.Projectile;
using UnityEngine;
using UnityEngine.AddressableAssets;
using UnityEngine.Networking;

namespace RoR2
{
    public static class GameContent
    {
        private static readonly ContentPack pack = new ContentPack { identifier = "RoR2.BaseContent" };
        private static Shader cloudRemap;

        /// <summary>The host's plain enemy body (LemurianBody).</summary>
        public static GameObject EnemyBody { get; private set; }

        /// <summary>The host calls this once before the loader starts: the game's content goes under its addresses,
        /// and the game's content pack (its bodies, master, effects and states) joins the content loading.</summary>
        public static void Build()
        {
            if (pack.bodyPrefabs.Count > 0) return;   // built already

            // The game's shaders, with the properties its materials and the code use.
            Shader hgStandard = Shader.Find("Hopoo Games/Deferred/Standard").DeclareColor("_Color", Color.white).DeclareTexture("_MainTex")
                .DeclareTexture("_NormalTex").DeclareTexture("_EmTex").DeclareColor("_EmColor", Color.black);
            Addressables.Register("RoR2/Base/Shaders/HGStandard.shader", hgStandard);
            cloudRemap = Shader.Find("Hopoo Games/FX/Cloud Remap").DeclareColor("_TintColor", Color.white).DeclareTexture("_MainTex").DeclareTexture("_RemapTex");
            cloudRemap.m_RenderQueue = 3000;

            CharacterBody commando = Body("RoR2/Base/Commando/CommandoBody.prefab", "mdlCommandoDualies", typeof(SpawnTeleporterState), hgStandard);
            commando.baseMaxHealth = 110f;
            commando.levelMaxHealth = 33f;
            commando.baseRegen = 1f;
            commando.levelRegen = 0.2f;
            commando.baseDamage = 12f;
            commando.levelDamage = 2.4f;

            // The host's plain enemy: it stands where it is put; no armor, so that hits show the attacks' own figures.
            CharacterBody lemurian = Body("RoR2/Base/Lemurian/LemurianBody.prefab", "mdlLemurian", typeof(GenericCharacterMain), hgStandard);
            lemurian.baseMaxHealth = 300f;
            lemurian.baseDamage = 11f;
            lemurian.baseMoveSpeed = 8f;
            lemurian.GetComponent<TeamComponent>().teamIndex = TeamIndex.Monster;
            EnemyBody = lemurian.gameObject;

            GameObject merc = Prefab("RoR2/Base/Merc/MercMonsterMaster.prefab");
            merc.AddComponent<NetworkIdentity>();
            merc.AddComponent<CharacterMaster>().teamIndex = TeamIndex.Monster;
            merc.AddComponent<Inventory>();
            merc.AddComponent<BaseAI>();
            pack.masterPrefabs.Add(new[] { merc });

            Prefab("RoR2/Base/SurvivorPod/SurvivorPod.prefab").AddComponent<NetworkIdentity>();
            GameObject bomb = Prefab("RoR2/Base/Mage/MageLightningBombProjectile.prefab");
            bomb.AddComponent<NetworkIdentity>();
            bomb.AddComponent<ProjectileController>();
            Prefab("RoR2/Base/UI/StandardCrosshair.prefab").AddComponent<RectTransform>().sizeDelta = new Vector2(32f, 32f);

            // Effects spawned through the effect manager last a while; charge effects stay until their state removes them.
            Effect("RoR2/Base/Golem/TracerGolem.prefab", new Color(1f, 0.35f, 0.1f), 0.5f, true);
            Effect("RoR2/Base/Common/VFX/OmniExplosionVFX.prefab", new Color(1f, 0.6f, 0.2f), 2f, false);
            Effect("RoR2/Base/Common/VFX/GenericFootstepDust.prefab", new Color(0.6f, 0.55f, 0.5f), 1f, false);
            Effect("RoR2/Base/Loader/LoaderSwingBasic.prefab", new Color(1f, 0.85f, 0.3f), 0.5f, false);
            Effect("RoR2/Base/Loader/OmniImpactVFXLoader.prefab", new Color(1f, 0.8f, 0.2f), 1f, false);
            Effect("RoR2/DLC1/Railgunner/TracerRailgunSuper.prefab", new Color(0.3f, 0.8f, 1f), 1f, true);
            Effect("RoR2/DLC1/Railgunner/ImpactRailgun.prefab", new Color(0.4f, 0.85f, 1f), 1f, false);
            Effect("RoR2/Base/Loader/LoaderGroundSlam.prefab", new Color(1f, 0.75f, 0.3f), 2f, false);
            Effect("RoR2/Base/Mage/ChargeMageLightningBomb.prefab", new Color(0.4f, 0.6f, 1f), 0f, false);
            Effect("RoR2/Base/Mage/MuzzleflashMageLightningLarge.prefab", new Color(0.45f, 0.65f, 1f), 0.5f, false);
            Effect("RoR2/Base/Golem/ChargeGolem.prefab", new Color(1f, 0.3f, 0.1f), 0f, false);
            Effect("RoR2/Base/Loader/OmniImpactVFXLoaderLightning.prefab", new Color(0.5f, 0.7f, 1f), 1f, false);

            pack.entityStateTypes.Add(new[] { typeof(Idle), typeof(GenericCharacterMain), typeof(SpawnTeleporterState) });
            ContentManager.collectContentPackProviders += add => add(new Provider());
        }

        // An empty prefab kept out of the scene (so its behaviours run no messages), at the address named after it.
        private static GameObject Prefab(string address)
        {
            GameObject prefab = Prefabs.Keep(new GameObject(System.IO.Path.GetFileNameWithoutExtension(address)));
            Addressables.Register(address, prefab);
            return prefab;
        }

        private static GameObject Child(GameObject parent, string name, Vector3 localPosition)
        {
            var child = new GameObject(name);
            child.transform.SetParent(parent.transform, false);
            child.transform.localPosition = localPosition;
            return child;
        }

        // A character body as the game has it: a capsule standing on its feet, its parts, two state machines (Body and
        // Weapon), four skill slots, and a model under ModelBase with its renderer, hurtbox and ragdoll bones.
        private static CharacterBody Body(string address, string modelName, Type initialState, Shader shader)
        {
            GameObject root = Prefab(address);
            root.AddComponent<NetworkIdentity>();
            CharacterBody body = root.AddComponent<CharacterBody>();
            root.AddComponent<HealthComponent>();
            root.AddComponent<TeamComponent>();
            root.AddComponent<CharacterMotor>();
            CapsuleCollider capsule = root.AddComponent<CapsuleCollider>();
            capsule.radius = 0.5f;
            capsule.height = 1.82f;
            CharacterDirection direction = root.AddComponent<CharacterDirection>();
            root.AddComponent<InputBankTest>();
            ModelLocator modelLocator = root.AddComponent<ModelLocator>();
            SkillLocator skills = root.AddComponent<SkillLocator>();
            skills.primary = root.AddComponent<GenericSkill>();
            skills.secondary = root.AddComponent<GenericSkill>();
            skills.utility = root.AddComponent<GenericSkill>();
            skills.special = root.AddComponent<GenericSkill>();

            EntityStateMachine main = Machine(root, "Body", initialState, typeof(GenericCharacterMain));
            EntityStateMachine weapon = Machine(root, "Weapon", typeof(Idle), typeof(Idle));
            root.AddComponent<NetworkStateMachine>().stateMachines = new[] { main, weapon };
            SetStateOnHurt hurt = root.AddComponent<SetStateOnHurt>();
            hurt.targetStateMachine = main;
            hurt.idleStateMachine = new[] { weapon };
            CharacterDeathBehavior death = root.AddComponent<CharacterDeathBehavior>();
            death.deathStateMachine = main;
            death.idleStateMachine = new[] { weapon };

            body.aimOriginTransform = Child(root, "AimOrigin", new Vector3(0f, 0.5f, 0f)).transform;
            GameObject modelBase = Child(root, "ModelBase", new Vector3(0f, -0.91f, 0f));
            GameObject model = Child(modelBase, modelName, Vector3.zero);
            modelLocator.modelBaseTransform = modelBase.transform;
            modelLocator.modelTransform = model.transform;
            direction.targetTransform = modelBase.transform;
            // The model's animator plays an idle and has the parameters the game's main state sets.
            Animator animator = model.AddComponent<Animator>();
            foreach (string parameter in new[] { "isMoving", "isGrounded", "isSprinting" }) animator.AddParameter(parameter, AnimatorControllerParameterType.Bool);
            animator.AddState(0, "Idle", 1f, true);
            direction.modelAnimator = animator;

            SkinnedMeshRenderer mesh = Child(model, modelName.Substring(3) + "Mesh", Vector3.zero).AddComponent<SkinnedMeshRenderer>();
            mesh.sharedMaterial = new Material(shader) { name = "mat" + modelName.Substring(3) };
            CharacterModel characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;
            characterModel.baseRendererInfos = new[] { new CharacterModel.RendererInfo { renderer = mesh, defaultMaterial = mesh.sharedMaterial } };

            GameObject hurtBoxObject = Child(model, "MainHurtbox", new Vector3(0f, 0.91f, 0f));
            hurtBoxObject.layer = LayerIndex.entityPrecise.intVal;
            CapsuleCollider hurtCapsule = hurtBoxObject.AddComponent<CapsuleCollider>();
            hurtCapsule.radius = 0.5f;
            hurtCapsule.height = 1.82f;
            HurtBox hurtBox = hurtBoxObject.AddComponent<HurtBox>();
            HurtBoxGroup group = model.AddComponent<HurtBoxGroup>();
            hurtBox.healthComponent = root.GetComponent<HealthComponent>();
            hurtBox.hurtBoxGroup = group;
            hurtBox.indexInGroup = 0;
            hurtBox.isBullseye = true;
            group.hurtBoxes = new[] { hurtBox };
            group.mainHurtBox = hurtBox;
            group.bullseyeCount = 1;

            // The ragdoll's bones, with colliders of the ragdoll's physics material; the chest and head are named.
            var ragdollMaterial = new PhysicMaterial("physmatRagdoll");
            var bones = new List<Transform>();
            foreach (var (bone, height) in new[] { ("Pelvis", 0.9f), ("Chest", 1.3f), ("Head", 1.65f) })
            {
                GameObject boneObject = Child(model, bone, new Vector3(0f, height, 0f));
                boneObject.layer = LayerIndex.ragdoll.intVal;
                CapsuleCollider collider = boneObject.AddComponent<CapsuleCollider>();
                collider.radius = 0.15f;
                collider.height = 0.4f;
                collider.enabled = false;
                collider.sharedMaterial = ragdollMaterial;
                bones.Add(boneObject.transform);
            }
            model.AddComponent<RagdollController>().bones = bones.ToArray();
            model.AddComponent<ChildLocator>().transformPairs = new[]
            {
                new ChildLocator.NameTransformPair { name = "Chest", transform = bones[1] },
                new ChildLocator.NameTransformPair { name = "Head", transform = bones[2] },
            };

            pack.bodyPrefabs.Add(new[] { root });
            return body;
        }

        private static EntityStateMachine Machine(GameObject root, string name, Type initialState, Type mainState)
        {
            EntityStateMachine machine = root.AddComponent<EntityStateMachine>();
            machine.customName = name;
            machine.initialStateType = new SerializableEntityStateType(initialState);
            machine.mainStateType = new SerializableEntityStateType(mainState);
            return machine;
        }

        // An effect: particles (and a tracer's line) with a cloud-remap material of its colour, and a point light. One
        // that lasts (duration > 0) is spawned by the effect manager: it has its effect parts and is in the catalog.
        private static void Effect(string address, Color color, float duration, bool line)
        {
            GameObject root = Prefab(address);
            var material = new Material(cloudRemap) { name = "mat" + root.name };
            material.SetColor("_TintColor", color);

            GameObject particlesObject = Child(root, "Particles", Vector3.zero);
            ParticleSystem particles = particlesObject.AddComponent<ParticleSystem>();
            ParticleSystem.MainModule mainModule = particles.main;
            mainModule.startColor = new ParticleSystem.MinMaxGradient(color);
            var fade = new Gradient();
            fade.SetKeys(new[] { new GradientColorKey(color, 0f), new GradientColorKey(color * 0.5f, 1f) },
                         new[] { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(0f, 1f) });
            ParticleSystem.ColorOverLifetimeModule overLifetime = particles.colorOverLifetime;
            overLifetime.enabled = true;
            overLifetime.color = new ParticleSystem.MinMaxGradient(fade);
            particlesObject.AddComponent<ParticleSystemRenderer>().sharedMaterial = material;

            if (line)
            {
                LineRenderer lineRenderer = Child(root, "TracerLine", Vector3.zero).AddComponent<LineRenderer>();
                lineRenderer.sharedMaterial = material;
                lineRenderer.colorGradient = fade;
            }

            Light light = Child(root, "Point Light", Vector3.zero).AddComponent<Light>();
            light.color = color;
            light.intensity = 2f;
            light.range = 6f;

            if (duration <= 0f) return;
            root.AddComponent<EffectComponent>();
            root.AddComponent<VFXAttributes>().vfxPriority = VFXAttributes.VFXPriority.Medium;
            root.AddComponent<DestroyOnTimer>().duration = duration;
            pack.effectDefs.Add(new[] { new EffectDef(root) });
        }

        // The game's own content pack, loaded with the mods' packs.
        private sealed class Provider : IContentPackProvider
        {
            public string identifier => pack.identifier;

            public IEnumerator LoadStaticContentAsync(LoadStaticContentAsyncArgs args)
            {
                yield break;
            }

            public IEnumerator GenerateContentPackAsync(GetContentPackAsyncArgs args)
            {
                ContentPack.Copy(pack, args.output);
                yield break;
            }

            public IEnumerator FinalizeAsync(FinalizeAsyncArgs args)
            {
                yield break;
            }
        }
    }
}
