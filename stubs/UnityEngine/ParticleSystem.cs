// Stand-in for the host: UnityEngine's ParticleSystem, a holder of its modules' settings; no particles are simulated (the engine can't be had here).
namespace UnityEngine
{
    public enum ParticleSystemGradientMode { Color = 0, Gradient = 1, TwoColors = 2, TwoGradients = 3, RandomColor = 4 }

    public partial class ParticleSystem : Component
    {
        // The modules' settings live on the system; a module is a handle onto it, so that setting a
        // module's property writes through without assigning the module back.
        private MinMaxGradient m_StartColor = new MinMaxGradient(Color.white);
        private bool m_ColorOverLifetimeEnabled;
        private MinMaxGradient m_ColorOverLifetime = new MinMaxGradient(new Gradient());
        private bool m_TrailsEnabled;
        private MinMaxGradient m_TrailColorOverLifetime = new MinMaxGradient(Color.white);

        public MainModule main => new MainModule(this);
        public ColorOverLifetimeModule colorOverLifetime => new ColorOverLifetimeModule(this);
        public TrailModule trails => new TrailModule(this);

        public struct MainModule
        {
            private readonly ParticleSystem system;
            internal MainModule(ParticleSystem system) { this.system = system; }

            public MinMaxGradient startColor
            {
                get => system.m_StartColor;
                set => system.m_StartColor = value.Copy();
            }
        }

        public struct ColorOverLifetimeModule
        {
            private readonly ParticleSystem system;
            internal ColorOverLifetimeModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get => system.m_ColorOverLifetimeEnabled;
                set => system.m_ColorOverLifetimeEnabled = value;
            }

            public MinMaxGradient color
            {
                get => system.m_ColorOverLifetime;
                set => system.m_ColorOverLifetime = value.Copy();
            }
        }

        public struct TrailModule
        {
            private readonly ParticleSystem system;
            internal TrailModule(ParticleSystem system) { this.system = system; }

            public bool enabled
            {
                get => system.m_TrailsEnabled;
                set => system.m_TrailsEnabled = value;
            }

            public MinMaxGradient colorOverLifetime
            {
                get => system.m_TrailColorOverLifetime;
                set => system.m_TrailColorOverLifetime = value.Copy();
            }
        }

        // A color setting: one color, two colors, one or two gradients, or a random pick from a
        // gradient (RandomColor keeps its gradient in gradient).
        [System.Serializable]
        public struct MinMaxGradient
        {
            private ParticleSystemGradientMode m_Mode;
            private Color m_ColorMin, m_ColorMax;
            private Gradient m_GradientMin, m_GradientMax;

            public MinMaxGradient(Color color) : this()
            {
                m_Mode = ParticleSystemGradientMode.Color;
                m_ColorMax = color;
            }

            public MinMaxGradient(Color min, Color max) : this()
            {
                m_Mode = ParticleSystemGradientMode.TwoColors;
                m_ColorMin = min;
                m_ColorMax = max;
            }

            public MinMaxGradient(Gradient gradient) : this()
            {
                m_Mode = ParticleSystemGradientMode.Gradient;
                m_GradientMax = gradient;
            }

            public MinMaxGradient(Gradient min, Gradient max) : this()
            {
                m_Mode = ParticleSystemGradientMode.TwoGradients;
                m_GradientMin = min;
                m_GradientMax = max;
            }

            public ParticleSystemGradientMode mode
            {
                get => m_Mode;
                set => m_Mode = value;
            }

            // The one color and the one gradient are the max slots, as in the engine.
            public Color color => m_ColorMax;
            public Color colorMin => m_ColorMin;
            public Color colorMax => m_ColorMax;
            public Gradient gradient => m_GradientMax;
            public Gradient gradientMin => m_GradientMin;
            public Gradient gradientMax => m_GradientMax;

            // A copy with gradients of its own (what a module stores).
            internal MinMaxGradient Copy()
            {
                MinMaxGradient copy = this;
                copy.m_GradientMin = m_GradientMin?.Copy();
                copy.m_GradientMax = m_GradientMax?.Copy();
                return copy;
            }
        }
    }
}
