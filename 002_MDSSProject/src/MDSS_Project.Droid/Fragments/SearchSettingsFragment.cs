using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MDSS_Project;
using MDSS_Project.Droid;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static MDSS_Project.RouteInfoViewModel;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Presented in MainViewModel's content_frame and pushed onto the back stack.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class SearchSettingsFragment : BaseRecyclerViewFragment<SearchSettingsViewModel>
    {
        protected override int FragmentId => MDSS_Project.Droid.Resource.Layout.fragment_searchsettings;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        /// <summary>
        /// Adds nothing to the base view; list binding is left to BaseRecyclerViewFragment.
        /// </summary>
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);

            return view;
        }

    }
}
