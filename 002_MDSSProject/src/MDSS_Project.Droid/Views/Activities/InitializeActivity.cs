using Android.App;
using Android.Content.PM;
using Android.Graphics.Drawables;
using Android.Support.V7.App;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MDSS_Project;
using MvvmCross.Platforms.Android.Views;
using Android.OS;
using System.Threading.Tasks;
using MvvmCross;
using System;

namespace MDSS_Project.Droid
{

    [MvxActivityPresentation]
    [Activity(
        Label = "MDSS",
        Theme = "@style/MyTheme",
        LaunchMode = LaunchMode.SingleInstance)]
    public class InitializeActivity : BaseMvxActivity<InitializeViewModel>
    {
        protected override int LayoutId => Resource.Layout.activity_initialize;
        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var set = this.CreateBindingSet<InitializeActivity, InitializeViewModel>();
            // The progress indicator is shown while the view model reports IsBusy.
            set.Bind(ProgressDialog).For(p => p.Visibility).To(vm => vm.IsBusy);
            set.Bind(this).For(p => p.Title).To(vm => vm.ViewTitle);
            set.Apply();
        }

        protected override void OnStart()
        {
            base.OnStart();

            // Runs off the UI thread. OnStart fires each time the activity comes to the
            // foreground, so this starts again each time.
            _ = Task.Run(async () =>
            {
                bool hasToken = await Mvx.Resolve<IAuthenticationService>().LoadCookie();

                // The callback may run on the background task, so label updates are posted back to
                // the UI thread.
                Action<string> doOnLoad = (s) => RunOnUiThread(() => UpdateLoadingLabel(s));

                ViewModel.DoInitialize(hasToken, doOnLoad);

            });
        }
    }
}
