using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V7.Widget;
using Android.Views;
using Android.Widget;
using MDSS_Project;
using MDSS_Project.Droid;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Shown in MainViewModel's content_frame and added to the back stack, so Back returns to the
    /// previous fragment.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class ManualReportFragment : BaseRecyclerViewFragment<ManualReportViewModel>
    {
        protected override int FragmentId => MDSS_Project.Droid.Resource.Layout.fragment_manualReport;


        VerticalRecyclerView VRView;
        SearchView MSearchView;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // These fields are reassigned on every OnCreateView, so they always point at the most
            // recently inflated layout.
            VRView = view.FindViewById<VerticalRecyclerView>(Resource.Id.recyclerView);
            VRView.ShouldAddDividerDecoration = true;

            MSearchView = view.FindViewById<SearchView>(Resource.Id.searchview);
            // Fires on every text change, including clearing the box, so the segment list follows
            // the current query.
            MSearchView.QueryTextChange += (sender, e) => {
                ViewModel.FilterSegments(e.NewText);
            };

            return view;
        }

    }
}
