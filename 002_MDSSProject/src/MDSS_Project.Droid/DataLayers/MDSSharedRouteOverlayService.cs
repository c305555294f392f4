/*
 * Draws one group's route segments on a Mapbox map and recolors them for a chosen time window.
 * Segments sit in two GeoJSON sources, one for points and one for lines, and each source has a
 * wider background layer under a narrower foreground layer. AddMap binds the map and must come
 * first. ApplyGeom then loads or re-adds the geometry and sets SegmentsLoaded, and ColorGeom works
 * only once that flag is set. ColorGeom writes colors into each feature's properties and points
 * the layer color expressions at them. Reset removes everything and clears the state, and style
 * changes run on the UI thread through InvokeOnMainThread.
 */
using MvvmCross.Platforms.Android.Views;

using MvvmCross.ViewModels;

using Com.Mapbox.Mapboxsdk.Maps;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;
using Com.Mapbox.Mapboxsdk.Style.Expressions;
using Com.Mapbox.Mapboxsdk.Geometry;
using Android.Graphics.Drawables;
using Android.Telephony;
using System;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Presenters.Attributes;
using Com.Mapbox.Geojson;
using System.Collections.Generic;
using Java.Net;
using Newtonsoft.Json.Linq;
using GoogleGson;
using MvvmCross.Base;
using Newtonsoft.Json;
using System.Threading.Tasks;
using Android.Views;
using static Android.Views.ViewGroup;

namespace MDSS_Project.Droid
{
    public class MDSSharedRouteOverlayService : MvxMainThreadDispatchingObject, IMDSSharedRouteOverlayService
    {
        /// <summary>
        /// Mapbox API Vars
        /// </summary>
        private MapboxMap MMapView;
        /// <summary>
        /// Layers find these sources by the id strings given in ApplyGeom, so the source ids and
        /// the layer source ids must match.
        /// </summary>
        private GeoJsonSource PointSource;
        private GeoJsonSource LineSource;

        /// <summary>
        /// Foreground layers are drawn at 4 px width and 6 px radius over background layers of 7 px
        /// and 8 px, so the background shows as a border.
        /// </summary>
        private LineLayer SegmentLines;
        private LineLayer SegmentLinesBackground;
        private CircleLayer SegmentCircles;
        private CircleLayer SegmentCirclesBackground;

        /// <summary>
        /// General Vars
        /// </summary>
        private bool SegmentsLoaded;
        /// <summary>
        /// Signature of the coloring now applied. An empty string means no coloring is shown, which
        /// forces the next ColorGeom to recolor.
        /// </summary>
        private string CurrentRouteColor = "";

        private static readonly Java.Lang.Float FOpacity0 = new Java.Lang.Float(0.0f);
        private static readonly Java.Lang.Float FOpacity01 = new Java.Lang.Float(0.01f);
        private static readonly Java.Lang.Float FOpacity8 = new Java.Lang.Float(0.8f);
        private static readonly PropertyValue VOpacity0 = PropertyFactory.RasterOpacity(FOpacity0);
        private static readonly PropertyValue VOpacity01 = PropertyFactory.RasterOpacity(FOpacity01);
        private static readonly PropertyValue VOpacity8 = PropertyFactory.RasterOpacity(FOpacity8);
        private static readonly PropertyValue Vis = PropertyFactory.Visibility("visible");
        private static readonly PropertyValue NVis = PropertyFactory.Visibility("none");

        /// <summary>
        /// Kept after ApplyGeom so ColorGeom can add color properties to these same features and
        /// push them back with SetGeoJson.
        /// </summary>
        private FeatureCollection PointFeatures;
        private FeatureCollection LineFeatures;
        private long CurrentTimestamp;
        /// <summary>
        /// HashKeys whose _r/_g/_b properties are already written on every feature. AddMap creates
        /// the set and Reset sets it to null.
        /// </summary>
        private HashSet<string> LoadedColors;

        /// <summary>
        /// Cache of boxed Java integers 0–255, indexed by channel value; a channel value outside
        /// 0..255 makes the list indexer throw.
        /// </summary>
        private List<Java.Lang.Integer> Integers;

        // localised vars
        // MDSS-Specific
            private readonly IAuthenticationService _authenticationService;
            private readonly IRouteViewService _routeViewService;
            private readonly IIndexService _indexService;
            private readonly ICommonService _commonService;

