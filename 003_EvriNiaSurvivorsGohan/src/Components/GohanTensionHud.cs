/*
 * Builds, at runtime, a tension gauge that sits just under the HUD's health bar, and drives it
 * each frame from the GohanTension component on the HUD's target body. Update builds the gauge on
 * its first run, creating the skewed bar layers, a pool of spark images, a diamond emblem and the
 * labels; every size is a multiple of the health bar's pixel height. Update then sorts the state
 * (unleashed, exhausted, full or a tier), eases the fill, and sets colours and text. It also fires
 * flashes and bursts when the tier rises, and runs the shine sweep and the spark pool. Follow,
 * called from LateUpdate, keeps the root matched to the health bar's world position, scale and
 * rotation.
 */
using System.Collections.Generic;
using EvriNia.Survivors.Gohan;
using RoR2;
using RoR2.UI;
using TMPro;
using UnityEngine;
using UnityEngine.UI;

namespace EvriNia.Survivors.Gohan.Components
{
    // A charge gauge anchored under the health bar, driven by GohanTension.
    public class GohanTensionHud : MonoBehaviour
    {
        /// <summary>
        /// Each layout constant is in health-bar heights and becomes pixels when multiplied by
        /// unit; with unit 16, RowHeight gives a 36.8 px tall root and Gap leaves 4 px under the
        /// health bar.
        /// </summary>
        private const float Gap = 0.25f;
        private const float RowHeight = 2.3f;
        private const float EmblemSize = 1.4f;
        private const float BarLeft = 2.15f;
        private const float BarTop = 0.2f;
        private const float BarHeight = 0.74f;
        private const float LabelTop = 1.02f;
        private const float LabelHeight = 1.05f;
        private const float FontSize = 0.78f;
        /// <summary>
        /// Size of the spark pool; SpawnSpark does nothing once all of these are alive, so a
        /// 12-spark burst on a busy gauge may come out smaller.
        /// </summary>
        private const int SparkCount = 18;

        // Stage colours. Fill/empty are per stage.
        private static readonly Color[] segLeft =
        {
            new Color(0.27f, 0.10f, 0.58f),
            new Color(0.50f, 0.16f, 0.80f),
            new Color(0.80f, 0.26f, 0.92f)
        };
        /// <summary>
        /// Indexed by segment 0 to 2; Layer clones both arrays per shape, so Update can overwrite
        /// the fill's copies every frame and still restore from these.
        /// </summary>
        private static readonly Color[] segRight =
        {
            new Color(0.52f, 0.30f, 1.00f),
            new Color(0.85f, 0.38f, 1.00f),
            new Color(1.00f, 0.82f, 1.00f)
        };
        /// <summary>
        /// Used while unleashed; Update blends them toward magenta and white with a fast pulse.
        /// </summary>
        private static readonly Color unleashLeft = new Color(0.52f, 0.30f, 0.98f);
        private static readonly Color unleashRight = new Color(0.97f, 0.90f, 1.00f);
        private static readonly Color greyLeft = new Color(0.28f, 0.28f, 0.32f);
        private static readonly Color greyRight = new Color(0.42f, 0.42f, 0.46f);
        private static readonly Color violet = new Color(0.62f, 0.36f, 1.00f);
        private static readonly Color magenta = new Color(0.92f, 0.40f, 1.00f);

        /// <summary>
        /// One pooled spark image; alive marks a slot in use, life is in seconds and velocity in
        /// pixels per second, scaled by unit at spawn.
        /// </summary>
        private class Spark
        {
            public RectTransform rect;
            public Image image;
            public float age;
            public float life;
            public Vector2 velocity;
            public bool alive;
        }

