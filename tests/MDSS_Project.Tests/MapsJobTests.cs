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
                Assert.Null(maps.ViewModel.CommonService.CurrentOverlayName);
                frames = map.Style.Sources.OfType<RasterSource>().Select(s => s.TileSet.Tiles[0]).ToList();
                Assert.NotEmpty(frames);
                Assert.All(frames, url => Assert.Contains("/radar", url));

                settings = Settings(maps, s => s.OverlaysSelectedCommand);
                Turn(settings, "Radar with Forecast", true);
                ActivityStack.Top.OnBackPressed();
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
