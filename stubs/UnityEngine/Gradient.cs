// Stand-in for the host: UnityEngine's Gradient, color and alpha keys evaluated as the engine does (the engine can't be had here).
using System;

namespace UnityEngine
{
    public enum GradientMode { Blend = 0, Fixed = 1 }

    [Serializable]
    public partial class Gradient
    {
        // A new gradient is white and opaque from end to end.
        private GradientColorKey[] m_ColorKeys = { new GradientColorKey(Color.white, 0f), new GradientColorKey(Color.white, 1f) };
        private GradientAlphaKey[] m_AlphaKeys = { new GradientAlphaKey(1f, 0f), new GradientAlphaKey(1f, 1f) };

        public GradientMode mode { get; set; } = GradientMode.Blend;

        // Copies of the keys, in time order.
        public GradientColorKey[] colorKeys => (GradientColorKey[])m_ColorKeys.Clone();
        public GradientAlphaKey[] alphaKeys => (GradientAlphaKey[])m_AlphaKeys.Clone();

        public void SetKeys(GradientColorKey[] colors, GradientAlphaKey[] alphas)
        {
            m_ColorKeys = (GradientColorKey[])colors.Clone();
            m_AlphaKeys = (GradientAlphaKey[])alphas.Clone();
            Array.Sort(m_ColorKeys, (a, b) => a.time.CompareTo(b.time));
            Array.Sort(m_AlphaKeys, (a, b) => a.time.CompareTo(b.time));
        }

        /// <summary>The color at time t (0..1): between keys blended linearly, or with Fixed the
        /// value of the first key at or after t; before the first and after the last key, those keys.</summary>
        public Color Evaluate(float time)
        {
            Color c = m_ColorKeys.Length == 0 ? Color.white : EvaluateKeys(m_ColorKeys.Length, i => m_ColorKeys[i].time, i => (Vector4)m_ColorKeys[i].color, time);
            c.a = m_AlphaKeys.Length == 0 ? 1f : EvaluateKeys(m_AlphaKeys.Length, i => m_AlphaKeys[i].time, i => new Vector4(m_AlphaKeys[i].alpha, 0f, 0f, 0f), time).x;
            return c;
        }

        private Vector4 EvaluateKeys(int count, Func<int, float> timeOf, Func<int, Vector4> valueOf, float t)
        {
            t = Mathf.Clamp01(t);
            if (t <= timeOf(0)) return valueOf(0);
            for (int i = 1; i < count; i++)
            {
                if (t > timeOf(i)) continue;
                if (mode == GradientMode.Fixed) return valueOf(i);
                float span = timeOf(i) - timeOf(i - 1);
                float f = span > 0f ? (t - timeOf(i - 1)) / span : 1f;
                return valueOf(i - 1) + (valueOf(i) - valueOf(i - 1)) * f;
            }
            return valueOf(count - 1);
        }

        // A copy with keys of its own (the renderers and particle modules hand out copies).
        internal Gradient Copy()
        {
            var copy = new Gradient { mode = mode };
            copy.SetKeys(m_ColorKeys, m_AlphaKeys);
            return copy;
        }
    }
}