        private HUD hud;
        private RectTransform health;
        private RectTransform root;
        /// <summary>
        /// Reused buffer for GetWorldCorners, so Follow does not allocate every frame.
        /// </summary>
        private readonly Vector3[] corners = new Vector3[4];
        /// <summary>
        /// Placeholder until Build replaces it with the health bar's height in pixels.
        /// </summary>
        private float unit = 16f;
        /// <summary>
        /// Set at the start of Build so a missing HUD or health bar is not retried every frame;
        /// only a too-small bar clears it again to retry.
        /// </summary>
        private bool built;
        private RectTransform bar;
        private GohanGaugeShape glow, back, fill, shine;
        private RectTransform emblem;
        private Image emblemGlow, emblemRim, emblemWell, emblemIcon;
        private TextMeshProUGUI tierLabel, actionLabel, keyLabel;
        private RectTransform keycap;
        private Image keycapImage;
        private RectTransform sparkLayer;
        private readonly List<Spark> sparks = new List<Spark>();
        /// <summary>
        /// Fractional spark spawns carried from frame to frame, so low rates still spawn now and
        /// then.
        /// </summary>
        private float sparkDebt;
        /// <summary>
        /// shown is the displayed fill from 0 to 1, while flash and pop are one-shot intensities
        /// that decay to 0; nextShine is the unscaled time the next sweep may start.
        /// </summary>
        private float shown, flash, pop, nextShine = 0f;
        /// <summary>
        /// A negative value means no shine sweep is running.
        /// </summary>
        private float shineT = -1f;
        /// <summary>
        /// -99 means no previous reading, so the first frame after the gauge appears is never
        /// treated as a tier rise.
        /// </summary>
        private int lastValue, lastTier = -99;
        private bool lastUnleashed;
        private Sprite iconSprite;

        private void Awake()
        {
            // Expects to sit on the same GameObject as the HUD; the HUD supplies the health bar,
            // the container and the target body.
            hud = GetComponent<RoR2.UI.HUD>();
        }

        private TMP_FontAsset FindFont()
        {
            // Takes the first font from any existing HUD text, inactive ones included; a null
            // result leaves TextMeshPro's default font in place, because Text assigns the font
            // only when one is found.
            foreach (TextMeshProUGUI t in hud.GetComponentsInChildren<TextMeshProUGUI>(true))
                if (t && t.font) return t.font;
            return null;
        }

        private static RectTransform Rect(string name, Transform parent)
        {
            // SetParent with worldPositionStays false keeps the new rect's local transform at
            // identity under its parent.
            GameObject go = new GameObject(name, typeof(RectTransform));
            RectTransform r = go.GetComponent<RectTransform>();
            r.SetParent(parent, false);
            return r;
        }

        // Left-anchored with the top-left corner as the pivot, measured in *health bar heights*.
        private void Place(RectTransform r, float x, float y, float w, float h)
        {
            // Example with unit 16: Place(bar, 2.15, 0.2, 1, 0.74) gives position (34.4, -3.2) and
            // size (16, 11.84); y is negated because positive anchored y points up.
            r.anchorMin = r.anchorMax = new Vector2(0f, 1f);
            r.pivot = new Vector2(0f, 1f);
            r.anchoredPosition = new Vector2(x * unit, -y * unit);
            r.sizeDelta = new Vector2(w * unit, h * unit);
        }

        private static Image Img(string name, Transform parent, Color color)
        {
            Image i = Rect(name, parent).gameObject.AddComponent<Image>();
            i.color = color;
            // Raycasts are off, so the gauge never takes pointer input from the HUD underneath.
            i.raycastTarget = false;
            return i;
        }

        private TextMeshProUGUI Text(string name, Transform parent, TMP_FontAsset font,
            TextAlignmentOptions alignment, float size)
        {
            // Labels neither wrap nor clip by width, and rich text is on because the tier text
            // embeds size and color tags.
            TextMeshProUGUI t = Rect(name, parent).gameObject.AddComponent<HGTextMeshProUGUI>();
            if (font) t.font = font;
            t.fontSize = size;
            t.alignment = alignment;
            t.enableWordWrapping = false;
            t.richText = true;
            t.raycastTarget = false;
            t.color = Color.white;
            return t;
        }

        private GohanGaugeShape Layer(string name, GohanGaugeShape.Kind kind)
        {
            // Each layer stretches over the whole bar rect; because glow, back, fill and shine are
            // created in that order, each later sibling draws over the earlier ones.
            RectTransform r = Rect(name, bar);
            r.anchorMin = Vector2.zero;
            r.anchorMax = Vector2.one;
            r.offsetMin = Vector2.zero;
            r.offsetMax = Vector2.zero;
            GohanGaugeShape s = r.gameObject.AddComponent<GohanGaugeShape>();
            s.kind = kind;
            s.raycastTarget = false;
            // Shape metrics are fixed from unit at build time; with unit 16, skew is 6.51, gap
            // 3.52, rim 1.12 (never under 1) and glow 4.8 pixels.
            s.skew = BarHeight * unit * 0.55f;
            s.gap = unit * 0.22f;
            s.rim = Mathf.Max(1f, unit * 0.07f);
            s.glowSize = unit * 0.30f;
            s.fillLeft = (Color[])segLeft.Clone();
            s.fillRight = (Color[])segRight.Clone();
            return s;
        }

