/*
 * Drives the running app through AppDriver to check the home screen's Recent, Nearby and Favorites
 * lists, the favorite star on info screens and the home map. Each test launches, logs in to reach
 * the HomeFragment and logs out in a finally block, so the next test starts again from login. A
 * row is found by polling the list until a row appears whose kind, read from its icon, matches. It
 * is opened by tapping and closed with a back press that waits until the fragment has left every
 * activity. Favorites of site screens are checked against the server's stored preference; the
 * truck favorite is checked only through its view model.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Android.App;
using Android.Views;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Home: the Recent, Nearby and Favorites tabs, the favorite star of the info screens, and the home map.
    /// </summary>
    public class HomeJobTests
    {
        [Fact]
        public void RecentTabListsOpenedScreensNewestFirstAndReopensThem()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                // Nearby supplies the sites to open, and opening them is what fills the Recent
                // list checked below.
                AppDriver.Click(home.View, Resource.Id.nearbyTab);
                var opened = new List<string>();
                foreach (var mode in new[] { "metar", "rwis", "camera", "truck", "route" })
                {
                    var row = Row(home, mode);
                    // Inserting at the front builds the expected order newest first, so after the
                    // loop it reads route, truck, camera, rwis, metar, each entry being the title
                    // plus the icon name.
                    opened.Insert(0, AppDriver.Text(row, Resource.Id.title) + " " + AppDriver.Icon(row, Resource.Id.leftIcon));
                    Back(Open<Fragment>(row));
                }

                AppDriver.Click(home.View, Resource.Id.recentTab);
                // Waits until the list holds at least the five opened sites, with the last one
                // opened, a route, on top, before comparing.
                AppDriver.WaitFor(() => AppDriver.Rows(home.View) is var rows && rows.Count >= 5 && Mode(rows[0]) == "route");
                Assert.Equal(opened, AppDriver.Rows(home.View).Take(5).Select(row => AppDriver.Text(row, Resource.Id.title) + " " + AppDriver.Icon(row, Resource.Id.leftIcon)));

                // The first cell view model backs the top row, which is the route opened last; its
                // parameter JSON carries the route_ident that reopening must hand to the route
                // screen.
                var route = (JObject)home.ViewModel.ListItems.OfType<HomeCellViewModel>().First().ParameterValue;
                Assert.Equal(route["route_ident"], Open<RouteInfoFragment>(AppDriver.Rows(home.View)[0]).ViewModel.Parameter["route_ident"]);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void NearbyTabListsEveryKindWithinReachNearestFirst()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                AppDriver.Click(home.View, Resource.Id.nearbyTab);

                // Waits until rows of all five kinds have loaded, with Mode giving each row's kind
                // from its icon.
                AppDriver.WaitFor(() => AppDriver.Rows(home.View).Select(Mode).Distinct().Count() == 5);
                Assert.Equal(new[] { "camera", "metar", "route", "rwis", "truck" }, AppDriver.Rows(home.View).Select(Mode).Distinct().OrderBy(mode => mode));
                // Each cell's distance sits two levels above its parameter object in the JSON
                // tree; the list must be sorted ascending by it, and every value must be below 2.
                var distances = home.ViewModel.ListItems.OfType<HomeCellViewModel>().Select(cell => (double)((JObject)cell.ParameterValue).Parent.Parent["nearby_distance"]).ToList();
                Assert.Equal(distances.OrderBy(distance => distance), distances);
                Assert.All(distances, distance => Assert.True(distance < 2));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void NearbyTabWithoutLocationSaysSo()
        {
            // Launching with null is the no-location case this test checks.
            AppDriver.Launch(null);
            var home = AppDriver.LogInToHome();
            try
            {
                AppDriver.Click(home.View, Resource.Id.nearbyTab);

                // The message row differs from site rows by having no left icon, and the list must
                // then hold only that row.
                AppDriver.WaitFor(() => AppDriver.Rows(home.View).FirstOrDefault() is View row && row.FindViewById<View>(Resource.Id.leftIcon) == null);
                Assert.Equal("Unable to Access Location", AppDriver.Text(Assert.Single(AppDriver.Rows(home.View)), Resource.Id.title));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void StarOnSiteScreensTogglesTheServerFavoriteShownInFavoritesTab()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                // Each kind is starred from Nearby and then unstarred from Favorites, so the
                // Favorites list ends each round without it.
                foreach (var mode in new[] { "route", "rwis", "metar", "camera" })
                {
                    AppDriver.Click(home.View, Resource.Id.nearbyTab);
                    var opened = Open<Fragment>(Row(home, mode));
                    Star();
                    // dynamic reaches the ViewModel of whichever info screen type opened; the
                    // server preference and the screen must both agree before going back.
                    AppDriver.WaitFor(() => ServerFavorites().Contains(mode) && ((dynamic)opened).ViewModel.IsFavorite());
                    Back(opened);

                    AppDriver.Click(home.View, Resource.Id.favoritesTab);
                    // Finding the row again in Favorites proves the starred site is listed there.
                    opened = Open<Fragment>(Row(home, mode));
                    Star();
                    AppDriver.WaitFor(() => !ServerFavorites().Contains(mode) && !((dynamic)opened).ViewModel.IsFavorite());
                    Back(opened);
                    AppDriver.Click(home.View, Resource.Id.favoritesTab);
                    // After unstarring, the Favorites tab is shown afresh and must hold no row of
                    // this kind.
                    Assert.DoesNotContain(AppDriver.Rows(home.View), row => Mode(row) == mode);
                }
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void StarOnTruckScreenKeepsTheFavoriteOnThePhone()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                AppDriver.Click(home.View, Resource.Id.nearbyTab);
                var truck = Open<TruckInfoFragment>(Row(home, "truck"));
                Star();
                Back(truck);

                // Remembers a Nearby row so the wait below can tell when the Favorites list has
                // replaced it; without that wait, Row could return the stale Nearby truck.
                var nearby = AppDriver.Rows(home.View).FirstOrDefault();
                AppDriver.Click(home.View, Resource.Id.favoritesTab);
                AppDriver.WaitFor(() => !AppDriver.Rows(home.View).Contains(nearby));
                truck = Open<TruckInfoFragment>(Row(home, "truck"));
                // The truck favorite is read from the view model's IsFavorite task, not from the
                // server preference used for the other kinds.
                AppDriver.WaitFor(() => truck.ViewModel.IsFavorite().Result);
                Star();
                AppDriver.WaitFor(() => !truck.ViewModel.IsFavorite().Result);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void HomeMapLoopsRadarAtTheLocationKeepsThePositionAndOpensMaps()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            try
            {
                var map = Map(home);
                // More than one raster source means several radar frames are loaded, and a
                // non-null Shown means one of them is on show.
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Count() > 1 && Shown(map) != null);
                Assert.StartsWith("mapbox://styles/mapbox/" + home.ViewModel.CommonService.MapStyle + "-v", map.Style.Uri);
                Assert.Equal("location-source", map.Style.GetLayer("location-layer").SourceId);
                // The camera's starting target and zoom are compared as a single string.
                Assert.Equal("44.95,-93.1,5", map.CameraPosition.Target.Latitude + "," + map.CameraPosition.Target.Longitude + "," + map.CameraPosition.Zoom);
                var frame = Shown(map);
                // The loop is running once a different frame takes the shown opacity.
                AppDriver.WaitFor(() => Shown(map) != null && Shown(map) != frame);

                // Moves the camera before leaving for Maps, so the second launch can check that
                // this position is restored.
                map.CameraPosition = new CameraPosition.Builder().Target(new LatLng(45.5, -94)).Zoom(7).Build();
                AppDriver.Click(home.View, Resource.Id.goToMaps);
                AppDriver.Fragment<MapsFragment>();
            }
            finally
            {
                AppDriver.LogOut();
            }

            // A fresh launch and login after logout, where the home map must come back at the
            // position set above.
            AppDriver.Launch(null);
            home = AppDriver.LogInToHome();
            try
            {
                var map = Map(home);
                AppDriver.WaitFor(() => map.CameraPosition.Target?.Latitude == 45.5);
                Assert.Equal(new[] { -94.0, 7.0 }, new[] { map.CameraPosition.Target.Longitude, map.CameraPosition.Zoom });
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        // The kind of site a row shows, told by its icon.
        private static string Mode(View row)
        {
            // A null row, as returned by FirstOrDefault on an empty list, gives a null kind; an
            // icon not listed is returned unchanged, and any icon beginning with icon_truck counts
            // as a truck.
            string icon = row == null ? null : AppDriver.Icon(row, Resource.Id.leftIcon);
            return icon switch
            {
                "icon_faa_nws" => "metar",
                "icon_rwis" => "rwis",
                "icon_camera" => "camera",
                "icon_routes" => "route",
                _ when icon?.StartsWith("icon_truck", StringComparison.Ordinal) == true => "truck",
                _ => icon,
            };
        }

        // Waits for a row of the kind in the list shown; returns it.
        private static View Row(HomeFragment home, string mode)
        {
            View row = null;
            // The assignment inside the polled lambda keeps the match, so the row the wait
            // succeeded on is the one returned.
            AppDriver.WaitFor(() => (row = AppDriver.Rows(home.View).FirstOrDefault(r => Mode(r) == mode)) != null);
            return row;
        }

        // Taps the row; returns the info screen it opens.
        private static T Open<T>(View row) where T : Fragment
        {
            // Fragments already present are snapshotted so that a screen of the same type opened
            // earlier is not mistaken for the new one; the new screen must also have its View
            // created.
            var shown = Screens().ToList();
            row.PerformClick();
            T screen = null;
            AppDriver.WaitFor(() => (screen = Screens().OfType<T>().FirstOrDefault(f => !shown.Contains(f) && f.View != null)) != null);
            return screen;
        }

        /// <summary>
        /// Selects the first item of the main activity's options menu once the menu has items,
        /// which the tests use as the favorite star.
        /// </summary>
        private static void Star()
        {
            var main = AppDriver.Top<MainActivity>();
            AppDriver.WaitFor(() => main.OptionsMenu?.Size() > 0);
            main.OnMenuItemSelected(0, main.OptionsMenu.GetItem(0));
        }

        /// <summary>
        /// Presses back on the main activity and waits until the given screen is gone from every
        /// activity, so the next step sees the list beneath it.
        /// </summary>
        private static void Back(Fragment screen)
        {
            AppDriver.Top<MainActivity>().OnBackPressed();
            AppDriver.WaitFor(() => !Screens().Contains(screen));
        }

        /// <summary>
        /// Every fragment of every activity on the stack, used to detect screens opening and
        /// closing.
        /// </summary>
        private static IEnumerable<Fragment> Screens()
        {
            return ActivityStack.Activities.SelectMany(a => a.Fragments);
        }

        /// <summary>
        /// Waits for the home view to exist before looking up its MapView's map.
        /// </summary>
        private static MapboxMap Map(HomeFragment home)
        {
            AppDriver.WaitFor(() => home.View != null);
            return home.View.FindViewById<MapView>(Resource.Id.mapView).Map;
        }

        /// <summary>
        /// The server's stored favorites preference as text, or an empty string when it is missing;
        /// callers test it with a substring match on the kind name.
        /// </summary>
        private static string ServerFavorites()
        {
            return AppDriver.Server.GetPreference("demo-garsavik", "webmdss.user.favorites")?.ToString() ?? "";
        }

        // The radar frame on show: the raster layer at full opacity.
        private static string Shown(MapboxMap map)
        {
            // Returns null when no raster layer has raster-opacity 0.8, as before the loop starts;
            // the value is compared as text.
            return map.Style.Layers.OfType<RasterLayer>().FirstOrDefault(layer => layer.GetProperty("raster-opacity")?.Value?.ToString() == "0.8")?.Id;
        }
    }
}
