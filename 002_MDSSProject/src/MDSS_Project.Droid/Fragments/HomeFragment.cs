/*
 * Hosts a Mapbox map in an MvvmCross fragment for the home view model, binding the camera position
 * to the view model's Coordinate and drawing the device location as a map symbol. OnViewCreated
 * requests the map; once it is ready, a style is built from the view model's chosen style name
 * plus a GeoJSON source and a symbol layer. After the style loads, PopulateMap wires the camera
 * handlers and hands the map to the raster overlay service. The view model's LocationItem event
 * drives ApplyLocation, which moves the source's point. Android lifecycle calls are forwarded to
 * the MapView, which is null before OnViewCreated and after OnDestroyView.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Com.Mapbox.Android.Gestures;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Com.Mapbox.Mapboxsdk.Geometry;
using Android.Content.Res;
using Android.Graphics;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(typeof(MainViewModel), Resource.Id.frameLayoutBottomCc, true)]
    [Register("mdss_project.droid.HomeFragment")]
    public class HomeFragment : BaseRecyclerViewFragment<HomeViewModel>
    {
        protected override int FragmentId =>  Resource.Layout.fragment_home;
        MapView mapView;
        MapboxMap MMapboxMap;
        GeoJsonSource LocSource;
        /// <summary>
        /// Keys are the style names the common service may hold; the lookup at the style builder
        /// throws KeyNotFoundException for any other name.
        /// </summary>
        static Dictionary<string, string> StyleLookup = new Dictionary<string, string>
        {
                {"dark", "mapbox://styles/mapbox/dark-v10"},
                {"light", "mapbox://styles/mapbox/light-v10"},
                {"streets", "mapbox://styles/mapbox/streets-v11"},
                {"outdoors", "mapbox://styles/mapbox/outdoors-v11"},
                {"satellite", "mapbox://styles/mapbox/satellite-v9"},
                {"satellite-streets", "mapbox://styles/mapbox/satellite-streets-v11"}
        };
        SymbolLayer LocLocationLayer;
        /// <summary>
        /// The getter truncates zoom to an int, so a camera zoom of 12.8 is reported as 12, and it
        /// returns null while the camera has no position yet.
        /// </summary>
        public Coordinate Coordinate
        {
            get
            {
                if (MMapboxMap.CameraPosition == null)
                    return null;
                else
                    return new Coordinate(MMapboxMap.CameraPosition.Target.Latitude, MMapboxMap.CameraPosition.Target.Longitude, (int)MMapboxMap.CameraPosition.Zoom);
            }
            set
            {
                // Because value is checked first, assigning null (as OnCreateView does before the
                // map exists) short-circuits and never touches MMapboxMap.
                if(value != null &&  MMapboxMap.CameraPosition != null)
                    MMapboxMap.CameraPosition = new CameraPosition.Builder().Target(new LatLng(value.Lat, value.Lon)).Zoom(value.Zoom).Build();
            }
        }
        /// <summary>
        /// One visibility property is shared by every instance and applied to the location layer
        /// when the style is built.
        /// </summary>
        private static readonly PropertyValue Vis = PropertyFactory.Visibility("visible");
        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            ((MainActivity)Activity).GetLocationPermissionAsync();
        }
        public override Android.Views.View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            mapView = null;
            Coordinate = null;
            var bindings = this.CreateBindingSet<HomeFragment, HomeViewModel>();
            // This binds the fragment's Coordinate to the view model's Coordinate, so camera
            // changes and view model updates move through the property above.
            bindings.Bind<HomeFragment>(this).For(v => v.Coordinate).To(vm => vm.Coordinate);
            bindings.Apply();
            // This subscription is removed in OnDestroyView, so a recreated view does not add a
            // second handler.
            ViewModel.LocationItem += DoLocation;
            return view;
        }

        /// <summary>
        /// The view model first refreshes the manual location, then ApplyLocation draws whatever
        /// the location service now holds.
        /// </summary>
        void DoLocation(object sender, EventArgs args)
        {
            ViewModel.DoManualLocation();
            ApplyLocation();
        }
        
        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);
            mapView = view.FindViewById<MapView>(Resource.Id.mapView);
            // The MapView must get its own OnCreate with the saved state before the other
            // lifecycle calls forwarded below are useful.
            mapView.OnCreate(savedInstanceState);
            mapView.GetMapAsync(new MapReady(mapboxMap =>
            {
                MMapboxMap = mapboxMap;
                LocSource = new GeoJsonSource("location-source");
                // The layer finds its data by the source id "location-source", so both ids must
                // stay in step.
                LocLocationLayer = new SymbolLayer("location-layer", "location-source")
                    .WithProperties(PropertyFactory.IconImage(Constants.icon_map_location));
                LocLocationLayer.WithProperties(Vis);
                // The decoded bitmap is registered under Constants.icon_map_location, the same
                // name the layer's IconImage refers to.
                var location_icon = BitmapFactory.DecodeResource(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.Resources, Resource.Drawable.navigationarrow);
                var builder = new Com.Mapbox.Mapboxsdk.Maps.Style.Builder();
                builder.FromUri(StyleLookup[ViewModel.CommonService.MapStyle]).WithSource(LocSource).WithLayer(LocLocationLayer).WithImage(Constants.icon_map_location, location_icon);
                // PopulateMap runs only after the style has loaded, so Style.Layers and the camera
                // are available there.
                MMapboxMap.SetStyle(builder, new StyleLoaded(style => PopulateMap(mapboxMap)));
            }));
        }
        /// <summary>
        /// This does nothing when there is no current location; otherwise it moves the single point
        /// in LocSource on the UI thread.
        /// </summary>
        private void ApplyLocation()
        {
            if (ViewModel.LocationService.CurrentLocation != null)
            {
                Activity.RunOnUiThread(() =>
                {
                    try
                    {
                        // FromLngLat takes longitude first, the reverse of the Lat/Lon order used
                        // elsewhere.
                        var point = Com.Mapbox.Geojson.Point.FromLngLat(ViewModel.LocationService.CurrentLocation.Coordinates.Longitude,
                            ViewModel.LocationService.CurrentLocation.Coordinates.Latitude);
                        if (LocSource != null && Feature.FromGeometry(point) != null)
                            LocSource.SetGeoJson(Feature.FromGeometry(point));
                    }
                    catch (Exception e)
                    {
                        // Failures are only written to the console, so a bad location leaves the
                        // previous point on the map.
                        Console.WriteLine(e);
                    }
                    
                });
            }
        }
        private async Task PopulateMap(MapboxMap mapboxMap)
        {
            Activity.RunOnUiThread(() =>
            {
                // This records the index of the last layer in the loaded style, including the
                // location layer; with 40 layers it stores 39.
                ViewModel.LastDefaultLayerIndex = mapboxMap.Style.Layers.Count - 1;
            });
            
            // When rotation is disabled, each camera move resets bearing and tilt to 0, keeping
            // target and zoom; for example, bearing 30 becomes 0. The early return skips the
            // rewrite once both already match.
            mapboxMap.CameraMove += (sender, e) =>
            {
                Activity.RunOnUiThread(() =>
                {
                    var bear = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Bearing : 0;
                    var tilt = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Tilt : 0;
                    if (MMapboxMap.CameraPosition.Bearing == bear && MMapboxMap.CameraPosition.Tilt == tilt)
                        return;
                MMapboxMap.CameraPosition = new CameraPosition.Builder()
                .Target(MMapboxMap.CameraPosition.Target)
                .Zoom(MMapboxMap.CameraPosition.Zoom)
                .Bearing(bear)
                .Tilt(tilt)
                .Build();
                });
            };
            
            mapboxMap.CameraIdle += (sender, e) =>
            {
                // The PlacingAtLoaction flag swallows exactly one idle event, so a camera move
                // made for placing at a location is not written back as a new coordinate.
                if (ViewModel.PlacingAtLoaction)
                {
                    ViewModel.PlacingAtLoaction = false;
                }
                else
                {
                    // Otherwise the camera target and zoom are passed to the view model as
                    // strings.
                    ViewModel.SetCoordinate(MMapboxMap.CameraPosition.Target.Latitude.ToString(),
                        MMapboxMap.CameraPosition.Target.Longitude.ToString(),
                        MMapboxMap.CameraPosition.Zoom.ToString());
                }
            };
            ViewModel.RasterOverlayService.AddMap(mapboxMap);
            // This applies the same bearing and tilt rule as the move handler once to the starting
            // camera.
            var bearing = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Bearing : 0;
            var tilt = ViewModel.CommonService.MapRotateEnabled ? MMapboxMap.CameraPosition.Tilt : 0;
            Activity.RunOnUiThread(() =>
            {
                MMapboxMap.CameraPosition = new CameraPosition.Builder()
                    .Target(MMapboxMap.CameraPosition.Target)
                    .Zoom(MMapboxMap.CameraPosition.Zoom)
                    .Bearing(bearing)
                    .Tilt(tilt)
                    .Build();
            });
            // PostStyle is awaited only after the handlers, overlay registration and camera reset
            // have been queued.
            await ViewModel.PostStyle();
        }
        private Random Rand = new Random();
        public override void OnStart()
        {
            base.OnStart();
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
            if (mapView != null)
                mapView.OnPause();
        }
        public override void OnResume()
        {
            base.OnResume();
            if (mapView != null)
                mapView.OnResume();
        }
        /// <summary>
        /// Detaches from the view model, clears the overlays and destroys the map; nulling mapView
        /// makes the guarded lifecycle forwards skip until a new view is created.
        /// </summary>
        public override void OnDestroyView()
        {
            base.OnDestroyView();
            ViewModel.LocationItem -= DoLocation;
            ViewModel.RasterOverlayService.Reset();
            mapView.OnDestroy();
            mapView = null;
            MMapboxMap = null;
            // This marks the style as unloaded so the view model does not treat the destroyed map
            // as usable.
            ViewModel.IsMapStyleLoaded = false;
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
            // Saving the map's state here lets mapView.OnCreate restore it when the view is
            // recreated.
            if (mapView != null)
                mapView.OnSaveInstanceState(outState);
        }
    }
}
