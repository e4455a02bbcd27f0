// Stand-in for the host: the game's HUD, the local player's on-screen display with its health bar and skill icons (the game can't be had here).
using TMPro;
using UnityEngine;

namespace RoR2.UI
{
    public partial class HUD : MonoBehaviour
    {
        /// <summary>The container of all the HUD's elements.</summary>
        public GameObject mainContainer;

        public HealthBar healthBar;

        /// <summary>The master whose body the HUD shows.</summary>
        public CharacterMaster targetMaster;

        /// <summary>The body the HUD shows: the target master's current body.</summary>
        public GameObject targetBodyObject => targetMaster ? targetMaster.GetBodyObject() : null;

        private void Awake() => On.RoR2.UI.HUD.CallAwake(this, self => self.AwakeOrig());

        private void AwakeOrig() { }

        // The game's HUD layout, built as the HUD prefab would be: a canvas with the main container, the health bar
        // (with its text) at the bottom left and the four skill icons at the bottom right; Awake runs once it is whole.
        internal static HUD Create(CharacterMaster targetMaster)
        {
            var root = new GameObject("HUDSimple", typeof(RectTransform));
            root.SetActive(false);
            root.AddComponent<Canvas>();
            HUD hud = root.AddComponent<HUD>();
            hud.targetMaster = targetMaster;

            RectTransform main = Rect("MainContainer", root.transform, new Vector2(1920f, 1080f), Vector2.zero);
            hud.mainContainer = main.gameObject;

            RectTransform bar = Rect("HealthBar", main, new Vector2(400f, 24f), new Vector2(-700f, -480f));
            hud.healthBar = bar.gameObject.AddComponent<HealthBar>();
            HGTextMeshProUGUI text = Rect("HealthText", bar, new Vector2(400f, 24f), Vector2.zero).gameObject.AddComponent<HGTextMeshProUGUI>();
            text.font = ScriptableObject.CreateInstance<TMP_FontAsset>();
            text.font.name = "BOMBARDIER";

            SkillSlot[] slots = { SkillSlot.Primary, SkillSlot.Secondary, SkillSlot.Utility, SkillSlot.Special };
            for (int i = 0; i < slots.Length; i++)
            {
                RectTransform icon = Rect("Skill" + (i + 1) + "Root", main, new Vector2(64f, 64f), new Vector2(600f + 72f * i, -480f));
                icon.gameObject.AddComponent<SkillIcon>().targetSkillSlot = slots[i];
            }

            root.SetActive(true);
            return hud;
        }

        private static RectTransform Rect(string name, Transform parent, Vector2 size, Vector2 position)
        {
            var go = new GameObject(name, typeof(RectTransform));
            RectTransform rect = go.GetComponent<RectTransform>();
            rect.SetParent(parent, false);
            rect.sizeDelta = size;
            rect.anchoredPosition = position;
            return rect;
        }
    }
}
