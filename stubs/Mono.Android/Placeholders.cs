// Stand-in for Android and Java namespaces that the views import without using anything from them.
namespace Android
{
    /// <summary>
    /// Empty classes only make these namespaces exist; the real ones hold Android and Java types.
    /// </summary>
    internal static class Placeholder
    {
    }
}

namespace Android.Hardware
{
    internal static class Placeholder
    {
    }
}

namespace Android.Hardware.Camera2
{
    internal static class Placeholder
    {
    }
}

namespace Android.Telephony
{
    internal static class Placeholder
    {
    }
}

namespace Android.Support.V4.Content
{
    internal static class Placeholder
    {
    }
}

namespace Android.Support.V4.View
{
    internal static class Placeholder
    {
    }
}

namespace Android.Support.V7.Widget
{
    internal static class Placeholder
    {
    }
}

namespace Android.Support.Design.Widget
{
    internal static class Placeholder
    {
    }
}

namespace Java.Interop
{
    internal static class Placeholder
    {
    }
}

namespace Java.Net
{
    internal static class Placeholder
    {
    }
}
