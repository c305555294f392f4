/*
 * Drives the Maps screen of the running app and checks the Mapbox style it builds against the
 * app's services and the test server's data. Every test starts with OpenMaps, which launches, logs
 * in, waits for the home map's radar, opens Maps and waits for its station and route layers. Every
 * test ends by logging out in a finally block. Settings are changed through the map settings
 * screen with Turn, and time through the buttons and the slider, after which layer properties are
 * read back as text with Property. Map settings persist across a restart, so tests that change the
 * defaults set them back at the end.
 */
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
using Newtonsoft.Json.Linq;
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
                long now = maps.ViewModel.IndexService.GetIndexCurrentTimestamp();
                // A local function, so each check reads the label as it is at that moment.
                string DateLabel() => AppDriver.Text(maps.View, Resource.Id.dateLabel);

                AppDriver.Click(maps.View, Resource.Id.forward);
                // One forward step moves the map time by 600 seconds, and the raster frame shown
                // is the layer whose id ends with that timestamp.
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 600), DateLabel());
                Assert.EndsWith("-" + (now + 600), map.Style.Layers.OfType<RasterLayer>().Single(l => Equals(l.GetProperty("raster-opacity").Value.ToString(), "0.8")).Id);

                string routeColours = Property(map, "line-layer", "line-color");
                var slider = maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider);
                // Slider position 145 is the current time here; six steps past it give now + 3600,
                // so each step is 600 seconds.
                slider.Drag(145 + 6);
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 3600), DateLabel());
                // Route colours are rebuilt for the new time, so the colour expression must differ
                // from the one read before.
                AppDriver.WaitFor(() => Property(map, "line-layer", "line-color") != routeColours);

                AppDriver.Click(maps.View, Resource.Id.back);
                // Back moves one 600-second step from position 151, giving now + 3000.
                Assert.Equal(DateUtil.TimestampToLongFormatString(now + 3000), DateLabel());
                AppDriver.Click(maps.View, Resource.Id.stop);
                // Stop returns the slider to position 145, the current time.
                Assert.Equal(145, slider.Progress);

                AppDriver.Click(maps.View, Resource.Id.play);
                // Playing moves the label away from the current time, and stop must then leave the
                // looper not playing.
                AppDriver.WaitFor(() => DateLabel() != DateUtil.TimestampToLongFormatString(now));
                AppDriver.Click(maps.View, Resource.Id.stop);
                Assert.False(maps.ViewModel.MapLooperService.IsPlaying());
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
                AppDriver.Click(maps.View, Resource.Id.loopSettings);
                var controls = AppDriver.Fragment<TimeControlsFragment>().View;
                // Each row tap opens a choice that takes the next queued answer; the last Speed
                // tap queues none, and the check below shows Speed still set to Fast.
                foreach (var (title, answer) in new[] { ("Loop", "24 Hour Forecast"), ("Interval", "1 Hour"), ("Speed", "Fast"), ("Speed", null) })
                {
                    if (answer != null)
                    {
                        UserDialogs.Answers.Enqueue(answer);
                    }
                    AppDriver.Row(controls, title).PerformClick();
                }
                // Route Borders is a switch row, and this tap turns it off, as the second run
                // checks.
                AppDriver.Row(controls, "Route Borders").PerformClick();
                // Only rows with a value text are kept, so the values appear in the rows' order on
                // screen: Loop, Speed, Interval.
                Assert.Equal(new[] { "24 Hour Forecast", "Fast", "1 Hour" }, AppDriver.Rows(controls).Select(r => AppDriver.Text(r, Resource.Id.value)).Where(v => v != null));
                AppDriver.Click(controls, Resource.Id.close);
                // The border goes at once, at the same map time.
                AppDriver.Click(maps.View, Resource.Id.stop);
                // Property text has the form name: value, so a hidden layer reads visibility:
                // none.
                AppDriver.WaitFor(() => Property(Map(maps), "line-layer-background", "visibility") == "visibility: none");
            }
            finally
            {
                AppDriver.LogOut();
            }

            // A second launch, in which the border and the interval chosen above must have been
            // kept.
            try
            {
                var maps = OpenMaps();
                long now = maps.ViewModel.IndexService.GetIndexCurrentTimestamp();
                Assert.Equal("visibility: none", Property(Map(maps), "line-layer-background", "visibility"));

                AppDriver.Click(maps.View, Resource.Id.play);
                // With a one-hour interval, playing reaches two hours past the current time.
                AppDriver.WaitFor(() => AppDriver.Text(maps.View, Resource.Id.dateLabel) == DateUtil.TimestampToLongFormatString(now + 2 * 3600));
                AppDriver.Click(maps.View, Resource.Id.stop);

                AppDriver.Click(maps.View, Resource.Id.loopSettings);
                var controls = AppDriver.Fragment<TimeControlsFragment>().View;
                Assert.Equal("1 Hour", AppDriver.Text(AppDriver.Row(controls, "Interval"), Resource.Id.value));
                Assert.False(AppDriver.Row(controls, "Route Borders").FindViewById<Switch>(Resource.Id.on).Checked);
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
                var settings = Settings(Resource.Id.overlaysTab);
                // Water Vapor Satellite replaces the radar frames, so after play every raster
                // source id starts with its prefix.
                Turn(settings, "Water Vapor Satellite", true);
                ActivityStack.Top.OnBackPressed();
                AppDriver.Click(maps.View, Resource.Id.play);
                var frames = map.Style.Sources.OfType<RasterSource>().Select(s => s.Id).ToList();
                Assert.NotEmpty(frames);
                Assert.All(frames, id => Assert.StartsWith("watervapor_satellite-", id));

                settings = Settings(Resource.Id.overlaysTab);
                Turn(settings, "Water Vapor Satellite", false);
                ActivityStack.Top.OnBackPressed();
                AppDriver.Click(maps.View, Resource.Id.play);
                // With the overlay unchecked, radar takes its place, and its tile URLs contain
                // /radar.
                frames = map.Style.Sources.OfType<RasterSource>().Select(s => s.TileSet.Tiles[0]).ToList();
                Assert.NotEmpty(frames);
                Assert.All(frames, url => Assert.Contains("/radar", url));

                // Tile paths already on https keep their scheme.
                foreach (var frame in ((JObject)((IndexService)maps.ViewModel.IndexService).CurrentIndex["index"]["radar_with_forecast"][0]["data"]).Properties())
                {
                    frame.Value["path"] = ((string)frame.Value["path"]).Replace("http:", "https:");
                }
                AppDriver.Click(maps.View, Resource.Id.play);
                Assert.All(map.Style.Sources.OfType<RasterSource>(), source => Assert.StartsWith("https://", source.TileSet.Tiles[0]));
                AppDriver.Click(maps.View, Resource.Id.stop);

                settings = Settings(Resource.Id.overlaysTab);
                // Radar with Forecast is set explicitly before logout, since map settings persist
                // into the next launch.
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
                var settings = Settings(Resource.Id.routesTab);
                // Road Conditions together with Worst in Next 24 Hours makes the route colour come
                // from the worst value over the coming day, not from the value at the map time.
                Turn(settings, "Road Conditions", true);
                Turn(settings, "Worst in Next 24 Hours", true);
                ActivityStack.Top.OnBackPressed();
                var slider = maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider);
                slider.Drag(145 + 6);

                // Once the settings take effect, the colour expression names the worst road alert
                // property.
                AppDriver.WaitFor(() => Property(map, "line-layer", "line-color").Contains("_worst_alerts_mdss_roads_r"));
                // Piece 5 of the expression split on quotes is its third quoted string; dropping
                // its last two characters leaves the property prefix to which each segment appends
                // _g.
                string key = Property(map, "line-layer", "line-color").Split('"')[5][..^2];
                long now = maps.ViewModel.IndexService.GetIndexCurrentTimestamp();
                // The window starts at the current time floored to the hour and lasts 86400
                // seconds, so now = 7300 gives a window from 7200 to 93600.
                var worst = RouteService.Worst(AppDriver.Server.Data, "garsavik-mdss", now - now % 3600, now - now % 3600 + 86400);
                foreach (var segment in ((GeoJsonSource)map.Style.GetSource("segment-source-lines")).FeatureCollection.Features())
                {
                    // Each segment's worst roads level selects its expected g value from the
                    // server's route colour lookup.
                    var level = (string)worst[segment.GetProperty("segment_ident").AsString]["alerts_mdss"]["value"]["roads"];
                    Assert.Equal((string)AppDriver.Server.Data.RouteColorLookup["roads"][level]["g"], segment.GetProperty(key + "_g").AsString);
                }

                settings = Settings(Resource.Id.routesTab);
                Turn(settings, "Road Conditions", false);
                ActivityStack.Top.OnBackPressed();
                // Moving to a new time applies the change, after which the route line layer must
                // be hidden.
                slider.Drag(145 + 12);
                AppDriver.WaitFor(() => Property(map, "line-layer", "visibility") == "visibility: none");

                // Routes coloured again, as the map opens with them.
                settings = Settings(Resource.Id.routesTab);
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
                var settings = Settings(Resource.Id.observationsTab);
                Turn(settings, "RWIS", true);
                Turn(settings, "FAA / NWS", true);
                // The variable button of the FAA / NWS row opens the variable list where Dew Point
                // is picked, and the two back presses close that list and then the settings.
                AppDriver.Click(AppDriver.Row(settings.View, "FAA / NWS"), Resource.Id.variable);
                AppDriver.Row(AppDriver.Fragment<MapSettingsVariableFragment>().View, "Dew Point").PerformClick();
                ActivityStack.Top.OnBackPressed();
                ActivityStack.Top.OnBackPressed();

                AppDriver.Click(maps.View, Resource.Id.forward);
                long time = maps.ViewModel.IndexService.GetIndexCurrentTimestamp() + 600;
                // The label expression reads dewpoint_temperature from the station property named
                // by the map time, now + 600.
                AppDriver.WaitFor(() => Property(map, "metar-layer", "text-field") == "text-field: [\"get\", \"dewpoint_temperature\", [\"get\", \"" + time + "\"]]");
                AppDriver.WaitFor(() => Property(map, "rwis-layer", "text-field").Contains("\"" + time + "\""));
                // Expected values come from three hours of metar reports up to the map time.
                var reported = StationService.Breadth(AppDriver.Server.Data, "metar", null, "dewpoint_temperature", null, time - 10800, time);
                Assert.NotEmpty(reported);
                foreach (var station in ((GeoJsonSource)map.Style.GetSource("metar-source")).FeatureCollection.Features())
                {
                    // Each station is matched by the guid of its first device; its first report
                    // gives the value, shown rounded to a whole number, and no report means no
                    // label value.
                    var value = reported[station.GetProperty("devices").AsJsonArray.Get(0).AsJsonObject.Get("guid").AsString]?[0]["variable"];
                    Assert.Equal(value == null ? null : Math.Round((double)value).ToString(), station.GetProperty(time.ToString()).AsJsonObject.Get("dewpoint_temperature")?.AsString);
                }

                settings = Settings(Resource.Id.observationsTab);
                Turn(settings, "RWIS", false);
                ActivityStack.Top.OnBackPressed();
                // Stepping forward applies the change, after which the RWIS layer stays in the
                // style but is hidden.
                AppDriver.Click(maps.View, Resource.Id.forward);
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
                var settings = Settings(Resource.Id.observationsTab);
                Turn(settings, "Cameras", true);
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();
                // Three 600-second steps back from position 145 put the map time at now - 1800.
                maps.View.FindViewById<SeekBar>(Resource.Id.timeSlider).Drag(145 - 3);
                long time = maps.ViewModel.IndexService.GetIndexCurrentTimestamp() - 1800;

                Assert.Equal("visibility: visible", Property(map, "camera-layer", "visibility"));
                // At least one truck must be shown, and only trucks whose start_time falls in the
                // half hour ending at the map time may be shown.
                AppDriver.WaitFor(() => map.Style.GetSource("trucks-source") is GeoJsonSource trucks && trucks.FeatureCollection.Features().Any()
                    && trucks.FeatureCollection.Features().All(truck => long.Parse(truck.GetProperty("start_time").AsString) is long start && start >= time - 1800 && start <= time));
                // Each truck's icon name must be an image already added to the style.
                Assert.All(((GeoJsonSource)map.Style.GetSource("trucks-source")).FeatureCollection.Features(),
                    truck => Assert.NotNull(map.Style.GetImage(truck.GetProperty("icon").AsString)));

                settings = Settings(Resource.Id.observationsTab);
                Turn(settings, "Cameras", false);
                Turn(settings, "Trucks", false);
                ActivityStack.Top.OnBackPressed();
                AppDriver.Click(maps.View, Resource.Id.forward);
                Assert.Equal("visibility: none", Property(map, "camera-layer", "visibility"));
                // Trucks are removed as a layer, unlike cameras, whose layer stays and is hidden.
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
                var settings = Settings(Resource.Id.observationsTab);
                Turn(settings, "FAA / NWS", true);
                // FAA / NWS and trucks are turned on and cameras off, so the sources tapped below
                // are present.
                Turn(settings, "Cameras", false);
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();
                AppDriver.Click(maps.View, Resource.Id.forward);
                AppDriver.WaitFor(() => map.Style.GetSource("trucks-source") is GeoJsonSource trucks && trucks.FeatureCollection.Features().Any());

                // Each tap must open the info screen for that feature, with the feature's id in
                // the view model's parameter.
                var metar = Tap<METARInfoFragment>(map, "metar-source");
                Assert.Equal(metar.Feature.GetProperty("guid").AsString, (string)metar.Screen.ViewModel.Parameter["guid"]);
                var truck = Tap<TruckInfoFragment>(map, "trucks-source");
                Assert.Equal(truck.Feature.GetProperty("truck_id").AsString, (string)truck.Screen.ViewModel.Parameter["truck_id"]);
                var route = Tap<RouteInfoFragment>(map, "segment-source-lines");
                Assert.Equal(route.Feature.GetProperty("segment_ident").AsString, (string)route.Screen.ViewModel.Parameter["segment_ident"]);

                // A tap away from any feature must leave only the home and maps screens.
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
                // A top margin of -40 marks the pin as laid out and ready to drag.
                AppDriver.WaitFor(() => ((ViewGroup.MarginLayoutParams)pin.LayoutParameters).TopMargin == -40);
                // Without a long press, the drag must not open the point screen.
                Drag(pin, false);
                Assert.DoesNotContain(ActivityStack.Top.Fragments, f => f is ArbitraryPointFragment);
                Drag(pin, true);

                var screen = AppDriver.Fragment<ArbitraryPointFragment>();
                var point = screen.ViewModel;
                var target = Map(maps).CameraPosition.Target;
                // Coordinates are shown rounded to two decimals, and the landmark is looked up at
                // those rounded values.
                double latitude = Math.Round(target.Latitude, 2), longitude = Math.Round(target.Longitude, 2);
                Assert.Equal(latitude.ToString(), AppDriver.Text(screen.View, Resource.Id.latitude));
                Assert.Equal(longitude.ToString(), AppDriver.Text(screen.View, Resource.Id.longitude));
                // Waits for the twelve condition rows to load.
                AppDriver.WaitFor(() => AppDriver.Rows(screen.View).Count == 12);
                Assert.Equal((string)Forecast.Landmark(AppDriver.Server.Data, latitude, longitude)["landmark"], AppDriver.Text(screen.View, Resource.Id.location));
                Assert.NotNull(screen.View.FindViewById<ImageView>(Resource.Id.icon).Drawable);
                Assert.EndsWith(" F", AppDriver.Text(AppDriver.Row(screen.View, "Air Temperature"), Resource.Id.info));

                Menu(Resource.Id.favorite_action);
                AppDriver.WaitFor(() => point.IsFavorite().Result);
                var menu = ActivityStack.Top.OptionsMenu;
                // The favorite item's icon switches to the filled star once the point is a
                // favorite.
                AppDriver.WaitFor(() => menu.FindItem(Resource.Id.favorite_action).Icon?.ResourceId == Resource.Mipmap.ic_favorite_white_24dp);
                Assert.Equal(Resource.Drawable.ic_legend, menu.FindItem(Resource.Id.actionLegend).Icon.ResourceId);
                ActivityStack.Top.OnBackPressed();
                // Dropping the pin again at the same centre opens a new view model, which must
                // still report the favorite.
                Drag(pin, true);
                AppDriver.WaitFor(() => AppDriver.Fragment<ArbitraryPointFragment>().ViewModel != point);
                point = AppDriver.Fragment<ArbitraryPointFragment>().ViewModel;
                Assert.True(point.IsFavorite().Result);
                Menu(Resource.Id.favorite_action);
                AppDriver.WaitFor(() => !point.IsFavorite().Result);

                // The queued answer picks Calendar from the forecast choice, which must open the
                // calendar screen.
                UserDialogs.Answers.Enqueue("Calendar");
                AppDriver.Click(AppDriver.Fragment<ArbitraryPointFragment>().View, Resource.Id.forecast);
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
                var settings = Settings(Resource.Id.overlaysTab);
                // One setting on each of the three tabs gives the legend one heading each.
                Turn(settings, "Road Temperature Forecast", true);
                AppDriver.Click(settings.View, Resource.Id.routesTab);
                Turn(settings, "Maintenance", true);
                AppDriver.Click(settings.View, Resource.Id.observationsTab);
                Turn(settings, "Trucks", true);
                ActivityStack.Top.OnBackPressed();

                Menu(Resource.Id.actionLegend);
                var rows = AppDriver.Rows(AppDriver.Fragment<MapLegendFragment>().View);
                // Heading rows are those without a colour swatch, and their titles must be the
                // three settings in tab order.
                Assert.Equal(new[] { "Road Temperature Forecast", "Maintenance", "Trucks" }, rows.Where(r => r.FindViewById<View>(Resource.Id.legendColor) == null).Select(r => AppDriver.Text(r, Resource.Id.title)).Where(t => t != null));
                // Eight colour rows and a single image row are expected under these headings.
                Assert.Equal(5 + 3, rows.Count(r => r.FindViewById<View>(Resource.Id.legendColor) != null));
                Assert.Single(rows, r => r.FindViewById<ImageView>(Resource.Id.image) != null);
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
            // Waits for the home map's radar sources, so Maps opens only after the home map has
            // loaded.
            AppDriver.WaitFor(() => home.View?.FindViewById<MapView>(Resource.Id.mapView).Map.Style?.Sources.OfType<RasterSource>().Any() == true);
            AppDriver.Click(home.View, Resource.Id.goToMaps);
            var maps = AppDriver.Fragment<MapsFragment>();
            // Maps counts as ready once the rwis layer exists and the route colour expression has
            // been built.
            AppDriver.WaitFor(() => Map(maps).Style?.GetLayer("rwis-layer") != null && Property(Map(maps), "line-layer", "line-color").Contains("_r"));
            return maps;
        }

        private static MapboxMap Map(MapsFragment maps)
        {
            return maps.View.FindViewById<MapView>(Resource.Id.mapView).Map;
        }

        private static string Property(MapboxMap map, string layer, string name)
        {
            // Returns an empty string when the layer or the property is absent, so callers can
            // compare text without null checks.
            return map.Style.GetLayer(layer)?.GetProperty(name)?.ToString() ?? "";
        }

        // Chooses the item of the top screen's options menu.
        private static void Menu(int item)
        {
            // Uses the top activity, so it reaches whichever screen is on top, whether Maps or an
            // info screen.
            ActivityStack.Top.OnMenuItemSelected(0, ActivityStack.Top.OptionsMenu.FindItem(item));
        }

        // Opens the map settings from the map's menu and shows the tab.
        private static MapSettingsFragment Settings(int tab)
        {
            // Callers close the settings with a back press when done.
            Menu(Resource.Id.actionSettings);
            var settings = AppDriver.Fragment<MapSettingsFragment>();
            AppDriver.Click(settings.View, tab);
            return settings;
        }

        // Zooms the map in on the first feature of the source, taps it and returns the info screen it opens.
        private static (Feature Feature, T Screen) Tap<T>(MapboxMap map, string source) where T : Fragment
        {
            // A point feature is used as it is, while a line is tapped at its first coordinate;
            // zoom 16 makes the tap land on that feature.
            var feature = ((GeoJsonSource)map.Style.GetSource(source)).FeatureCollection.Features().First();
            var point = feature.Geometry() as Point ?? ((LineString)feature.Geometry()).Coordinates()[0];
            var at = new LatLng(point.Latitude(), point.Longitude());
            map.CameraPosition = new CameraPosition.Builder().Target(at).Zoom(16).Build();
            map.Click(at);
            var screen = AppDriver.Fragment<T>();
            // The screen is closed before returning, leaving the map on top, and callers still
            // read the returned fragment's view model.
            ActivityStack.Top.OnBackPressed();
            return (feature, screen);
        }

        // Touches the pin (holding it when asked), moves the finger to 80 px below the map's centre and lifts it.
        private static void Drag(View pin, bool hold)
        {
            // The coordinates of these events are relative to the pin.
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Down, -20, -20, MetaKeyStates.None));
            if (hold)
            {
                // The pin test shows that only a drag with this long press opens the point screen.
                pin.PerformLongClick();
            }
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Move, 0, 80, MetaKeyStates.None));
            pin.DispatchTouchEvent(MotionEvent.Obtain(0, 0, MotionEventActions.Up, 0, 80, MetaKeyStates.None));
        }

        // Taps the row unless it already shows the wanted state: a switch row's switch, a check row's mark.
        private static void Turn(MapSettingsFragment settings, string title, bool on)
        {
            var row = AppDriver.Row(settings.View, title);
            // A row without a switch counts as on when its checkmark text is non-empty.
            bool isOn = row.FindViewById<Switch>(Resource.Id.on)?.Checked ?? !string.IsNullOrEmpty(AppDriver.Text(row, Resource.Id.checkmark));
            if (isOn != on)
            {
                row.PerformClick();
            }
        }
    }
}
