/*
 * Manages the camera symbol layer on a Mapbox map. AddMap stores the map. ApplyGeom then runs on
 * the main thread: it registers the camera drawable as an icon, wraps the camera service's raw
 * GeoJSON in a source and adds a hidden symbol layer over it. ColorGeom shows or hides that layer
 * according to the common service's cameras switch. Reset removes the layer and source and drops
 * every reference. The expected order is AddMap, then ApplyGeom once the style has loaded, then
 * ColorGeom as often as needed, and Reset when the map goes away.
 */
using Android.Graphics;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Platforms.Android;
using System;
using System.Threading.Tasks;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace MDSS_Project.Droid
{
    public class CamerasDataLayerService : MvxMainThreadDispatchingObject, IMDSSSharedCamerasDataLayerService
    {
        /// <summary>
        /// Set by AddMap and cleared by Reset. It stays null if the object passed to AddMap is not
        /// a MapboxMap, and then ApplyGeom adds nothing.
        /// </summary>
        private MapboxMap MMapView;
        private SymbolLayer CameraLayer;
        private GeoJsonSource CameraSource;
        private readonly IAuthenticationService _authenticationService;
        private readonly ICameraService _cameraService;
        private readonly IIndexService _indexService;
        private readonly ICommonService _commonService;

        /// <summary>
        /// Two shared visibility values. ApplyGeom and ColorGeom reuse them, so no toggle builds a
        /// new property value.
        /// </summary>
        private static readonly Com.Mapbox.Mapboxsdk.Style.Layers.PropertyValue
            Vis = PropertyFactory.Visibility("visible");

        private static readonly Com.Mapbox.Mapboxsdk.Style.Layers.PropertyValue NVis =
            PropertyFactory.Visibility("none");

        public CamerasDataLayerService(IAuthenticationService authenticationService,
            ICameraService cameraService,
            IIndexService indexService,
            ICommonService commonService)
        {
            _authenticationService = authenticationService;
            _cameraService = cameraService;
            _indexService = indexService;
            _commonService = commonService;
        }

        public void AddMap(object map)
        {
            // The map arrives as object so shared code can pass it without Mapbox types. The as
            // cast yields null for anything else.
            MMapView = map as MapboxMap;
        }

        public void Reset()
        {
            // The layer is removed before the source because the layer refers to the source by id.
            // Each removal has its own try, so a failure in the first one, or a null map, still
            // lets the second run and the fields below be cleared.
            try
            {
                MMapView.Style.RemoveLayer(CameraLayer);
            }
            catch (Exception e)
            {
            }
            try
            {
                MMapView.Style.RemoveSource(CameraSource);
            }
            catch (Exception e)
            {
            }
            // With CameraLayer null, ColorGeom returns early until ApplyGeom runs against a new
            // map.
            CameraLayer = null;
            CameraSource = null;
            MMapView = null;
        }

        public Task ApplyGeom()
        {
            // Without a map or a loaded style nothing is added, and the already completed task is
            // returned all the same.
            if (MMapView != null && MMapView.Style != null)
            {
                // The style edits are posted through the main-thread dispatcher. The returned task
                // does not track this work.
                InvokeOnMainThread(() =>
                {
                    try
                    {
                        // The current top activity supplies the Resources needed to decode the
                        // drawable. If there is no activity, the whole setup is skipped.
                        var context = Mvx.Resolve<IMvxAndroidCurrentTopActivity>()?.Activity;
                        if (context != null)
                        {
                            var sImg = BitmapFactory.DecodeResource(context.Resources, Resource.Drawable.camera);
                            if (sImg != null)
                            {
                                MMapView.Style.AddImage(MDSS_Project.Constants.icon_camera, sImg);
                                // The source id and layer id are fixed strings.
                                // MasterListener.OnMapClick queries the same camera-layer id, so
                                // renaming it here stops camera features from being selected.
                                CameraSource =
                                    new GeoJsonSource("camera-source", _cameraService.RawGeom);
                                MMapView.Style.AddSource(CameraSource);
                                CameraLayer = new SymbolLayer("camera-layer", "camera-source");
                                // The layer starts hidden through NVis; ColorGeom makes it visible
                                // once cameras are switched on.
                                CameraLayer.SetProperties(
                                    PropertyFactory.IconImage(MDSS_Project.Constants.icon_camera),
                                    NVis
                                );
                                MMapView.Style.AddLayer(CameraLayer);
                            }
                        }
                    }
                    catch (Exception e)
                    {
                        System.Console.WriteLine($"Exception while adding image: {e}");
                    }
                }, true);
            }

            return Task.CompletedTask;
        }

        public void ColorGeom(long nowTimestamp = -1L)
        {
            // Returns before ApplyGeom has built the layer and after Reset has cleared it.
            if (CameraLayer == null) return;

            if (_commonService.CamerasOn)
                CameraLayer.SetProperties(
                    Vis);
            else
                CameraLayer.SetProperties(
                    NVis);
        }
    }
}
