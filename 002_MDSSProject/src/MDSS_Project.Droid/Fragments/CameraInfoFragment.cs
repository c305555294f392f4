/*
 * Camera detail screen, shown in the main content frame, with a star toolbar action that shows and
 * toggles favorite status. When the menu is built, the favorite state is read off the UI thread
 * and the icon is set back on it. A handler is attached to the view model's favorite-changed event
 * to refresh the icon. That handler is kept in a field so it can be detached when the menu is
 * rebuilt and when the view is destroyed. Tapping the star runs FavoriteCommand.
 */
using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
	[MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    [Register("mdss_project.droid.CameraInfoFragment")]
    public class CameraInfoFragment : BaseRecyclerViewFragment<CameraInfoViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_camera_info;
        /// <summary>
        /// Holds the handler that is currently attached, so that exactly that handler can be
        /// detached later.
        /// </summary>
        private CameraInfoViewModel.FavoriteAlteredEvent FavoriteAltered;


		public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
		{
			// Without HasOptionsMenu, Android does not call OnCreateOptionsMenu for this fragment.
			HasOptionsMenu = true;
			return base.OnCreateView(inflater, container, savedInstanceState);
		}

		public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
		{


			inflater.Inflate(Resource.Menu.animation_toolbar, menu);

			// IsFavorite runs on a worker thread; the menu change is sent back to the UI thread.
			Task.Run(async () =>
			{
				bool isFavorite = this.ViewModel.IsFavorite();

				this.Activity.RunOnUiThread(() =>
				 {
					 menu.FindItem(Resource.Id.action_star).SetIcon(isFavorite ? Resource.Drawable.ic_baseline_star_24px : Resource.Drawable.ic_baseline_star_border_24px);
					 menu.FindItem(Resource.Id.action_star).SetShowAsAction(ShowAsAction.Always);

				 });
			});

			// The old handler is detached first because the menu can be rebuilt; otherwise several
			// handlers would update old menus. Detaching a null handler does nothing.
			ViewModel.FavoriteAlteredItem -= FavoriteAltered;
			FavoriteAltered = new CameraInfoViewModel.FavoriteAlteredEvent(async (object sender, EventArgs args) =>
			 {
				 bool isFavorite = this.ViewModel.IsFavorite();
				 // The handler changes the menu directly, so the event must be raised on the UI
				 // thread.
				 menu.FindItem(Resource.Id.action_star).SetIcon(isFavorite ? Resource.Drawable.ic_baseline_star_24px : Resource.Drawable.ic_baseline_star_border_24px);

			 });
			ViewModel.FavoriteAlteredItem += FavoriteAltered;
		}

		public override void OnDestroyView()
		{
			base.OnDestroyView();
			// Detaching the handler stops the view model from calling into this destroyed view's
			// menu.
			ViewModel.FavoriteAlteredItem -= FavoriteAltered;
		}

		public override bool OnOptionsItemSelected(IMenuItem item)
		{
			int itemId = item.ItemId;
			switch (itemId)
			{
				case Resource.Id.action_star:
					this.ViewModel.FavoriteCommand.Execute();
					break;


			}
			// Returns true for every item, so any selection counts as handled here.
			return true;
		}
    }
}
