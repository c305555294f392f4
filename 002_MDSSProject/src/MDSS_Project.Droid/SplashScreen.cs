using Android.App;
using Android.OS;
using MvvmCross;
using MvvmCross.ViewModels;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// The launcher: once the application has run the setup, it starts the app on its first screen.
    /// </summary>
    [Activity(Label = "MDSS", MainLauncher = true, NoHistory = true, Theme = "@style/MyTheme")]
    public class SplashScreen : Activity
    {
        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            SetContentView(Resource.Layout.splash_screen);
            Mvx.Resolve<IMvxAppStart>().Start();
        }
    }
}
