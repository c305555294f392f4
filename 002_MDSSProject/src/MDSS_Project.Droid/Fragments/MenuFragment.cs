/*
 * Shows the menu list in MainViewModel's content_frame through the shared recycler fragment base,
 * using the menu_fragment layout with dividers, without adding it to the back stack.
 */
using Android.App;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, false)]
    [Register("mdss_project.droid.MenuFragment")]
    public class MenuFragment : BaseRecyclerViewFragment<MenuViewModel>
    {
        public MenuFragment() { }

        protected override int FragmentId => Resource.Layout.menu_fragment;

        protected override bool ShowDividers => true;
    }
}