        public MDSSharedRouteOverlayService(
        IAuthenticationService authenticationService,
        IRouteViewService routeViewService,
        IIndexService indexService,
        ICommonService commonService
        )
        {
            _authenticationService = authenticationService;
            _routeViewService = routeViewService;
            _indexService = indexService;
            _commonService = commonService;

            Integers = new List<Java.Lang.Integer>();
            for (int i = 0; i<256; i++)
            {
                Integers.Add(new Java.Lang.Integer(i));
            }
        }
        public void AddMap(object map)
        {
            // An argument that is not a MapboxMap leaves MMapView null.
            MMapView = map as MapboxMap;
            // A fresh set means colors from an earlier map are written again on first use.
            LoadedColors = new HashSet<string>();
        }
        
        public void Reset()
        {
                // Any failure here, such as a null MMapView when no map was added, is swallowed,
                // and the state below is still cleared.
                try
                {
                    MMapView.Style.RemoveLayer(SegmentLines);
                    MMapView.Style.RemoveLayer(SegmentLinesBackground);
                    MMapView.Style.RemoveLayer(SegmentCircles);
                    MMapView.Style.RemoveLayer(SegmentCirclesBackground);
                    MMapView.Style.RemoveSource(PointSource);
                    MMapView.Style.RemoveSource(LineSource);
                    // Only when IsMeridianUser is true are the layer and source objects dropped,
                    // so the next ApplyGeom fetches and rebuilds. Otherwise ApplyGeom's fast path
                    // re-adds the old objects.
                    if (_authenticationService.IsMeridianUser())
                    {
                        SegmentLines = null;
                        SegmentLinesBackground = null;
                        SegmentCircles = null;
                        SegmentCirclesBackground = null;
                        PointSource = null;
                        LineSource = null;
                    }
                }
                catch (Exception) { }
            // With SegmentsLoaded false, ColorGeom returns false until ApplyGeom runs again.
            SegmentsLoaded = false;
            this.CurrentTimestamp = 0;
            LoadedColors = null;
            MMapView = null;
        }

        public async Task<bool> ApplyGeom()
        {
            // Fast path: re-adds the existing sources and layers without fetching. It returns true
            // before the queued main-thread work has run.
            if(SegmentLines != null && SegmentCircles != null)
            {
                InvokeOnMainThread(() =>
                {
                    // The map may have been reset between queuing this work and running it.
                    if (MMapView == null) { return; }
                    MMapView.Style.AddSource(PointSource);
                    MMapView.Style.AddSource(LineSource);
                    // Add order is draw order: backgrounds go under their foregrounds, and circles
                    // go over lines.
                    MMapView.Style.AddLayer(SegmentLinesBackground);
                    MMapView.Style.AddLayer(SegmentLines);
                    MMapView.Style.AddLayer(SegmentCirclesBackground);
                    MMapView.Style.AddLayer(SegmentCircles);
                    this.SegmentsLoaded = true;
                });
                return true;
            }
            string group = _authenticationService.GetMDSSGroup();
            List<string> g = new List<string>(); g.Add(group);
            await _routeViewService.PrefetchGeometryForGroups(g);
            // Reset may have cleared the map while the fetch was awaited.
            if(MMapView == null) { return false; }
            InvokeOnMainThread(() =>
            {
                // Features are split by geometry type: anything not "Point" goes to the line
                // source.
                FeatureCollection geom = FeatureCollection.FromJson(_routeViewService.GetRawGeomForGroup(group));
                List<Feature> points = new List<Feature>();
                List<Feature> lines = new List<Feature>();
                foreach (var feature in geom.Features())
                {
                    if (feature.Geometry().Type().Equals("Point"))
                    {
                        points.Add(feature);
                    }
                    else
                    {
                        lines.Add(feature);
                    }
                }
                PointFeatures = FeatureCollection.FromFeatures(points);
                LineFeatures = FeatureCollection.FromFeatures(lines);

                LineSource = new GeoJsonSource("segment-source-lines", LineFeatures);
                PointSource = new GeoJsonSource("segment-source-points", PointFeatures);
                MMapView.Style.AddSource(PointSource);
                MMapView.Style.AddSource(LineSource);

                // Black is a placeholder until ColorGeom swaps in per-feature color expressions.
                SegmentLines = new LineLayer("line-layer", "segment-source-lines");
                SegmentLines.SetProperties(
                    PropertyFactory.LineCap("round"),
                    PropertyFactory.LineJoin("round"),
                    PropertyFactory.LineColor(Android.Graphics.Color.Rgb(0, 0, 0)),
                    PropertyFactory.LineWidth((Java.Lang.Float)4f)
                );
                SegmentLinesBackground = new LineLayer("line-layer-background", "segment-source-lines");
                SegmentLinesBackground.SetProperties(
                    PropertyFactory.LineCap("round"),
                    PropertyFactory.LineJoin("round"),
                    PropertyFactory.LineColor(Android.Graphics.Color.Rgb(0, 0, 0)),
                    PropertyFactory.LineWidth((Java.Lang.Float)7f)
                );

                SegmentCircles = new CircleLayer("circle-layer", "segment-source-points");
                SegmentCircles.SetProperties(
                    PropertyFactory.CircleColor(Android.Graphics.Color.Rgb(0, 0, 0)),
                    PropertyFactory.CircleRadius(Expression.Literal(6))
                );
                SegmentCirclesBackground = new CircleLayer("circle-layer-background", "segment-source-points");
                SegmentCirclesBackground.SetProperties(
                    PropertyFactory.CircleColor(Android.Graphics.Color.Rgb(0, 0, 0)),
                    PropertyFactory.CircleRadius(Expression.Literal(8))
                );

                MMapView.Style.AddLayer(SegmentLinesBackground);
                MMapView.Style.AddLayer(SegmentLines);
                MMapView.Style.AddLayer(SegmentCirclesBackground);
                MMapView.Style.AddLayer(SegmentCircles);

                // The border layers are still added but hidden, so ColorGeom can show them later
                // without re-adding them.
                if (!_commonService.MapRouteBorder)
                {
                    SegmentLinesBackground.SetProperties(
                        NVis
                    );
                    SegmentCirclesBackground.SetProperties(
                        NVis
                    );
                }

                // Cleared so that the first ColorGeom never matches a stale signature.
                CurrentRouteColor = "";
                this.SegmentsLoaded = true;
            });
            // Returns true once the UI work is queued, so SegmentsLoaded may become true only
            // after this returns.
            return true;
        }