        private void Build()
        {
            built = true;
            // If the HUD or health bar is missing, built stays true and root stays null, so Update
            // returns early from then on.
            if (!hud || !hud.healthBar) return;

            health = hud.healthBar.GetComponent<RectTransform>();
            if (!health) return;

            // The bar's own pixels are the ruler for everything else.
            if (health.rect.height < 2f) { built = false; return; }
            unit = health.rect.height;

            // The root goes under the HUD's main container if there is one, else under the root
            // canvas, else beside the health bar.
            Canvas canvas = health.GetComponentInParent<Canvas>();
            Transform parent = hud.mainContainer ? hud.mainContainer.transform
                : canvas ? canvas.rootCanvas.transform : health.parent;
            root = Rect("GohanBeastGauge", parent);
            // Drawn after its siblings, and ignoreLayout stops any layout group from moving or
            // resizing it.
            root.SetAsLastSibling();
            root.gameObject.AddComponent<LayoutElement>().ignoreLayout = true;
            root.anchorMin = root.anchorMax = new Vector2(0.5f, 0.5f);
            // Anchors hardly matter, because Follow sets the world position directly; the top-left
            // pivot makes that position the gauge's top-left corner.
            root.pivot = new Vector2(0f, 1f);

            bar = Rect("Bar", root);
            Place(bar, BarLeft, BarTop, 1f, BarHeight);
            glow = Layer("Glow", GohanGaugeShape.Kind.Glow);
            back = Layer("Back", GohanGaugeShape.Kind.Back);
            fill = Layer("Fill", GohanGaugeShape.Kind.Fill);
            shine = Layer("Shine", GohanGaugeShape.Kind.Shine);

            sparkLayer = Rect("Sparks", root);
            // A zero-size layer pinned at the root's top-left, so spark positions use the same
            // top-left, downward-negative frame as Place.
            sparkLayer.anchorMin = sparkLayer.anchorMax = new Vector2(0f, 1f);
            sparkLayer.pivot = new Vector2(0f, 1f);
            sparkLayer.anchoredPosition = Vector2.zero;
            sparkLayer.sizeDelta = Vector2.zero;
            // The whole pool is made up front and left inactive; the 45° rotation turns each
            // square into a diamond.
            for (int i = 0; i < SparkCount; i++)
            {
                Image img = Img("Spark", sparkLayer, Color.white);
                img.rectTransform.localRotation = Quaternion.Euler(0f, 0f, 45f); // a diamond
                img.gameObject.SetActive(false);
                sparks.Add(new Spark { rect = img.rectTransform, image = img });
            }

            // The emblem is a zero-size point at (1.108, -1.1) units; its diamonds centre on it
            // and stack glow, shadow, rim, well, then the inner shade on top.
            emblem = Rect("Emblem", root);
            float emblemX = 1.008f;
            emblem.anchorMin = emblem.anchorMax = new Vector2(0f, 1f);
            emblem.pivot = new Vector2(0.5f, 0.5f);
            emblem.anchoredPosition = new Vector2((emblemX + 0.1f) * unit, -1.1f * unit);
            emblem.sizeDelta = Vector2.zero;
            emblemGlow = Diamond("Glow", 2.03f, new Color(0.70f, 0.40f, 1f, 0f));
            Diamond("Shadow", 1.62f, new Color(0f, 0f, 0f, 0.6f));
            emblemRim = Diamond("Rim", EmblemSize, new Color(0.75f, 0.55f, 1f, 1f));
            emblemWell = Diamond("Well", 1.22f, new Color(0.07f, 0.03f, 0.12f, 0.95f));
            // The mask clips the icon to the well's diamond; the icon's -45° rotation cancels the
            // well's 45°, so it stays upright, and at 1.32 times the well's size its corners are
            // cropped.
            emblemWell.gameObject.AddComponent<Mask>().showMaskGraphic = true;
            emblemIcon = Img("Icon", emblemWell.transform, Color.white);
            emblemIcon.rectTransform.anchorMin = emblemIcon.rectTransform.anchorMax = new Vector2(0.5f, 0.5f);
            emblemIcon.rectTransform.pivot = new Vector2(0.5f, 0.5f);
            emblemIcon.rectTransform.localRotation = Quaternion.Euler(0f, 0f, -45f);
            emblemIcon.rectTransform.sizeDelta = Vector2.one * 1.22f * 1.32f * unit;
            emblemIcon.preserveAspect = true;
            // Stays hidden until Update finds a sprite.
            emblemIcon.enabled = false;
            RectTransform innerShade = Rect("InnerShade", emblem);
            innerShade.anchorMin = innerShade.anchorMax = new Vector2(0.5f, 0.5f);
            innerShade.pivot = new Vector2(0.5f, 0.5f);
            innerShade.sizeDelta = Vector2.one * 1.22f * unit;
            innerShade.localRotation = Quaternion.Euler(0f, 0f, 45f);
            // Shading over the well, inset 0.24 units, drawn above the icon.
            GohanDiamondShade inner = innerShade.gameObject.AddComponent<GohanDiamondShade>();
            inner.raycastTarget = false;
            inner.width = 0.24f * unit;
            inner.color = new Color(0.08f, 0.02f, 0.16f, 0.9f);

            TMP_FontAsset font = FindFont();
            tierLabel = Text("Tier", root, font, TextAlignmentOptions.TopLeft, FontSize * unit);
            tierLabel.fontStyle = FontStyles.Bold | FontStyles.Italic;
            // Sits below the bar (the bar spans 0.2 to 0.94 units down), starting 0.15 units right
            // of the bar's left end.
            Place(tierLabel.rectTransform, BarLeft + 0.15f, LabelTop, 14f, LabelHeight);

            // The key sits at the gauge's far end: `[ V ]  UNLEASH`.
            keycap = Rect("Keycap", root);
            keycapImage = keycap.gameObject.AddComponent<Image>();
            keycapImage.raycastTarget = false;
            keycapImage.color = new Color(0.95f, 0.88f, 1.00f, 1f);
            RectTransform well = Img("KeyWell", keycap, new Color(0.10f, 0.05f, 0.16f, 1f)).rectTransform;
            well.anchorMin = Vector2.zero;
            well.anchorMax = Vector2.one;
            // Insets the dark well by 0.08 units on each side, leaving a light rim of the keycap
            // showing.
            well.offsetMin = Vector2.one * unit * 0.08f;
            well.offsetMax = -Vector2.one * unit * 0.08f;
            keyLabel = Text("Key", keycap, font, TextAlignmentOptions.Center, FontSize * unit * 0.95f);
            keyLabel.fontStyle = FontStyles.Bold;
            RectTransform kr = keyLabel.rectTransform;
            kr.anchorMin = Vector2.zero;
            kr.anchorMax = Vector2.one;
            kr.offsetMin = kr.offsetMax = Vector2.zero;
            actionLabel = Text("Action", root, font, TextAlignmentOptions.TopRight, FontSize * unit);
            actionLabel.fontStyle = FontStyles.Bold | FontStyles.Italic;

            // Hidden until Update finds a tension component; Follow still sizes the root now,
            // since it only needs the rect to exist.
            root.gameObject.SetActive(false);
            Follow();
        }

