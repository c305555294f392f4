/*
 * Shows the help list in MainViewModel's content frame. When the view model raises UrlOpenItem, it
 * opens that URL through an ActionView intent in whatever app handles it.
 */
using Android.Content;
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Presenters.Attributes;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.content_frame, true)]
    public class HelpFragment : BaseRecyclerViewFragment<HelpViewModel>
    {
        protected override int FragmentId => Resource.Layout.fragment_help;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // The handler is added for each created view and removed in OnDestroyView, so a
            // recreated view does not end up with two handlers.
            ViewModel.UrlOpenItem += OpenUrl;
            return view;
        }

        public override void OnDestroyView()
        {
            ViewModel.UrlOpenItem -= OpenUrl;
            base.OnDestroyView();
        }

        private void OpenUrl(object sender, System.EventArgs args)
        {
            // UrlToOpen is read when the event fires, so the view model must set it before raising
            // the event; with no attached Activity nothing opens.
            Activity?.StartActivity(new Intent(Intent.ActionView, Android.Net.Uri.Parse(ViewModel.UrlToOpen)));
        }
    }
}
