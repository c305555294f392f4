// Stand-in for MvvmCross's IMvxAndroidCurrentTopActivity: the activity on top of the device's activity stack.
using Android.App;

namespace MvvmCross.Platforms.Android
{
    public interface IMvxAndroidCurrentTopActivity
    {
        Activity Activity { get; }
    }
}