        private Image Diamond(string name, float size, Color color)
        {
            // The size is the square's side in units, so the rotated diamond is about 1.41 times
            // as tall and wide.
            Image img = Img(name, emblem, color);
            RectTransform r = img.rectTransform;
            r.anchorMin = r.anchorMax = new Vector2(0.5f, 0.5f);
            r.pivot = new Vector2(0.5f, 0.5f);
            r.sizeDelta = Vector2.one * size * unit;
            r.localRotation = Quaternion.Euler(0f, 0f, 45f);
            return img;
        }

        private void Follow()
        {
            // Returns when the parent's scale is near zero, so the division below cannot blow up.
            if (!root || !health || !root.parent) return;
            Vector3 s = health.lossyScale;
            Vector3 ps = root.parent.lossyScale;
            if (Mathf.Abs(ps.x) < 1e-6f || Mathf.Abs(ps.y) < 1e-6f) return;
            // Makes the root's world scale equal the health bar's; with a health lossy scale of 2
            // and a parent scale of 1, the local scale is 2, so unit pixels match on both.
            root.localScale = new Vector3(s.x / ps.x, s.y / ps.y, 1f);
            root.rotation = health.rotation;
            float width = health.rect.width;
            root.sizeDelta = new Vector2(width, RowHeight * unit);
            health.GetWorldCorners(corners); // bottom-left, top-left, top-right, bottom-right
            // Moves Gap units down from the health bar's bottom-left corner in the bar's own
            // rotated space, putting the gauge's top-left just under it.
            root.position = corners[0] - health.TransformVector(new Vector3(0f, Gap * unit, 0f));
            // Example: a 200 px wide health bar with unit 16 leaves a bar 200 - 34.4 = 165.6 px
            // wide; the bar is never narrower than one unit.
            float barWidth = Mathf.Max(unit, width - BarLeft * unit);
            bar.sizeDelta = new Vector2(barWidth, BarHeight * unit);
        }

