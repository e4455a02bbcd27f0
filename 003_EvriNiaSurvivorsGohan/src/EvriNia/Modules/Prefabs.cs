using EntityStates;
using EvriNia.Modules.Characters;
using R2API;
using RoR2;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;

namespace EvriNia.Modules
{
    internal static class Prefabs
    {
        /// <summary>
        /// A copy of the game's Commando body under the survivor's name, with the survivor's name
        /// tokens, look and stats. Commando's own model stays on it until SetupModel replaces it.
        /// </summary>
        internal static GameObject CreateBodyPrefab(BodyInfo bodyInfo)
        {
            GameObject template = VanillaAssets.commandoBody
                ? VanillaAssets.commandoBody
                : LegacyResourcesAPI.Load<GameObject>("Prefabs/CharacterBodies/CommandoBody");
            if (!template)
                throw new InvalidOperationException("The game's CommandoBody could not be loaded, so " + bodyInfo.bodyName + " has no body to start from.");

            GameObject bodyPrefab = PrefabAPI.InstantiateClone(template, bodyInfo.bodyName, true);

            CharacterBody body = bodyPrefab.GetComponent<CharacterBody>();
            body.baseNameToken = bodyInfo.bodyNameToken;
            body.subtitleNameToken = bodyInfo.subtitleNameToken;
            body.portraitIcon = bodyInfo.characterPortrait;
            body.bodyColor = bodyInfo.bodyColor;
            body._defaultCrosshairPrefab = bodyInfo.crosshair;
            body.preferredPodPrefab = bodyInfo.podPrefab;

            body.baseMaxHealth = bodyInfo.maxHealth;
            body.baseRegen = bodyInfo.healthRegen;
            body.baseArmor = bodyInfo.armor;
            body.baseJumpCount = bodyInfo.jumpCount;

            return bodyPrefab;
        }

        /// <summary>
        /// Puts a copy of modelPrefab on the body in place of the model it had, under the body's
        /// model base, and points the body's ModelLocator and CharacterDirection at it.
        /// </summary>
        internal static GameObject SetupModel(GameObject bodyPrefab, GameObject modelPrefab, string modelName)
        {
            ModelLocator modelLocator = bodyPrefab.GetComponent<ModelLocator>();
            Transform modelBase = modelLocator.modelBaseTransform;
            if (!modelBase)
            {
                modelBase = new GameObject("ModelBase").transform;
                modelBase.SetParent(bodyPrefab.transform, false);
            }
            if (modelLocator.modelTransform) UnityEngine.Object.DestroyImmediate(modelLocator.modelTransform.gameObject);

            GameObject model = UnityEngine.Object.Instantiate(modelPrefab, modelBase);
            model.name = modelName;
            model.transform.localPosition = Vector3.zero;
            model.transform.localRotation = Quaternion.identity;

            modelLocator.modelTransform = model.transform;
            modelLocator.modelBaseTransform = modelBase;

            CharacterDirection direction = bodyPrefab.GetComponent<CharacterDirection>();
            if (direction) direction.modelAnimator = model.GetComponentInChildren<Animator>();

            return model;
        }

        /// <summary>
        /// Gives the model a CharacterModel whose renderers are the ones rendererInfos name,
        /// each with its material (the info's own, else the renderer's), moved to the game's
        /// shader unless the info says not to.
        /// </summary>
        internal static CharacterModel SetupCharacterModel(GameObject model, CharacterBody body, CustomRendererInfo[] rendererInfos)
        {
            CharacterModel characterModel = model.GetComponent<CharacterModel>();
            if (!characterModel) characterModel = model.AddComponent<CharacterModel>();
            characterModel.body = body;

            List<CharacterModel.RendererInfo> infos = new List<CharacterModel.RendererInfo>();
            foreach (CustomRendererInfo info in rendererInfos ?? new CustomRendererInfo[0])
            {
                Renderer renderer = FindRenderer(model, info.childName);
                if (!renderer)
                {
                    Log.Warning("No renderer named " + info.childName + " on " + model.name);
                    continue;
                }

                Material material = info.material ? info.material : renderer.sharedMaterial;
                if (!info.dontHotpoo) material = Materials.ConvertDefaultShaderToHopoo(material);
                renderer.sharedMaterial = material;

                infos.Add(new CharacterModel.RendererInfo
                {
                    renderer = renderer,
                    defaultMaterial = material,
                    defaultShadowCastingMode = ShadowCastingMode.On,
                    ignoreOverlays = info.ignoreOverlays
                });
            }
            characterModel.baseRendererInfos = infos.ToArray();
            return characterModel;
        }

