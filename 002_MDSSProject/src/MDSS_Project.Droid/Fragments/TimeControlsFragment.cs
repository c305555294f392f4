/*
 * Time controls screen for the main view model. The presentation attribute puts it on the back
 * stack and marks it cacheable. Its overrides only call the base, which inflates
 * fragment_map_menu_time.
 */
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;

using Acr.UserDialogs;
using Android.Support.V4.View;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// AddToBackStack lets the Back button pop this fragment. IsCacheableFragment lets MvvmCross
    /// reuse an existing instance instead of creating a new one.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false,
      AddToBackStack = true, IsCacheableFragment = true)]
    [Register("mdss_project.droid.TimeControlsFragment")]
    public class TimeControlsFragment : BaseRecyclerViewFragment<TimeControlsViewModel>
    {

        protected override int FragmentId => Resource.Layout.fragment_map_menu_time;


        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

    }
}
