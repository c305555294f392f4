// Stand-in for MvvmCross namespaces that the views import without using anything from them.
namespace MvvmCross.Droid.Support.V7.AppCompat
{
    internal static class Placeholder
    {
    }
}
