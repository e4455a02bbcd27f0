/*
 * Shows an animated electric border over the HUD's special skill icon while the viewed body has
 * tension, the empowered beam is available, not already firing, and a special stock remains. The
 * component sits on the HUD, searches for the icon once per unscaled second until found, and then
 * creates the border overlay as a child of the icon. Each frame it fades a level toward ready or
 * not, hides the border at zero, and sizes its padding from the icon's rectangle.
 */
using RoR2;
using RoR2.UI;
using UnityEngine;
using UnityEngine.UI;
using EvriNia.Survivors.Gohan.SkillStates;

namespace EvriNia.Survivors.Gohan.Components
{
    public class GohanSpecialBorder : MonoBehaviour
    {
        private HUD hud;
        private SkillIcon icon;
        private RectTransform iconRect;
        private GohanElectricBorder border;
        private float level;
        /// <summary>
        /// Starts at zero, so the first Update searches at once.
        /// </summary>
        private float searchTimer;

        void Awake() => hud = GetComponent<HUD>();

        private void FindIcon()
        {
            // Set before searching so a failed search waits a second before the next try.
            searchTimer = 1f;
            foreach (SkillIcon candidate in hud.GetComponentsInChildren<SkillIcon>(true))
            {
                if (candidate && candidate.targetSkillSlot == SkillSlot.Special)
                { icon = candidate; iconRect = candidate.transform as RectTransform; break; }
            }
            if (!iconRect) return;

            // Stretched to the icon by its anchors; Update then extends it outward with the
            // padding.
            GameObject overlay = new GameObject("GohanSpecialBorder", typeof(RectTransform));
            RectTransform oRect = overlay.GetComponent<RectTransform>();
            oRect.SetParent(iconRect, false);
            oRect.anchorMin = Vector2.zero;
            oRect.anchorMax = Vector2.one;
            oRect.pivot = new Vector2(0.5f, 0.5f);
            oRect.SetAsLastSibling();

            border = overlay.AddComponent<GohanElectricBorder>();
            border.raycastTarget = false;
            border.level = 0f;
        }

        void Update()
        {
            if (!hud) return;
            if (!iconRect) { searchTimer -= Time.unscaledDeltaTime; if (searchTimer <= 0f) FindIcon(); return; }
            CharacterBody body = hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            bool ready = body && GohanTension.Of(body) && SuperBeamCannon.Empowered(body)
                         && !SuperBeamCannon.IsActive(body.gameObject)
                         && body.skillLocator && body.skillLocator.special && body.skillLocator.special.stock > 0;

            float dt = Time.unscaledDeltaTime;
            // Fades in over 0.2 s and out over about 0.33 s, on unscaled time so pauses do not
            // freeze it.
            level = Mathf.MoveTowards(level, ready ? 1f : 0f, dt * (ready ? 5f : 3f));
            border.gameObject.SetActive(level > 0.001f);
            if (level <= 0.001f) return;

            Rect r = iconRect.rect;
            // Padding is 16% of the icon's smaller side, never below 1.28; a 64-pixel icon gets
            // 10.24.
            float pad = Mathf.Max(8f, Mathf.Min(r.width, r.height)) * 0.16f;
            RectTransform oRect = border.rectTransform;
            oRect.offsetMin = new Vector2(-pad, -pad);
            oRect.offsetMax = new Vector2(pad, pad);
            border.inset = pad * 0.6f;
            border.level = level;
            border.Tick(dt);
        }

        void OnDestroy()
        {
            // The overlay is parented to the icon, not this object, so it must be destroyed
            // explicitly.
            if (border) Destroy(border.gameObject);
        }
    }
}
