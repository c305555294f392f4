/*
 * Hosts the Mapbox map screen. It loads the style chosen in the common service, hands the map to
 * each data-layer and overlay service, wires the click and touch listeners, and keeps the camera
 * facing north with no tilt. A time slider and the view model's slider value drive each other. A
 * small draggable view lets the user long-press, drag and release to send a map point to the view
 * model. Map lifecycle calls are forwarded to the MapView, and OnDestroyView resets every layer
 * service and clears the shared references. The helper classes at the end adapt C# delegates to
 * Mapbox Java callbacks and turn map taps into selected features.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Android.App;
using Android.Content;
using Android.Graphics;
using Android.OS;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Android.Widget;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Annotations;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Java.Interop;
using MvvmCross;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project.Droid
{
    [MvxFragmentPresentation(
        typeof(MainViewModel),
        Resource.Id.content_main,
        AddToBackStack = true
    )]

    [Register("mdss_project.droid.MapsFragment")]
    public class MapsFragment : BaseFragment<MapsViewModel>
    {
        /// <summary>
        /// Set by ArbitraryStartListener on a long press and cleared by ArbitraryTouchListener on
        /// release. Because it is static, every instance of the fragment shares it.
        /// </summary>
        private static bool LongClicking;
        /// <summary>
        /// The keys are the values the common service's MapStyle may hold. A value missing here
        /// makes the dictionary lookup in OnViewCreated throw KeyNotFoundException.
        /// </summary>
        private static readonly Dictionary<string, string> StyleLookup = new Dictionary<string, string>
        {
            {"dark", "mapbox://styles/mapbox/dark-v10"},
            {"light", "mapbox://styles/mapbox/light-v10"},
            {"streets", "mapbox://styles/mapbox/streets-v11"},
            {"outdoors", "mapbox://styles/mapbox/outdoors-v11"},
            {"satellite", "mapbox://styles/mapbox/satellite-v9"},
            {"satellite-streets", "mapbox://styles/mapbox/satellite-streets-v11"},
        };

        private SeekBar TimeSlider;
        private MapView mapView;
        private MapboxMap MMapboxMap;
        private MasterListener masterListener;
        private View ArbitraryView;
        private RelativeLayout Root;
        private DisplayMetrics MDisplayMetrics;
        /// <summary>
        /// True only between StartTrackingTouch and StopTrackingTouch. This keeps progress set by
        /// TimeStepped from being fed back into the view model.
        /// </summary>
        private bool IsTimeSliderTrackingTouch;
        protected override int FragmentId => Resource.Layout.fragment_maps;
        /// <summary>
        /// Bound to the view model's Coordinate. The getter truncates zoom to an int, so zoom 11.8
        /// reads as 11. The setter ignores null and moves the camera without animation.
        /// </summary>
        public Coordinate Coordinate
        {
            get => new Coordinate(MMapboxMap.CameraPosition.Target.Latitude,
                MMapboxMap.CameraPosition.Target.Longitude, (int) MMapboxMap.CameraPosition.Zoom);
            set
            {
                if (value != null)
                {
                    MMapboxMap.CameraPosition = new CameraPosition.Builder()
                        .Target(new LatLng(value.Lat, value.Lon)).Zoom(value.Zoom).Build();
                }
            }
        }

        public override void OnCreateOptionsMenu(IMenu menu, MenuInflater inflater)
        {
            // Menu items are addressed by position, so map_tabbar_menu must hold the legend item
            // first and the settings item second.
            inflater.Inflate(Resource.Menu.map_tabbar_menu, menu);
            menu.GetItem(0).SetIcon(Resource.Drawable.ic_legend);
            menu.GetItem(1).SetIcon(Resource.Drawable.ic_settings);
            menu.GetItem(0).SetShowAsAction(ShowAsAction.IfRoom);
            menu.GetItem(1).SetShowAsAction(ShowAsAction.IfRoom);
        }

        public override bool OnOptionsItemSelected(IMenuItem item)
        {
            switch (item.ItemId)
            {
                case Resource.Id.actionLegend:
                    ViewModel.LegendCommand.Execute();
                    break;
                case Resource.Id.actionSettings:
                    ViewModel.SettingsCommand.Execute();
                    break;
                default:
                    // Returning false leaves unknown ids for other handlers.
                    return false;
            }

            return true;
        }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            TimeSlider = null;
            mapView = null;
            masterListener = null;
            Coordinate = null;
            
            //Note: layout was inflated here is where the databinding took place
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            var set = this.CreateBindingSet<MapsFragment, MapsViewModel>();
            set.Bind(this).For(v => v.Coordinate).To(vm => vm.Coordinate);
            set.Apply();
            // Without this flag OnCreateOptionsMenu is never called.
            HasOptionsMenu = true;
            return view;
        }

        public override void OnViewCreated(View view, Bundle savedInstanceState)
        {
            base.OnViewCreated(view, savedInstanceState);

            mapView = view.FindViewById<MapView>(Resource.Id.mapView);
            ArbitraryView = view.FindViewById<View>(Resource.Id.arbitraryButton);
            Root = view.FindViewById<RelativeLayout>(Resource.Id.Base);
            MDisplayMetrics = Resources.DisplayMetrics;
            
            // The MapView must receive OnCreate with the saved state before GetMapAsync and before
            // the lifecycle calls forwarded later.
            mapView.OnCreate(savedInstanceState);

            TimeSlider = view.FindViewById<SeekBar>(Resource.Id.timeSlider);
            // Progress runs from 0 to 288, and 145 is treated as zero. Progress 145 gives
            // SliderValue 0, progress 0 gives -145 and progress 288 gives 143.
            TimeSlider.Max = 288;
            TimeSlider.Progress = 145;
            // Starting a drag stops the map looper, so automatic time steps do not move the thumb
            // while the user holds it.
            TimeSlider.StartTrackingTouch += (a, b) =>
            {
                ViewModel.MapLooperService.Stop();
                IsTimeSliderTrackingTouch = true;
            };
            TimeSlider.ProgressChanged += (a, b) =>
            {
                if (!IsTimeSliderTrackingTouch) return;
                ViewModel.SliderValue = TimeSlider.Progress - 145;
                ViewModel.SliderChanged();
            };
            // During the drag only SliderChanged runs. On release the final value is sent again
            // and only then is the map time committed through SetMapTimeWithOffset.
            TimeSlider.StopTrackingTouch += (a, b) =>
            {
                IsTimeSliderTrackingTouch = false;
                ViewModel.SliderValue = TimeSlider.Progress - 145;
                ViewModel.SliderChanged();
                ViewModel.SetMapTimeWithOffset();
            };
            // Unsubscribed in OnDestroyView, so the view model stops updating this fragment's
            // slider once the view is gone.
            ViewModel.TimeSteppedItem += TimeStepped;

            masterListener = new MasterListener();

            // Map creation is asynchronous. The map is stored and the chosen style loaded, and
            // PopulateMap runs only after that style has loaded, so every service receives a map
            // whose Style is usable.
            mapView.GetMapAsync(new MapReady(mapboxMap =>
            {
                MMapboxMap = mapboxMap;
                Com.Mapbox.Mapboxsdk.Maps.Style.Builder sBuilder = new Com.Mapbox.Mapboxsdk.Maps.Style.Builder();
                sBuilder.FromUri(StyleLookup[ViewModel.CommonService.MapStyle]);
                mapboxMap.SetStyle(sBuilder, new StyleLoaded(style => PopulateMap(mapboxMap)));
            }));
        }

        /// <summary>
        /// Maps the value back to progress by adding 145; SliderValue -20 moves the thumb to 125.
        /// This change happens outside a touch, so the ProgressChanged handler ignores it.
        /// </summary>
        private void TimeStepped(object sender, EventArgs args) => TimeSlider.Progress = (int) ViewModel.SliderValue + 145;

        /// <summary>
        /// Runs after the style has loaded. It attaches the draggable-view listeners and stores the
        /// index of the style's last layer in LastDefaultLayerIndex. It then registers the map
        /// listeners, hands the map to each data service and finally awaits the view model's
        /// PostStyle.
        /// </summary>
        private async Task PopulateMap(MapboxMap mapboxMap)
        {
            masterListener.mapboxMap = mapboxMap;
            ArbitraryView.SetOnTouchListener(new ArbitraryTouchListener(Root, MDisplayMetrics, mapboxMap, ViewModel));
            ArbitraryView.SetOnLongClickListener(new ArbitraryStartListener(MDisplayMetrics));
            Activity.RunOnUiThread(() =>
            {
                ViewModel.LastDefaultLayerIndex = mapboxMap.Style.Layers.Count - 1;
                mapboxMap.SetOnPolylineClickListener(masterListener);
                mapboxMap.SetOnMarkerClickListener(masterListener);
                mapboxMap.AddOnMapClickListener(masterListener);
                mapboxMap.AddOnMapLongClickListener(masterListener);
            });

            // Any camera move that leaves bearing or tilt non-zero sets both back to zero, keeping
            // target and zoom. The early return ends the cycle, because the reset itself raises
            // another move that finds both values already zero.
            mapboxMap.CameraMove += (sender, e) => Activity.RunOnUiThread(() =>
            {
                //16 Jul 2020 we make this always pointing north (2.7.20)
                var bearingAwayFromNorth = 0d;
                var tiltAwayFromDown = 0d;
                if (MMapboxMap.CameraPosition.Bearing == bearingAwayFromNorth && MMapboxMap.CameraPosition.Tilt == tiltAwayFromDown) return;
                MMapboxMap.CameraPosition = new CameraPosition.Builder()
                    .Target(MMapboxMap.CameraPosition.Target)
                    .Zoom(MMapboxMap.CameraPosition.Zoom)
                    .Bearing(bearingAwayFromNorth)
                    .Tilt(tiltAwayFromDown)
                    .Build();
            });
            // When the camera settles, latitude, longitude and zoom are passed to the view model
            // as strings formatted in the current culture.
            mapboxMap.CameraIdle += (sender, e) =>
            {
                ViewModel.SetCoordinate(MMapboxMap.CameraPosition.Target.Latitude.ToString() ?? "",
                    MMapboxMap.CameraPosition.Target.Longitude.ToString() ?? "",
                    MMapboxMap.CameraPosition.Zoom.ToString() ?? "");
            };

            try
            {
                // Each truck image name is mapped to its mipmap resource id, and GetIdentifier
                // yields 0 for a name it cannot find. Any exception ends the loop, and the
                // remaining names are left out.
                foreach (string s in ViewModel.TruckService.PossibleTruckImageNames)
                {
                    ViewModel.TrucksDataLayerService.AndroidLookups.Add(s,
                        Activity.Resources.GetIdentifier(s, "mipmap", Activity.PackageName));
                }
            }
            catch (Exception e)
            {
            }
            // Each of these six services is given the map here and reset in OnDestroyView.
            ViewModel.RasterOverlayService.AddMap(mapboxMap);
            ViewModel.RouteOverlayService.AddMap(mapboxMap);
            ViewModel.CamerasDataLayerService.AddMap(mapboxMap);
            ViewModel.TrucksDataLayerService.AddMap(mapboxMap);
            ViewModel.METARDataLayerService.AddMap(mapboxMap);
            ViewModel.RWISDataLayerService.AddMap(mapboxMap);
            masterListener.mapboxMap = mapboxMap;
            masterListener.ViewModel = ViewModel;
            var bearing = 0d;
            var tilt = 0d;
            // Applies the north-up, untilted camera once at start-up, without waiting for a camera
            // move, and stores the last layer index again after the listeners are registered.
            Activity.RunOnUiThread(() =>
            {
                MMapboxMap.CameraPosition = new CameraPosition.Builder()
                    .Target(MMapboxMap.CameraPosition.Target)
                    .Zoom(MMapboxMap.CameraPosition.Zoom)
                    .Bearing(bearing)
                    .Tilt(tilt)
                    .Build();
                ViewModel.LastDefaultLayerIndex = mapboxMap.Style.Layers.Count - 1;
            });
            // Awaited last, so the view model adds its content only after every service holds the
            // map.
            await ViewModel.PostStyle();
        }

        public override void OnStart()
        {
            base.OnStart();
            // The null check skips forwarding once OnDestroyView has cleared mapView; the same
            // check appears in the other lifecycle forwards.
            if (mapView != null)
            {
                this.mapView?.OnStart();
            }
        }

        public override void OnStop()
        {
            base.OnStop();
            if (mapView != null)
            {
                this.mapView?.OnStop();
            }

            // AndroidClean runs on every stop and again in OnDestroyView.
            ViewModel.AndroidClean();
        }

        public override void OnPause()
        {
            base.OnPause();
            if (mapView != null)
            {
                this.mapView?.OnPause();
            }
        }

        public override void OnResume()
        {
            base.OnResume();
            if (mapView != null)
            {
                this.mapView?.OnResume();
            }

            // Runs on a worker thread. It waits half a second so Root reports its laid-out size,
            // then parks the draggable view 40 dp in from the right and bottom edges; at density
            // 2.0 that is 80 px. Only applying the layout and invalidating run on the UI thread.
            void ForcePaintButton()
            {
                Java.Lang.Thread.Sleep(500);
                var width = Root.Width;
                var height = Root.Height;
                var lParams = (RelativeLayout.LayoutParams) ArbitraryView.LayoutParameters;
                lParams.LeftMargin = width - (int) (40f * MDisplayMetrics.Density);
                lParams.TopMargin = height - (int) (40f * MDisplayMetrics.Density);
                Activity.RunOnUiThread(() =>
                {
                    ArbitraryView.LayoutParameters = lParams;
                    ArbitraryView.Invalidate();
                    Root.Invalidate();
                });
            }

            Task.Run(ForcePaintButton);
        }

        public override void OnDestroyView()
        {
            base.OnDestroyView();
            // Layer services are reset while the map still exists. The MapView is destroyed next,
            // and then references are dropped so the listener no longer reaches the old map or
            // view model.
            ViewModel.TimeSteppedItem -= TimeStepped;
            ViewModel.RasterOverlayService.Reset();
            ViewModel.RouteOverlayService.Reset();
            ViewModel.CamerasDataLayerService.Reset();
            ViewModel.TrucksDataLayerService.Reset();
            ViewModel.METARDataLayerService.Reset();
            ViewModel.RWISDataLayerService.Reset();
            mapView.OnDestroy();
            ViewModel.AndroidClean();
            mapView = null;
            MMapboxMap = null;
            masterListener.mapboxMap = null;
            masterListener.ViewModel = null;
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
        }

        public override void OnLowMemory()
        {
            base.OnLowMemory();
            if (mapView != null)
            {
                mapView.OnLowMemory();
            }
        }

        public override void OnSaveInstanceState(Bundle outState)
        {
            base.OnSaveInstanceState(outState);
            if (mapView != null)
            {
                mapView.OnSaveInstanceState(outState);
            }
        }

        /// <summary>
        /// A long press arms the drag. It lifts the view by 80 dp so it is not hidden under the
        /// finger and sets LongClicking for ArbitraryTouchListener. Returning false leaves the
        /// event unconsumed.
        /// </summary>
        private class ArbitraryStartListener : Java.Lang.Object, View.IOnLongClickListener
        {
            private readonly DisplayMetrics displayMetrics;

            public ArbitraryStartListener(DisplayMetrics dMetrics)
            {
                displayMetrics = dMetrics;
            }

            public bool OnLongClick(View v)
            {
                var lParams = (RelativeLayout.LayoutParams) v.LayoutParameters;
                lParams.TopMargin = lParams.TopMargin - (int) (80f * displayMetrics.Density);
                v.LayoutParameters = lParams;
                MapsFragment.LongClicking = true;
                return false;
            }
        }

        /// <summary>
        /// Drags the small view in raw screen pixels. Down stores the finger's offset from the
        /// view's margins. Move, only while LongClicking, follows the finger 80 dp higher. Up
        /// projects a point of the view to a map coordinate, sends it to DoArbitrary and parks the
        /// view again.
        /// </summary>
        private class ArbitraryTouchListener : Java.Lang.Object, View.IOnTouchListener
        {
            private ViewGroup Root;
            public int XDelta;
            public int YDelta;
            private readonly MapsViewModel ViewModel;
            private readonly DisplayMetrics DisplayMetrics;
            private readonly MapboxMap MMapboxMap;

            public ArbitraryTouchListener(ViewGroup root, DisplayMetrics dMetrics, MapboxMap mapboxMap,
                MapsViewModel vModel)
            {
                Root = root;
                DisplayMetrics = dMetrics;
                MMapboxMap = mapboxMap;
                ViewModel = vModel;
            }

            public bool OnTouch(View v, MotionEvent e)
            {
                int X = (int) e.RawX;
                int Y = (int) e.RawY;

                RelativeLayout.LayoutParams lParams = (RelativeLayout.LayoutParams) v.LayoutParameters;
                switch (e.Action & MotionEventActions.Mask)
                {
                    case MotionEventActions.Down:
                        // Example: a touch at raw (300, 900) with margins (280, 870) gives deltas
                        // (20, 30). Later moves then keep that offset, minus the 80 dp lift.
                        XDelta = X - lParams.LeftMargin;
                        YDelta = Y - lParams.TopMargin;
                        break;

                    case MotionEventActions.Up:
                        if (LongClicking)
                        {
                            // The point 20 dp right of and below the view's top-left corner is the
                            // one projected; at density 3 that is 60 px in each direction.
                            var px = lParams.LeftMargin + (int) (20 * DisplayMetrics.Density);
                            var py = lParams.TopMargin + (int) (20 * DisplayMetrics.Density);
                            var ll = MMapboxMap.Projection.FromScreenLocation(new PointF(px, py));
                            ViewModel.DoArbitrary(ll.Latitude, ll.Longitude);
                            var width = Root.Width;
                            var height = Root.Height;
                            //put the damn thing off the screen
                            lParams.LeftMargin = width - (int) (40f * DisplayMetrics.Density);
                            lParams.TopMargin = height - (int) (40f * DisplayMetrics.Density);
                            v.LayoutParameters = lParams;
                            v.Invalidate();
                            Root.Invalidate();
                            LongClicking = false;
                        }

                        break;

                    case MotionEventActions.Move:
                        if (LongClicking)
                        {
                            lParams.LeftMargin = X - XDelta;
                            lParams.TopMargin =
                                Y - YDelta - (int) (80f * DisplayMetrics
                                    .Density); // because the damn thing is usually under my finger, we slap it up
                            lParams.RightMargin = -250;
                            lParams.BottomMargin = -250;
                            v.LayoutParameters = lParams;
                        }

                        break;
                    case MotionEventActions.Cancel:
                        break;
                    case MotionEventActions.Outside:
                        break;
                    case MotionEventActions.PointerDown:
                        break;
                    case MotionEventActions.PointerUp:
                        break;
                }

                Root.Invalidate();
                // Returning false leaves the event unconsumed, so the long-click listener on the
                // same view can still fire.
                return false;
            }
        }
    }

    /// <summary>
    /// Adapts a C# delegate to the Mapbox map-ready callback. Deriving from Java.Lang.Object lets
    /// the instance be passed to Java.
    /// </summary>
    class MapReady : Java.Lang.Object, IOnMapReadyCallback
    {
        public System.Action<MapboxMap> ActMapReady { get; set; }

        public MapReady(Action<MapboxMap> MapReady)
        {
            ActMapReady = MapReady;
        }
        public void OnMapReady(MapboxMap mapboxMap)
        {
            ActMapReady?.Invoke(mapboxMap);
        }
    }

    /// <summary>
    /// The same adapter pattern as MapReady, used for the style-loaded callback.
    /// </summary>
    class StyleLoaded : Java.Lang.Object, Com.Mapbox.Mapboxsdk.Maps.Style.IOnStyleLoaded
    {
        public System.Action<Com.Mapbox.Mapboxsdk.Maps.Style> ActStyleLoaded { get; set; }

        public StyleLoaded(Action<Com.Mapbox.Mapboxsdk.Maps.Style> StyleLoaded)
        {
            ActStyleLoaded = StyleLoaded;
        }
        public void OnStyleLoaded(Com.Mapbox.Mapboxsdk.Maps.Style style)
        {
            ActStyleLoaded?.Invoke(style);
        }
    }

    /// <summary>
    /// Receives the map clicks registered in PopulateMap. Its map and view model are assigned after
    /// construction and cleared in OnDestroyView.
    /// </summary>
    class MasterListener : Java.Lang.Object, MapboxMap.IOnPolylineClickListener, MapboxMap.IOnMarkerClickListener,
        MapboxMap.IOnMapClickListener, MapboxMap.IOnMapLongClickListener
    {
        public MapboxMap mapboxMap { get; set; }
        public MapsViewModel ViewModel { get; set; }

        public void OnPolylineClick(Com.Mapbox.Mapboxsdk.Annotations.Polyline polyline)
        {
        }

        public bool OnMarkerClick(Marker marker)
        {
            // Returning true marks every marker click as handled.
            return true;
        }

        /// <summary>
        /// Turns a tap into a selected feature. The point is converted to screen pixels, and a
        /// 44-pixel square around it is queried layer by layer in a fixed priority. The first
        /// feature found with an mdss property wins, and no further layers are queried. A tap at
        /// (100, 200) queries the rectangle from (78, 178) to (122, 222).
        /// </summary>
        public bool OnMapClick(LatLng point)
        {
            if (mapboxMap == null) return true;

            PointF sPoint = mapboxMap.Projection.ToScreenLocation(point);

            List<Feature> features = new List<Feature>();
            var clickBufferArea = 22;
            var sBuffer = new RectF(sPoint.X - clickBufferArea, sPoint.Y - clickBufferArea, sPoint.X + clickBufferArea,
                sPoint.Y + clickBufferArea);
            var sLayers = mapboxMap.Style.Layers;
            Feature parsed = null;
            // These ids must match those the data-layer services create, such as camera-layer in
            // CamerasDataLayerService. Any exception from a query skips that layer.
            foreach (var layer in new[]
                {"camera-layer", "trucks-layer", "rwis-layer", "metar-layer", "circle-layer", "line-layer"})
            {
                try
                {
                    features = new List<Feature>(mapboxMap.QueryRenderedFeatures(sBuffer,
                        layer));
                    parsed = features.FirstOrDefault(v => v.GetProperty("mdss") != null);
                    if (parsed != null) break;
                }
                catch (Java.Lang.Exception e)
                {
                }
                catch (Exception)
                {
                }
            }

            if (parsed != null)
            {
                // The feature's properties are parsed again into a JObject for the view model.
                var json = JsonConvert.DeserializeObject<JObject>(parsed.Properties().ToString());
                ViewModel.MapFeatureSelected(json);
            }

            // Returning true marks the click as consumed, including taps that found no feature.
            return true;
        }

        public bool OnMapLongClick(LatLng point)
        {
            return true;
        }
    }
}
