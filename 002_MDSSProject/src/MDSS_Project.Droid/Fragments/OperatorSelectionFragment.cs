/*
 * Two list screens. An activity for choosing a truck has a search box that filters the view
 * model's list on every query change. A fragment shown in the main navigation host lists nearby
 * routes. Both look up a VerticalRecyclerView after the layout is set up and turn on divider
 * decoration.
 */
using Android.App;
using Android.Content.PM;
using Android.OS;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Platforms.Android.Views;

namespace MDSS_Project.Droid
{
    [MvxActivityPresentation]
    [Activity(Label = "MDSS", Theme = "@style/MyTheme", LaunchMode = LaunchMode.SingleTop)]
    public class OperatorTruckSelectionActivity : BaseMvxActivity<OperatorTruckSelectionViewModel>
    {
        private VerticalRecyclerView VRView;
        private SearchView MSearchView;

        protected override int LayoutId => Resource.Layout.fragment_operator_truck_selection;

        protected override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Looked up only after base.OnCreate has run, since the views come from LayoutId.
            this.VRView = this.FindViewById<VerticalRecyclerView>(Resource.Id.recyclerView);
            this.VRView.ShouldAddDividerDecoration = true;
            this.MSearchView = this.FindViewById<SearchView>(Resource.Id.search);
            // Filter receives the full new query text on each change, not just the added
            // characters.
            this.MSearchView.QueryTextChange += (sender, e) => {
                this.ViewModel.Filter(e.NewText);
            };
        }

        public override Android.Views.View OnCreateView(string name, Android.Content.Context context, Android.Util.IAttributeSet attrs)
        {
            return base.OnCreateView(name, context, attrs);
        }
    }

    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.nav_host_fragment,
        true,
        Popbackstack = true)]
    public class NearbyRouteFragment : BaseRecyclerViewFragment<NearbyRouteViewModel>
    {
        private VerticalRecyclerView VRView;
        private SearchView MSearchView;
        protected override int FragmentId => Resource.Layout.fragment_nearby_route;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // The list is looked up in the view returned by the base class, so the nearby-route
            // layout must contain a recyclerView element.
            this.VRView = view.FindViewById<VerticalRecyclerView>(Resource.Id.recyclerView);
            this.VRView.ShouldAddDividerDecoration = true;
            return view;
        }
    }
}
