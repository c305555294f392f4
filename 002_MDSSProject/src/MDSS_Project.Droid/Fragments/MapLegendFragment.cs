using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Shown in content_frame for MainViewModel. The overrides below only defer to the base class.
    /// </summary>
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class MapLegendFragment : BaseRecyclerViewFragment<MapLegendViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_maplegend;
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