        private void LateUpdate()
        {
            // Tracks only while visible; Update calls Follow itself on the frame it shows the
            // gauge again.
            if (root && root.gameObject.activeSelf) Follow();
        }

        // Tension in thirds; 100 is ready.
        private static int TierOf(int value)
        {
            // Examples: 33 gives 0, 34 gives 1, 67 gives 2, 99 gives 2, and 100 or more gives 3.
            if (value >= 100) return 3;
            if (value >= 67) return 2;
            if (value >= 34) return 1;
            return 0;
        }

        private static string KeyName()
        {
            // With no key setting, the label defaults to "V"; a bound key of None shows "?", and
            // otherwise the KeyCode name is upper-cased, so Mouse3 becomes "MOUSE3".
            if (GohanTension.unleashKey == null) return "V";
            KeyCode k = GohanTension.unleashKey.Value.MainKey;
            return k != KeyCode.None ? k.ToString().ToUpperInvariant() : "?";
        }

        private void Update()
        {
            // Built lazily because the health bar may not have its final height yet when Awake
            // runs.
            if (!built) Build();
            if (!root || !tierLabel) return;

            CharacterBody body = hud && hud.targetBodyObject ? hud.targetBodyObject.GetComponent<CharacterBody>() : null;
            GohanTension tension = body ? body.GetComponent<GohanTension>() : null;

            // Uses Unity's bool conversion, so an absent or destroyed component hides the gauge.
            // The reset of lastTier stops a burst when it reappears, and clearing iconSprite makes
            // the next body resolve its own icon.
            bool show = tension;
            if (!show)
            {
                if (root.gameObject.activeSelf) root.gameObject.SetActive(false);
                lastTier = -99;
                iconSprite = null;
                return;
            }
            if (!root.gameObject.activeSelf) { root.gameObject.SetActive(true); Follow(); }

            if (!iconSprite)
            {
                SkillLocator sl = body.skillLocator;
                // Prefers the passive skill's icon, then the rage buff's icon, and otherwise
                // leaves the emblem empty.
                iconSprite = sl && sl.passiveSkill.icon ? sl.passiveSkill.icon
                    : GohanBuffs.rageBuff ? GohanBuffs.rageBuff.iconSprite : null;
                emblemIcon.sprite = iconSprite;
                emblemIcon.enabled = iconSprite;
            }

            // Unscaled time keeps the animation running when the time scale is slowed or zero.
            float dt = Time.unscaledDeltaTime;
            float t = Time.unscaledTime;

            int value = tension.Tension;
            bool unleashed = tension.Unleashed;
            // Exhaustion is ignored while unleashed, and "detonating" means full but neither. Tier
            // is 4 when unleashed and -1 when exhausted; for example, value 80 in neither state
            // gives tier 2 and target 0.8.
            bool exhausted = tension.Exhausted && !unleashed;
            bool detonating = !unleashed && !exhausted && value >= 100;
            float target = Mathf.Clamp01(value / 100f);
            int tier = unleashed ? 4 : exhausted ? -1 : TierOf(value);

            // Sparks and a flash, once, on the way up.
            bool started = unleashed && !lastUnleashed;
            // A rise fires once: 2 to 3 or 3 to 4 gives 12 sparks, 1 to 2 gives 7, and so does -1
            // to 0 after exhaustion ends. Falls fire nothing, and resetting nextShine starts a
            // sweep right away.
            if (lastTier != -99 && tier > lastTier)
            {
                flash = 1f;
                pop = 1f;
                Burst(tier >= 3 ? 12 : 7);
                nextShine = 0f;
            }
            // While unleashed, each gain in tension adds a smaller flash and three sparks.
            if (unleashed && lastUnleashed && value > lastValue)
            {
                flash = Mathf.Max(flash, 0.45f);
                Burst(3);
            }
            lastTier = tier;
            lastValue = value;
            lastUnleashed = unleashed;

            // The fill breathes toward its value; on UNLEASH it snaps.
            shown = started ? target : Mathf.MoveTowards(shown, target, dt * (target > shown ? 2.2f : 1.5f));

            // Pulses.
            float slow = 0.5f + 0.5f * Mathf.Sin(t * (detonating ? 7f : 4f));
            // shown eases up at 2.2 per second and down at 1.5, so 0 to 0.5 takes about 0.23 s.
            // The slow pulse's period is about 1.57 s, or 0.9 s when full; mEase repeats about
            // every 0.48 s.
            float mEase = 0.5f + 0.5f * Mathf.Sin(t * 13f);

            // What the segments show depends on the state.
            for (int i = 0; i < 3; i++)
            {
                // The fill's cloned colour arrays are rewritten every frame; the normal branch
                // copies the stage colours back, which undoes any unleashed or grey tint.
                if (unleashed)
                {
                    fill.fillLeft[i] = Color.Lerp(unleashLeft, magenta, 0.3f * mEase);
                    fill.fillRight[i] = Color.Lerp(unleashRight, Color.white, mEase);
                }
                else if (exhausted)
                {
                    fill.fillLeft[i] = greyLeft;
                    fill.fillRight[i] = greyRight;
                }
                else
                {
                    fill.fillLeft[i] = segLeft[i];
                    fill.fillRight[i] = detonating ? Color.Lerp(segRight[i], Color.white, 0.35f * slow) : segRight[i];
                }
            }

            // An empty key hides the prompt; while unleashed, the prompt appears only when the
            // finisher is ready.
            string key = "";
            if (unleashed)
            {
                // The seconds left show with one decimal, for example 3.14 becomes "3.1".
                tierLabel.text = "UNLEASHED <size=85%><color=#E9D8FF>"
                    + tension.UnleashSecondsLeft.ToString("0.0") + "s</color></size>";
                if (tension.FinisherReady) key = "FINISHER";
                glow.glowColor = new Color(0.85f, 0.70f, 1.00f, 0.55f + 0.3f * mEase);
                back.rimColor = Color.Lerp(magenta, Color.white, mEase);
                emblemGlow.color = new Color(0.85f, 0.70f, 1.00f, 0.65f + 0.3f * mEase);
                tierLabel.color = Color.white;
            }
            else if (exhausted)
            {
                tierLabel.text = "EXHAUSTED";
                key = "";
                glow.glowColor = new Color(0f, 0f, 0f, 0f);
                back.rimColor = new Color(0.32f, 0.32f, 0.36f, 0.9f);
                emblemGlow.color = new Color(0f, 0f, 0f, 0f);
                tierLabel.color = new Color(0.60f, 0.60f, 0.66f);
            }
            else
            {
                // Here tier is already 0 to 3, so this matches tier.
                switch (TierOf(value))
                {
                    // The stage tint and the named call.
                    case 3:
                        tierLabel.text = "BEAST READY";
                        key = "UNLEASH";
                        glow.glowColor = new Color(1f, 0.75f, 1f, 0.45f + 0.4f * slow);
                        back.rimColor = Color.Lerp(magenta, Color.white, slow);
                        emblemGlow.color = new Color(1f, 0.75f, 1f, 0.5f + 0.45f * slow);
                        tierLabel.color = Color.Lerp(new Color(1f, 0.8f, 1f), Color.white, slow);
                        break;
                    case 2:
                        tierLabel.text = "<size=72%><color=#B9A6D6>FATHER'S SON</color></size>  SEETHING";
                        glow.glowColor = new Color(magenta.r, magenta.g, magenta.b, 0.32f + 0.08f * slow);
                        back.rimColor = new Color(0.80f, 0.45f, 1.00f, 0.95f);
                        emblemGlow.color = new Color(magenta.r, magenta.g, magenta.b, 0.35f);
                        tierLabel.color = new Color(0.94f, 0.62f, 1.00f);
                        break;
                    case 1:
                        tierLabel.text = "<size=72%><color=#B9A6D6>FATHER'S SON</color></size>  STIRRING";
                        glow.glowColor = new Color(violet.r, violet.g, violet.b, 0.18f);
                        back.rimColor = new Color(0.62f, 0.42f, 0.95f, 0.9f);
                        emblemGlow.color = new Color(violet.r, violet.g, violet.b, 0.18f);
                        tierLabel.color = new Color(0.78f, 0.62f, 1.00f);
                        break;
                    default:
                        tierLabel.text = "I'M MY FATHER'S SON";
                        glow.glowColor = new Color(0f, 0f, 0f, 0f);
                        back.rimColor = new Color(0.45f, 0.32f, 0.68f, 0.85f);
                        emblemGlow.color = new Color(0f, 0f, 0f, 0f);
                        tierLabel.color = new Color(0.78f, 0.74f, 0.86f);
                        break;
                }
            }

            // Both fill and shine take the eased fill, not the raw target.
            fill.fill = shown;
            shine.fill = shown;
            // The flash decays at 2.8 per second, so a full flash lasts about 0.36 s, and the fill
            // gets 80% of it.
            flash = Mathf.MoveTowards(flash, 0f, dt * 2.8f);
            fill.flash = flash * 0.8f;

            // Shine, once in a while; faster and more often while there is something to act on.
            if (shineT < 0f && t >= nextShine && shown > 0.02f && !exhausted)
                shineT = 0f;
            // A sweep starts only when idle, when due, when more than 2% is filled, and when not
            // exhausted. shineT runs 0 to 1 and maps the position from -0.15 to 1.15, so it enters
            // and leaves past the ends. It takes about 1.1 s, or 0.63 s when full or unleashed.
            if (shineT >= 0f)
            {
                shineT += dt * ((detonating || unleashed) ? 1.6f : 0.9f);
                shine.shinePos = Mathf.Lerp(-0.15f, 1.15f, shineT);
                shine.shineAlpha = (detonating || unleashed) ? 0.75f : 0.5f;
                if (shineT >= 1f)
                {
                    // -1 parks the shine off the bar until the next sweep, which comes 3.5 s
                    // later, or 0.6 s later when full or unleashed.
                    shineT = -1f;
                    shine.shinePos = -1f;
                    nextShine = t + ((detonating || unleashed) ? 0.6f : 3.5f);
                }
            }

            // Each layer's Refresh runs after all of this frame's writes to it.
            glow.Refresh();
            back.Refresh();
            fill.Refresh();
            shine.Refresh();

            // pop decays at 3.5 per second and is squared, so the emblem jumps to 1.28 times its
            // size and settles fast; pop 0.5 gives 1.07. When full, a pulse of up to 5% is added
            // on top.
            pop = Mathf.MoveTowards(pop, 0f, dt * 3.5f);
            float scale = 1f + 0.28f * pop * pop + (detonating ? 0.05f * slow : 0f);
            emblem.localScale = Vector3.one * scale;
            // The emblem rim copies the bar rim's colour for this frame.
            emblemRim.color = back.rimColor;
            // The glow spins at 40° per second when full or unleashed, and otherwise rests at 45°.
            emblemGlow.rectTransform.localRotation = Quaternion.Euler(0f, 0f,
                45f + ((detonating || unleashed) ? t * 40f : 0f));
            emblemIcon.color = exhausted ? new Color(0.45f, 0.45f, 0.50f, 1f) : Color.white;

            tierLabel.rectTransform.localScale = Vector3.one * (1f + 0.22f * pop * pop);

            // The right-hand key prompt, shown only while there is something to press.
            bool showKey = key.Length > 0;
            keycap.gameObject.SetActive(showKey);
            actionLabel.gameObject.SetActive(showKey);
            if (showKey)
            {
                float kp = 0.98f;
                // This is the full health-bar width in units, not the bar layer's width. Example:
                // 200 px at unit 16 gives 12.5, so the keycap sits at x 11.47 and the action
                // label's 8-unit right-aligned box spans 3.17 to 11.17.
                float barWidth = root.sizeDelta.x / unit;
                Place(keycap, barWidth - kp - 0.05f, 1.08f, kp, kp);
                keyLabel.text = KeyName();
                // The prompt pulses with the slow wave when full, and with the fast wave when
                // unleashed.
                float kt = detonating ? slow : mEase;
                keycapImage.color = Color.Lerp(new Color(0.80f, 0.60f, 1f), Color.white, kt);
                keyLabel.color = Color.Lerp(new Color(0.90f, 0.80f, 1f), Color.white, kt);
                actionLabel.text = key;
                actionLabel.color = Color.Lerp(new Color(0.92f, 0.78f, 1f), Color.white, kt);
                Place(actionLabel.rectTransform, barWidth - kp - 0.35f - 8f, LabelTop, 8f, LabelHeight);
            }

            // The fill throws off sparks, more as it gets close.
            float rate = unleashed ? 16f : detonating ? 13f : tier == 2 ? 3.5f : tier == 1 ? 1.2f : 0f;
            // Spawns per second are 16 unleashed, 13 full, 3.5 at tier 2, 1.2 at tier 1, and none
            // otherwise. At 60 fps, 1.2 adds 0.02 per frame, about one spark every 50 frames.
            sparkDebt += rate * dt;
            while (sparkDebt >= 1f)
            {
                sparkDebt -= 1f;
                // Unleashed sparks blend white toward magenta by up to half. Other sparks use the
                // glow's hue without its alpha, or violet if the glow is clear, blended up to 40%
                // toward white.
                SpawnSpark(unleashed ? Color.Lerp(Color.white, magenta, UnityEngine.Random.value * 0.5f)
                    : Color.Lerp(glow.glowColor.a > 0.01f ? new Color(glow.glowColor.r, glow.glowColor.g, glow.glowColor.b) : violet,
                        Color.white, UnityEngine.Random.value * 0.4f));
            }
            UpdateSparks(dt);
        }

