/*
 * Map settings screen, shown in the main content frame with the fragment_map_menu_sport layout.
 * Its lifecycle overrides only call the base, so inflation and binding come from
 * BaseRecyclerViewFragment.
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
  [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
  [Register("mdss_project.droid.MapSettingsFragment")]
  public class MapSettingsFragment : BaseRecyclerViewFragment<MapSettingsViewModel> {
    /// <summary>
    /// This layout id is what the base class inflates for this view model.
    /// </summary>
    protected override int FragmentId => Resource.Layout.fragment_map_menu_sport;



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
