/*
 * Builds one Mapbox raster source and layer for each timestamp of a named data layer, then plays
 * them as frames by putting the layer for "now" on top of the map and preparing the layer for the
 * next time. AddMap must run before InitializeLayer, because InitializeLayer clears earlier state
 * through ReInit and adds every source to the map style. Next uses the index service to map the
 * requested times onto known timestamps, then swaps layers in and out of the style. Reset removes
 * everything this service added and drops the map.
 */
using MDSS_Project;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using Com.Mapbox.Mapboxsdk;
using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;


namespace MDSS_Project.Droid
{
    public class MDSSSharedRasterOverlayService : IMDSSSharedRasterOverlayService
    {
        /// <summary>
        /// Every source added to the style is kept here so ReInit can remove it again.
        /// </summary>
        private List<RasterSource> RasterSources;

        /// <summary>
        /// Keyed by the timestamp string from the index service; layers are built in
        /// InitializeLayer but only enter the style in Next.
        /// </summary>
        private Dictionary<string, RasterLayer> RasterLayerLookup;

        /// <summary>
        /// Layer currently shown at opacity 0.8; Next keeps it when the index service finds no
        /// timestamp for the new time.
        /// </summary>
        private RasterLayer CurrentLayer;

        /// <summary>
        /// Layer for the following frame, kept in the style at opacity 0.01 so it stays nearly
        /// invisible.
        /// </summary>
        private RasterLayer NextLayer;

        /// <summary>
        /// Opacity for freshly built layers, so a layer never appears before Next picks it.
        /// </summary>
        private readonly PropertyValue VOpacity0 = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(FOpacity0);

        private readonly PropertyValue VOpacity01 = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(FOpacity01);

        private PropertyValue VOpacity8 = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterOpacity(FOpacity8);

        /// <summary>
        /// Zero fade duration, so a tile swap shows at once instead of fading.
        /// </summary>
        private readonly PropertyValue VDuration = Com.Mapbox.Mapboxsdk.Style.Layers.PropertyFactory.RasterFadeDuration(FDuration);

        /// <summary>
        /// A zero duration and zero delay make opacity changes apply at once.
        /// </summary>
        private TransitionOptions RasterTransitionOptions = new TransitionOptions(0, 0);

        private MapboxMap MMapView;

        private string CurrentLayerName;

        private List<string> ImageLayerTimestamps;

        private readonly ICommonService _commonService;

        private readonly IIndexService _indexService;

        public MDSSSharedRasterOverlayService(ICommonService commonService, IIndexService indexService)
        {
            _commonService = commonService;
            _indexService = indexService;
            RasterSources = new List<RasterSource>();
            RasterLayerLookup = new Dictionary<string, RasterLayer>();
        }

        /// <summary>
        /// Needs MMapView to be set, since it removes every tracked layer and source from the map
        /// style before replacing the collections.
        /// </summary>
        private void ReInit()
        {
            foreach (KeyValuePair<string, RasterLayer> pair in RasterLayerLookup)
            {
                MMapView.Style.RemoveLayer(pair.Value);
            }
            foreach (RasterSource source in RasterSources)
            {
                MMapView.Style.RemoveSource(source);
            }
            RasterSources = new List<RasterSource>();
            RasterLayerLookup = new Dictionary<string, RasterLayer>();
            CurrentLayer = null;
            NextLayer = null;
            CurrentLayerName = null;
        }

        private int INDEX = 0;

