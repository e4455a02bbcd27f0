/*
 * creates Gohan's buff definitions through Modules.Content and keeps them in static fields for the
 * rest of the survivor. the three icons come from the asset bundle, or stay null when no bundle is
 * passed, and several buffs share one icon. every buff made here is set hidden before Init
 * returns, so none of them shows in the buff display.
 */
using RoR2;
using UnityEngine;

namespace EvriNia.Survivors.Gohan
{
    public static class GohanBuffs
    {
        public static BuffDef rageBuff;
        public static BuffDef guardBuff;
        public static BuffDef guardCounterUsedBuff;
        public static BuffDef awakenBuff;
        public static BuffDef awakenCooldownBuff;
        public static BuffDef beamChargeBuff;
        public static BuffDef tensionBuff;
        public static BuffDef unleashedBuff;
        public static BuffDef exhaustedBuff;

        public static void Init(AssetBundle assetBundle)
        {
            // a null bundle gives null icons instead of a failed load, so the icon lookups here
            // don't throw.
            Sprite passiveIcon = assetBundle != null ? assetBundle.LoadAsset<Sprite>("texPassiveIcon") : null;
            Sprite utilityIcon = assetBundle != null ? assetBundle.LoadAsset<Sprite>("texUtilityIcon") : null;
            Sprite specialIcon = assetBundle != null ? assetBundle.LoadAsset<Sprite>("texSpecialIcon") : null;

            rageBuff = Modules.Content.CreateAndAddBuff("GohanBeastRage", passiveIcon, Color.white, true, false);
            guardBuff = Modules.Content.CreateAndAddBuff("GohanBeastGuard", utilityIcon, new Color(0.75f, 0.75f, 0.95f), false, false);
            guardCounterUsedBuff = Modules.Content.CreateAndAddBuff("GohanGuardCountered", utilityIcon, Color.white, false, false);
            // guardCounterUsedBuff and tensionBuff are hidden right after they are made, and the
            // other seven in the block at the end, so all nine end up hidden.
            guardCounterUsedBuff.isHidden = true;
            awakenBuff = Modules.Content.CreateAndAddBuff("GohanAwakened", specialIcon, new Color(0.9f, 0.9f, 1f), false, false);
            awakenCooldownBuff = Modules.Content.CreateAndAddBuff("GohanAwakenCooldown", specialIcon, new Color(0.35f, 0.35f, 0.4f), false, true);
            // awakenCooldownBuff is the only buff here flagged as a cooldown.
            awakenCooldownBuff.isCooldown = true;

            // tension: hidden stacks that track the tension value
            tensionBuff = Modules.Content.CreateAndAddBuff("GohanTension", passiveIcon, Color.white, true, false);
            tensionBuff.isHidden = true;
            // the timed modes: unleash while it lasts, exhaust after it
            unleashedBuff = Modules.Content.CreateAndAddBuff("GohanUnleashed", specialIcon, new Color(1f, 0.3f, 0.2f), false, false);
            exhaustedBuff = Modules.Content.CreateAndAddBuff("GohanExhausted", specialIcon, new Color(0.4f, 0.4f, 0.45f), false, true);
            beamChargeBuff = Modules.Content.CreateAndAddBuff("GohanBeamCharging", specialIcon, new Color(0.66f, 0.36f, 1f), false, false);

            rageBuff.isHidden = true;
            guardBuff.isHidden = true;
            awakenBuff.isHidden = true;
            awakenCooldownBuff.isHidden = true;
            unleashedBuff.isHidden = true;
            exhaustedBuff.isHidden = true;
            beamChargeBuff.isHidden = true;
        }
    }
}