        public async Task<bool> ColorGeom(long nowTimestamp)
        {
            if (!SegmentsLoaded) { return false; }
            // Looks up the index data for layer "DB_alerts" under RoutesType, then picks one index
            // timestamp for nowTimestamp.
            JObject indices = _indexService.GetDataForLayer("DB_alerts", _commonService.RoutesType);
            List<string> rawTimestamps = _indexService.GetTimestampsForData(indices);
            string newTimestamp = _indexService.GetIndexTimestampForTimestamps(rawTimestamps, nowTimestamp.ToString());
            // Without an index timestamp, variable or type, all four layers are hidden. This
            // happens only once, while a coloring is shown.
            if (newTimestamp == null || _commonService.RoutesVar == null || _commonService.RoutesType == null)
            {
                if (!CurrentRouteColor.Equals(""))
                {
                    SegmentLines.SetProperties(
                        NVis
                    );
                    SegmentCircles.SetProperties(
                        NVis
                    );
                    SegmentLinesBackground.SetProperties(
                        NVis
                    );
                    SegmentCirclesBackground.SetProperties(
                        NVis
                    );
                    CurrentRouteColor = "";
                }
                return false;
            }
            // Int64.Parse throws if the index timestamp is not numeric.
            CurrentTimestamp = Int64.Parse(newTimestamp);
            JObject times = (JObject) indices[newTimestamp];

            long windowStart = (long)times["c_time"];
            long windowEnd = (long)times["e_time"];
            long now = _indexService.GetIndexCurrentTimestamp();
            // Floors to the hour and spans 24 hours, e.g. now = 1000000 gives 1000000 % 3600 =
            // 2800, startTime = 997200 and endTime = 1083600.
            long startTime = now - now % 3600;
            long endTime = startTime + 86400;

            string incomingColor = null;
            // Worst Color vs Timestamp Color
            if (_commonService.RoutesType.Equals("alerts_mdss") && _commonService.RouteWorst)
            {
                incomingColor = startTime + "_" + endTime + "_" + ((long)times["c_time"]) + "_" + _commonService.RoutesVar;
            }else
            {
                incomingColor = windowStart+"_"+windowEnd+"_"+_commonService.RoutesType+"_"+_commonService.RoutesVar;
            }

            //MapRouteBorder
            if (incomingColor.Equals(CurrentRouteColor))
            {
                SegmentLinesBackground.SetProperties(
                    _commonService.MapRouteBorder ? Vis : NVis
                );
                SegmentCirclesBackground.SetProperties(
                    _commonService.MapRouteBorder ? Vis : NVis
                );
                return false;
            }
            CurrentRouteColor = incomingColor;

            // Prefix for per-feature color property names, e.g. timestamp "5000", normal mode,
            // type "T" and var "V" give "5000_normal_T_V_r", "_g" and "_b".
            string HashKey = newTimestamp+"_"+(_commonService.RouteWorst ? "worst": "normal")+"_"+_commonService.RoutesType+"_"+_commonService.RoutesVar;

            // Taken as a local so a Reset that nulls LoadedColors during the task does not affect
            // this run.
            HashSet<string> loadedColors = LoadedColors;
            // The color fetch and property writing run off the UI thread. The await lets
            // exceptions from them reach the caller.
            await Task.Run(async () =>
            {
                if (!loadedColors.Contains(HashKey))
                {
                    JObject data;
                    if (_commonService.RoutesType.Equals("alerts_mdss") && _commonService.RouteWorst)
                    {
                        data = await _routeViewService.GetRouteWorst(startTime, endTime, (long)times["c_time"], _authenticationService.GetMDSSGroup());
                    }else
                    {
                        data = await _routeViewService.GetRouteColors((long)times["c_time"], (long)times["e_time"], _authenticationService.GetMDSSGroup());
                    }

                    // Both collections are changed in place. Each new HashKey adds three more
                    // properties to every feature, and earlier keys stay.
                    foreach (var set in new FeatureCollection[] { PointFeatures, LineFeatures })
                    {
                        foreach(Feature feature in set.Features())
                        {
                            JObject color = null;
                            // Colors are looked up by the segment_ident property. Any exception,
                            // or a null result, leaves the feature black (0, 0, 0).
                            try { color = _routeViewService.GetColorForRoute(feature.Properties().Get("segment_ident").AsString, _commonService.RoutesType, _commonService.RoutesVar, data, _commonService.RouteColorLookup); }
                            catch (Exception) { }

                            if (color != null)
                            {
                                feature.Properties().Add(HashKey + "_r", new JsonPrimitive(Integers[(int)color["r"]]));
                                feature.Properties().Add(HashKey + "_g", new JsonPrimitive(Integers[(int)color["g"]]));
                                feature.Properties().Add(HashKey + "_b", new JsonPrimitive(Integers[(int)color["b"]]));
                            }
                            else {
                                feature.Properties().Add(HashKey + "_r", new JsonPrimitive(Integers[0]));
                                feature.Properties().Add(HashKey + "_g", new JsonPrimitive(Integers[0]));
                                feature.Properties().Add(HashKey + "_b", new JsonPrimitive(Integers[0]));
                            }
                        }
                    }
                    // Later calls with the same key skip the fetch and only re-point the color
                    // expressions.
                    loadedColors.Add(HashKey);
                }
                InvokeOnMainThread(() =>
                {
                    try
                    {
                        // Reset may have run while colors were being computed.
                        if (!this.SegmentsLoaded) { return; }
                        // Pushes the features, now carrying the new properties, back into the
                        // sources so the expressions can read them.
                        PointSource.SetGeoJson(PointFeatures);
                        LineSource.SetGeoJson(LineFeatures);
                        // The color is read per feature from its HashKey properties, and the layer
                        // is made visible again after any earlier hiding.
                        SegmentLines.SetProperties(
                            PropertyFactory.LineColor(Expression.Rgb(Expression.Get(HashKey + "_r"), Expression.Get(HashKey + "_g"), Expression.Get(HashKey + "_b"))),
                            Vis
                        );
                        SegmentCircles.SetProperties(
                            PropertyFactory.CircleColor(Expression.Rgb(Expression.Get(HashKey + "_r"), Expression.Get(HashKey + "_g"), Expression.Get(HashKey + "_b"))),
                            Vis
                        );
                        SegmentLinesBackground.SetProperties(
                            _commonService.MapRouteBorder ? Vis : NVis
                        );
                        SegmentCirclesBackground.SetProperties(
                            _commonService.MapRouteBorder ? Vis : NVis
                        );
                    }
                    catch (Exception) { }
                });
            });
            // True means a new coloring was prepared. Its main-thread application may still be
            // pending when this returns.
            return true;
        }
    }
}
