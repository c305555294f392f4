using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class MapSettingsVariableFragment : BaseRecyclerViewFragment<MapSettingsVariableViewModel>
    {
        /// <summary>
        /// All behaviour comes from the base recycler fragment; only the layout differs.
        /// </summary>
        protected override int FragmentId => Resource.Layout.fragment_mapsettingsvariable;
    }
}
