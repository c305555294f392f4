/*
 * Contract for route view services. Synchronous lookups return JObject or JArray metadata by
 * group, segment or route. Asynchronous methods fetch metadata, bounding boxes and geometry for
 * lists of groups, and return color, worst, detail, weather and pavement results for long
 * timestamp windows. Weather and pavement queries take a count and an interval.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IRouteViewService
    {
        void ClearAll();

        /// <summary>
        /// Returns geometry as a raw string, unlike the parsed JObject lookups.
        /// </summary>
        string GetRawGeomForGroup(string group);
        // Fetch segment metadata

        Task<bool> FetchRouteViewMetadata(IList<String> groups);

        /// <summary>
        /// Takes a list of groups, whereas GetBboxForGroup takes a single group.
        /// </summary>
        Task<bool> FetchRouteViewBbox(IList<String> groups);

        JObject GetBboxForGroup(string group);

        JArray GetRouteViewMetadataForGroup(String groupName);

        JObject GetRouteViewMetadataForSegment(String segment);

        JObject GetRouteViewMetadataForRoute(String route);

        JArray GetSegmentsForRoute(String route);

        Task<bool> PrefetchMetadataForSegment(String segmentIdent);
        Task<bool> PrefetchGeometryForGroups(IList<String> groups);

        // Get route colors
        Task<JObject> GetRouteColors(long cTimestamp, long eTimestamp,  String group);

        // Get worst observations by route
        Task<JObject> GetRouteWorst(long startTimestamp, long endTimestamp, long cTimestamp, String group);

        // Get details by route and segment
        Task<JObject> GetRouteDetails(long cTimestamp, long startTimestamp, long endTimestamp, String group, String segmentId);

        // Get weather time series for segment
        Task<JObject> GetRouteWeatherData(String segmentIdent, long startTimestamp, int count, int interval);

        // Get pavement time series for segment/tile
        Task<JObject> GetRoutePavementData(String segmentIdent, long startTimestamp, String tile, String treatment, int count, int interval);

        String GetRouteSegmentNameDescription(String segmentIdent);

        /// <summary>
        /// Synchronous, so the color data and the lookup are passed in by the caller.
        /// </summary>
        JObject GetColorForRoute(String segmentId, String routeType, String routeVar, JObject colorData, JObject colorLookup);

        /// <summary>
        /// Returns a bare float array rather than a named type.
        /// </summary>
        float[] CentralLatLonForSegment(String segmentId);

		List<JObject> GetNearby(double latitude, double longitude, int count);
    }
}
