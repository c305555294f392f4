// Stand-in for MvvmCross namespaces that the views import without using anything from them.
namespace MvvmCross.Platforms.Android.Binding.Views
{
    internal static class Placeholder
    {
    }
}

namespace MvvmCross.Droid.Support.V7.AppCompat
{
    internal static class Placeholder
    {
    }
}
