using System;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using MDSS_Project.Droid;
using MvvmCross;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Binding.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using static MDSS_Project.TruckInfoViewModel;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class TruckInfoFragment : BaseRecyclerViewFragment<TruckInfoViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_truckinfo;
        private TruckInfoViewModel.FavoriteAlteredEvent FavoriteAltered;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            this.HasOptionsMenu = true;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            inflater.Inflate(Resource.Menu.fav_share_report, menu);
            _ = Task.Run(async () =>
            {
                bool fav = await ViewModel.IsFavorite();
                this.Activity.RunOnUiThread(() =>
                {
                    menu.FindItem(Resource.Id.favorite_action).SetIcon(fav ? Resource.Mipmap.ic_favorite_white_24dp : Resource.Mipmap.ic_favorite_border_white_24dp);
                    menu.FindItem(Resource.Id.favorite_action).SetShowAsAction(ShowAsAction.Always);
                });
            });

            ViewModel.FavoriteAlteredItem -= FavoriteAltered;
            FavoriteAltered = async (sender, args) =>
            {
                bool fav = await ViewModel.IsFavorite();
                menu.FindItem(Resource.Id.favorite_action).SetIcon(fav ? Resource.Mipmap.ic_favorite_white_24dp : Resource.Mipmap.ic_favorite_border_white_24dp);
            };
            ViewModel.FavoriteAlteredItem += FavoriteAltered;

        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.FavoriteAlteredItem -= FavoriteAltered;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Resource.Id.favorite_action)
            {
                ViewModel.FavoriteCommand.Execute();
            }

            return true;
        }
    }
}
