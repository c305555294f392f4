/*
 * Exercises operator mode as a driver uses it: picking a truck, reading Home Operator's labels,
 * and checking what the test server received. LogInToTruckSelection and StartOperatorMode bring
 * each test to a chosen truck, whatever mode earlier tests kept. StopReporting waits for reporting
 * to begin and then stops it, so other screens can be checked without it running. ReturnTo starts
 * reporting again by leaving Home Operator and coming back. Every test ends in LeaveOperatorMode,
 * which stops reporting, saves main mode and logs out. Tests that point MDSS_SERVER_URL elsewhere
 * restore it before doing so.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Operator mode as a plow driver uses it: truck selection, condition reports, nearby routes, the operator map, end of shift.
    /// </summary>
    public class OperatorJobTests
    {
        [Fact]
        public void TruckSelectionFiltersConfirmsStartsHomeOperatorAndOffersResumeOnTheNextStart()
        {
            AppDriver.Launch();
            try
            {
                var selection = LogInToTruckSelection();
                var trucks = selection.FindViewById<View>(Resource.Id.recyclerView);
                Assert.Equal(new[] { "PLOW-101", "PLOW-102", "PLOW-103" }, Titles(trucks));
                // The filter ignores case: lower-case plow-102 keeps PLOW-102 and hides the other
                // two trucks.
                selection.FindViewById<SearchView>(Resource.Id.search).SetQuery("plow-102", false);
                Assert.Equal(new[] { "PLOW-102" }, Titles(trucks));

                // The first tap has no queued answer, so it only shows the confirmation and the
                // selection screen stays on top.
                AppDriver.TapRow(trucks, "PLOW-102");
                Assert.True(AppDriver.Shown("Begin Operator Mode with PLOW-102?"));
                Assert.Same(selection, ActivityStack.Top);

                UserDialogs.Answers.Enqueue("Yes");
                AppDriver.TapRow(trucks, "PLOW-102");
                var home = AppDriver.Fragment<HomeOperatorFragment>();
                AppDriver.WaitFor(() => AppDriver.Text(home.View, Resource.Id.truckLabel) == "Truck #: PLOW-102");
                // Reporting is stopped before logout so the restart below starts with nothing
                // running.
                StopReporting(home);
                AppDriver.LogOut();

                AppDriver.Launch();
                // The kept truck brings up a resume prompt on the next login, so Yes is queued
                // before logging in.
                UserDialogs.Answers.Enqueue("Yes");
                AppDriver.LogIn();
                AppDriver.WaitFor(() => AppDriver.Shown("Resume Operator Mode with PLOW-102?"));
                home = AppDriver.Fragment<HomeOperatorFragment>();
                AppDriver.WaitFor(() => AppDriver.Text(home.View, Resource.Id.truckLabel) == "Truck #: PLOW-102");
                StopReporting(home);

                // The model is kept before Back so its PropertyChanged events can still be counted
                // once the view is gone.
                var model = home.ViewModel;
                home.Activity.OnBackPressed();
                AppDriver.WaitFor(() => home.View == null);
                int changes = 0;
                model.PropertyChanged += (sender, args) => changes++;
                // For six seconds after leaving, the model must raise no change, which shows its
                // updates stopped along with its view.
                System.Threading.Thread.Sleep(6000);
                Assert.Equal(0, changes);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void ConditionsAreReportedWithThePositionAndAFailedReportIsSentAgainAsBackfill()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                // Road and weather are chosen through dialogs, and the labels show the display
                // names that were picked.
                UserDialogs.Answers.Enqueue("Icy");
                AppDriver.Click(home.View, Resource.Id.selectRoadCondition);
                UserDialogs.Answers.Enqueue("Light Snow");
                AppDriver.Click(home.View, Resource.Id.selectWeatherCondition);
                Assert.Equal("Icy", AppDriver.Text(home.View, Resource.Id.roadLabel));
                Assert.Equal("Light Snow", AppDriver.Text(home.View, Resource.Id.weatherLabel));

                // The count is taken before ReturnTo so the wait only passes for a report sent
                // after the conditions were set.
                var sent = AppDriver.Server.OperatorReports.Count;
                ReturnTo(home);
                AppDriver.WaitFor(() => AppDriver.Server.OperatorReports.Count > sent && AppDriver.Text(home.View, Resource.Id.reportingStatus)?.StartsWith("Last Report Uploaded @") == true);
                var report = AppDriver.Server.OperatorReports.Last()["report"];
                Assert.Equal("PLOW-101", (string)report["group_assigned_ident"]);
                Assert.Equal("MDC-55101", (string)report["vendor_assigned_ident"]);
                // The report carries the launch position, 44.95, -93.1 (the same point the map
                // test expects), and the conditions as the codes ICE and LSNOW.
                Assert.Equal(new[] { 44.95, -93.1 }, new[] { (double)report["latitude"], (double)report["longitude"] });
                Assert.Equal(new[] { "ICE", "LSNOW" }, new[] { (string)report["road"], (string)report["weather"] });

                sent = AppDriver.Server.OperatorReports.Count;
                // The server URL is pointed at a local port so the next upload fails and the
                // status shows the failed time.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", "http://127.0.0.1:9");
                ReturnTo(home);
                AppDriver.WaitFor(() => AppDriver.Text(home.View, Resource.Id.reportingStatus)?.StartsWith("Last Report Upload Failed @") == true);
                // Restored before the next return so the following upload reaches the server; that
                // upload must carry the failed report as a single backfill entry with road ICE.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                ReturnTo(home);
                AppDriver.WaitFor(() => AppDriver.Server.OperatorReports.Count > sent);
                var backfill = (JArray)AppDriver.Server.OperatorReports.Last()["backfill_reports"];
                Assert.Equal("ICE", (string)Assert.Single(backfill)["road"]);
                StopReporting(home);
            }
            finally
            {
                // Restored here as well, because an assert that fails while the URL points away
                // would otherwise leave it wrong for later tests.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void WithoutALocationHomeOperatorSaysItIsNotReporting()
        {
            // Launch is given null, and the test then expects the not-enabled message and that
            // reporting never counts as running.
            AppDriver.Launch(null);
            try
            {
                var home = StartOperatorMode("PLOW-103");
                AppDriver.WaitFor(() => AppDriver.Text(home.View, Resource.Id.locationDisabled) == "Location Not Enabled! Not Reporting.");
                Assert.False(Mvx.Resolve<ICommonService>().OperatorModeIsRunning);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void NearbyRoutesListsTheRoutesNearestTheTruckAndOpensOne()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                // Reporting is stopped first so the nearby list is checked without a report cycle
                // running.
                StopReporting(home);
                AppDriver.Click(home.View, Resource.Id.nearbyRoutes);
                var nearby = AppDriver.Fragment<NearbyRouteFragment>().View;
                AppDriver.WaitFor(() => AppDriver.Rows(nearby).Count > 0);
                var rows = AppDriver.Rows(nearby);
                // Rows come nearest first from the launch point, so Segment 2 is listed before
                // Segment 1.
                Assert.Equal(new[] { "Segment 2: Snelling Ave to Downtown St. Paul", "Segment 1: Downtown Minneapolis to Hwy 62" }, rows.Select(row => AppDriver.Text(row, Resource.Id.segment)));

                // The first row passes its route to RouteInfoFragment, and its route_ident appears
                // in the view model's Parameter.
                rows[0].PerformClick();
                var route = AppDriver.Fragment<RouteInfoFragment>().ViewModel;
                Assert.Equal("I94-GAR", (string)route.Parameter["route_ident"]);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void OperatorMapLoopsTheRadarCentredOnTheTruckAndFollowsIt()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                StopReporting(home);
                AppDriver.Click(home.View, Resource.Id.operatorMap);
                var view = AppDriver.Fragment<OperatorMapFragment>().View;
                var map = view.FindViewById<MapView>(Resource.Id.mapView).Map;
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Any() && AppDriver.Text(view, Resource.Id.dateLabel) != null);
                // The camera must settle within 0.001 degrees of the launch point; the longitude
                // is negative, so 93.1 is added before taking the absolute value.
                AppDriver.WaitFor(() => Math.Abs(map.CameraPosition.Target.Latitude - 44.95) < 0.001 && Math.Abs(map.CameraPosition.Target.Longitude + 93.1) < 0.001);

                // Changing MDSS_LOCATION moves the truck: location-source must then hold one point
                // feature and the camera must follow to 44.97, -93.2.
                Environment.SetEnvironmentVariable("MDSS_LOCATION", "44.97,-93.2");
                var truck = map.Style.Sources.OfType<GeoJsonSource>().Single(source => source.Id == "location-source");
                AppDriver.WaitFor(() => truck.FeatureCollection.Features().Count == 1 && Math.Abs(map.CameraPosition.Target.Latitude - 44.97) < 0.001);
                Assert.Equal(-93.2, map.CameraPosition.Target.Longitude, 3);
                Assert.Equal(44.97, ((Com.Mapbox.Geojson.Point)truck.FeatureCollection.Features()[0].Geometry()).Latitude(), 3);

                // Back must destroy the MapView, which is read from its LifeCycleState.
                ActivityStack.Top.OnBackPressed();
                Assert.Equal("Destroyed", view.FindViewById<MapView>(Resource.Id.mapView).LifeCycleState);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void EndOfShiftChecksTheHoursThenShowsTheTrucksReportOrNothingToReport()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                StopReporting(home);
                AppDriver.Click(home.View, Resource.Id.endOfShift);
                var eos = AppDriver.Fragment<EndOfShiftFragment>().View;
                var webView = eos.FindViewById<WebView>(Resource.Id.reportWebView);

                AppDriver.Click(eos, Resource.Id.startTime);
                // The first start-time tap has no queued answer, so the dialog text is read
                // instead: everything after the first ": " is split on " | " into the offered
                // hours, and later steps pick from them by index.
                var hours = UserDialogs.Shown.Last().Split(": ", 2)[1].Split(" | ");
                UserDialogs.Answers.Enqueue(hours[0]);
                AppDriver.Click(eos, Resource.Id.startTime);
                UserDialogs.Answers.Enqueue(hours[1]);
                AppDriver.Click(eos, Resource.Id.endTime);
                AppDriver.Click(eos, Resource.Id.requestReport);
                // With index 0 as start and index 1 as end, the request must be refused as an end
                // that is not after the start.
                Assert.True(AppDriver.Shown("Report End Time must be after Report Start Time."));

                // A start at index 8 with Now as the end gives a report naming the driven route;
                // the HTML escapes the arrow as --&gt;.
                UserDialogs.Answers.Enqueue(hours[8]);
                AppDriver.Click(eos, Resource.Id.startTime);
                UserDialogs.Answers.Enqueue("Now");
                AppDriver.Click(eos, Resource.Id.endTime);
                AppDriver.Click(eos, Resource.Id.requestReport);
                AppDriver.WaitFor(() => webView.Data != null);
                Assert.Contains("I-94: Minneapolis to St. Paul", webView.Data);
                Assert.Contains("Driven --&gt; ", webView.Data);

                // The window from index 24 to index 23 yields the plain Nothing To Report text in
                // the web view.
                UserDialogs.Answers.Enqueue(hours[24]);
                AppDriver.Click(eos, Resource.Id.startTime);
                UserDialogs.Answers.Enqueue(hours[23]);
                AppDriver.Click(eos, Resource.Id.endTime);
                AppDriver.Click(eos, Resource.Id.requestReport);
                AppDriver.WaitFor(() => webView.Data == "Nothing To Report.");
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        /// <summary>
        /// Reads each row's title, in list order.
        /// </summary>
        private static string[] Titles(View trucks)
        {
            return AppDriver.Rows(trucks).Select(row => AppDriver.Text(row, Resource.Id.title)).ToArray();
        }

        /// <summary>
        /// Logs in and enters operator mode as a first login does, whatever mode a previous test kept; returns once the trucks are listed.
        /// </summary>
        private static OperatorTruckSelectionActivity LogInToTruckSelection()
        {
            AppDriver.LogIn();
            var common = Mvx.Resolve<ICommonService>();
            // After login the app may land on app mode, main or truck selection, depending on what
            // earlier tests kept, so the wait accepts any of the three.
            AppDriver.WaitFor(() => ActivityStack.Top is AppModeActivity || ActivityStack.Top is MainActivity || ActivityStack.Top is OperatorTruckSelectionActivity);
            if (!(ActivityStack.Top is OperatorTruckSelectionActivity))
            {
                // From main, the app mode view model is navigated to directly, and Wait blocks
                // until the navigation task finishes.
                if (!(ActivityStack.Top is AppModeActivity))
                {
                    Mvx.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<AppModeViewModel>().Wait();
                }
                if (common.CurrentOperatorTruck != "")
                {
                    // Answered ahead, so that the truck selection's offer to resume cannot take the answer meant for the next dialog.
                    UserDialogs.Answers.Enqueue("Choose Different Truck");
                }
                // Retried inside the wait until the operator button exists and its click is
                // handled; a missing button gives null, which fails the == true check.
                AppDriver.WaitFor(() => AppDriver.Top<AppModeActivity>().FindViewById<Button>(Resource.Id.operatorMode)?.PerformClick() == true);
            }
            var selection = AppDriver.Top<OperatorTruckSelectionActivity>();
            AppDriver.WaitFor(() => selection.FindViewById<View>(Resource.Id.recyclerView) is View trucks && AppDriver.Rows(trucks).Count > 0);
            // Waiting for the resume prompt makes sure the answer queued above is taken before the
            // caller queues its own.
            if (common.CurrentOperatorTruck != "")
            {
                AppDriver.WaitFor(() => AppDriver.Shown("Resume Operator Mode with"));
            }
            return selection;
        }

        /// <summary>
        /// Logs in to the truck list, confirms this truck with a queued Yes, and returns Home
        /// Operator once its label names that truck.
        /// </summary>
        private static HomeOperatorFragment StartOperatorMode(string truck)
        {
            var trucks = LogInToTruckSelection().FindViewById<View>(Resource.Id.recyclerView);
            UserDialogs.Answers.Enqueue("Yes");
            AppDriver.TapRow(trucks, truck);
            var home = AppDriver.Fragment<HomeOperatorFragment>();
            AppDriver.WaitFor(() => AppDriver.Text(home.View, Resource.Id.truckLabel) == "Truck #: " + truck);
            return home;
        }

        /// <summary>
        /// Leaves Home Operator for the nearby routes and comes back, so that reporting starts again at once.
        /// </summary>
        private static void ReturnTo(HomeOperatorFragment home)
        {
            // Reporting is stopped first, so it is off when the screen is left and coming back
            // starts a fresh cycle.
            StopReporting(home);
            var main = home.Activity;
            AppDriver.Click(home.View, Resource.Id.nearbyRoutes);
            AppDriver.Fragment<NearbyRouteFragment>();
            main.OnBackPressed();
            // The same fragment instance comes back; its View is null while it is off screen and
            // set again on return.
            AppDriver.WaitFor(() => home.View != null);
        }

        /// <summary>
        /// Waits until Home Operator has started reporting (or says it found no location), then stops it as the menu does.
        /// </summary>
        private static void StopReporting(HomeOperatorFragment home)
        {
            var common = Mvx.Resolve<ICommonService>();
            // Either condition ends the wait, because without a location reporting never runs and
            // the flag alone would never be met.
            AppDriver.WaitFor(() => common.OperatorModeIsRunning || !string.IsNullOrEmpty(AppDriver.Text(home.View, Resource.Id.locationDisabled)));
            common.StopOperatorMode();
        }

        private static void LeaveOperatorMode()
        {
            var common = Mvx.Resolve<ICommonService>();
            // Main mode is set and saved so the next test's login does not resume operator mode,
            // and only then does the user log out.
            common.StopOperatorMode();
            common.AppMode = common.MainMode;
            common.SavePreferences();
            AppDriver.LogOut();
        }
    }
}
