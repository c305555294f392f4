/*
 * Drives the login, password reset, app mode, menu, region and help screens end to end through
 * AppDriver. It clicks real views, then checks the activity stack, the dialogs shown, what the
 * test server recorded and the preferences kept. Every test launches the app, and each test that
 * logs in also logs out in a finally block. Tests that pick a mode or map style also delete the
 * kept main_prefs for the demo user, so their choice is not replayed in another test. Choose is
 * the shared way into a menu item, and dialog answers are queued on UserDialogs.Answers before the
 * tap that raises the dialog.
 */
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Maps;
using MDSS_Project.Droid;
using MvvmCross;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Password reset, the app mode, the menu and what it opens: settings, help and the region.
    /// </summary>
    public class MenuJobTests
    {
        /// <summary>
        /// Only the region test logs in with this account; the other tests use AppDriver's default
        /// user.
        /// </summary>
        private const string MeridianUser = "meridian@garsavik.example";

        [Fact]
        public void ResetPasswordSendsTheRequestAndClosesBackToLogin()
        {
            AppDriver.Launch();
            var login = AppDriver.Top<LoginActivity>();

            // Forgot Password opens ResetPasswordActivity above the login screen, and the user
            // name is typed straight into its field.
            login.FindViewById<Button>(Resource.Id.forgotPassword).PerformClick();
            var reset = AppDriver.Top<ResetPasswordActivity>();
            reset.FindViewById<EditText>(Resource.Id.userName).Text = AppDriver.User;
            reset.FindViewById<Button>(Resource.Id.sendEmail).PerformClick();

            // Sending must return to the very same login instance, show the sent message, and
            // leave a server request for this user flagged as known_user.
            Assert.Same(login, AppDriver.Top<LoginActivity>());
            Assert.True(AppDriver.Shown("Email Sent"));
            Assert.Contains(AppDriver.Server.ResetRequests, request => (string)request["username"] == AppDriver.User && (bool)request["known_user"]);

            // A second visit checks that Back also closes the reset screen and returns to that
            // same login instance.
            login.FindViewById<Button>(Resource.Id.forgotPassword).PerformClick();
            AppDriver.Top<ResetPasswordActivity>().FindViewById<Button>(Resource.Id.back).PerformClick();
            Assert.Same(login, AppDriver.Top<LoginActivity>());
        }

        [Fact]
        public void AppModeChosenOnFirstUseIsKeptAcrossARestart()
        {
            AppDriver.Launch();
            // Deleting the kept choices first makes this login behave as a first use, so the app
            // mode screen is shown and can be answered.
            ForgetKeptChoices("demo-garsavik");
            try
            {
                AppDriver.LogIn();
                AppDriver.Top<AppModeActivity>().FindViewById<Button>(Resource.Id.operatorMode).PerformClick();
                AppDriver.Top<OperatorTruckSelectionActivity>();
                AppDriver.LogOut();

                // After a restart and a new login, the app must go straight to truck selection
                // with no AppModeActivity on the stack, which shows the operator choice was kept.
                AppDriver.Launch();
                AppDriver.LogIn();
                AppDriver.Top<OperatorTruckSelectionActivity>();
                Assert.DoesNotContain(ActivityStack.Activities, activity => activity is AppModeActivity);
            }
            finally
            {
                AppDriver.LogOut();
                // Deleted again so the operator mode chosen here does not carry into later tests.
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void MenuItemsOpenTheirScreensAndCloseTheMenu()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                // Each item is judged by the fragment it brings up; Choose has already waited for
                // the menu to close before the lookup.
                Choose("Settings");
                AppDriver.Fragment<GeneralSettingsFragment>();
                Choose("Search");
                AppDriver.Fragment<SearchFragment>();
                Choose("Make Report");
                AppDriver.Fragment<ManualReportFragment>();
                Choose("Help");
                // Help fills its list after it opens, so the test waits for exactly three rows
                // instead of counting at once.
                AppDriver.WaitFor(() => AppDriver.Rows(AppDriver.Fragment<HelpFragment>().View).Count == 3);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void MenuSwitchesBetweenMainAndOperatorMode()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                // Operator mode goes through truck selection first, where SelectTruck answers the
                // confirmation.
                Choose("Switch to Operator Mode");
                SelectTruck("PLOW-101");
                AppDriver.Fragment<HomeOperatorFragment>();
                // Reporting must have begun before the next menu switch, otherwise the switch
                // could come before reporting starts.
                WaitForReporting();

                Choose("Switch Truck");
                SelectTruck("PLOW-102");
                // Only the end of the truck label is checked; once the second truck is taken it
                // ends with a space and the new ident.
                AppDriver.WaitFor(() => AppDriver.Text(AppDriver.Fragment<HomeOperatorFragment>().View, Resource.Id.truckLabel)?.EndsWith(" PLOW-102") == true);
                WaitForReporting();

                Choose("Switch to Main Mode");
                // Main mode counts as reached when MainActivity is on top with a HomeFragment and
                // no HomeOperatorFragment left.
                AppDriver.WaitFor(() => ActivityStack.Top is MainActivity main && main.Fragments.Any(f => f is HomeFragment) && !main.Fragments.Any(f => f is HomeOperatorFragment));
                AppDriver.LogOut();
                // Restarting and logging in must land on Home directly, which shows that the
                // switch back to main mode was kept.
                AppDriver.Launch();
                AppDriver.LogIn();
                AppDriver.Fragment<HomeFragment>();
            }
            finally
            {
                AppDriver.LogOut();
                // The kept mode is deleted so that the switches made here do not shape later
                // tests.
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void RegionSelectReloadsTheChosenGroupAndCancelChangesNothing()
        {
            AppDriver.Launch();
            AppDriver.LogIn(MeridianUser);
            try
            {
                // With this account the app mode screen appears after login, and main mode is
                // picked by hand.
                AppDriver.Top<AppModeActivity>().FindViewById<Button>(Resource.Id.mainMode).PerformClick();
                // The common service is taken from the home view model so its group settings can
                // be read again after the region changes.
                var common = AppDriver.Fragment<HomeFragment>().ViewModel.CommonService;

                // With no answer queued, Region Select only shows its dialog; the group and its
                // route metadata stay as they were.
                Choose("Region Select");
                Assert.True(AppDriver.Shown("Select Region"));
                Assert.Equal("garsavik-mdss", common.MeridianGroup);
                Assert.NotEmpty(Mvx.Resolve<IRouteViewService>().GetRouteViewMetadataForGroup("garsavik-mdss"));

                // The queued name picks the other region, and the auth group, the kept preferences
                // and the loaded route segments must all switch to it.
                UserDialogs.Answers.Enqueue("Garsavik County (Outstate)");
                Choose("Region Select");
                Assert.Equal("garsavik-outstate", Mvx.Resolve<IAuthenticationService>().GetMDSSGroup());
                Assert.Contains("garsavik-outstate", Mvx.Resolve<IPreferencesService>().GetPreference("meridian-staff", "main_prefs"));
                Assert.Equal(new[] { "I94-OUT-01", "I94-OUT-02" }, Mvx.Resolve<IRouteViewService>().GetRouteViewMetadataForGroup("garsavik-outstate").Select(segment => (string)segment["segment_ident"]));
                // After the reload mdcavl_group is null; the menu is then opened by its button
                // instead of Choose so its rows can be read while it is still open.
                Assert.Null(common.GroupConf["mdcavl_group"]);
                AppDriver.Top<MainActivity>().FindViewById<Button>(Resource.Id.showMenu).PerformClick();
                Assert.DoesNotContain(AppDriver.Rows(AppDriver.Fragment<MenuFragment>().View), row => AppDriver.Text(row, Resource.Id.title) is "Make Report" or "Switch to Operator Mode");
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void MapStyleChosenInSettingsIsKeptAndLoadsOnTheNextMap()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Settings");
                var settings = AppDriver.Fragment<GeneralSettingsFragment>();
                var before = settings.ViewModel.CommonService.MapStyle;
                // A tap with no queued answer leaves the style unchanged; the queued Light answer
                // then stores lower-case light.
                AppDriver.TapRow(settings.View, "Map Style");
                Assert.Equal(before, settings.ViewModel.CommonService.MapStyle);
                UserDialogs.Answers.Enqueue("Light");
                AppDriver.TapRow(settings.View, "Map Style");
                Assert.Equal("light", settings.ViewModel.CommonService.MapStyle);
                // Back leaves settings before logging out.
                AppDriver.Top<MainActivity>().OnBackPressed();
                AppDriver.LogOut();

                AppDriver.Launch();
                // On the next login the home map must load the Mapbox light style URI, which shows
                // the choice was kept and turned into a style.
                var map = AppDriver.LogInToHome().View.FindViewById<MapView>(Resource.Id.mapView).Map;
                AppDriver.WaitFor(() => map.Style != null);
                Assert.Equal("mapbox://styles/mapbox/light-v10", map.Style.Uri);
            }
            finally
            {
                AppDriver.LogOut();
                // Clears the kept map style so later maps start from the default.
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void HelpOpensSubpagesAndUrls()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Help");
                var help = AppDriver.Fragment<HelpFragment>();
                AppDriver.TapRow(help.View, "Training");
                // Training brings up a new HelpFragment instance, so the wait compares references
                // and not types.
                AppDriver.WaitFor(() => AppDriver.Fragment<HelpFragment>() != help);
                AppDriver.TapRow(AppDriver.Fragment<HelpFragment>().View, "Operator Mode");

                // Operator Mode leaves the app for a web page, so the test reads the data URI of
                // the last intent started through ActivityStack.
                Assert.Equal("https://www.demo.weatherportal.example/help/operator_mode.html", ActivityStack.StartedIntents.Last().Data.ToString());
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        /// <summary>
        /// Opens the menu from MainActivity's button, taps the row with this title, then waits
        /// until that activity holds no MenuFragment, so the next step starts with the menu closed.
        /// </summary>
        private static void Choose(string title)
        {
            var main = AppDriver.Top<MainActivity>();
            main.FindViewById<Button>(Resource.Id.showMenu).PerformClick();
            AppDriver.TapRow(AppDriver.Fragment<MenuFragment>().View, title);
            AppDriver.WaitFor(() => !main.Fragments.OfType<MenuFragment>().Any());
        }

        /// <summary>
        /// Yes is queued before the tap so the confirmation is answered; without it the tap only
        /// shows the dialog and selection stays on top, as OperatorJobTests checks.
        /// </summary>
        private static void SelectTruck(string truck)
        {
            var trucks = AppDriver.Top<OperatorTruckSelectionActivity>().FindViewById<View>(Resource.Id.recyclerView);
            UserDialogs.Answers.Enqueue("Yes");
            AppDriver.TapRow(trucks, truck);
        }

        /// <summary>
        /// Waits, as a driver reading Home Operator would, until its reporting has begun, so that the menu's switch stops it.
        /// </summary>
        private static void WaitForReporting()
        {
            AppDriver.WaitFor(() => Mvx.Resolve<ICommonService>().OperatorModeIsRunning);
        }

        /// <summary>
        /// Deletes the main_prefs preference kept under this user id; the tests clear it to drop a
        /// kept mode or map style.
        /// </summary>
        private static void ForgetKeptChoices(string userId)
        {
            Mvx.Resolve<IPreferencesService>().DeletePreference(userId, "main_prefs");
        }
    }
}
