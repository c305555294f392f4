using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.App;
using Android.Webkit;
using Android.Widget;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using MvvmCross;
using MvvmCross.Commands;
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
        public async Task TruckSelectionFiltersConfirmsStartsHomeOperatorAndOffersResumeOnTheNextStart()
        {
            AppDriver.Launch();
            try
            {
                var selection = LogInToTruckSelection();
                var trucks = selection.ViewModel;
                Assert.Equal(new[] { "PLOW-101", "PLOW-102", "PLOW-103" }, Titles(trucks));
                selection.FindViewById<SearchView>(Resource.Id.search).SetQuery("plow-102", false);
                Assert.Equal(new[] { "PLOW-102" }, Titles(trucks));

                await trucks.ItemSelectedCommand.ExecuteAsync(trucks.ListItems[0]);
                Assert.True(AppDriver.Shown("Begin Operator Mode with PLOW-102?"));
                Assert.Same(selection, ActivityStack.Top);

                UserDialogs.Answers.Enqueue("Yes");
                await trucks.ItemSelectedCommand.ExecuteAsync(trucks.ListItems[0]);
                var home = AppDriver.Fragment<HomeOperatorFragment>().ViewModel;
                AppDriver.WaitFor(() => home.TruckLabel == "Truck #: PLOW-102");
                StopReporting(home);
                AppDriver.LogOut();

                AppDriver.Launch();
                UserDialogs.Answers.Enqueue("Yes");
                AppDriver.LogIn();
                AppDriver.WaitFor(() => AppDriver.Shown("Resume Operator Mode with PLOW-102?"));
                home = AppDriver.Fragment<HomeOperatorFragment>().ViewModel;
                AppDriver.WaitFor(() => home.TruckLabel == "Truck #: PLOW-102");
                StopReporting(home);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public async Task ConditionsAreReportedWithThePositionAndAFailedReportIsSentAgainAsBackfill()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                UserDialogs.Answers.Enqueue("Icy");
                await ((IMvxAsyncCommand)home.ViewModel.SelectRoadCondition).ExecuteAsync();
                UserDialogs.Answers.Enqueue("Light Snow");
                await ((IMvxAsyncCommand)home.ViewModel.SelectWeatherCondition).ExecuteAsync();
                Assert.Equal("Icy", home.ViewModel.RoadLabel);
                Assert.Equal("Light Snow", home.ViewModel.WeatherLabel);

                var sent = AppDriver.Server.OperatorReports.Count;
                ReturnTo(home);
                AppDriver.WaitFor(() => AppDriver.Server.OperatorReports.Count > sent && home.ViewModel.ReportingStatus.StartsWith("Last Report Uploaded @"));
                var report = AppDriver.Server.OperatorReports.Last()["report"];
                Assert.Equal("PLOW-101", (string)report["group_assigned_ident"]);
                Assert.Equal("MDC-55101", (string)report["vendor_assigned_ident"]);
                Assert.Equal(new[] { 44.95, -93.1 }, new[] { (double)report["latitude"], (double)report["longitude"] });
                Assert.Equal(new[] { "ICE", "LSNOW" }, new[] { (string)report["road"], (string)report["weather"] });

                sent = AppDriver.Server.OperatorReports.Count;
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", "http://127.0.0.1:9");
                ReturnTo(home);
                AppDriver.WaitFor(() => home.ViewModel.ReportingStatus.StartsWith("Last Report Upload Failed @"));
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                ReturnTo(home);
                AppDriver.WaitFor(() => AppDriver.Server.OperatorReports.Count > sent);
                var backfill = (JArray)AppDriver.Server.OperatorReports.Last()["backfill_reports"];
                Assert.Equal("ICE", (string)Assert.Single(backfill)["road"]);
                StopReporting(home.ViewModel);
            }
            finally
            {
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                LeaveOperatorMode();
            }
        }

        [Fact]
        public void WithoutALocationHomeOperatorSaysItIsNotReporting()
        {
            AppDriver.Launch(null);
            try
            {
                var home = StartOperatorMode("PLOW-103").ViewModel;
                AppDriver.WaitFor(() => home.LocationDisabledLabel == "Location Not Enabled! Not Reporting.");
                Assert.False(Mvx.Resolve<ICommonService>().OperatorModeIsRunning);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public async Task NearbyRoutesListsTheRoutesNearestTheTruckAndOpensOne()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                StopReporting(home.ViewModel);
                home.ViewModel.NearbyRoutesCommand.Execute();
                var nearby = AppDriver.Fragment<NearbyRouteFragment>().ViewModel;
                AppDriver.WaitFor(() => nearby.ListItems.Count > 0);
                var cells = nearby.ListItems.Cast<SegmentListingCellViewModel>().ToList();
                Assert.Equal(new[] { "segment_I94-GAR-02", "segment_I35W-GAR-01" }, cells.Select(c => c.SegmentIdent));

                await nearby.ItemSelectedCommand.ExecuteAsync(cells[0]);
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
                StopReporting(home.ViewModel);
                home.ViewModel.OperatorMapCommand.Execute();
                var fragment = WithView(AppDriver.Fragment<OperatorMapFragment>());
                var map = fragment.View.FindViewById<MapView>(Resource.Id.mapView).Map;
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Any() && fragment.ViewModel.DateLabel != null);
                AppDriver.WaitFor(() => Math.Abs(map.CameraPosition.Target.Latitude - 44.95) < 0.001 && Math.Abs(map.CameraPosition.Target.Longitude + 93.1) < 0.001);

                Environment.SetEnvironmentVariable("MDSS_LOCATION", "44.97,-93.2");
                var truck = map.Style.Sources.OfType<GeoJsonSource>().Single(source => source.Id == "location-source");
                AppDriver.WaitFor(() => truck.FeatureCollection.Features().Count == 1 && Math.Abs(map.CameraPosition.Target.Latitude - 44.97) < 0.001);
                Assert.Equal(-93.2, map.CameraPosition.Target.Longitude, 3);
                Assert.Equal(44.97, ((Com.Mapbox.Geojson.Point)truck.FeatureCollection.Features()[0].Geometry()).Latitude(), 3);
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        [Fact]
        public async Task EndOfShiftChecksTheHoursThenShowsTheTrucksReportOrNothingToReport()
        {
            AppDriver.Launch();
            try
            {
                var home = StartOperatorMode("PLOW-101");
                StopReporting(home.ViewModel);
                home.ViewModel.EndOfShiftCommand.Execute();
                var fragment = WithView(AppDriver.Fragment<EndOfShiftFragment>());
                var eos = fragment.ViewModel;
                var webView = fragment.View.FindViewById<WebView>(Resource.Id.reportWebView);

                await ((IMvxAsyncCommand)eos.ChangeStartHourCommand).ExecuteAsync();
                var hours = UserDialogs.Shown.Last().Split(": ", 2)[1].Split(" | ");
                UserDialogs.Answers.Enqueue(hours[0]);
                await ((IMvxAsyncCommand)eos.ChangeStartHourCommand).ExecuteAsync();
                UserDialogs.Answers.Enqueue(hours[1]);
                await ((IMvxAsyncCommand)eos.ChangeEndHourCommand).ExecuteAsync();
                await ((IMvxAsyncCommand)eos.RequestReportCommand).ExecuteAsync();
                Assert.True(AppDriver.Shown("Report End Time must be after Report Start Time."));

                UserDialogs.Answers.Enqueue(hours[8]);
                await ((IMvxAsyncCommand)eos.ChangeStartHourCommand).ExecuteAsync();
                UserDialogs.Answers.Enqueue("Now");
                await ((IMvxAsyncCommand)eos.ChangeEndHourCommand).ExecuteAsync();
                await ((IMvxAsyncCommand)eos.RequestReportCommand).ExecuteAsync();
                AppDriver.WaitFor(() => webView.Data != null);
                Assert.Contains("I-94: Minneapolis to St. Paul", webView.Data);
                Assert.Contains("Driven --&gt; ", webView.Data);

                UserDialogs.Answers.Enqueue(hours[24]);
                await ((IMvxAsyncCommand)eos.ChangeStartHourCommand).ExecuteAsync();
                UserDialogs.Answers.Enqueue(hours[23]);
                await ((IMvxAsyncCommand)eos.ChangeEndHourCommand).ExecuteAsync();
                await ((IMvxAsyncCommand)eos.RequestReportCommand).ExecuteAsync();
                AppDriver.WaitFor(() => webView.Data == "Nothing To Report.");
            }
            finally
            {
                LeaveOperatorMode();
            }
        }

        private static T WithView<T>(T fragment) where T : Fragment
        {
            AppDriver.WaitFor(() => fragment.View != null);
            return fragment;
        }

        private static string[] Titles(OperatorTruckSelectionViewModel trucks)
        {
            return trucks.ListItems.Cast<TruckDefaultCellViewModel>().Select(cell => cell.Title).ToArray();
        }

        /// <summary>
        /// Logs in and enters operator mode as a first login does, whatever mode a previous test kept.
        /// </summary>
        private static OperatorTruckSelectionActivity LogInToTruckSelection()
        {
            AppDriver.LogIn();
            AppDriver.WaitFor(() => ActivityStack.Top is AppModeActivity || ActivityStack.Top is MainActivity || ActivityStack.Top is OperatorTruckSelectionActivity);
            if (!(ActivityStack.Top is OperatorTruckSelectionActivity))
            {
                if (!(ActivityStack.Top is AppModeActivity))
                {
                    Mvx.Resolve<MvvmCross.Navigation.IMvxNavigationService>().Navigate<AppModeViewModel>().Wait();
                }
                AppDriver.Top<AppModeActivity>().ViewModel.OperatorModeCommand.Execute();
            }
            var selection = AppDriver.Top<OperatorTruckSelectionActivity>();
            if (Mvx.Resolve<ICommonService>().CurrentOperatorTruck != "")
            {
                AppDriver.WaitFor(() => AppDriver.Shown("Resume Operator Mode with"));
            }
            return selection;
        }

        private static HomeOperatorFragment StartOperatorMode(string truck)
        {
            var trucks = LogInToTruckSelection().ViewModel;
            UserDialogs.Answers.Enqueue("Yes");
            trucks.ItemSelectedCommand.ExecuteAsync(trucks.ListItems.Cast<TruckDefaultCellViewModel>().Single(cell => cell.Title == truck)).Wait();
            var home = AppDriver.Fragment<HomeOperatorFragment>();
            AppDriver.WaitFor(() => home.ViewModel.TruckLabel == "Truck #: " + truck);
            return home;
        }

        /// <summary>
        /// Leaves Home Operator for the nearby routes and comes back, so that reporting starts again at once.
        /// </summary>
        private static void ReturnTo(HomeOperatorFragment home)
        {
            StopReporting(home.ViewModel);
            var main = home.Activity;
            home.ViewModel.NearbyRoutesCommand.Execute();
            AppDriver.Fragment<NearbyRouteFragment>();
            main.OnBackPressed();
            AppDriver.WaitFor(() => home.IsAdded);
        }

        /// <summary>
        /// Waits until Home Operator has started reporting (or found no location), then stops it as the menu does.
        /// </summary>
        private static void StopReporting(HomeOperatorViewModel home)
        {
            var common = Mvx.Resolve<ICommonService>();
            AppDriver.WaitFor(() => common.OperatorModeIsRunning || home.LocationDisabledLabel != "");
            common.StopOperatorMode();
        }

        private static void LeaveOperatorMode()
        {
            var common = Mvx.Resolve<ICommonService>();
            common.StopOperatorMode();
            common.AppMode = common.MainMode;
            common.SavePreferences();
            AppDriver.LogOut();
        }
    }
}
