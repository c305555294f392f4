// Stand-in for the Android support libraries: AppCompat activity, support fragment and ResourcesCompat fonts.
using Android.Content;
using Android.Graphics;

namespace Android.Support.V4.Content.Res
{
    public static class ResourcesCompat
    {
        public static Typeface GetFont(Context context, int id)
        {
            return new Typeface();
        }
    }
}

namespace Android.Support.V4.App
{
    public class Fragment : Android.App.Fragment
    {
    }
}

namespace Android.Support.V7.App
{
    public class AppCompatActivity : Android.App.Activity
    {
    }
}
