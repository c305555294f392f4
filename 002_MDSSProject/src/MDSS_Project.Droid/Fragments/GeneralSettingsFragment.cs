using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MDSS_Project;
using MDSS_Project.Droid;
using MvvmCross;
using MvvmCross.Binding;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static MDSS_Project.TruckInfoViewModel;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Shown in content_frame and added to the back stack, so Back returns to the screen
    /// underneath.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false, AddToBackStack = true)]
    public class GeneralSettingsFragment : BaseRecyclerViewFragment<GeneralSettingsViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_generalsettings;
    }
}
