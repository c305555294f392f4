using System;
using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Android.Views;
using Android.Widget;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MDSS_Project.Droid;
using MdssServer;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The Maps screen: time, overlays, route colours, stations, cameras and trucks, taps, the dropped pin and the legend.
    /// </summary>
    public class MapsJobTests
    {
        [Fact]
        public void TimeStepsMoveTheDateLabelTheRasterFrameAndTheRouteColours()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var view = maps.ViewModel;
                long now = view.IndexService.GetIndexCurrentTimestamp();

                view.ForwardCommand.Execute();
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 600), view.DateLabel);
                Assert.EndsWith("-" + (now + 600), map.Style.Layers.OfType<RasterLayer>().Single(l => Equals(l.GetProperty("raster-opacity").Value.ToString(), "0.8")).Id);

                string routeColours = Property(map, "line-layer", "line-color");
                var slider = maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider);
                slider.Drag(145 + 6);
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 3600), view.DateLabel);
                AppDriver.WaitFor(() => Property(map, "line-layer", "line-color") != routeColours);

                view.BackCommand.Execute();
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 3000), view.DateLabel);
                view.StopCommand.Execute();
                Assert.Equal(145, slider.Progress);

                view.PlayCommand.Execute();
                AppDriver.WaitFor(() => view.DateLabel != DateUtil.TimestampToLongFormatString(now));
                view.StopCommand.Execute();
                Assert.False(view.MapLooperService.IsPlaying());
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void TimeControlsChangeThePlaybackAndAreKeptAcrossARestart()
        {
            try
            {
                var maps = OpenMaps();
                maps.ViewModel.LoopSettingsCommand.Execute();
                var controls = AppDriver.Fragment<TimeControlsFragment>().ViewModel;
                foreach (var (title, answer) in new[] { ("Loop", "24 Hour Forecast"), ("Interval", "1 Hour"), ("Speed", "Fast"), ("Speed", null) })
                {
                    if (answer != null)
                    {
                        UserDialogs.Answers.Enqueue(answer);
                    }
                    controls.ItemSelectedCommand.Execute(controls.ListItems.OfType<TimeControlsCellViewModel>().First(c => c.Title == title));
                }
                controls.ItemSelectedCommand.Execute(controls.ListItems.OfType<MapSettingsSwitchCellViewModel>().Single(c => c.Title == "Route Borders"));
                Assert.Equal(new[] { "24 Hour Forecast", "Fast", "1 Hour" }, controls.ListItems.OfType<TimeControlsCellViewModel>().Select(c => c.Value));
                controls.CcloseCommand.Execute();
            }
            finally
            {
                AppDriver.LogOut();
            }

            try
            {
                var maps = OpenMaps();
                var view = maps.ViewModel;
                long now = view.IndexService.GetIndexCurrentTimestamp();
                Assert.Equal("visibility: none", Property(Map(maps), "line-layer-background", "visibility"));

                view.PlayCommand.Execute();
                AppDriver.WaitFor(() => view.DateLabel == DateUtil.TimestampToLongFormatString(now + 2 * 3600));
                view.StopCommand.Execute();

                view.LoopSettingsCommand.Execute();
                var controls = AppDriver.Fragment<TimeControlsFragment>().ViewModel;
                Assert.Equal("1 Hour", controls.ListItems.OfType<TimeControlsCellViewModel>().Single(c => c.Title == "Interval").Value);
                Assert.False(controls.ListItems.OfType<MapSettingsSwitchCellViewModel>().Single().On);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void OverlaySettingSwitchesTheRasterFramesAndUncheckingFallsBackToRadar()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var settings = Settings(maps, s => s.OverlaysSelectedCommand);
                Turn(settings, "Water Vapor Satellite", true);
                ActivityStack.Top.OnBackPressed();
                maps.ViewModel.PlayCommand.Execute();
                var frames = map.Style.Sources.OfType<RasterSource>().Select(s => s.Id).ToList();
                Assert.NotEmpty(frames);
                Assert.All(frames, id => Assert.StartsWith("watervapor_satellite-", id));

                settings = Settings(maps, s => s.OverlaysSelectedCommand);
                Turn(settings, "Water Vapor Satellite", false);
                ActivityStack.Top.OnBackPressed();
                maps.ViewModel.PlayCommand.Execute();
                frames = map.Style.Sources.OfType<RasterSource>().Select(s => s.TileSet.Tiles[0]).ToList();
                Assert.NotEmpty(frames);
                Assert.All(frames, url => Assert.Contains("/radar", url));
                maps.ViewModel.StopCommand.Execute();

                settings = Settings(maps, s => s.OverlaysSelectedCommand);
                Turn(settings, "Radar with Forecast", true);
                ActivityStack.Top.OnBackPressed();
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void RouteSettingsColourTheRoutesFromTheWorstOfTheNextDayAndUncheckingHidesThem()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var settings = Settings(maps, s => s.RoutesSelectedCommand);
                Turn(settings, "Road Conditions", true);
                Turn(settings, "Worst in Next 24 Hours", true);
                ActivityStack.Top.OnBackPressed();
                var slider = maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider);
                slider.Drag(145 + 6);

                AppDriver.WaitFor(() => Property(map, "line-layer", "line-color").Contains("_worst_alerts_mdss_roads_r"));
                string key = Property(map, "line-layer", "line-color").Split('"')[5][..^2];
                long now = maps.ViewModel.IndexService.GetIndexCurrentTimestamp();
                var worst = RouteService.Worst(AppDriver.Server.Data, "garsavik-mdss", now - now % 3600, now - now % 3600 + 86400);
                foreach (var segment in ((GeoJsonSource)map.Style.GetSource("segment-source-lines")).FeatureCollection.Features())
                {
                    var level = (string)worst[segment.GetProperty("segment_ident").AsString]["alerts_mdss"]["value"]["roads"];
                    Assert.Equal((string)AppDriver.Server.Data.RouteColorLookup["roads"][level]["g"], segment.GetProperty(key + "_g").AsString);
                }

                settings = Settings(maps, s => s.RoutesSelectedCommand);
                Turn(settings, "Road Conditions", false);
                ActivityStack.Top.OnBackPressed();
                slider.Drag(145 + 12);
                AppDriver.WaitFor(() => Property(map, "line-layer", "visibility") == "visibility: none");

                // Routes coloured again, as the map opens with them.
                settings = Settings(maps, s => s.RoutesSelectedCommand);
                Turn(settings, "Weather", true);
                ActivityStack.Top.OnBackPressed();
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void StationSwitchesShowTheStationsLabelledWithTheChosenVariableAtTheMapTime()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var settings = Settings(maps, s => s.ObservationsSelectedCommand);
                Turn(settings, "RWIS", true);
                Turn(settings, "FAA / NWS", true);
                settings.ListItems.OfType<MapSettingsCheckVariableCellViewModel>().Single(c => c.Title == "FAA / NWS").SelectVariableCommand.Execute(null);
                var variables = AppDriver.Fragment<MapSettingsVariableFragment>().ViewModel;
                variables.ItemSelectedCommand.Execute(variables.ListItems.OfType<MapSettingsCheckCellViewModel>().Single(c => c.Title == "Dew Point"));
                ActivityStack.Top.OnBackPressed();
                ActivityStack.Top.OnBackPressed();

                maps.ViewModel.ForwardCommand.Execute();
                long time = maps.ViewModel.IndexService.GetIndexCurrentTimestamp() + 600;
                AppDriver.WaitFor(() => Property(map, "metar-layer", "text-field") == "text-field: [\"get\", \"dewpoint_temperature\", [\"get\", \"" + time + "\"]]");
                AppDriver.WaitFor(() => Property(map, "rwis-layer", "text-field").Contains("\"" + time + "\""));
                var reported = StationService.Breadth(AppDriver.Server.Data, "metar", null, "dewpoint_temperature", null, time - 10800, time);
                Assert.NotEmpty(reported);
                foreach (var station in ((GeoJsonSource)map.Style.GetSource("metar-source")).FeatureCollection.Features())
                {
                    var value = reported[station.GetProperty("devices").AsJsonArray.Get(0).AsJsonObject.Get("guid").AsString]?[0]["variable"];
                    Assert.Equal(value == null ? null : Math.Round((double)value).ToString(), station.GetProperty(time.ToString()).AsJsonObject.Get("dewpoint_temperature")?.AsString);
                }

                settings = Settings(maps, s => s.ObservationsSelectedCommand);
                Turn(settings, "RWIS", false);
                ActivityStack.Top.OnBackPressed();
                maps.ViewModel.ForwardCommand.Execute();
                Assert.Equal("visibility: none", Property(map, "rwis-layer", "visibility"));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void CameraAndTruckSwitchesShowCamerasAndTheTrucksOfTheLastHalfHourOfTheMapTime()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var settings = Settings(maps, s => s.ObservationsSelectedCommand);
                Turn(settings, "Cameras", true);
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();
                maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider).Drag(145 - 3);
                long time = maps.ViewModel.IndexService.GetIndexCurrentTimestamp() - 1800;

                Assert.Equal("visibility: visible", Property(map, "camera-layer", "visibility"));
                AppDriver.WaitFor(() => map.Style.GetSource("trucks-source") is GeoJsonSource trucks && trucks.FeatureCollection.Features().Any()
                    && trucks.FeatureCollection.Features().All(truck => long.Parse(truck.GetProperty("start_time").AsString) is long start && start >= time - 1800 && start <= time));
                Assert.All(((GeoJsonSource)map.Style.GetSource("trucks-source")).FeatureCollection.Features(),
                    truck => Assert.NotNull(map.Style.GetImage(truck.GetProperty("icon").AsString)));

                settings = Settings(maps, s => s.ObservationsSelectedCommand);
                Turn(settings, "Cameras", false);
                Turn(settings, "Trucks", false);
                ActivityStack.Top.OnBackPressed();
                maps.ViewModel.ForwardCommand.Execute();
                Assert.Equal("visibility: none", Property(map, "camera-layer", "visibility"));
                AppDriver.WaitFor(() => map.Style.GetLayer("trucks-layer") == null);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void TappingAStationTruckOrRouteOpensItsInfoScreenAndTappingNothingStays()
        {
            try
            {
                var maps = OpenMaps();
                var map = Map(maps);
                var settings = Settings(maps, s => s.ObservationsSelectedCommand);
                Turn(settings, "FAA / NWS", true);
                Turn(settings, "Cameras", false);
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();
                maps.ViewModel.ForwardCommand.Execute();
                AppDriver.WaitFor(() => map.Style.GetSource("trucks-source") is GeoJsonSource trucks && trucks.FeatureCollection.Features().Any());

                var metar = Tap<METARInfoFragment>(map, "metar-source");
                Assert.Equal(metar.Feature.GetProperty("guid").AsString, (string)metar.Screen.ViewModel.Parameter["guid"]);
                var truck = Tap<TruckInfoFragment>(map, "trucks-source");
                Assert.Equal(truck.Feature.GetProperty("truck_id").AsString, (string)truck.Screen.ViewModel.Parameter["truck_id"]);
                var route = Tap<RouteInfoFragment>(map, "segment-source-lines");
                Assert.Equal(route.Feature.GetProperty("segment_ident").AsString, (string)route.Screen.ViewModel.Parameter["segment_ident"]);

                map.Click(new LatLng(0, 0));
                Assert.Equal(new[] { "HomeFragment", "MapsFragment" }, ActivityStack.Top.Fragments.Select(f => f.GetType().Name));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void DroppedPinShowsThePointsLandmarkAndConditionsKeepsItsFavoriteAndOffersTheForecast()
        {
            try
            {
                var maps = OpenMaps();
                var pin = maps.View.FindViewById<View>(Resource.Id.arbitraryButton);
                AppDriver.WaitFor(() => ((ViewGroup.MarginLayoutParams)pin.LayoutParameters).TopMargin == -40);
                Drag(pin, false);
                Assert.DoesNotContain(ActivityStack.Top.Fragments, f => f is ArbitraryPointFragment);
                Drag(pin, true);

                var point = AppDriver.Fragment<ArbitraryPointFragment>().ViewModel;
                var target = Map(maps).CameraPosition.Target;
                double latitude = Math.Round(target.Latitude, 2), longitude = Math.Round(target.Longitude, 2);
                Assert.Equal(latitude, (double)point.Parameter["latitude"]);
                Assert.Equal(longitude, (double)point.Parameter["longitude"]);
                AppDriver.WaitFor(() => point.ListItems?.Count == 12);
                Assert.Equal((string)Forecast.Landmark(AppDriver.Server.Data, latitude, longitude)["landmark"], point.Location);
                Assert.NotNull(point.Icon);
                Assert.EndsWith(" F", point.ListItems.OfType<AlternatingInfoCellViewModel>().First(c => c.Title == "Air Temperature").Info);

                var main = ActivityStack.Top;
                main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.favorite_action));
                AppDriver.WaitFor(() => point.IsFavorite().Result);
                main.OnBackPressed();
                Drag(pin, true);
                AppDriver.WaitFor(() => AppDriver.Fragment<ArbitraryPointFragment>().ViewModel != point);
                point = AppDriver.Fragment<ArbitraryPointFragment>().ViewModel;
                Assert.True(point.IsFavorite().Result);
                main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.favorite_action));
                AppDriver.WaitFor(() => !point.IsFavorite().Result);

                UserDialogs.Answers.Enqueue("Calendar");
                point.ShowForecastCommand.Execute();
                AppDriver.Fragment<CalFragment>();
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void LegendListsTheOverlayTheRouteVariableAndTrucks()
        {
            try
            {
                var maps = OpenMaps();
                var settings = Settings(maps, s => s.OverlaysSelectedCommand);
                Turn(settings, "Road Temperature Forecast", true);
                settings.RoutesSelectedCommand.Execute();
                Turn(settings, "Maintenance", true);
                settings.ObservationsSelectedCommand.Execute();
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();

                maps.ViewModel.LegendCommand.Execute();
                var legend = AppDriver.Fragment<MapLegendFragment>().ViewModel;
                Assert.Equal(new[] { "Road Temperature Forecast", "Maintenance", "Trucks" }, legend.ListItems.OfType<MapSettingsHeaderCellViewModel>().Select(c => c.Title));
                Assert.Equal(5 + 3, legend.ListItems.OfType<MapLegendCellViewModel>().Count());
                Assert.Single(legend.ListItems.OfType<MapLegendImageCellViewModel>());
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        private static MapsFragment OpenMaps()
        {
            AppDriver.Launch();
            var home = AppDriver.LogInToHome();
            AppDriver.WaitFor(() => home.View?.FindViewById<MapView>(Resource.Id.mapView).Map.Style?.Sources.OfType<RasterSource>().Any() == true);
            home.ViewModel.GoToMapsCommand.Execute();
            var maps = AppDriver.Fragment<MapsFragment>();
            AppDriver.WaitFor(() => Map(maps).Style?.GetLayer("rwis-layer") != null && Property(Map(maps), "line-layer", "line-color").Contains("_r"));
            return maps;
        }

        private static MapboxMap Map(MapsFragment maps)
        {
            return maps.View.FindViewById<MapView>(Resource.Id.mapView).Map;
        }

        private static string Property(MapboxMap map, string layer, string name)
        {
            return map.Style.GetLayer(layer)?.GetProperty(name)?.ToString() ?? "";
        }

        private static MapSettingsViewModel Settings(MapsFragment maps, Func<MapSettingsViewModel, MvvmCross.Commands.IMvxCommand> tab)
        {
            maps.ViewModel.SettingsCommand.Execute();
            var settings = AppDriver.Fragment<MapSettingsFragment>().ViewModel;
            tab(settings).Execute();
            return settings;
        }

        // Zooms the map in on the first feature of the source, taps it and returns the info screen it opens.
        private static (Feature Feature, T Screen) Tap<T>(MapboxMap map, string source) where T : Fragment
        {
            var feature = ((GeoJsonSource)map.Style.GetSource(source)).FeatureCollection.Features().First();
            var point = feature.Geometry() as Point ?? ((LineString)feature.Geometry()).Coordinates()[0];
            var at = new LatLng(point.Latitude(), point.Longitude());
            map.CameraPosition = new CameraPosition.Builder().Target(at).Zoom(16).Build();
            map.Click(at);
            var screen = AppDriver.Fragment<T>();
            ActivityStack.Top.OnBackPressed();
            return (feature, screen);
        }

        // Touches the pin (holding it when asked), moves the finger to 80 px below the map's centre and lifts it.
        private static void Drag(View pin, bool hold)
        {
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, -20, -20, MetaKeyStates.None));
            if (hold)
            {
                pin.PerformLongClick();
            }
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 0, 80, MetaKeyStates.None));
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 80, MetaKeyStates.None));
        }

        // Taps the row unless it already shows the wanted state.
        private static void Turn(MapSettingsViewModel settings, string title, bool on)
        {
            var cell = settings.ListItems.OfType<MapSettingsBaseCellViewModel>().First(c => c.Title == title);
            bool isOn = cell is MapSettingsCheckCellViewModel check ? check.Checked != null
                : cell is MapSettingsSwitchCellViewModel toggle ? toggle.On : ((MapSettingsCheckVariableCellViewModel)cell).On;
            if (isOn != on)
            {
                settings.ItemSelectedCommand.Execute(cell);
            }
        }
    }
}
