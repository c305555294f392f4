using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross.Base;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// SingleInstance puts this activity alone in its task, and relaunching it reuses the existing
    /// instance.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(
       Label = "MDSS",
       Theme = "@style/MyTheme",
       LaunchMode = LaunchMode.SingleInstance)]
    public class AppModeActivity : BaseMvxActivity<AppModeViewModel>
    {
        protected override int LayoutId => Resource.Layout.activity_appmode;

        protected override void OnCreate(Android.OS.Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
    }
}
