// Stand-in for the host: UnityEngine's script attributes (the engine can't be had here).
using System;

namespace UnityEngine
{
    // Orders the frame loop's calls: lower runs first (FrameLoop honours it).
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class DefaultExecutionOrderAttribute : Attribute
    {
        public DefaultExecutionOrderAttribute(int order) { this.order = order; }
        public int order { get; }
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }
}
