// Stand-in for the Mapbox SDK entry point: keeps the access token the app starts the map renderer with.
using Android.Content;

namespace Com.Mapbox.Mapboxsdk
{
    public class Mapbox
    {
        private static readonly Mapbox Instance = new Mapbox();

        public static string AccessToken { get; private set; }

        public static Mapbox GetInstance(Context context, string accessToken)
        {
            AccessToken = accessToken;
            return Instance;
        }
    }
}

namespace Com.Mapbox.Android.Gestures
{
    // HomeFragment imports this namespace and uses nothing from it; a namespace in a dll needs one public type.
    public class AndroidGesturesManager
    {
    }
}
