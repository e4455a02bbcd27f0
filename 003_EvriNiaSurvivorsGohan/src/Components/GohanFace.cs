/*
 * Drives blend shapes on every skinned mesh under this object: a randomly timed blink on one
 * eyelid shape, plus timed expressions that fade named shapes up and back down. Express records
 * the set of shapes and its time window and registers the names in the weights map. LateUpdate
 * moves each registered weight toward 1 or 0, then writes it, times 100, to every renderer whose
 * mesh has that shape. The eyelid shape takes the larger of its expression weight and the blink
 * curve.
 */
using System.Collections.Generic;
using UnityEngine;

namespace EvriNia.Survivors.Gohan.Components
{
    /// <summary>
    /// Eyelid animation from the model's blend shapes. Blinking is automatic; expressions layer clips on top.
    /// </summary>
    public class GohanFace : MonoBehaviour
    {
        public const string Blink = "MT_E_CloseBothEyes2";
        /// <summary>
        /// A blink starts with the lids at 35 percent closed rather than at 0.
        /// </summary>
        private const float BlinkStart = 0.35f;
        /// <summary>
        /// Close, hold and open together make a blink last 0.25 seconds.
        /// </summary>
        private const float CloseTime = 0.08f;
        private const float HoldTime = 0.05f;
        private const float OpenTime = 0.12f;
        private const float DoubleBlinkGap = 0.1f;
        private const float MinBlinkGap = 2.2f;
        private const float MaxBlinkGap = 5.5f;
        private const float DoubleBlinkChance = 0.18f;
        private const float ExpressionFade = 0.15f;

        private struct Target
        {
            public SkinnedMeshRenderer renderer;
            public int index;
        }

        /// <summary>
        /// Cache from shape name to renderer and index pairs. Names with no match are cached as
        /// empty lists, so the renderers are searched once per name.
        /// </summary>
        private readonly Dictionary<string, List<Target>> shapes = new Dictionary<string, List<Target>>();
        private readonly Dictionary<string, float> weights = new Dictionary<string, float>();
        private readonly List<string> keys = new List<string>();
        private SkinnedMeshRenderer[] renderers;
        private float nextBlink;
        private int blinksLeft;
        /// <summary>
        /// Negative values mean no blink is running and no second blink is waiting.
        /// </summary>
        private float blinkClock = -1f;
        private float gapUntil = -1f;
        private string[] expression;
        private float expressionStart;
        private float expressionEnd;

        private void Awake()
        {
            renderers = GetComponentsInChildren<SkinnedMeshRenderer>(true);
            // The first blink falls 0.8 to 5.5 seconds after Awake.
            nextBlink = Time.time + Random.Range(0.8f, MaxBlinkGap);
        }

        private List<Target> Get(string name)
        {
            if (shapes.TryGetValue(name, out List<Target> list)) return list;
            list = new List<Target>();
            foreach (SkinnedMeshRenderer r in renderers)
            {
                if (!r || !r.sharedMesh) continue;
                int i = r.sharedMesh.GetBlendShapeIndex(name);
                if (i >= 0) list.Add(new Target { renderer = r, index = i });
            }
            shapes[name] = list;
            return list;
        }

        public bool Has(string name)
        {
            return Get(name).Count > 0;
        }

        /// <summary>
        /// Fade a set of shapes up from 0 for a while, then back to 0. Re-expressing resets the timer.
        /// </summary>
        public void Express(float duration, params string[] names)
        {
            expression = names;
            expressionStart = Time.time;
            // An expression lasts at least 0.1 seconds; Express(0, ...) still holds for 0.1
            // seconds. Names stay in weights afterwards and simply fade back to 0.
            expressionEnd = Time.time + Mathf.Max(DoubleBlinkGap, duration);
            foreach (string n in names)
            {
                if (!weights.ContainsKey(n)) weights[n] = 0f;
            }
        }

        private float Weight(string n)
        {
            return weights.TryGetValue(n, out float w) ? w : 0f;
        }

        /// <summary>
        /// Returns the blink's lid amount for this frame and advances the blink state: waiting for
        /// nextBlink, running the clock, or waiting out the gap before a second blink.
        /// </summary>
        private float BlinkAmount(float now)
        {
            if (blinkClock < 0f)
            {
                if (gapUntil >= 0f)
                {
                    if (now < gapUntil) return 0f;
                    gapUntil = -1f;
                    blinkClock = 0f;
                }
                else if (now >= nextBlink)
                {
                    blinkClock = 0f;
                    // An 18 percent chance queues one extra blink, which starts 0.1 seconds after
                    // the first one ends.
                    blinksLeft = Random.value < DoubleBlinkChance ? 1 : 0;
                }
                else return 0f;
            }
            // The clock advances on the very frame a blink starts.
            blinkClock += Time.deltaTime;
            float t = blinkClock;
            float w;
            if (t < CloseTime) w = t / CloseTime;
            else if (t < CloseTime + HoldTime) w = 1f;
            else if (t < CloseTime + HoldTime + OpenTime) w = 1f - (t - CloseTime - HoldTime) / OpenTime;
            else
            {
                blinkClock = -1f;
                if (blinksLeft > 0)
                {
                    blinksLeft--;
                    gapUntil = now + DoubleBlinkGap;
                }
                else nextBlink = now + Random.Range(MinBlinkGap, MaxBlinkGap);
                return 0f;
            }
            // For example, at t = 0.04 the ramp is 0.5, smoothed to 0.5, giving 0.675 between 0.35
            // and 1. A zero ramp returns 0, so the lids stay open instead of sitting at 0.35.
            return w <= 0f ? 0f : Mathf.Lerp(BlinkStart, 1f, Mathf.SmoothStep(0f, 1f, w));
        }

        private void LateUpdate()
        {
            float now = Time.time;
            float dt = Time.deltaTime;
            keys.Clear();
            // Keys are copied because the loop writes into the weights dictionary.
            keys.AddRange(weights.Keys);
            bool expressing = expression != null && now < expressionEnd;
            foreach (string n in keys)
            {
                bool on = expressing && System.Array.IndexOf(expression, n) >= 0;
                // A full fade from 0 to 1 takes 0.15 seconds.
                weights[n] = Mathf.MoveTowards(weights[n], on ? 1f : 0f, dt / ExpressionFade);
            }
            // The expression is dropped only after its fade-out has had time to finish.
            if (expression != null && now >= expressionEnd + ExpressionFade) expression = null;
            float blink = BlinkAmount(now);
            float lids = Mathf.Max(Weight(Blink), blink);
            foreach (KeyValuePair<string, float> kv in weights)
            {
                float w = kv.Key == Blink ? lids : kv.Value;
                foreach (Target t in Get(kv.Key))
                {
                    if (t.renderer) t.renderer.SetBlendShapeWeight(t.index, w * 100f);
                }
            }
            // drive the lids even when no expression has touched them yet
            if (!weights.ContainsKey(Blink))
            {
                foreach (Target t in Get(Blink))
                {
                    if (t.renderer) t.renderer.SetBlendShapeWeight(t.index, blink * 100f);
                }
            }
        }
    }
}
