// Stand-in for the host: UnityEngine's GUI Event; the frame loop's one OnGUI call a frame is the repaint (the engine can't be had here).
namespace UnityEngine
{
    public enum EventType { Repaint = 7 }

    public sealed class Event
    {
        private static readonly Event repaint = new Event();

        /// <summary>The event OnGUI is handling now.</summary>
        public static Event current => repaint;

        public EventType type { get; internal set; } = EventType.Repaint;
    }
}
