/*
 * Drives the app end to end through AppDriver: each test launches, logs in to Home, opens detail
 * screens by tapping Nearby or Search rows, and checks what the fragments' views and view models
 * show, logging out in a finally block. Opened compares fragments before and after an action, so
 * it returns only one created by that action. Tap retaps the Nearby tab while the wanted row is
 * missing, and Grid turns a table screen into cell texts. Some tests queue an answer in
 * UserDialogs.Answers just before a click that raises a choice.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using MDSS_Project.Droid;
using MdssServer;
using MvvmCross.Droid.Support.V4;
using MvvmCross.Platforms.Android.Binding.Views;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The detail screens opened from Home's Nearby tab (and Search): route, RWIS, METAR, camera and truck; table and calendar.
    /// </summary>
    public class DetailJobTests
    {
        /// <summary>
        /// Prefix of the image URLs the tests expect; each check appends a folder path for the
        /// station, camera or truck below it.
        /// </summary>
        private const string CameraLocation = "https://wx-cams.demo.weather-cdn.example/";

        [Fact]
        public void RouteInfoShowsAlertsConditionsAndMaintenanceAndMovesAlongTheRoute()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                // Tap matches by prefix, so "I-94:" picks the first Nearby row whose title begins
                // with that text.
                var route = Opened<RouteInfoFragment>(() => Tap(home, "I-94:"));
                var view = route.View;
                // Waits for both the four alert rows and the date label, since the slider checks
                // below read the date text.
                AppDriver.WaitFor(() => AppDriver.Rows(view).Count == 4 && AppDriver.Text(view, Resource.Id.date) != null);
                Assert.Equal(new[] { "Weather", "Roads", "Blowing Snow", "Maintenance" }, AppDriver.Rows(view).Select(row => AppDriver.Text(row, Resource.Id.description)));
                // The color data is a JSON object keyed by hour timestamps; the names are sorted
                // as text, so hours[5] is the sixth key in that order.
                var hours = route.ViewModel.RouteViewDataSourceService.GetColorData().Properties().Select(hour => hour.Name).OrderBy(hour => hour).ToList();
                Assert.Equal(24, hours.Count);
                // After dragging to position 5, the date label must show the sixth sorted hour, so
                // slider position n is expected to match hours[n].
                view.FindViewById<SeekBar>(Resource.Id.slider).Drag(5);
                Assert.Equal(DateUtil.TimestampToLongFormatString(long.Parse(hours[5])), AppDriver.Text(view, Resource.Id.date));
                // The first row, Weather, must show that hour's weather text from the same color
                // data.
                Assert.Equal((string)route.ViewModel.RouteViewDataSourceService.GetColorData()[hours[5]]["weather"]["text"], AppDriver.Text(AppDriver.Rows(view)[0], Resource.Id.variable));

                AppDriver.Click(view, Resource.Id.conditionsTab);
                // Condition rows are found by title, and their info text must end with the
                // Fahrenheit suffix.
                Assert.EndsWith("º F", AppDriver.Text(AppDriver.Row(view, "Air Temperature"), Resource.Id.info));
                Assert.EndsWith("º F", AppDriver.Text(AppDriver.Row(view, "Pavement Temperature"), Resource.Id.info));
                AppDriver.Click(view, Resource.Id.maintenanceTab);
                // Row waits until the recommendation row appears, so this line can only fail by
                // timeout.
                AppDriver.Row(view, RouteInfoViewModel.Recommendation);
                Assert.Contains(AppDriver.Rows(view), row => AppDriver.Text(row, Resource.Id.title) == RouteInfoViewModel.Completed && AppDriver.Text(row, Resource.Id.info).Contains("performed"));

                // The name must change after next and come back after previous, so the route needs
                // at least two segments.
                var opened = AppDriver.Text(view, Resource.Id.segmentName);
                AppDriver.Click(view, Resource.Id.nextSegment);
                Assert.NotEqual(opened, AppDriver.Text(view, Resource.Id.segmentName));
                AppDriver.Click(view, Resource.Id.previousSegment);
                Assert.Equal(opened, AppDriver.Text(view, Resource.Id.segmentName));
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
                // The images tab is expected to show first, with exactly one row holding the
                // camera image of that station.
                var view = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-101")).View;
                AppDriver.WaitFor(() => AppDriver.Rows(view).Count > 0);
                string url = Assert.Single(AppDriver.Rows(view)).FindViewById<MvxImageView>(Resource.Id.image).ImageUrl;
                Assert.StartsWith(CameraLocation + "rwis_images/rwis/MN-RW-101/cam1/", url);
                // Tapping the image must open a full-screen fragment that shows the same URL.
                Assert.Equal(url, Opened<FullscreenCameraFragment>(() => AppDriver.Rows(view)[0].PerformClick()).View.FindViewById<MvxImageView>(Resource.Id.image).ImageUrl);

                AppDriver.Click(view, Resource.Id.detailsTab);
                // The sensor switch stays hidden on the atmosphere details and becomes visible on
                // the surface tab.
                Assert.Equal(ViewStates.Gone, view.FindViewById<View>(Resource.Id.switchSensors).Visibility);
                // Only one row may carry weather text; rows without that view give null and are
                // skipped.
                Assert.Equal("Precip: Snow", AppDriver.Rows(view).Select(row => AppDriver.Text(row, Resource.Id.weather)).Single(weather => weather != null));
                Assert.EndsWith(" ºF", AppDriver.Text(AppDriver.Row(view, "Air Temp."), Resource.Id.value));
                AppDriver.Click(view, Resource.Id.surfaceTab);
                Assert.Equal(ViewStates.Visible, view.FindViewById<View>(Resource.Id.switchSensors).Visibility);
                // Surface rows start with a header naming the chosen sensor, the first one before
                // any switch.
                Assert.Equal("Sensor: 1 / pavement / EB", AppDriver.Text(AppDriver.Rows(view)[0], Resource.Id.title));
                Assert.Contains(AppDriver.Rows(view), row => AppDriver.Text(row, Resource.Id.title) == "Sub Temp (18 in)");
                // The queued answer is taken by the dialog the switch raises; the header then has
                // to name the second sensor.
                UserDialogs.Answers.Enqueue("2 / deck / WB");
                AppDriver.Click(view, Resource.Id.switchSensors);
                AppDriver.WaitFor(() => AppDriver.Rows(view).Select(row => AppDriver.Text(row, Resource.Id.title)).FirstOrDefault() == "Sensor: 2 / deck / WB");

                // A station with no recent data: the noData text is set, the images tab is not
                // visible and the list is empty.
                var silent = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-104")).View;
                AppDriver.WaitFor(() => !string.IsNullOrEmpty(AppDriver.Text(silent, Resource.Id.noData)));
                Assert.Equal("No observations in the last 3 hours", AppDriver.Text(silent, Resource.Id.noData));
                Assert.NotEqual(ViewStates.Visible, silent.FindViewById<View>(Resource.Id.imagesTab).Visibility);
                Assert.Empty(AppDriver.Rows(silent));

                // From here the app is pointed at another address, and every tab opened after that
                // is expected to show the no-observations text.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", "http://127.0.0.1:9");
                var offline = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-101")).View;
                AppDriver.WaitFor(() => !string.IsNullOrEmpty(AppDriver.Text(offline, Resource.Id.noData)));
                AppDriver.Click(offline, Resource.Id.detailsTab);
                AppDriver.Click(offline, Resource.Id.surfaceTab);
                Assert.Equal("No observations in the last 3 hours", AppDriver.Text(offline, Resource.Id.noData));
            }
            finally
            {
                // Restored in finally, so a failing assertion above does not leave the other
                // address set.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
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
                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP"));
                // Waits for both weather and winds text before reading any label.
                AppDriver.WaitFor(() => AppDriver.Text(metar.View, Resource.Id.weather) != null && AppDriver.Text(metar.View, Resource.Id.winds) != null);
                Assert.Equal("KMSP Minneapolis-St. Paul Intl MN", AppDriver.Text(metar.View, Resource.Id.siteName));
                // The expected weather text and icon come from the app's own IconLookup entry for
                // "+sn" rather than fixed strings.
                Assert.Equal((string)metar.ViewModel.CommonService.IconLookup["+sn"]["description"], AppDriver.Text(metar.View, Resource.Id.weather));
                Assert.Equal((string)metar.ViewModel.CommonService.IconLookup["+sn"]["icon_name"], AppDriver.Icon(metar.View, Resource.Id.weatherIcon));
                Assert.EndsWith(" ºF", AppDriver.Text(metar.View, Resource.Id.airTemp));
                Assert.EndsWith(" mph", AppDriver.Text(metar.View, Resource.Id.winds));

                // This station has no recent report: the weather label shows the no-data message
                // and the air temperature stays null.
                var silent = Opened<METARInfoFragment>(() => Tap(home, "KANE")).View;
                AppDriver.WaitFor(() => AppDriver.Text(silent, Resource.Id.weather) != null);
                Assert.Equal("No data reported in the last 3 hours", AppDriver.Text(silent, Resource.Id.weather));
                // Text gives null when the view is missing or holds no text, and either passes
                // here.
                Assert.Null(AppDriver.Text(silent, Resource.Id.airTemp));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void CameraInfoShowsTheLatestImageOfEachCameraRefreshesAndOpensItFullScreen()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var view = Opened<CameraInfoFragment>(() => Tap(home, "C201")).View;
                // Row waits for the second camera; the list must then hold exactly the two
                // cameras, in this order.
                var camera = AppDriver.Row(view, "C201-2");
                Assert.Equal(new[] { "C201-1", "C201-2" }, AppDriver.Rows(view).Select(row => AppDriver.Text(row, Resource.Id.title)));
                string url = camera.FindViewById<MvxImageView>(Resource.Id.image).ImageUrl;
                Assert.StartsWith(CameraLocation + "rwis_images/camera/C201/cam2/", url);
                Assert.EndsWith(".jpg", url);
                // Loading the cameras must not have raised any dialog.
                Assert.Empty(UserDialogs.Shown);

                var refresher = view.FindViewById<MvxSwipeRefreshLayout>(Resource.Id.refresher);
                // Pull starts a refresh; the wait ends once refreshing stops, two rows are back
                // and the old row view is gone, so the row must be looked up again.
                refresher.Pull();
                AppDriver.WaitFor(() => !refresher.Refreshing && AppDriver.Rows(view).Count == 2 && !AppDriver.Rows(view).Contains(camera));
                camera = AppDriver.Row(view, "C201-2");
                // The expected URL is built from the server's data: the first record
                // StationService.Depth returns for the camera at DemoData.Now, whose s3_key must
                // follow the images folder.
                var latest = StationService.Depth(AppDriver.Server.Data, new JArray("cam-0201-2"), 0, DemoData.Now, true)["cam-0201-2"][0];
                Assert.Equal(CameraLocation + "rwis_images/" + latest["data"]["properties"]["s3_key"], camera.FindViewById<MvxImageView>(Resource.Id.image).ImageUrl);

                // The full-screen fragment opened by tapping the row must show the same image URL.
                Assert.Equal(camera.FindViewById<MvxImageView>(Resource.Id.image).ImageUrl, Opened<FullscreenCameraFragment>(() => camera.PerformClick()).View.FindViewById<MvxImageView>(Resource.Id.image).ImageUrl);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void TruckInfoShowsItsIconCameraAndLaneDetailsOrSaysAnIdleTruckHasNoReports()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var truck = Opened<TruckInfoFragment>(() => Tap(home, "PLOW-101"));
                var view = truck.View;
                AppDriver.WaitFor(() => AppDriver.Rows(view).Count > 0);
                // The view model must report the images underline as visible while the images list
                // is up.
                Assert.True(truck.ViewModel.ImagesUnderlineVisible);
                // Only the icon's name prefix is checked, so any suffix after it passes.
                Assert.StartsWith("icon_truck_camera_notstopped_", AppDriver.Icon(view, Resource.Id.truckIcon));
                Assert.StartsWith(CameraLocation + "truck_images/mobile_camera/PLOW-101/cam1/", Assert.Single(AppDriver.Rows(view)).FindViewById<MvxImageView>(Resource.Id.image).ImageUrl);

                AppDriver.Click(view, Resource.Id.detailsTab);
                // Only rows with an info view count as detail rows; the rest, such as the
                // application row, are left out, and the order must match.
                var details = AppDriver.Rows(view).Where(row => row.FindViewById<View>(Resource.Id.info) != null).ToList();
                Assert.Equal(new[] { "Air Temp", "Weather", "Pavement Temp", "Pavement Condition", "Speed", "Front" }, details.Select(row => AppDriver.Text(row, Resource.Id.title)));
                // details[5] is the Front row, whose info must read Down.
                Assert.Equal("Down", AppDriver.Text(details[5], Resource.Id.info));
                // Exactly one row has application text, starting with the material and its rate on
                // the next line.
                Assert.StartsWith("Prewet Salt\n300 lbs / ln mi", AppDriver.Rows(view).Select(row => AppDriver.Text(row, Resource.Id.applicationText)).Single(text => text != null));
                UserDialogs.Answers.Enqueue("lane_1");
                AppDriver.Click(view, Resource.Id.laneSwitch);
                // The recorded dialog text must list the queued lane option and Cancel.
                Assert.Contains("Select Lane: lane_1 | Cancel", UserDialogs.Shown);

                // Search is reached through the menu that the main activity's menu button opens.
                AppDriver.Top<MainActivity>().FindViewById<View>(Resource.Id.showMenu).PerformClick();
                var search = Opened<SearchFragment>(() => AppDriver.TapRow(AppDriver.Fragment<MenuFragment>().View, "Search")).View;
                // In Search the truck name sits in the segment view, so Row matches on that id
                // instead of the title.
                var idle = Opened<TruckInfoFragment>(() => AppDriver.Row(search, "PLOW-103", Resource.Id.segment).PerformClick()).View;
                AppDriver.WaitFor(() => AppDriver.Text(idle, Resource.Id.segment) != null);
                // An idle truck shows the no-reports text in its segment view and, on the details
                // tab, no rows at all.
                Assert.Equal("No reports in the last 30 minutes", AppDriver.Text(idle, Resource.Id.segment));
                AppDriver.Click(idle, Resource.Id.detailsTab);
                Assert.Empty(AppDriver.Rows(idle));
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
                var route = Opened<RouteInfoFragment>(() => Tap(home, "I-94:")).View;
                AppDriver.WaitFor(() => AppDriver.Rows(route).Count == 4);
                var table = Opened<TableFragment>(() => AppDriver.Click(route, Resource.Id.table));
                var grid = Grid(table);
                var listener = table.ViewModel.TableViewListener;
                // The first two grid rows are headers, group titles and then column names; data
                // rows follow, so the grid has two more rows than the listener reports.
                Assert.Equal(new[] { "", "MDSS Treatment", "Weather", "No Treatment" }, grid[0]);
                Assert.Equal(new[] { "", "Treatment", "Rate", "Treated Road" }, grid[1].Take(4));
                Assert.Equal(listener.NumberOfRows() + 2, grid.Length);
                // The first data row starts with the listener's header for row 0.
                Assert.Equal(listener.HeaderForRow(0), grid[2][0]);
                // ColorForCell(0, row) must be non-null for at least one row.
                Assert.Contains(Enumerable.Range(0, listener.NumberOfRows()), row => listener.ColorForCell(0, row) != null);

                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP")).View;
                AppDriver.WaitFor(() => AppDriver.Text(metar, Resource.Id.winds) != null);
                grid = Grid(Opened<TableFragment>(() => AppDriver.Click(metar, Resource.Id.table)));
                Assert.Equal(new[] { "", "Air Temp (F)", "Dew Point (F)" }, grid[0].Take(3));
                // More than 20 rows are required, counting the header.
                Assert.True(grid.Length > 20);

                var rwis = Opened<RWISInfoFragment>(() => Tap(home, "MN-RW-101")).View;
                AppDriver.WaitFor(() => AppDriver.Rows(rwis).Count > 0);
                grid = Grid(Opened<TableFragment>(() => AppDriver.Click(rwis, Resource.Id.table)));
                // The RWIS table's header row must include per-sensor columns, subsensor depth
                // among them.
                Assert.Contains("Pvmt Sensor 2 Friction", grid[0]);
                Assert.Contains("Pvmt Sensor 1 Subsensor (18) Temp", grid[0]);

                // The ten-day button asks how to show the forecast; the queued Table answer picks
                // the table.
                UserDialogs.Answers.Enqueue("Table");
                grid = Grid(Opened<TableFragment>(() => AppDriver.Click(route, Resource.Id.tenDay)));
                Assert.Equal(new[] { "", "Sky", "Temp (F)" }, grid[0].Take(3));
                // 241 rows: one header row plus 240 data rows.
                Assert.Equal(241, grid.Length);
                // Grid gives null for non-text cells, so every row after the header must hold an
                // image in column 1, the Sky column.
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
                var metar = Opened<METARInfoFragment>(() => Tap(home, "KMSP")).View;
                AppDriver.WaitFor(() => AppDriver.Text(metar, Resource.Id.winds) != null);
                // The queued Calendar answer picks the calendar for the forecast button's choice.
                UserDialogs.Answers.Enqueue("Calendar");
                var calendar = Opened<CalFragment>(() => AppDriver.Click(metar, Resource.Id.forecast));
                var days = calendar.View.FindViewById<LinearLayout>(Resource.Id.caldays);
                // Waits for ten day columns and for the tenth to have all three children, so the
                // whole calendar is built before reading it.
                AppDriver.WaitFor(() => days.ChildCount == 10 && ((LinearLayout)days.GetChildAt(9)).ChildCount == 3);
                var first = (LinearLayout)days.GetChildAt(0);
                string date = calendar.ViewModel.CyneDorDataSourceService.GetDate(0);
                // The first child of a day is its label: short month and day, a line break, then
                // the weekday, both from the first date.
                Assert.Equal(DateUtil.GetMMMd(date) + "\n" + DateUtil.GetDayOfWeekForYYYY_MM_DDString(date), ((TextView)first.GetChildAt(0)).Text);
                // Child 2 is the night panel, and its temperature must equal GetAirTemp(1).
                var night = first.GetChildAt(2);
                Assert.Equal(calendar.ViewModel.GetAirTemp(1), night.FindViewById<TextView>(Resource.Id.temp).Text);
                Assert.EndsWith("ºF", night.FindViewById<TextView>(Resource.Id.temp).Text);
                // Winds text must contain " @ " and the probability must end with a percent sign.
                Assert.Contains(" @ ", night.FindViewById<TextView>(Resource.Id.winds).Text);
                Assert.EndsWith("%", night.FindViewById<TextView>(Resource.Id.probabilityamount).Text);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        // Taps the Nearby row whose title starts with the given text (the tab is tapped again while the row is missing).
        private static void Tap(HomeFragment home, string title)
        {
            View row = null;
            // polls starts at 0, so the first poll taps the tab; with the 50 ms sleep in WaitFor,
            // every 40th poll retaps it, about every two seconds.
            int polls = 0;
            AppDriver.WaitFor(() =>
            {
                if (polls++ % 40 == 0)
                {
                    AppDriver.Click(home.View, Resource.Id.nearbyTab);
                }
                return (row = AppDriver.Rows(home.View).FirstOrDefault(r => AppDriver.Text(r, Resource.Id.title)?.StartsWith(title, StringComparison.Ordinal) == true)) != null;
            });
            // Runs only after WaitFor returned, so row is not null here.
            row.PerformClick();
        }

        // Runs the action and waits for the new fragment of that type to have its view.
        private static T Opened<T>(Action open) where T : Fragment
        {
            // Fragments of that type already present are remembered, so an earlier one, such as
            // the first RWIS screen, is not returned again.
            var before = ActivityStack.Activities.SelectMany(activity => activity.Fragments).OfType<T>().ToList();
            open();
            T fragment = null;
            // Except drops the earlier fragments; the last new one is taken once its view exists.
            AppDriver.WaitFor(() => (fragment = ActivityStack.Activities.SelectMany(activity => activity.Fragments).OfType<T>().Except(before).LastOrDefault())?.View != null);
            return fragment;
        }

        // The text of each cell, row by row; an image cell gives null.
        private static string[][] Grid(TableFragment table)
        {
            var grid = table.View.FindViewById<LinearLayout>(Resource.Id.table);
            // Waits for more than one row, so the header and at least one more row are laid out.
            AppDriver.WaitFor(() => grid.ChildCount > 1);
            // Each row is a LinearLayout of cells; a cell that is not a TextView gives null, which
            // the forecast check on column 1 relies on.
            return Enumerable.Range(0, grid.ChildCount).Select(row => (LinearLayout)grid.GetChildAt(row))
                .Select(row => Enumerable.Range(0, row.ChildCount).Select(cell => (row.GetChildAt(cell) as TextView)?.Text).ToArray()).ToArray();
        }
    }
}
