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
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class SearchFragment : BaseRecyclerViewFragment<SearchViewModel>
    {
        protected override int FragmentId => MDSS_Project.Droid.Resource.Layout.fragment_search;

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        VerticalRecyclerView VRView;
        SearchView MSearchView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            VRView = view.FindViewById<VerticalRecyclerView>(Resource.Id.recyclerView);
            VRView.ShouldAddDividerDecoration = true;

            MSearchView = view.FindViewById<SearchView>(Resource.Id.searchview);
            MSearchView.QueryTextChange += (sender, e) => {
                ViewModel.Filter(e.NewText);
            };
            // Without this flag Android never calls OnCreateOptionsMenu, so the settings item
            // would not appear.
            this.HasOptionsMenu = true;

            return view;
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.search_current, menu);

            // Assumes search_current declares at least one item; GetItem(0) throws if the menu is
            // empty.
            menu.GetItem(0).SetIcon(Resource.Mipmap.ic_dims_white_24dp);
            // Always keeps the settings icon in the toolbar instead of the overflow menu.
            menu.GetItem(0).SetShowAsAction(ShowAsAction.Always);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            // Only search_settings triggers an action; any other item is ignored.
            if (id == Resource.Id.search_settings)
            {
                ViewModel.IncludesCommand.Execute();
            }
            // Returns true for every item, so no selection reaches other handlers.
            return true;
        }
    }
}