        public void InitializeLayer(string layerName, int index)
        {
            ReInit();
            index = INDEX;
            CurrentLayerName = layerName;
            JObject allData = _indexService.GetDataForLayer(layerName);
            // Falls back to "radar_with_forecast" when the requested layer has no entries.
            if (allData.Count == 0)
                allData = _indexService.GetDataForLayer("radar_with_forecast");
            ImageLayerTimestamps = _indexService.GetTimestampsForData(allData);
            // Iterates a copy because the catch block removes failed timestamps from
            // ImageLayerTimestamps.
            foreach (string timestamp in ImageLayerTimestamps.ToArray())
            {
                JToken token = allData[timestamp]["path"];
                try
                {
                    string url = ((string)token).Replace("http://", "https://") + "{z}/{x}/{y}.png?resample=off&app_id=" + _commonService.AllSettings["cynedor_app_id"]?.ToString() + "&app_key=" + _commonService.AllSettings["cynedor_app_key"]?.ToString();

                    // Source and layer share the id layerName-timestamp, e.g. "radar-123", and
                    // tiles are 256 pixels.
                    RasterSource tmpSource = new RasterSource(CurrentLayerName + "-" + timestamp,
                        new TileSet("2.0", url),
                        256);
                    RasterLayer tmpLayer = new RasterLayer(CurrentLayerName + "-" + timestamp,
                        CurrentLayerName + "-" + timestamp)
                    { RasterOpacityTransition = RasterTransitionOptions };
                    tmpLayer.SetProperties(new PropertyValue[] { VOpacity0, VDuration });

                    // Only the source is added here; Next adds the layer.
                    MMapView.Style.AddSource(tmpSource);

                    RasterSources.Add(tmpSource);
                    RasterLayerLookup.Add(timestamp, tmpLayer);
                }
                catch (Exception)
                {
                    // Dropping the timestamp keeps Next from choosing a timestamp that has no
                    // entry in RasterLayerLookup.
                    ImageLayerTimestamps.Remove(timestamp);
                }
            }
        }

        private static Java.Lang.Float FOpacity0 = new Java.Lang.Float(0f);

        private static Java.Lang.Float FOpacity01 = new Java.Lang.Float(0.01f);

        private static Java.Lang.Float FOpacity8 = new Java.Lang.Float(0.8f);

        private static Java.Lang.Float FDuration = new Java.Lang.Float(0f);

        public void Next(long nowTimestamp, long nextTimestamp)
        {
            RasterLayer OldLayer = null;
            if (CurrentLayer != null)
            {
                OldLayer = CurrentLayer;
            }
            // A null result means no match, so CurrentLayer stays the previous frame.
            string timestamp = _indexService.GetIndexTimestampForTimestamps(ImageLayerTimestamps, nowTimestamp.ToString());
            if (timestamp != null)
            {
                CurrentLayer = RasterLayerLookup[timestamp];
                CurrentLayer.SetProperties(new PropertyValue[] { VOpacity8, VDuration });
            }


            try
            {
                // Removing and re-adding moves the layer above the annotation points; an
                // exception, such as a null CurrentLayer, is caught and ignored.
                MMapView.Style.RemoveLayer(CurrentLayer);
                MMapView.Style.AddLayerAbove(CurrentLayer, "com.mapbox.annotations.points");
            }
            catch (Exception)
            {

            }

            // The old frame leaves the style unless it is the same layer shown again.
            if (OldLayer != null && OldLayer != CurrentLayer)
            {
                MMapView.Style.RemoveLayer(OldLayer);
            }

            if (NextLayer != null && NextLayer != CurrentLayer)
            {
                MMapView.Style.RemoveLayer(NextLayer);
            }
            // Cleared before lookup so a missing next timestamp leaves no stale preloaded layer.
            NextLayer = null;

            string nextLayerTimestamp = _indexService.GetIndexTimestampForTimestamps(ImageLayerTimestamps, nextTimestamp.ToString());
            if (nextLayerTimestamp != null)
            {
                NextLayer = RasterLayerLookup[nextLayerTimestamp];
            }
            // Skipped when next and current map to the same layer, so the shown frame keeps
            // opacity 0.8.
            if (NextLayer != null && NextLayer != CurrentLayer)
            {
                NextLayer.SetProperties(new PropertyValue[] { VOpacity01, VDuration });
                MMapView.Style.RemoveLayer(NextLayer);
                MMapView.Style.AddLayerAbove(NextLayer, "com.mapbox.annotations.points");
            }
        }

        public void AddMap(object mapView)
        {
            // Anything that is not a MapboxMap leaves MMapView null.
            MMapView = mapView as MapboxMap;
        }

        public void Reset()
        {
            // ReInit runs first because it needs the map to remove layers and sources.
            ReInit();
            MMapView = null;
        }
    }
}