        /// <summary>
        /// The model's ChildLocator entry of that name, else the first child transform named so.
        /// </summary>
        private static Renderer FindRenderer(GameObject model, string childName)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            Transform child = childLocator ? childLocator.FindChild(childName) : null;
            if (!child)
            {
                foreach (Transform transform in model.GetComponentsInChildren<Transform>(true))
                {
                    if (transform.name == childName)
                    {
                        child = transform;
                        break;
                    }
                }
            }
            return child ? child.GetComponent<Renderer>() : null;
        }

        /// <summary>
        /// Makes the model hittable: one hurtbox, the main one and the one aimed at, on the
        /// model's "MainHurtbox" collider, or on a body-sized capsule made for it when the model
        /// has none.
        /// </summary>
        internal static void SetupHurtBoxGroup(GameObject bodyPrefab, GameObject model)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            Transform mainHurtbox = childLocator ? childLocator.FindChild("MainHurtbox") : null;
            Collider collider = mainHurtbox ? mainHurtbox.GetComponent<Collider>() : null;
            if (!collider)
            {
                GameObject box = new GameObject("MainHurtbox");
                box.transform.SetParent(model.transform, false);
                // Centred on the body's core, about the height of a person.
                box.transform.position = bodyPrefab.GetComponent<CharacterBody>().corePosition;
                CapsuleCollider capsule = box.AddComponent<CapsuleCollider>();
                capsule.radius = 0.5f;
                capsule.height = 1.8f;
                collider = capsule;
            }

            HurtBoxGroup hurtBoxGroup = model.GetComponent<HurtBoxGroup>();
            if (!hurtBoxGroup) hurtBoxGroup = model.AddComponent<HurtBoxGroup>();

            HurtBox hurtBox = collider.GetComponent<HurtBox>();
            if (!hurtBox) hurtBox = collider.gameObject.AddComponent<HurtBox>();
            hurtBox.gameObject.layer = LayerIndex.entityPrecise.intVal;
            hurtBox.healthComponent = bodyPrefab.GetComponent<HealthComponent>();
            hurtBox.isBullseye = true;
            hurtBox.damageModifier = HurtBox.DamageModifier.Normal;
            hurtBox.hurtBoxGroup = hurtBoxGroup;
            hurtBox.indexInGroup = 0;

