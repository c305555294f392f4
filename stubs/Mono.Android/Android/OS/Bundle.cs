// Stand-in for Android's Bundle: the saved-state parcel handed to life-cycle calls (always null here: no state is restored).
namespace Android.OS
{
    public class Bundle : Java.Lang.Object
    {
    }
}
