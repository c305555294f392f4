/*
 * Subclasses supply a layout id. OnCreate inflates that layout through the binding context, sets
 * it as the content view and finds the loading view in it, which UpdateLoadingLabel then writes
 * to.
 */
using Android.OS;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views;
using MvvmCross.ViewModels;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// An activity showing its layout, bound to its view model, with a loading view.
    /// </summary>
    public abstract class BaseMvxActivity<TViewModel> : MvxActivity<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected abstract int LayoutId { get; }

        public LoadingView ProgressDialog { get; private set; }

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            SetContentView(this.BindingInflate(LayoutInflater, LayoutId, null));
            // If the layout has no view with the id progress_dialog, ProgressDialog is null and
            // UpdateLoadingLabel throws NullReferenceException.
            ProgressDialog = FindViewById<LoadingView>(Resource.Id.progress_dialog);
        }

        public void UpdateLoadingLabel(string text)
        {
            ProgressDialog.Text = text;
        }
    }
}
