// Stand-in for PowerPoint's automation library (Microsoft.Office.Interop.PowerPoint): types that the
// project names without calling on them, or copies as plain values.

namespace Microsoft.Office.Interop.PowerPoint
{
    public class Placeholders
    {
        public int Count { get; }
    }

    public class ColorScheme
    {
    }

    public class CustomLayout
    {
    }

    public class Design
    {
    }

    public class AnimationSettings
    {
    }

    public class AnimationBehaviors
    {
    }

    public class EffectInformation
    {
    }

    public class EffectParameters
    {
    }

    public class ColorFormat
    {
    }

    public class FillFormat
    {
    }

    public class TextEffectFormat
    {
    }

    public class TextFrame2
    {
    }
}
