// Stand-in for the host: the game's HurtBoxReference, a hurtbox named by its body and place for the network (the game can't be had here).
using System;
using UnityEngine;

namespace RoR2
{
    [Serializable]
    public partial struct HurtBoxReference
    {
        public GameObject rootObject;
        public byte hurtBoxIndexPlusOne;

        public static HurtBoxReference FromHurtBox(HurtBox hurtBox)
        {
            if (!hurtBox) return default;
            return new HurtBoxReference
            {
                rootObject = hurtBox.healthComponent ? hurtBox.healthComponent.gameObject : null,
                hurtBoxIndexPlusOne = (byte)(hurtBox.indexInGroup + 1),
            };
        }

        public HurtBox ResolveHurtBox()
        {
            if (!rootObject || hurtBoxIndexPlusOne == 0) return null;
            ModelLocator locator = rootObject.GetComponent<ModelLocator>();
            HurtBoxGroup group = locator && locator.modelTransform ? locator.modelTransform.GetComponent<HurtBoxGroup>() : null;
            int index = hurtBoxIndexPlusOne - 1;
            return group && index < group.hurtBoxes.Length ? group.hurtBoxes[index] : null;
        }
    }
}
