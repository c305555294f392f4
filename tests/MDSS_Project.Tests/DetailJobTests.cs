using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Widget;
using MDSS_Project.Droid;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The detail screens opened from Home's Nearby tab (and Search): route, RWIS, METAR, camera and truck; table and calendar.
    /// </summary>
    public class DetailJobTests
    {
        private const string CameraLocation = "https://wx-cams.demo.weather-cdn.example/";

        [Fact]
        public void RouteInfoShowsAlertsConditionsAndMaintenanceAndMovesAlongTheRoute()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var route = Opened<RouteInfoFragment>(() => Tap(home, "I-94:")).ViewModel;
                AppDriver.WaitFor(() => route.ListItems?.Count == 4 && route.Date != null);
                var alerts = route.ListItems.Cast<RouteAlertCellViewModel>().ToList();
                Assert.Equal(new[] { "Weather", "Roads", "Blowing Snow", "Maintenance" }, alerts.Select(cell => cell.Description));
                var hours = route.RouteViewDataSourceService.GetColorData().Properties().Select(hour => hour.Name).OrderBy(hour => hour).ToList();
                Assert.Equal(24, hours.Count);
                route.SliderValue = 5;
                Assert.Equal(DateUtil.TimestampToLongFormatString(long.Parse(hours[5])), route.Date);
                Assert.Equal((string)route.RouteViewDataSourceService.GetColorData()[hours[5]]["weather"]["text"], alerts[0].Variable);

                route.ConditionsSelectedCommand.Execute();
                var conditions = route.ListItems.OfType<AlternatingInfoCellViewModel>().ToList();
                Assert.EndsWith("º F", conditions.First(cell => cell.Title == "Air Temperature").Info);
                Assert.EndsWith("º F", conditions.First(cell => cell.Title == "Pavement Temperature").Info);
                route.MaintainenceSelectedCommand.Execute();
                var maintenance = route.ListItems.Cast<RouteMaintCellViewModel>().ToList();
                Assert.Contains(maintenance, cell => cell.Title == RouteInfoViewModel.Recommendation);
                Assert.Contains(maintenance, cell => cell.Title == RouteInfoViewModel.Completed && cell.Info.Contains("performed"));

                var opened = route.SegmentName;
                route.NextSegment.Execute();
                Assert.NotEqual(opened, route.SegmentName);
                route.PreviousSegment.Execute();
                Assert.Equal(opened, route.SegmentName);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void RwisInfoShowsImagesAtmosphereAndSurfaceSensorsOrSaysItHasNoObservations()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var rwis = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-101")).ViewModel;
                AppDriver.WaitFor(() => rwis.ListItems?.Count > 0);
                var camera = Assert.IsType<CameraContainerCellViewModel>(Assert.Single(rwis.ListItems));
                Assert.StartsWith(CameraLocation + "rwis_images/rwis/MN-RW-101/cam1/", camera.ImageUrl);
                Assert.Equal(camera.ImageUrl, Opened<FullscreenCameraFragment>(() => rwis.ItemSelectedCommand.Execute(camera)).ViewModel.ImageUrl);

                rwis.DetailsSelectedCommand.Execute();
                Assert.Equal("Precip: Snow", rwis.ListItems.OfType<RWISInfoSummaryCellViewModel>().Single().Weather);
                Assert.EndsWith(" ºF", rwis.ListItems.OfType<RWISInfoPlainCellViewModel>().First(cell => cell.Title == "Air Temp.").Value);
                rwis.SurfaceSelectedCommand.Execute();
                Assert.True(rwis.SwitchSensorsButtonVisible);
                Assert.Equal("Sensor: 1 / pavement / EB", ((SectionHeaderCellViewModel)rwis.ListItems[0]).Title);
                Assert.Contains(rwis.ListItems.OfType<RWISInfoPlainCellViewModel>(), cell => cell.Title == "Sub Temp (18 in)");
                UserDialogs.Answers.Enqueue("2 / deck / WB");
                rwis.SwitchSensorsCommand.Execute();
                AppDriver.WaitFor(() => ((SectionHeaderCellViewModel)rwis.ListItems[0]).Title == "Sensor: 2 / deck / WB");

                var silent = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-104")).ViewModel;
                AppDriver.WaitFor(() => !string.IsNullOrEmpty(silent.NoData));
                Assert.Equal("No observations in the last 3 hours", silent.NoData);
                Assert.False(silent.ImagesTabVisible);
                Assert.Empty(silent.ListItems);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void MetarInfoShowsTheLatestObservationOrSaysNoneWasReported()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP")).ViewModel;
                AppDriver.WaitFor(() => metar.Weather != null && metar.Winds != null);
                Assert.Equal("KMSP Minneapolis-St. Paul Intl MN", metar.SiteName);
                Assert.Equal((string)metar.CommonService.IconLookup["+sn"]["description"], metar.Weather);
                Assert.Equal((string)metar.CommonService.IconLookup["+sn"]["icon_name"], metar.WeatherIcon);
                Assert.EndsWith(" ºF", metar.AirTemp);
                Assert.EndsWith(" mph", metar.Winds);

                var silent = Opened<METARInfoFragment>(() => Tap(home, "KANE")).ViewModel;
                AppDriver.WaitFor(() => silent.Weather != null);
                Assert.Equal("No data reported in the last 3 hours", silent.Weather);
                Assert.Null(silent.AirTemp);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void CameraInfoShowsTheLatestImageOfEachCameraAndOpensItFullScreen()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var cameras = Opened<CameraInfoFragment>(() => Tap(home, "C201")).ViewModel;
                AppDriver.WaitFor(() => cameras.ListItems?.Count > 0);
                var cells = cameras.ListItems.Cast<CameraContainerCellViewModel>().ToList();
                Assert.Equal(new[] { "C201-1", "C201-2" }, cells.Select(cell => cell.Title));
                Assert.StartsWith(CameraLocation + "rwis_images/camera/C201/cam2/", cells[1].ImageUrl);
                Assert.EndsWith(".jpg", cells[1].ImageUrl);
                Assert.Empty(UserDialogs.Shown);

                Assert.Equal(cells[1].ImageUrl, Opened<FullscreenCameraFragment>(() => cameras.ItemSelectedCommand.Execute(cells[1])).ViewModel.ImageUrl);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void TruckInfoShowsItsCameraAndLaneDetailsOrSaysAnIdleTruckHasNoReports()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var truck = Opened<TruckInfoFragment>(() => Tap(home, "PLOW-101")).ViewModel;
                AppDriver.WaitFor(() => truck.ListItems?.Count > 0);
                Assert.True(truck.ImagesUnderlineVisible);
                Assert.StartsWith(CameraLocation + "truck_images/mobile_camera/PLOW-101/cam1/", ((CameraContainerCellViewModel)Assert.Single(truck.ListItems)).ImageUrl);

                truck.DetailsSelectedCommand.Execute();
                var details = truck.ListItems.OfType<AlternatingInfoCellViewModel>().ToList();
                Assert.Equal(new[] { "Air Temp", "Weather", "Pavement Temp", "Pavement Condition", "Speed", "Front" }, details.Select(cell => cell.Title));
                Assert.Equal("Down", details[5].Info);
                Assert.StartsWith("Prewet Salt\n300 lbs / ln mi", truck.ListItems.OfType<TruckApplicationCellViewModel>().Single().ApplicationText);
                UserDialogs.Answers.Enqueue("lane_1");
                truck.LaneSwitchCommand.Execute();
                Assert.Contains("Select Lane: lane_1 | Cancel", UserDialogs.Shown);

                var main = AppDriver.Top<MainActivity>().ViewModel;
                main.ShowMenuCommand.Execute();
                var menu = AppDriver.Fragment<MenuFragment>().ViewModel;
                var search = Opened<SearchFragment>(() => menu.ItemSelectedCommand.Execute(menu.ListItems.OfType<MenuItemCellViewModel>().Single(cell => cell.Title == "Search"))).ViewModel;
                AppDriver.WaitFor(() => search.ListItems?.Count > 0);
                var idleCell = search.ListItems.OfType<SegmentListingCellViewModel>().Single(cell => cell.SegmentIdent == "truck_4103");
                var idle = Opened<TruckInfoFragment>(() => search.ItemSelectedCommand.Execute(idleCell)).ViewModel;
                AppDriver.WaitFor(() => idle.Segment != null);
                Assert.Equal("No reports in the last 30 minutes", idle.Segment);
                idle.DetailsSelectedCommand.Execute();
                Assert.Null(idle.ListItems);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void TablesFillTheGridForRouteMetarRwisAndForecast()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var route = Opened<RouteInfoFragment>(() => Tap(home, "I-94:")).ViewModel;
                AppDriver.WaitFor(() => route.ListItems?.Count == 4);
                var table = Opened<TableFragment>(() => route.TableSelectedCommand.Execute());
                var grid = Grid(table);
                var listener = table.ViewModel.TableViewListener;
                Assert.Equal(new[] { "", "MDSS Treatment", "Weather", "No Treatment" }, grid[0]);
                Assert.Equal(new[] { "", "Treatment", "Rate", "Treated Road" }, grid[1].Take(4));
                Assert.Equal(listener.NumberOfRows() + 2, grid.Length);
                Assert.Equal(listener.HeaderForRow(0), grid[2][0]);
                Assert.Contains(Enumerable.Range(0, listener.NumberOfRows()), row => listener.ColorForCell(0, row) != null);

                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP")).ViewModel;
                AppDriver.WaitFor(() => metar.Winds != null);
                grid = Grid(Opened<TableFragment>(() => metar.ShowTableCommand.Execute()));
                Assert.Equal(new[] { "", "Air Temp (F)", "Dew Point (F)" }, grid[0].Take(3));
                Assert.True(grid.Length > 20);

                var rwis = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-101")).ViewModel;
                AppDriver.WaitFor(() => rwis.ListItems?.Count > 0);
                grid = Grid(Opened<TableFragment>(() => rwis.ShowTableCommand.Execute()));
                Assert.Contains("Pvmt Sensor 2 Friction", grid[0]);
                Assert.Contains("Pvmt Sensor 1 Subsensor (18) Temp", grid[0]);

                UserDialogs.Answers.Enqueue("Table");
                grid = Grid(Opened<TableFragment>(() => route.TenDaySelectedCommand.Execute()));
                Assert.Equal(new[] { "", "Sky", "Temp (F)" }, grid[0].Take(3));
                Assert.Equal(241, grid.Length);
                Assert.All(grid.Skip(1), row => Assert.Null(row[1]));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void CalendarShowsTenDaysOfDayAndNightForecasts()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP")).ViewModel;
                AppDriver.WaitFor(() => metar.Winds != null);
                UserDialogs.Answers.Enqueue("Calendar");
                var calendar = Opened<CalFragment>(() => metar.ShowForecastCommand.Execute());
                var days = calendar.View.FindViewById<LinearLayout>(Resource.Id.caldays);
                AppDriver.WaitFor(() => days.ChildCount == 10 && ((LinearLayout)days.GetChildAt(9)).ChildCount == 3);
                var first = (LinearLayout)days.GetChildAt(0);
                string date = calendar.ViewModel.CyneDorDataSourceService.GetDate(0);
                Assert.Equal(DateUtil.GetMMMd(date) + "\n" + DateUtil.GetDayOfWeekForYYYY_MM_DDString(date), ((TextView)first.GetChildAt(0)).Text);
                var night = first.GetChildAt(2);
                Assert.Equal(calendar.ViewModel.GetAirTemp(1), night.FindViewById<TextView>(Resource.Id.temp).Text);
                Assert.EndsWith("ºF", night.FindViewById<TextView>(Resource.Id.temp).Text);
                Assert.Contains(" @ ", night.FindViewById<TextView>(Resource.Id.winds).Text);
                Assert.EndsWith("%", night.FindViewById<TextView>(Resource.Id.probabilityamount).Text);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        // Taps the Nearby item whose title starts with the given text (the tab is tapped again while the item is missing).
        private static void Tap(HomeFragment home, string title)
        {
            HomeCellViewModel cell = null;
            int polls = 0;
            AppDriver.WaitFor(() =>
            {
                if (polls++ % 40 == 0)
                {
                    home.ViewModel.NearbySelectedCommand.Execute();
                }
                return (cell = home.ViewModel.ListItems.OfType<HomeCellViewModel>().FirstOrDefault(item => item.Title.StartsWith(title, StringComparison.Ordinal))) != null;
            });
            home.ViewModel.ItemSelectedCommand.Execute(cell);
        }

        // Runs the action and waits for the new fragment of that type to have its view.
        private static T Opened<T>(Action open) where T : Fragment
        {
            var before = ActivityStack.Activities.SelectMany(activity => activity.Fragments).OfType<T>().ToList();
            open();
            T fragment = null;
            AppDriver.WaitFor(() => (fragment = ActivityStack.Activities.SelectMany(activity => activity.Fragments).OfType<T>().Except(before).LastOrDefault())?.View != null);
            return fragment;
        }

        // The text of each cell, row by row; an image cell gives null.
        private static string[][] Grid(TableFragment table)
        {
            var grid = table.View.FindViewById<LinearLayout>(Resource.Id.table);
            AppDriver.WaitFor(() => grid.ChildCount > 1);
            return Enumerable.Range(0, grid.ChildCount).Select(row => (LinearLayout)grid.GetChildAt(row))
                .Select(row => Enumerable.Range(0, row.ChildCount).Select(cell => (row.GetChildAt(cell) as TextView)?.Text).ToArray()).ToArray();
        }
    }
}
