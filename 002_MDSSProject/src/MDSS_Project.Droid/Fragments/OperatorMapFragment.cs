/*
 * Shows the operator's vehicle on a Mapbox map whose camera is bound to the view model's
 * Coordinate. When the view is created, the map loads asynchronously with the configured style
 * plus a GeoJSON source and symbol layer for the vehicle icon. Once the style loads, raster
 * overlays are added, the camera is reset to honour the rotation setting, and the view model is
 * told the style is ready. While resumed, the view model's LocationItem event moves the marker
 * and, with follow on, the camera. Start, stop, pause, resume, low-memory, save-state and
 * destroy-view calls are forwarded to the MapView once it exists.
 */
using Android.Views;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MvvmCross.Binding.BindingContext;
using System;
using System.Collections.Generic;
using Android.OS;
using System.Threading.Tasks;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Android.Graphics;
using Com.Mapbox.Geojson;
using MvvmCross;
using MvvmCross.Platforms.Android;
using Android.Content;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.nav_host_fragment,
        true,
        Popbackstack = true)]
    public class OperatorMapFragment : BaseFragment<OperatorMapViewModel>
    {
        /// <summary>
        /// Null until OnViewCreated; every forwarding override checks it first.
        /// </summary>
        private MapView mapView;
        /// <summary>
        /// Set only in the GetMapAsync callback, so anything reading it, including the Coordinate
        /// getter, depends on the map being ready.
        /// </summary>
        private MapboxMap MMapboxMap;
        private Random Rand = new Random();
        /// <summary>
        /// Holds the marker's data; ApplyLocation replaces its geometry with a single point
        /// feature.
        /// </summary>
        private GeoJsonSource LocSource;
        private SymbolLayer LocLocationLayer;


        /// <summary>
        /// Maps the view model's MapStyle setting to a Mapbox style URI; a setting missing from
        /// this table makes the indexer throw KeyNotFoundException while the style is built.
        /// </summary>
        private static Dictionary<string, string> StyleLookup = new Dictionary<string, string>
        {
            { "dark", "mapbox://styles/mapbox/dark-v10" },
            { "light", "mapbox://styles/mapbox/light-v10" },
            { "streets", "mapbox://styles/mapbox/streets-v11" },
            { "outdoors", "mapbox://styles/mapbox/outdoors-v11" },
            { "satellite", "mapbox://styles/mapbox/satellite-v9" },
            { "satellite-streets", "mapbox://styles/mapbox/satellite-streets-v11" },
        };

        private static readonly PropertyValue Vis = PropertyFactory.Visibility("visible");


        protected override int FragmentId => Resource.Layout.fragment_operator_map;


        /// <summary>
        /// Bound to the view model's Coordinate, so a value pushed from the view model moves the
        /// camera through the setter.
        /// </summary>
        public Coordinate Coordinate
        {
            // Zoom is truncated to an int, e.g. a camera zoom of 14.7 is reported as 14.
            get { return new Coordinate(MMapboxMap.CameraPosition.Target.Latitude, MMapboxMap.CameraPosition.Target.Longitude, ((int)MMapboxMap.CameraPosition.Zoom)); }
            set
            {
                // Null is ignored, which lets OnCreateView clear the property before the map
                // exists without touching MMapboxMap.
                if (value != null)
                {
                    MMapboxMap.CameraPosition = new CameraPosition.Builder().Target(new LatLng(value.Lat, value.Lon)).Zoom(value.Zoom).Build();
                }
            }
        }

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
        }
        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // Reset so the lifecycle overrides skip the MapView until OnViewCreated finds it
            // again.
            mapView = null;
            this.Coordinate = null;

            var set = this.CreateBindingSet<OperatorMapFragment, OperatorMapViewModel>();


            set.Bind(this).For(v => v.Coordinate).To(vm => vm.Coordinate);

            set.Apply();

            return view;
        }


        /// <summary>
        /// Handler for the view model's LocationItem event; it runs the view model's
        /// manual-location step first and then redraws the marker from the current location.
        /// </summary>
        void DoLocation(object sender, object args)
        {
            ViewModel.DoManualLocation();
            ApplyLocation();
        }
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            mapView = view.FindViewById<MapView>(Resource.Id.mapView);
            // The MapView must receive OnCreate before any other lifecycle call is forwarded to
            // it.
            mapView.OnCreate(savedInstanceState);


            mapView.GetMapAsync(new MapReady(mapboxMap => 
            {
                MMapboxMap = mapboxMap;

                LocSource = new GeoJsonSource("location-source");
                // The layer refers to its source by id, so this second argument must match the
                // source name.
                LocLocationLayer = new SymbolLayer("location-layer", "location-source");
                LocLocationLayer.SetProperties(
                    PropertyFactory.IconImage(Constants.icon_map_location),
                    Vis
                );

                var builder = new Com.Mapbox.Mapboxsdk.Maps.Style.Builder();
                // The vehicle bitmap is registered under the same name the layer's IconImage
                // property uses, which is what makes the icon render.
                builder.FromUri(StyleLookup[ViewModel.CommonService.MapStyle])
                .WithSource(LocSource)
                .WithLayer(LocLocationLayer)
                .WithImage(Constants.icon_map_location, BitmapFactory.DecodeResource(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.Resources, Resource.Drawable.sprite_vehicle));
                // Populate the map once the style has loaded
                MMapboxMap.SetStyle(builder, new StyleLoaded(style => PopulateMap(mapboxMap)));
            }));
        }

        void ApplyLocation()
        {
            // With no current location nothing is drawn.
            if (ViewModel.LocationService.CurrentLocation != null)
            {
                // Source and camera updates are posted to the UI thread; any exception inside is
                // written to the console instead of propagating.
                Activity.RunOnUiThread(() =>
                {
                    try
                    {
                        // GeoJSON points take longitude first, then latitude.
                        var point = Com.Mapbox.Geojson.Point.FromLngLat(ViewModel.LocationService.CurrentLocation.Coordinates.Longitude, ViewModel.LocationService.CurrentLocation.Coordinates.Latitude);
                        LocSource.SetGeoJson(Com.Mapbox.Geojson.Feature.FromGeometry(point));

                        // IF follow enabled, follow car as well
                        if (ViewModel.FollowIsOn)
                        {
                            // Only recentres on the vehicle; the current zoom is kept.
                            MMapboxMap.CameraPosition = new CameraPosition.Builder()
                            .Target(new LatLng(point.Latitude(), point.Longitude()))
                            .Zoom(MMapboxMap.CameraPosition.Zoom)
                            .Build();
                        }
                    }
                    catch (Exception e)
                    {
                        Console.WriteLine(e);
                    }
                });
            }
        }

        /// <summary>
        /// Called from the style-loaded callback, so the style, its layers and the location source
        /// already exist here.
        /// </summary>
        async Task PopulateMap(MapboxMap mapboxMap)
        {
            Activity.RunOnUiThread(() =>
            {
                // Records the index of the last layer in the loaded style, e.g. 60 layers give 59,
                // before raster overlays are added below.
                ViewModel.LastDefaultLayerIndex = mapboxMap.Style.Layers.Count - 1;
            });

            // Add Rasters Layers
            this.ViewModel.RasterOverlayService.AddMap(mapboxMap);

            // Call camera reset to make sure rotation is included
            double bearing = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Bearing : 0;
            // With rotation disabled, bearing and tilt are forced to 0, so the rebuilt camera
            // faces north and looks straight down; otherwise the current values are kept.
            double tilt = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Tilt : 0;
            Activity.RunOnUiThread(() =>
            {
                MMapboxMap.CameraPosition = new CameraPosition.Builder()
                .Target(MMapboxMap.CameraPosition.Target)
                .Zoom(MMapboxMap.CameraPosition.Zoom)
                .Bearing(bearing)
                .Tilt(tilt)
                .Build();
            });


            // The view model is notified only after overlays are added and the camera reset has
            // been posted.
            await this.ViewModel.PostStyle();
        }

        public override void OnStart()
        {
            base.OnStart();
            Activity.Title = "MDSS: Operator Map";
            if (mapView != null)
                mapView.OnStart();
        }
        public override void OnStop()
        {
            base.OnStop();
            if (mapView != null)
                mapView.OnStop();
        }
        public override void OnPause()
        {
            base.OnPause();
            // Detached here and attached in OnResume, so location updates only redraw while the
            // fragment is in the foreground and the handler is never attached twice.
            this.ViewModel.LocationItem -= this.DoLocation;
            if (mapView != null)
                mapView.OnPause();
        }
        public override void OnResume()
        {
            base.OnResume();
            this.ViewModel.LocationItem += this.DoLocation;
            if (mapView != null)
                mapView.OnResume();
        }
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Clears overlay state and marks the style unloaded, so a recreated view goes through
            // the full style load and PopulateMap again.
            this.ViewModel.RasterOverlayService.Reset();
            ViewModel.IsMapStyleLoaded = false;
            if (mapView != null)
                mapView.OnDestroy();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }
        public override void OnLowMemory()
        {
            base.OnLowMemory();
            if (mapView != null)
                mapView.OnLowMemory();
        }
        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (mapView != null)
                mapView.OnSaveInstanceState(outState);
        }


    }
}