        private void Burst(int count)
        {
            // Burst sparks blend white toward magenta by up to 60%; the pool's free slots cap how
            // many appear.
            for (int i = 0; i < count; i++)
                SpawnSpark(Color.Lerp(Color.white, magenta, UnityEngine.Random.value * 0.6f));
        }

        private void SpawnSpark(Color color)
        {
            Spark s = null;
            // Takes the first free slot in the pool.
            foreach (Spark c in sparks) if (!c.alive) { s = c; break; }
            if (s == null || !bar) return;
            float w = bar.sizeDelta.x;
            // x lands in the filled part of the bar, or in its first 5% when nearly empty; y lands
            // within the bar's height.
            float x = BarLeft * unit + UnityEngine.Random.Range(0f, Mathf.Max(0.05f, shown)) * w;
            float y = -(BarTop + UnityEngine.Random.Range(0f, BarHeight)) * unit;
            s.rect.anchorMin = s.rect.anchorMax = new Vector2(0f, 1f);
            s.rect.anchoredPosition = new Vector2(x, y);
            float size = UnityEngine.Random.Range(0.14f, 0.26f) * unit;
            s.rect.sizeDelta = new Vector2(size, size);
            // Positive y is up in UI space, so sparks rise 1.4 to 2.6 units per second while
            // drifting -0.4 to 0.8 units per second sideways.
            s.velocity = new Vector2(UnityEngine.Random.Range(-0.4f, 0.8f), UnityEngine.Random.Range(1.4f, 2.6f)) * unit;
            s.life = UnityEngine.Random.Range(0.45f, 0.8f);
            s.age = 0f;
            s.image.color = color;
            s.alive = true;
            s.rect.gameObject.SetActive(true);
        }

        private void UpdateSparks(float dt)
        {
            foreach (Spark s in sparks)
            {
                if (!s.alive) continue;
                s.age += dt;
                // An expired spark is hidden and its slot freed for SpawnSpark.
                if (s.age >= s.life)
                {
                    s.alive = false;
                    s.rect.gameObject.SetActive(false);
                    continue;
                }
                float k = s.age / s.life;
                s.rect.anchoredPosition += s.velocity * dt;
                // Velocity is damped by (1 - 1.5 dt) each frame, about 0.975 at 60 fps.
                s.velocity *= 1f - dt * 1.5f;
                Color c = s.image.color;
                // Alpha falls as 1 - k² and scale as 1 - 0.5k; halfway through its life, a spark
                // is at 0.75 alpha and 0.75 scale.
                c.a = 1f - k * k;
                s.image.color = c;
                s.rect.localScale = Vector3.one * (1f - 0.5f * k);
            }
        }
    }
}
