using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Support.Design.Widget;
using Android.Support.V4.App;
using Android.Support.V7.App;
using Android.Support.V7.Widget;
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
    public class RouteInfoFragment : BaseRecyclerViewFragment<RouteInfoViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_routeinfo;
        private FavoriteAlteredEvent FavoriteAltered;
        private TableScrollEvent TableScrolled;
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            //Activate menu for favorite icon
            this.HasOptionsMenu = true;
            return base.OnCreateView(inflater, container, savedInstanceState);
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            //On Favorite icon, show if exists
            inflater.Inflate(Resource.Menu.fav_share_report, menu);
            _ = Task.Run(async () =>
            {
                bool isFavorite = ViewModel.IsFavorite();
                this.Activity.RunOnUiThread(() =>
                {
                    menu.FindItem(Resource.Id.favorite_action).SetIcon(isFavorite ? Resource.Mipmap.ic_favorite_white_24dp : Resource.Mipmap.ic_favorite_border_white_24dp);
                    menu.FindItem(Resource.Id.favorite_action).SetShowAsAction(ShowAsAction.Always);
                });
            });

            //set up favorite change event
            ViewModel.FavoriteAlteredItem -= FavoriteAltered;
            FavoriteAltered = async (sender, args) =>
            {
                bool fav = ViewModel.IsFavorite();
                menu.FindItem(Resource.Id.favorite_action).SetIcon(fav ? Resource.Mipmap.ic_favorite_white_24dp : Resource.Mipmap.ic_favorite_border_white_24dp);
            };
            ViewModel.FavoriteAlteredItem += FavoriteAltered;

            ViewModel.TableScrollItem -= TableScrolled;
            TableScrolled = (sender, args) =>
            {
                //scroll recyclerview to selected segment
                RecyclerView.ScrollToPosition(ViewModel.TableScrollCell);
            };
            ViewModel.TableScrollItem += TableScrolled;
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.FavoriteAlteredItem -= FavoriteAltered;
            ViewModel.TableScrollItem -= TableScrolled;
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            int id = item.ItemId;

            if (id == Resource.Id.favorite_action)
            {
                //on favorite clicked, call command and update icon
                ViewModel.FavoriteCommand.Execute();
            }

            return true;
        }
    }


}
