/*
 * Hosts the main view model's screens and handles two jobs for it. It subscribes to
 * CloseMenuMessage in OnCreate and drops the subscription in OnDestroy; a received message closes
 * the menu fragment through the navigation service. For location, an existing grant starts the
 * location service at once. Otherwise it requests the permission, and OnRequestPermissionsResult
 * starts the service when the grant arrives under LocationRequestCode.
 */
using System.Linq;
using System.Threading.Tasks;
using Android;
using Android.App;
using Android.Content.PM;
using Android.OS;
using MvvmCross;
using MvvmCross.Navigation;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using MvvmCross.Plugin.Messenger;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Hosts every fragment presented with MainViewModel; closes the menu when asked.
    /// </summary>
    [MvxActivityPresentation]
    [Activity(Label = "MDSS", Theme = "@style/MyTheme")]
    public class MainActivity : BaseMvxActivity<MainViewModel>
    {
        private const int LocationRequestCode = 1;

        private MvxSubscriptionToken _closeMenuToken;

        protected override int LayoutId => Resource.Layout.activity_main;

        protected override void OnCreate(Bundle bundle)
        {
            base.OnCreate(bundle);
            // The MvvmCross messenger holds subscribers weakly by default, so the token must be
            // kept. Losing it would end the subscription.
            _closeMenuToken = Mvx.Resolve<IMvxMessenger>().Subscribe<CloseMenuMessage>(message => CloseMenu());
        }

        protected override void OnDestroy()
        {
            _closeMenuToken?.Dispose();
            base.OnDestroy();
        }

        private void CloseMenu()
        {
            // When no menu fragment is present, the message does nothing.
            var menu = Fragments.OfType<MenuFragment>().FirstOrDefault();
            if (menu != null)
            {
                Mvx.Resolve<IMvxNavigationService>().Close(menu.ViewModel);
            }
        }

        /// <summary>
        /// Asks for the location permission; granted, it starts the location service.
        /// </summary>
        public Task GetLocationPermissionAsync()
        {
            if (CheckSelfPermission(Manifest.Permission.AccessFineLocation) == Permission.Granted)
            {
                ViewModel.LocationService.Start();
            }
            else
            {
                RequestPermissions(new[] { Manifest.Permission.AccessFineLocation }, LocationRequestCode);
            }
            // The task completes before the user answers the permission prompt, so awaiting it
            // does not mean the location service is running.
            return Task.CompletedTask;
        }

        public override void OnRequestPermissionsResult(int requestCode, string[] permissions, Permission[] grantResults)
        {
            // A cancelled request gives empty grantResults, and a single denial fails the All
            // check. In either case the location service is not started.
            if (requestCode == LocationRequestCode && grantResults.Length > 0 && grantResults.All(result => result == Permission.Granted))
            {
                ViewModel.LocationService.Start();
            }
        }
    }
}
