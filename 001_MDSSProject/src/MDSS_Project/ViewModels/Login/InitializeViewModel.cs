/*
 * Decides where the app goes at startup, running inside the base class's GetFromApi wrapper. For a
 * logged-in user whose initial downloads are not done, it runs them, waits briefly for a location
 * check and initialises IMapBoxConfigService on the main thread. A failed download shows a
 * restricted-access alert and logs out. Otherwise a logged-in user is routed by group config and
 * app mode, and a logged-out user goes to login.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MDSS_Project
{
    public class InitializeViewModel : BaseViewModel
    {

        public InitializeViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregated) : base(logProvider, navigationService, aggregated)
        {
        }

        /// <summary>
        /// Because it is async void, control returns to the caller at the first await, and the
        /// caller cannot await completion or catch exceptions.
        /// </summary>
        public async void DoInitialize(bool loggedIn, Action<string> doOnLoad)
        {
            await GetFromApi(async () =>
            {
                // Starts true so that a logged-out user, or one whose downloads already finished,
                // skips straight to routing.
                var success = true;
                if (loggedIn && !CommonService.AreInitialDownloadsCompleted)
                {
                    success = await InitializationService.DoInitialDownloads(doOnLoad);

                    // Polls CheckedLocation every 100 ms on a thread-pool thread for at most 2000
                    // ms, then carries on either way; a flag set at 350 ms is seen on the 400 ms
                    // check.
                    await Task.Run(() =>
                    {
                        var startedAt = DateTimeOffset.Now.ToUnixTimeMilliseconds();
                        while (DateTimeOffset.Now.ToUnixTimeMilliseconds() - startedAt < 2000)
                        {
                            if (LocationService.CheckedLocation)
                            {
                                break;
                            }

                            Thread.Sleep(100);
                        }
                    });

                    InvokeOnMainThread(() => { Mvx.Resolve<IMapBoxConfigService>().Init(); });
                }

                if (!success)
                {
                    UserDialogs.Alert(
                        "Thank you for accessing ClearPath Weather by MINOZO. At this time your access to this site has been restricted.  This is likely due to seasonal access to ClearPath Weather by your agency.  If you feel you have received this message in error, please contact MINOZO at support@service.example. Thank you!");
                    AuthenticationService.PerformLogout();
                }
                else if (loggedIn)
                {
                    // The null check runs first so a missing entry counts as disabled and the bool
                    // cast never sees null.
                    if (CommonService.GroupConf["operator_mode_enabled"] != null && (bool)CommonService.GroupConf["operator_mode_enabled"] && !CommonService.AppMode.Equals(CommonService.MainMode))
                    {
                        if (CommonService.AppMode.Equals(CommonService.OperatorMode))
                        {
                            await NavigationService.Navigate<OperatorTruckSelectionViewModel>();
                        }
                        else
                        {
                            await NavigationService.Navigate<AppModeViewModel>();
                        }
                    }
                    else
                    {
                        // Without operator mode, the mode is reset to main before going home.
                        CommonService.AppMode = CommonService.MainMode;
                        await NavigationService.Navigate<HomeViewModel>();
                    }
                }
                else
                {
                    await NavigationService.Navigate<LoginViewModel>();
                }
            });
        }
    }
}
