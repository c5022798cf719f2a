// Stand-in for Unity's UnityEngine.UI graphics, UnityEngine.Rendering enums, UnityEngine.Profiling.Profiler and
// UnityEngine.Events (the host engine is not rebuilt): state only, nothing is drawn or profiled.
using System.Collections.Generic;

namespace UnityEngine.UI
{
    public abstract partial class Graphic : Behaviour { }
    public partial class RawImage : Graphic { public Texture texture { get; set; } }
    public partial class Text : Graphic { public string text { get; set; } = ""; }
}

namespace UnityEngine.Rendering
{
    public enum CompareFunction { Disabled = 0, Never = 1, Less = 2, Equal = 3, LessEqual = 4, Greater = 5, NotEqual = 6, GreaterEqual = 7, Always = 8 }
    public enum StencilOp { Keep = 0, Zero = 1, Replace = 2, IncrementSaturate = 3, DecrementSaturate = 4, Invert = 5, IncrementWrap = 6, DecrementWrap = 7 }
}

namespace UnityEngine.Profiling
{
    public sealed partial class Profiler
    {
        public static void BeginSample(string name) { }
        public static void EndSample() { }
    }
}

namespace UnityEngine.Events
{
    public delegate void UnityAction();
}
