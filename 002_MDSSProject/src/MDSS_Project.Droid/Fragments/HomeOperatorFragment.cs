/*
 * Operator home screen, shown inside the main view model's navigation host. On creation it asks
 * the hosting activity for location permission, and on start it sets the title bar text.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.nav_host_fragment, 
        true,
        Popbackstack = true)]
    public class HomeOperatorFragment : BaseFragment<HomeOperatorViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_home_operator;

        public override void OnCreate(Bundle savedInstanceState)
        {
            // The host is cast to MainActivity, so this fragment only works there; the permission
            // request is started without being awaited.
            base.OnCreate(savedInstanceState);
            ((MainActivity)Activity).GetLocationPermissionAsync();
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            return view;
        }

        public override void OnStart()
        {
            base.OnStart();
            Activity.Title = "MDSS: Operator Mode";
        }
    }
}
