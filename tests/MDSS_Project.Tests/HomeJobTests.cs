using System.Collections.Generic;
using System.Linq;
using Android.App;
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
                home.ViewModel.NearbySelectedCommand.Execute();
                var opened = new List<string>();
                foreach (var mode in new[] { "metar", "rwis", "camera", "truck", "route" })
                {
                    var cell = Cell(home, mode);
                    opened.Insert(0, cell.Title + " " + cell.LeftIcon);
                    Back(Open<Fragment>(home, cell));
                }

                home.ViewModel.RecentSelectedCommand.Execute();
                AppDriver.WaitFor(() => Mode(Cells(home).FirstOrDefault()) == "route");
                Assert.Equal(opened, Cells(home).Take(5).Select(cell => cell.Title + " " + cell.LeftIcon));

                var route = Cells(home)[0];
                Assert.Equal(((JObject)route.ParameterValue)["route_ident"], Open<RouteInfoFragment>(home, route).ViewModel.Parameter["route_ident"]);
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
                home.ViewModel.NearbySelectedCommand.Execute();

                AppDriver.WaitFor(() => Cells(home).Any(cell => Mode(cell) == "truck"));
                Assert.Equal(new[] { "camera", "metar", "route", "rwis", "truck" }, Cells(home).Select(Mode).Distinct().OrderBy(mode => mode));
                var distances = Cells(home).Select(cell => (double)((JObject)cell.ParameterValue).Parent.Parent["nearby_distance"]).ToList();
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
            AppDriver.Launch(null);
            var home = AppDriver.LogInToHome();
            try
            {
                home.ViewModel.NearbySelectedCommand.Execute();

                AppDriver.WaitFor(() => home.ViewModel.ListItems.FirstOrDefault() is SectionHeaderCellViewModel);
                Assert.Equal("Unable to Access Location", ((SectionHeaderCellViewModel)Assert.Single(home.ViewModel.ListItems)).Title);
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
                foreach (var mode in new[] { "route", "rwis", "metar", "camera" })
                {
                    home.ViewModel.NearbySelectedCommand.Execute();
                    var opened = Open<Fragment>(home, Cell(home, mode));
                    Star();
                    AppDriver.WaitFor(() => ServerFavorites().Contains(mode) && ((dynamic)opened).ViewModel.IsFavorite());
                    Back(opened);

                    home.ViewModel.FavoritesSelectedCommand.Execute();
                    AppDriver.WaitFor(() => Cells(home).Any(cell => Mode(cell) == mode));
                    opened = Open<Fragment>(home, Cell(home, mode));
                    Star();
                    AppDriver.WaitFor(() => !ServerFavorites().Contains(mode) && !((dynamic)opened).ViewModel.IsFavorite());
                    Back(opened);
                    home.ViewModel.FavoritesSelectedCommand.Execute();
                    Assert.DoesNotContain(Cells(home), cell => Mode(cell) == mode);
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
                home.ViewModel.NearbySelectedCommand.Execute();
                var truck = Open<TruckInfoFragment>(home, Cell(home, "truck"));
                Star();
                Back(truck);

                var nearby = home.ViewModel.ListItems;
                home.ViewModel.FavoritesSelectedCommand.Execute();
                AppDriver.WaitFor(() => home.ViewModel.ListItems != nearby);
                truck = Open<TruckInfoFragment>(home, Cell(home, "truck"));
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
                AppDriver.WaitFor(() => map.Style != null && map.Style.Sources.OfType<RasterSource>().Count() > 1 && Shown(map) != null);
                Assert.StartsWith("mapbox://styles/mapbox/" + home.ViewModel.CommonService.MapStyle + "-v", map.Style.Uri);
                Assert.Equal("location-source", map.Style.GetLayer("location-layer").SourceId);
                Assert.Equal("44.95,-93.1,5", map.CameraPosition.Target.Latitude + "," + map.CameraPosition.Target.Longitude + "," + map.CameraPosition.Zoom);
                var frame = Shown(map);
                AppDriver.WaitFor(() => Shown(map) != null && Shown(map) != frame);

                map.CameraPosition = new CameraPosition.Builder().Target(new LatLng(45.5, -94)).Zoom(7).Build();
                home.ViewModel.GoToMapsCommand.Execute();
                AppDriver.Fragment<MapsFragment>();
            }
            finally
            {
                AppDriver.LogOut();
            }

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

        private static List<HomeCellViewModel> Cells(HomeFragment home)
        {
            return home.ViewModel.ListItems.OfType<HomeCellViewModel>().ToList();
        }

        private static string Mode(HomeCellViewModel cell)
        {
            return (string)(cell?.ParameterValue as JObject)?["mode"];
        }

        private static HomeCellViewModel Cell(HomeFragment home, string mode)
        {
            HomeCellViewModel cell = null;
            AppDriver.WaitFor(() => (cell = Cells(home).FirstOrDefault(c => Mode(c) == mode)) != null);
            return cell;
        }

        // Taps the cell; returns the info screen it opens.
        private static T Open<T>(HomeFragment home, HomeCellViewModel cell) where T : Fragment
        {
            var shown = Screens().ToList();
            home.ViewModel.ItemSelectedCommand.Execute(cell);
            T screen = null;
            AppDriver.WaitFor(() => (screen = Screens().OfType<T>().FirstOrDefault(f => !shown.Contains(f) && f.View != null)) != null);
            return screen;
        }

        private static void Star()
        {
            var main = AppDriver.Top<MainActivity>();
            AppDriver.WaitFor(() => main.OptionsMenu?.Size() > 0);
            main.OnMenuItemSelected(0, main.OptionsMenu.GetItem(0));
        }

        private static void Back(Fragment screen)
        {
            AppDriver.Top<MainActivity>().OnBackPressed();
            AppDriver.WaitFor(() => !Screens().Contains(screen));
        }

        private static IEnumerable<Fragment> Screens()
        {
            return ActivityStack.Activities.SelectMany(a => a.Fragments);
        }

        private static MapboxMap Map(HomeFragment home)
        {
            AppDriver.WaitFor(() => home.View != null);
            return home.View.FindViewById<MapView>(Resource.Id.mapView).Map;
        }

        private static string ServerFavorites()
        {
            return AppDriver.Server.GetPreference("demo-garsavik", "webmdss.user.favorites")?.ToString() ?? "";
        }

        // The radar frame on show: the raster layer at full opacity.
        private static string Shown(MapboxMap map)
        {
            return map.Style.Layers.OfType<RasterLayer>().FirstOrDefault(layer => layer.GetProperty("raster-opacity")?.Value?.ToString() == "0.8")?.Id;
        }
    }
}
