/*
 * Talks to a remote station service for METAR weather stations and shapes the JSON it returns.
 * FetchMetarMetadata must run first: it fills Metadata, Features, RawGeom and the Sites lookup,
 * which GetNearby and GetSiteWithGuid then read. The summary, history and latest-only fetches each
 * build a request URL the same way: the domain parts, the path and a JSON "item" template from
 * settings. Each sends it with the station API key header and returns the unescaped, parsed reply.
 * Fetch failures come back as false or an empty JObject instead of an exception.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using System.Net.Http;
using MDSS_Project.Services;

namespace MDSS_Project
{
    public class METARService : IMETARService
    {
        private IConnectionService _connectionService;
        private ICommonService _commonService;
        private IIndexService _indexService;
        private IRouteViewService _routeViewService;
        /// <summary>
        /// Known METAR variables with their display label and type; "round" is present only for
        /// numeric values, so callers must treat it as optional.
        /// </summary>
        public static List<Dictionary<string, string>> MetarVariables = new List<Dictionary<string, string>>()
        {
            new Dictionary<string, string>() {
                {"variable", "air_temperature"}, { "type", "atmospheric"}, { "pretty", "Air Temp"}, { "round", "1"}
            }, new Dictionary<string, string>() {
                { "variable", "dewpoint_temperature"}, { "type", "atmospheric"}, { "pretty", "Dew Point"}, { "round", "1"}
            }, new Dictionary<string, string>() {
                { "variable", "wind_speed_mph"}, { "type", "atmospheric"}, { "pretty", "Wind Speed"}, { "round", "1"}
            }, new Dictionary<string, string>() {
                { "variable", "wind_gust_mph"}, {"type", "atmospheric"}, { "pretty", "Wind Gust"}, { "round", "1"}
            }, new Dictionary<string, string>() {
                { "variable", "wind_direction_cardinal"}, { "type", "atmospheric"}, { "pretty", "Wind Direction"}
            }, new Dictionary<string, string>() {
                { "variable", "visibility"}, { "type", "atmospheric"}, { "pretty", "Visibility"}, { "round", "1"}
            }, new Dictionary<string, string>() {
                { "variable", "weather"}, { "type", "atmospheric"}, { "pretty", "Weather"}
            }, new Dictionary<string, string>() {
                { "variable", "cloud_cover_abbr"}, { "type", "atmospheric"}, { "pretty", "Cloud Cover"}
            }
        };

        /// <summary>
        /// Maps station guid to its feature object; filled by FetchMetarMetadata and emptied at the
        /// start of each fetch and by ClearAll.
        /// </summary>
        JObject Sites;

        public Dictionary<string, string> GetVariableWithName(string name)
        {
            // FirstOrDefault yields null when no entry has a matching "variable" value.
            return MetarVariables.FirstOrDefault(v => v["variable"].Equals(name));
        }

        public METARService(IConnectionService connectionService, ICommonService commonService, IIndexService indexService, IRouteViewService routeViewService)
        {
            _connectionService = connectionService;
            _commonService = commonService;
            _indexService = indexService;
            _routeViewService = routeViewService;
        }

        public JObject Metadata { get; private set; }
        public JArray Features { get; private set; }
        public string RawGeom { get; private set; }
        private string MetadataLocation = "";
        private string MetadataLocationCanada = "";
        private string MetadataLocationMap = "";

        /// <summary>
        /// Resets to empty containers rather than null, so readers such as GetNearby can still
        /// enumerate after a clear.
        /// </summary>
        public void ClearAll()
        {
            Metadata = new JObject();
            Features = new JArray();
            RawGeom = "";
            Sites = new JObject();
        }


        public async Task<bool> FetchMetarMetadata(IList<string> groups)
        {
            // Reset before the request so guids from an earlier group do not survive into this
            // result.
            Sites = new JObject();

            JObject metadataItems = (JObject)_commonService.AllSettings["metadata_items"]["metar_map"];
            // Only the first group's bounding box is used to limit the query.
            var bbox = _routeViewService.GetBboxForGroup(groups[0]);
            // Closed ring of [lon, lat] pairs going NE, SE, SW, NW corners, written into the
            // metadata item template before it is serialized into the URL.
            metadataItems["polygon"] = new JArray { new JArray { (double)bbox["max_lon"], (double)bbox["max_lat"] }, new JArray { (double)bbox["max_lon"], (double)bbox["min_lat"] }, new JArray { (double)bbox["min_lon"], (double)bbox["min_lat"] }, new JArray { (double)bbox["min_lon"], (double)bbox["max_lat"] } };
            MetadataLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + Uri.EscapeUriString(metadataItems.ToString());

            // The request task starts here but is awaited inside the try, so network errors are
            // still caught below.
            var res = _connectionService.GetWithDisposable(MetadataLocation, new Dictionary<string, string> { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });

            try
            {
                // The body is URL-unescaped before parsing; any failure from here on clears
                // Features and returns false, though Metadata and Sites may keep what was set
                // before the failure.
                Metadata = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await res));
                Features = (JArray)Metadata["features"];

                foreach (JObject feature in Features)
                {
                    feature["properties"]["mode"] = "metar";
                    feature["properties"]["mdss"] = true;
                    // Copies the GeoJSON geometry into properties so consumers that only see
                    // properties still get the position.
                    feature["properties"]["coordinates"] = feature["geometry"]["coordinates"];
                    feature["properties"]["recent_key"] = "metar_" + feature["properties"]["guid"]?.ToString();

                    // A repeated guid overwrites the earlier feature in the lookup.
                    Sites[(string)feature["properties"]["guid"]] = feature;
                }

                // Serialized after the loop, so the raw geometry includes the added mode, mdss,
                // coordinates and recent_key fields.
                RawGeom = JsonConvert.SerializeObject(Metadata);
            }
            catch (Exception) { Features = new JArray(); return false; }

            return true;
        }

        public List<JObject> GetNearby(double latitude, double longitude, int count)
        {
            // Distance is plain Euclidean distance in degrees, with coordinates in GeoJSON [lon,
            // lat] order; for example, a query at 44, -92 and a station at 45, -93 give sqrt(1 +
            // 1) ≈ 1.41, which is inside the 2.0 cutoff. The Where is lazy, so nearby_distance is
            // written onto the shared feature objects only when the loop below enumerates it.
            var filtered = Features.Where(arg =>
            {
                var feature = (JObject)arg;
                var coordinates = (JArray)feature["geometry"]["coordinates"];
                var sLat = (double)coordinates[1];
                var sLon = (double)coordinates[0];

                var distance = Math.Sqrt(Math.Pow(latitude - sLat, 2) + Math.Pow(longitude - sLon, 2));
                feature["nearby_distance"] = distance;

                return distance < 2.0;
            });

            var stations = new List<JObject>();
            foreach (var station in filtered)
            {
                stations.Add((JObject)station);
            }

            // Ascending by distance, so the closest stations come first before trimming.
            stations.Sort((x, y) => ((double)x["nearby_distance"]).CompareTo((double)y["nearby_distance"]));

            // Returns at most count stations; fewer when not enough fall within the cutoff.
            if (stations.Count >= count)
            {
                return stations.GetRange(0, count);
            }
            else
            {
                return stations;
            }
        }


        public async Task<JObject> FetchMetarSummaryData(long timestamp)
        {
            // The summary window covers the three hours (10800 s) before the given time.
            long startTime = timestamp - 10800;

            // When the requested time is the index's current time, the end is pushed 600 s later;
            // for example, 1,000,000 gives a window of 989,200 to 1,000,600.
            if (this._indexService.GetIndexCurrentTimestamp() == timestamp)
                timestamp += 600;

            // The area comes from the signed-in user's MDSS group, resolved from the container,
            // not from a parameter.
            var bbox = _routeViewService.GetBboxForGroup(Mvx.Resolve<IAuthenticationService>().GetMDSSGroup());
            var polygon = new JArray { new JArray { (double)bbox["max_lon"], (double)bbox["max_lat"] }, new JArray { (double)bbox["max_lon"], (double)bbox["min_lat"] }, new JArray { (double)bbox["min_lon"], (double)bbox["min_lat"] }, new JArray { (double)bbox["min_lon"], (double)bbox["max_lat"] } };
            // The settings template takes {0} start, {1} end, {2} the selected METAR variable and
            // {3} the polygon JSON.
            var summaryItems = string.Format(
                (string)_commonService.AllSettings["data_items_breadth"]["metar"],
                    startTime,
                    timestamp,
                    _commonService.MetarVariable,
                    polygon.ToString());
            var SummaryLocation =
                (string)_commonService.AllSettings["stations_domain1"] +
                (string)_commonService.AllSettings["stations_domain2"] +
                (string)_commonService.AllSettings["stations_path"] +
                "?item=" + Uri.EscapeUriString(summaryItems);

            try
            {
                var res = await _connectionService.GetWithDisposable(SummaryLocation, new Dictionary<string, string> { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });

                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(res));
            }
            catch (Exception) { }

            return new JObject();
        }


        public async Task<JObject> FetchMetarHistoryData(long latestTimestamp, JArray deviceGuids, long earliestTimestamp = -1)
        {
            // The default look-back is 87000 s, that is 24 hours plus 10 minutes.
            if (earliestTimestamp == -1)
                earliestTimestamp = latestTimestamp - 87000;

            try
            {
                var historyItems = string.Format((string)_commonService.AllSettings["data_items_depth"]["metar"],
                    earliestTimestamp,
                    latestTimestamp,
                    deviceGuids.ToString()
                );

                var HistoryLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + Uri.EscapeUriString(historyItems);
                var res = await _connectionService.GetWithDisposable(HistoryLocation, new Dictionary<string, string> { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });
                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(res));
            }
            catch (Exception) { }

            return new JObject();
        }

        public async Task<JObject> GetMETARLatestOnly(long latestStartTime, JArray deviceGuids)
        {
            // Formatting happens before the try, so a malformed template throws to the caller; the
            // window is the three hours ending at latestStartTime.
            var METARItems = string.Format(_commonService.AllSettings["data_items_depth_latest_only"]["metar"].ToString(),
                latestStartTime - 10800,
                latestStartTime,
                deviceGuids);

            var METARLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + Uri.EscapeUriString(METARItems);

            JObject latest = new JObject();
            try
            {
                var metarResponse = await _connectionService.GetWithDisposable(METARLocation, new Dictionary<string, string> { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });
                latest = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(metarResponse));
            }
            catch (Exception) { }

            return latest;
        }

        public JObject GetSiteWithGuid(string guid)
        {
            // The JObject indexer gives null for an unknown guid, so this returns null rather than
            // throwing once a fetch has run.
            return (JObject)Sites[guid];
        }
    }
}
