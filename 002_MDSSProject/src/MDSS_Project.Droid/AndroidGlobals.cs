/*
 * Gives code outside activities the Android application context, read fresh on each access.
 */
using Android.Content;

namespace MDSS_Project.Droid
{
    public static class AndroidGlobals
    {
        public static Context ApplicationContext => Android.App.Application.Context;
    }
}
