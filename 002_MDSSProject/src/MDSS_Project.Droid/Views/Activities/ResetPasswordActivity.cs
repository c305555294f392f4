using Android.App;
using Android.Content.PM;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;


namespace MDSS_Project.Droid
{

    /// <summary>
    /// SingleInstance keeps one instance in its own task; a new launch reuses it.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(
        Label = "MDSS",
        Theme = "@style/MyTheme",
        LaunchMode = LaunchMode.SingleInstance)]
    public class ResetPasswordActivity : BaseMvxActivity<ResetPasswordViewModel>
    {
        protected override int LayoutId => Resource.Layout.activity_resetpassword;

        protected override void OnCreate(Android.OS.Bundle bundle)
        {
            base.OnCreate(bundle);
            // Bindings apply only after Apply is called on the set.
            var set = this.CreateBindingSet<ResetPasswordActivity, ResetPasswordViewModel>();
            set.Apply();
        }

    }
}
