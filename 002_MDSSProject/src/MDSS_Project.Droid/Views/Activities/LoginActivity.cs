/*
 * Login screen for LoginViewModel, launched single-top so that launching it again reuses an
 * instance already at the top. After base.OnCreate it binds the base activity's ProgressDialog
 * visibility to IsBusy and the window title to ViewTitle. The bindings take effect only when Apply
 * is called on the binding set.
 */
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Binding.BindingContext;
using MDSS_Project;

namespace MDSS_Project.Droid
{
    [MvxActivityPresentation]
    [Activity(Label = "MDSS", Theme = "@style/MyTheme", LaunchMode = Android.Content.PM.LaunchMode.SingleTop, Name = "mdss_project.droid.LoginActivity")]
    public class LoginActivity : BaseMvxActivity<LoginViewModel>
    {
        protected override int LayoutId => Resource.Layout.activity_login;


        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);

            var set = this.CreateBindingSet<LoginActivity, LoginViewModel>();
            set.Bind(ProgressDialog).For(p => p.Visible).To(vm => vm.IsBusy);
            set.Bind(this).For(p => p.Title).To(vm => vm.ViewTitle);
            set.Apply();
        }
    }
}