            hurtBoxGroup.hurtBoxes = new HurtBox[] { hurtBox };
            hurtBoxGroup.mainHurtBox = hurtBox;
            hurtBoxGroup.bullseyeCount = 1;
        }

        /// <summary>
        /// The character select model: a copy of displayModel named displayName, with a
        /// CharacterModel over the same renderers as the body's model.
        /// </summary>
        internal static GameObject CreateDisplayPrefab(GameObject displayModel, string displayName, CustomRendererInfo[] rendererInfos)
        {
            GameObject displayPrefab = PrefabAPI.InstantiateClone(displayModel, displayName, false);
            SetupCharacterModel(displayPrefab, null, rendererInfos);
            return displayPrefab;
        }

        /// <summary>
        /// Gathers the model's hitboxes, found by their ChildLocator names, into a group that
        /// attacks name by hitBoxGroupName.
        /// </summary>
        internal static void SetupHitBoxGroup(GameObject model, string hitBoxGroupName, params string[] hitboxChildNames)
        {
            ChildLocator childLocator = model.GetComponent<ChildLocator>();
            List<HitBox> hitBoxes = new List<HitBox>();

            foreach (string childName in hitboxChildNames)
            {
                Transform child = childLocator ? childLocator.FindChild(childName) : null;
                if (!child)
                {
                    Log.Error("Hitbox " + childName + " is missing from " + model.name);
                    continue;
                }

                HitBox hitBox = child.GetComponent<HitBox>();
                if (!hitBox) hitBox = child.gameObject.AddComponent<HitBox>();
                hitBoxes.Add(hitBox);
            }

            HitBoxGroup hitBoxGroup = model.AddComponent<HitBoxGroup>();
            hitBoxGroup.groupName = hitBoxGroupName;
            hitBoxGroup.hitBoxes = hitBoxes.ToArray();
        }

        /// <summary>
        /// Removes every state machine from the body and from the components that name them, so
        /// the body gets only the machines added after.
        /// </summary>
        internal static void ClearEntityStateMachines(GameObject bodyPrefab)
        {
            foreach (EntityStateMachine machine in bodyPrefab.GetComponents<EntityStateMachine>())
                UnityEngine.Object.DestroyImmediate(machine);

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine) networkStateMachine.stateMachines = new EntityStateMachine[0];

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.idleStateMachine = new EntityStateMachine[0];

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = new EntityStateMachine[0];
        }

        /// <summary>
        /// The body's own machine: the one that dies, is stunned and frozen, and runs movement.
        /// </summary>
        internal static EntityStateMachine AddMainEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, mainStateType, initialStateType);

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.deathStateMachine = machine;

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.targetStateMachine = machine;

            return machine;
        }

        /// <summary>
        /// A further machine, idle unless told otherwise. With idleOnHurt it is also put back to
        /// idle when the body is stunned, frozen or dies; without, its state runs on through them.
        /// </summary>
        internal static EntityStateMachine AddEntityStateMachine(GameObject bodyPrefab, string machineName, Type mainStateType = null, Type initialStateType = null, bool idleOnHurt = true)
        {
            EntityStateMachine machine = AddMachine(bodyPrefab, machineName, mainStateType ?? typeof(Idle), initialStateType ?? typeof(Idle));
            if (!idleOnHurt) return machine;

            CharacterDeathBehavior deathBehavior = bodyPrefab.GetComponent<CharacterDeathBehavior>();
            if (deathBehavior) deathBehavior.idleStateMachine = Append(deathBehavior.idleStateMachine, machine);

            SetStateOnHurt setStateOnHurt = bodyPrefab.GetComponent<SetStateOnHurt>();
            if (setStateOnHurt) setStateOnHurt.idleStateMachine = Append(setStateOnHurt.idleStateMachine, machine);

            return machine;
        }

        /// <summary>
        /// The machine, also listed on the body's NetworkStateMachine so its states reach the
        /// other players.
        /// </summary>
        private static EntityStateMachine AddMachine(GameObject bodyPrefab, string machineName, Type mainStateType, Type initialStateType)
        {
            EntityStateMachine machine = bodyPrefab.AddComponent<EntityStateMachine>();
            machine.customName = machineName;
            machine.mainStateType = new SerializableEntityStateType(mainStateType);
            machine.initialStateType = new SerializableEntityStateType(initialStateType);

            NetworkStateMachine networkStateMachine = bodyPrefab.GetComponent<NetworkStateMachine>();
            if (networkStateMachine) networkStateMachine.stateMachines = Append(networkStateMachine.stateMachines, machine);

            return machine;
        }

        private static EntityStateMachine[] Append(EntityStateMachine[] machines, EntityStateMachine machine)
        {
            List<EntityStateMachine> list = new List<EntityStateMachine>(machines ?? new EntityStateMachine[0]);
            list.Add(machine);
            return list.ToArray();
        }
    }
}
