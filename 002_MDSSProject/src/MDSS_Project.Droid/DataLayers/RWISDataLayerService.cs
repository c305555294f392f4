/*
 * Puts RWIS sites on a Mapbox symbol layer whose labels show one forecast value for a chosen
 * timestamp. ApplyGeom builds the source and a hidden layer from the RWIS service's raw GeoJSON on
 * the main thread. ColorGeom then sets visibility from the common settings. For a new timestamp it
 * fetches summary data off the main thread and writes each site's value into a feature property
 * named after that timestamp. It then returns to the main thread to push the features and point
 * the label expression at that property. These per-timestamp properties cache results, and Reset
 * removes the layer and source.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Android.App;
using Android.Graphics;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using GoogleGson;
using MDSS_Project;
using MvvmCross;
using MvvmCross.Base;
using MvvmCross.Droid.Support.V7.AppCompat;
using MvvmCross.Platforms.Android;
using Newtonsoft.Json.Linq;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// The base class provides InvokeOnMainThread, which all style and source changes go through.
    /// </summary>
    public class RWISDataLayerService : MvxMainThreadDispatchingObject, IMDSSSharedRWISDataLayerService
    {
        private MapboxMap MMapView;

        private SymbolLayer RwisLayer;

        private GeoJsonSource RwisSource;

        private FeatureCollection Features;

        private readonly IRWISService _rwisService;

        private readonly IAuthenticationService _authenticationService;

        private readonly IIndexService _indexService;

        private readonly ICommonService _commonService;

        private static readonly PropertyValue Vis = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility("visible");

        private static readonly PropertyValue NVis = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.Visibility("none");

        /// <summary>
        /// Last timestamp asked of ColorGeom; it is used to skip repeat calls and to drop results
        /// that arrive after a newer request.
        /// </summary>
        private long CurrentTimestamp;

        public RWISDataLayerService(IRWISService rwisService, IAuthenticationService authenticationService, IIndexService indexService, ICommonService commonService)
        {
            _rwisService = rwisService;
            _authenticationService = authenticationService;
            _indexService = indexService;
            _commonService = commonService;
            primitiveLookup = new Dictionary<string, JsonPrimitive>();
            siteLookup = new Dictionary<string, JObject>();
        }

        public void AddMap(object map)
        {
            MMapView = map as MapboxMap;
        }

        /// <summary>
        /// Each removal has its own try so a failure in the first, for example with a null map,
        /// does not skip the second.
        /// </summary>
        public void Reset()
        {
            try
            {
                MMapView.Style.RemoveLayer(RwisLayer);
            }
            catch(Exception)
            {

            }
            try
            {
                MMapView.Style.RemoveSource(RwisSource);
            }
            catch (Exception)
            {

            }
            RwisLayer = null;
            RwisSource = null;
            Features = null;
            MMapView = null;
            CurrentTimestamp = 0;
        }

        /// <summary>
        /// Holds one JsonPrimitive per distinct value string, shared by all features that show that
        /// value.
        /// </summary>
        private Dictionary<string, JsonPrimitive> primitiveLookup;

        /// <summary>
        /// Parsed copy of each feature's properties, keyed by guid, made once the first time the
        /// site is seen.
        /// </summary>
        private Dictionary<string, JObject> siteLookup;

        /// <summary>
        /// The returned task is already complete and does not track the work sent to the main
        /// thread.
        /// </summary>
        public Task ApplyGeom()
        {
            InvokeOnMainThread(() =>
            {

                if (MMapView != null && MMapView.Style != null)
                {
                    MMapView.Style.AddImage(Constants.icon_rwis, BitmapFactory.DecodeResource(Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.Resources, Resource.Drawable.snow));
                    Features = FeatureCollection.FromJson(_rwisService.RawGeom);
                    RwisSource = new GeoJsonSource("rwis-source", Features);
                    MMapView.Style.AddSource(RwisSource);
                    RwisLayer = new SymbolLayer("rwis-layer", "rwis-source");
                    // The layer starts hidden; ColorGeom makes it visible when RwisOn is set.
                    RwisLayer.SetProperties(new PropertyValue[] { Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.IconImage(Constants.icon_rwis), NVis });
                    MMapView.Style.AddLayer(RwisLayer);
                }
            }, true);
            return Task.CompletedTask;
        }

        /// <summary>
        /// Returns false when there is no layer, RWIS is off, or the timestamp equals the last one;
        /// otherwise returns true after the fetch and update have been dispatched.
        /// </summary>
        public async Task<bool> ColorGeom(long nowTimestamp = -1)
        {
            if (RwisLayer == null)
                return false;
            if (_commonService.RwisOn)
            {
                RwisLayer.SetProperties(new PropertyValue[] { Vis });
            }
            else
            {
                RwisLayer.SetProperties(new PropertyValue[] { NVis });
                return false;
            }
            // Visibility is applied before this check, so toggling RwisOn still works for a
            // repeated timestamp.
            if (nowTimestamp == CurrentTimestamp)
                return false;
            CurrentTimestamp = nowTimestamp;
            bool alreadyHaveData = false;
            // If any feature already has a property for this timestamp, the fetch is skipped and
            // the stored values are reused.
            foreach (Feature feature in Features.Features())
            {
                if (feature.Properties().Has(nowTimestamp.ToString()))
                {
                    alreadyHaveData = true;
                    break;
                }
            }
            await Task.Run(async () =>
            {
                // Get the forecast for the given time
                if (!alreadyHaveData)
                {
                    JObject raw_summary_data = await _rwisService.FetchRwisSummaryData(nowTimestamp);
                    // Surface type is passed only for types other than "rwis_atmos".
                    Dictionary<string, string> ColorForecastSensorInformation = _rwisService.GetVariableWithName(_commonService.RwisVariable, _commonService.RwisType, _commonService.RwisType.Equals("rwis_atmos") ? null : _commonService.RwisSurfaceType);
                    foreach (Feature feature in Features.Features())
                    {
                        try
                        {
                            string guid = feature.Properties().Get("guid").AsString;
                            JObject site = null;
                            if (!siteLookup.ContainsKey(guid))
                            {
                                siteLookup[guid] = Newtonsoft.Json.JsonConvert.DeserializeObject<JObject>(feature.Properties().ToString());
                            }
                            site = siteLookup[guid];
                            JObject sensor = null;
                            // "rwis_atmos" uses the atmospheric sensor and "rwis_sfc" uses the
                            // first sensor of the chosen surface type; any other type leaves
                            // sensor null, which skips the feature.
                            if (_commonService.RwisType.Equals("rwis_atmos"))
                                sensor = _rwisService.GetAtmosSensor(site);
                            else if (_commonService.RwisType.Equals("rwis_sfc"))
                                sensor = _rwisService.GetFirstSurfaceSensor(site, _commonService.RwisSurfaceType);
                            // no valid sensor
                            if (sensor == null)
                                continue;
                            string sensor_guid = (string)sensor["guid"];
                            // Builds {T: {V: value}} from the "type" and "variable" entries so a
                            // nested Expression.Get can read it; with "round", "3.6" becomes "4"
                            // (Math.Round rounds halves to even, so "2.5" becomes "2").
                            JsonObject resultSensor = new JsonObject();
                            resultSensor.Add(ColorForecastSensorInformation["type"], new JsonObject());
                            try
                            {
                                // Reads the first summary entry for the sensor guid; missing data
                                // throws here and leaves the inner object empty.
                                string data = (string)raw_summary_data[sensor_guid][0]["variable"];
                                if (ColorForecastSensorInformation.ContainsKey("round"))
                                    data = Math.Round(double.Parse(data), 0).ToString();
                                if (!primitiveLookup.ContainsKey(data))
                                    primitiveLookup.Add(data, new JsonPrimitive(data));
                                ((JsonObject)resultSensor.Get(ColorForecastSensorInformation["type"])).Add(ColorForecastSensorInformation["variable"], primitiveLookup[data]);
                            }
                            catch (Exception)
                            {

                            }
                            // Stored even when empty, so this timestamp counts as already fetched
                            // next time.
                            feature.Properties().Add(nowTimestamp.ToString(), resultSensor);
                        }
                        catch (Exception)
                        {

                        }
                    }
                }
                InvokeOnMainThread(() =>
                 {
                     try
                     {
                         // The map is null after Reset, and a different CurrentTimestamp means a
                         // newer request has replaced this one, so its results are dropped.
                         if (MMapView == null)
                             return;
                         if (nowTimestamp != CurrentTimestamp)
                             return;
                         RwisSource.SetGeoJson(Features);
                         // The label reads properties[timestamp][RwisType][RwisVariable] for each
                         // feature.
                         RwisLayer.SetProperties(new PropertyValue[] { Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.IconImage(Constants.icon_rwis), Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.TextField(Expression.Get(_commonService.RwisVariable, Expression.Get(_commonService.RwisType, Expression.Get(nowTimestamp.ToString())))), Vis });
                     }
                     catch (Exception)
                     {

                     }
                 }, true);
            });
            return true;
        }
    }
}
