/*
 * Fetches route metadata, bounding boxes and GeoJSON geometry for named groups from the route
 * weather API and keeps them in memory, then answers lookups and per-segment forecast, color and
 * pavement requests from that data. FetchRouteViewMetadata should run first: it fills Metadata
 * with one entry per segment_ident, and the other prefetch methods and lookups read or extend
 * those entries. PrefetchGeometryForGroups and PrefetchMetadataForSegment merge extra properties
 * into the same entries, and FetchRouteViewBbox fills BBoxes independently. Every request goes
 * through _commonService.GetURLWithEnv and _connectionService.GetWithCache. Each response is
 * URL-unescaped before JSON parsing. ClearAll resets all three stores.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class RouteViewService : IRouteViewService
    {
        /// <summary>
        /// Segment entries keyed in practice by segment_ident; each carries a "groups" array naming
        /// every group whose metadata listed it.
        /// </summary>
        JArray Metadata;
        /// <summary>
        /// Group name to the serialized, tagged GeoJSON string stored by PrefetchGeometryForGroups.
        /// </summary>
        JObject RawGeom;
        /// <summary>
        /// Group name to the bounding box object as returned by the bbox endpoint.
        /// </summary>
        Dictionary<string, JObject> BBoxes;

        public string GetRawGeomForGroup(string group)
        {
            // The JObject indexer yields null for a group that was never stored, and the string
            // cast then gives null.
            return (string)RawGeom[group];
        }

        public JObject GetBboxForGroup(string group)
        {
            // The dictionary indexer throws KeyNotFoundException if FetchRouteViewBbox has not
            // stored this group; the padded copy leaves the stored box unchanged.
            JObject bbox = BBoxes[group];
            // Each edge is widened by 2.5 degrees: min_lat 40.0 and max_lat 42.0 become 37.5 and
            // 44.5.
            return new JObject {
                { "min_lat", (float)bbox["min_lat"] - 2.5f },
                { "max_lat", (float)bbox["max_lat"] + 2.5f},
                { "min_lon", (float)bbox["min_lon"] - 2.5f },
                { "max_lon", (float)bbox["max_lon"] + 2.5f}
            };
        }

        string RouteBboxLoacation = "http://wx-api{0}{1}.routeweather.example/mobile/route/bbox.pl?group={2}";
        string RouteColorLocation = "https://wx-api{0}{1}.routeweather.example/routes/routeColors.pl?c_time={2}&e_time={3}&group={4}&savedstorm={5}";
        string RouteWorstLocation = "https://wx-api{0}{1}.routeweather.example/routes/routeWorst.pl?start_time={2}&end_time={3}&c_time={4}&group={5}&savedstorm={6}";
        string RouteDetailsLocation = "https://wx-api{0}{1}.routeweather.example/routes/routeDetails.pl?start_time={2}&end_time={3}&c_time={4}&group={5}&segment_id={6}&savedstorm={7}";

        string MetadataForGroupLocation = "https://wx-api{0}{1}.routeweather.example/mobile/route/metadata.pl?group={2}&v={3}";
        string DetailedMetadataForRoute = "https://wx-api{0}{1}.routeweather.example/mobile/route/metadata_detailed.pl?route_ident={2}";

        string GeometryForGroup = "https://wx-api{0}{1}.routeweather.example/mobile/route/geom.pl?group={2}";

        string WeatherDataLocation = "https://wx-api{0}{1}.routeweather.example/get_wxdatastruct.pl?source=route_view&ident={2}&start_time={3}&count={4}&interval={5}&unit_scheme=english";
        string RoadDataLocation = "https://wx-api{0}{1}.routeweather.example/get_wxdatastruct.pl?source=route_view&ident={2}&start_time={3}&tile={4}&treatment={5}&count={6}&interval={7}&unit_scheme=english&route={8}&username={9}";


        private IConnectionService _connectionService;
        private ICommonService _commonService;
        private IIndexService _indexService;

        /// <summary>
        /// The stores start empty, so lookups made before any fetch find no data instead of hitting
        /// null fields.
        /// </summary>
        public RouteViewService(IConnectionService connectionService, ICommonService commonService, IIndexService indexService)
        {
            _connectionService = connectionService;
            _commonService = commonService;
            _indexService = indexService;

            //Initializes metadata to empty
            Metadata = new JArray();
            RawGeom = new JObject();
            BBoxes = new Dictionary<string, JObject>();
        }

        /// <summary>
        /// Clears all cache of existing data.
        /// </summary>
        public void ClearAll()
        {
            // New empty collections replace the old ones, so every prefetch must be repeated;
            // GetBboxForGroup throws until FetchRouteViewBbox runs again.
            Metadata = new JArray();
            RawGeom = new JObject();
            BBoxes = new Dictionary<string, JObject>();
        }

        /// <summary>
        /// Adds group-level GIS metadata to Metadata
        /// </summary> 
        public async Task<bool> FetchRouteViewMetadata(IList<string> groups)
        {       
            // All requests are started before any is awaited, so the downloads overlap while
            // results are still processed in input order.
            List<Task<string>> reqs = new List<Task<string>>();
            foreach (string group in groups)
            {
                string endpoint = _commonService.GetURLWithEnv(MetadataForGroupLocation, new List<string> { group, _commonService.VersionString });
                reqs.Add(_connectionService.GetWithCache(endpoint));
            }

            foreach (var req in reqs)
            {
                JArray result = null;
                try
                {
                    // A failed request or unparsable body skips that group silently; the method
                    // still returns true.
                    result = JsonConvert.DeserializeObject<JArray>(Uri.UnescapeDataString(await req));
                }
                catch(Exception)
                {
                    continue;
                }

                foreach (JObject segment in result)
                {
                    // A segment already stored from an earlier group gets this group's name
                    // appended: segment S seen in group A and then in group B ends with groups
                    // ["A","B"]. Fetching the same group twice appends its name twice.
                    var existingMatches = Metadata.Where(a => a["segment_ident"].Equals(segment["segment_ident"]));
                    if (existingMatches.Count() > 0)
                    {
                        foreach (JObject existingSegment in existingMatches)
                        {
                            ((JArray)existingSegment["groups"]).Add(segment["group_name"]);
                        }
                    }
                    else
                    {
                        // For a first sighting, group_name becomes a one-element groups array and
                        // the parsed object itself is stored.
                        JArray groupsForSegment = new JArray(segment["group_name"]);
                        segment["groups"] = groupsForSegment;
                        segment.Remove("group_name");
                        Metadata.Add(segment);
                    }
                }
            }

            return true;
        }

        public List<JObject> GetNearby(double latitude, double longitude, int count)
        {
            // Distance is Euclidean in degrees, not a ground distance. Center (41,-104) against
            // point (40,-105) gives sqrt(2) ≈ 1.41 and is kept, because only entries under 2 pass.
            // The Where is lazy and runs at the loop below, writing nearby_distance onto every
            // scanned Metadata entry, including rejected ones.
            IEnumerable<JToken> routesWithDistanceSorted = Metadata.Where(arg => {
                var item = (JObject)arg;
                double lat = (double)item["central_latitude"];
                double lon = (double)item["central_longitude"];
                double dist = Math.Sqrt(
                    Math.Pow(latitude - lat, 2) +
                    Math.Pow(longitude - lon, 2)
                );
                item["nearby_distance"] = dist;
                return dist < 2;
            }).OrderBy(arg => (double)arg["nearby_distance"]);

            List<JObject> result = new List<JObject>();
            HashSet<string> seenIds = new HashSet<string>();
            // Entries arrive nearest first, so only the closest segment of each route_ident is
            // kept, giving one entry per route. The returned objects are the cached entries
            // themselves.
            foreach (JObject item in routesWithDistanceSorted)
            {
                if (!seenIds.Contains((string)item["route_ident"]))
                {
                    seenIds.Add((string)item["route_ident"]);
                    result.Add(item);
                }
            }

            result.Sort((x, y) => {
                return (double)x["nearby_distance"] - (double)y["nearby_distance"] < 0 ? -1 : 1;
            });
            // Fewer matches than count returns all of them, and a count of 0 returns an empty
            // list. A negative count reaches GetRange, which throws.
            if (result.Count >= count)
            {
                return result.GetRange(0, count);
            }
            else
            {
                return result;
            }
        }

        /// <summary>
        /// Adds route-level bounding box/center metadata to Metadata
        /// </summary> 
        public async Task<bool> FetchRouteViewBbox(IList<string> groups)
        {
            
            // Keyed by group, so a repeated group name in the input makes Add throw
            // ArgumentException.
            Dictionary<string, Task<string>> reqs = new Dictionary<string, Task<string>>();
            foreach(string group in groups)
            {
                reqs.Add(group, _connectionService.GetWithCache(_commonService.GetURLWithEnv(RouteBboxLoacation, new List<string> { group })));
            }

            foreach(var req in reqs)
            {
                JObject result = null;
                try
                {
                    result = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await req.Value));
                }
                catch (Exception)
                {
                    continue;
                }
                

                try
                {
                    // Add throws when the group is already stored, for example on a second call
                    // without ClearAll; the catch keeps the first box.
                    BBoxes.Add(req.Key, result);
                }
                catch(Exception) { }
            }

            return true;
        }

        /// <summary>
        /// Returns a metadata array for a specific group for importing on a map
        /// </summary> 
        public JArray GetRouteViewMetadataForGroup(string groupName)
        {
            // Entries whose groups array holds the exact name are selected. Because these entries
            // already belong to Metadata, Json.NET places copies in the new array, so edits to the
            // result leave the cache untouched.
            return new JArray(Metadata.Where(z =>
                ((JArray)z["groups"]).FirstOrDefault(j => j.ToString().Equals(groupName)) != null
            ));
        }

        /// <summary>
        /// Returns a metadata JObject pertaining to a specific segment
        /// </summary> 
        public JObject GetRouteViewMetadataForSegment(string segment)
        {
            // The last match wins, and null is returned when the segment is unknown.
            // FetchRouteViewMetadata keeps a single entry per segment_ident, so normally there is
            // at most one match.
            var items = Metadata.Where(x => ((string)x["segment_ident"]).Equals(segment));
            JObject result = null;
            foreach(JToken item in items)
            {
                result = (JObject)item;
            }
            return result;
        }


        public JObject GetRouteViewMetadataForRoute(string route)
        {
            // Returns the first segment entry found for the route, which carries the route-level
            // fields, or null if none.
            var items = Metadata.Where(x => ((string)x["route_ident"]).Equals(route));
            JObject result = null;
            foreach (JToken item in items)
            {
                result = (JObject)item;
                break;
            }
            return result;
        }

        public JArray GetSegmentsForRoute(string route)
        {
            // Returns an empty array for an unknown route. The added entries are copies, for the
            // same parent reason as in GetRouteViewMetadataForGroup.
            var items = Metadata.Where(x => ((string)x["route_ident"]).Equals(route));
            JArray result = new JArray();
            foreach (JObject item in items)
            {
                result.Add(item);
            }
            return result;
        }

        /// <summary>
        /// Downloads and saves the metadata for a segment in the instance
        /// </summary> 
        public async Task<bool> PrefetchMetadataForSegment(string segmentIdent)
        {
            string segmentIdentRestrict = segmentIdent;
            // Presence of "forecast types" marks an entry that has already received the detailed
            // merge, so no request is made.
            if(Metadata.Where(x => ((string)x["segment_ident"]).Equals(segmentIdentRestrict)).Where(x => x["forecast types"] != null).Count() > 0)
            {
                return true;
            }
            // The segment must already be in Metadata; otherwise First throws
            // InvalidOperationException.
            string route = Metadata.Where(x => ((string)x["segment_ident"]).Equals(segmentIdentRestrict)).Select(x => x["route_ident"]).First().ToString();

            // Unlike the group fetches, a failed request or bad JSON here propagates to the
            // caller.
            string resp = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(DetailedMetadataForRoute, new List<string> { route })
            );

            var result = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(resp));

            // The response is keyed by segment ident for the whole route. One call therefore
            // extends every segment of that route, and later calls for its sibling segments return
            // early.
            foreach(var segmentDetailed in result)
            {
                string segment = segmentDetailed.Key;
                JObject extended = (JObject)segmentDetailed.Value;
                foreach(var existing in Metadata.Where(x => ((string)x["segment_ident"]).Equals(segment)))
                {
                    ((JObject)existing).Merge(extended);
                }
            }

            return true;

        }

        /// <summary>
        /// Downloads and saves the route geometry for a group in the instance
        /// </summary> 
        public async Task<bool> PrefetchGeometryForGroups(IList<string> groups)
        {

            // Requests start together, and duplicate group names make Add throw, as in
            // FetchRouteViewBbox.
            Dictionary<string, Task<string>> reqs = new Dictionary<string, Task<string>>();
            foreach(string group in groups)
            {
                string locationToFetch = _commonService.GetURLWithEnv(GeometryForGroup, new List<string> { group });
                reqs.Add(group, _connectionService.GetWithCache(locationToFetch));
            }

            var downloaded = new Dictionary<string, bool>();

            foreach (var res in reqs)
            {
                string rawFeatures = "";
                JObject CoordinatesForGroup = null;
                try
                {
                    rawFeatures = await res.Value;
                    CoordinatesForGroup = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(rawFeatures));

                    // Tagging depends on Metadata being loaded. For an unknown segment,
                    // route_ident becomes null and recent_key becomes "route_"; a route_ident of
                    // "R7" gives "route_R7".
                    foreach (JObject group_feature in CoordinatesForGroup["features"])
                    {
                        JObject metadataForFeature = GetRouteViewMetadataForSegment((string)group_feature["properties"]["segment_ident"]);
                        group_feature["properties"]["mode"] = "route";
                        group_feature["properties"]["mdss"] = true;
                        group_feature["properties"]["route_ident"] = (string)metadataForFeature?["route_ident"];
                        group_feature["properties"]["recent_key"] = "route_" + (string)metadataForFeature?["route_ident"];
                    }

                    rawFeatures = JsonConvert.SerializeObject(CoordinatesForGroup);
                    // Add throws if the group is already stored. The catch then skips this group
                    // entirely, including the merge below, so a repeat call without ClearAll
                    // leaves the earlier geometry in place.
                    RawGeom.Add(res.Key, rawFeatures);
                }
                catch (Exception)
                {
                    continue;
                }

                // downloaded is shared across all groups. A segment that appears in several groups
                // is therefore merged only from the first feature seen.
                foreach (JObject feature in (JArray)CoordinatesForGroup["features"])
                {
                    string segment = (string)feature["properties"]["segment_ident"];
                    if (downloaded.ContainsKey(segment)){
                        continue;
                    }
                    else{
                        downloaded.Add(segment, true);
                    }
                    // Merging copies the feature's members, including its geometry and tagged
                    // properties, onto each matching metadata entry.
                    foreach(var existing in Metadata.Where(x => ((string)x["segment_ident"]).Equals(segment)))
                    {
                        ((JObject)existing).Merge(feature);
                    }
                }



            }

            return true;
        }

        public async Task<JObject> GetRouteColors(long cTimestamp, long eTimestamp, string group)
        {
            string key = cTimestamp.ToString() + "_" + eTimestamp.ToString() + "_" + group;
            // The saved-storm mode flag is sent as "1" or "0", so a cached response for one mode
            // is not reused for the other.
            string location = _commonService.GetURLWithEnv(RouteColorLocation, new List<string> { cTimestamp.ToString(), eTimestamp.ToString(), group, _indexService.SavedStormCannedMode ? "1" : "0" });

            DateTime expiration = DateTime.Now.AddDays(2);
            return await FetchFromCacheOrInternet(key, location, expiration);
        }

        public async Task<JObject> GetRouteWorst(long startTimestamp, long endTimestamp, long cTimestamp, string group)
        {
            string key = startTimestamp.ToString() + "_" + endTimestamp.ToString() + "_" + cTimestamp.ToString() + "_" + group;
            string location = _commonService.GetURLWithEnv(RouteWorstLocation, new List<string> { startTimestamp.ToString(), endTimestamp.ToString(), cTimestamp.ToString(), group, _indexService.SavedStormCannedMode ? "1" : "0" });
            DateTime expiration = DateTime.Now.AddDays(2);

            return await FetchFromCacheOrInternet(key, location, expiration);
        }

        public async Task<JObject> GetRouteDetails(long cTimestamp, long startTimestamp, long endTimestamp, string group, string segmentId)
        {
            string key = segmentId + "_" + startTimestamp.ToString() + "_" + endTimestamp.ToString() + "_" + cTimestamp.ToString() + "_" + group;
            string location = _commonService.GetURLWithEnv(RouteDetailsLocation, new List<string> { startTimestamp.ToString(), endTimestamp.ToString(), cTimestamp.ToString(), group, segmentId, _indexService.SavedStormCannedMode ? "1" : "0" });
            DateTime expiration = DateTime.Now.AddDays(2);

            return await FetchFromCacheOrInternet(key, location, expiration);
        }

        public async Task<JObject> GetRouteWeatherData(string segmentIdent, long startTimestamp, int count, int interval)
        {
            string key = "route_weather_" + segmentIdent + "_" + startTimestamp.ToString() + "_" + count.ToString() + "_" + interval.ToString();
            string location = _commonService.GetURLWithEnv(WeatherDataLocation, new List<string> { segmentIdent, startTimestamp.ToString(), count.ToString(), interval.ToString() });
            // The saved-storm argument is appended after templating, so it follows the fixed
            // unit_scheme parameter.
            DateTime expiration = DateTime.Now.AddMinutes(10);

            if (_indexService.SavedStormCannedMode)
            {
                location += _indexService.GenerateSavedStormArgument();
            }

            return await FetchFromCacheOrInternet(key, location, expiration);
        }

        public async Task<JObject> GetRoutePavementData(string segmentIdent, long startTimestamp, string tile, string treatment, int count, int interval)
        {
            string key = "route_weather_" + segmentIdent + "_" + startTimestamp.ToString() + "_" + tile + "_" + treatment + "_" + count.ToString() + "_" + interval.ToString();

            // The segment must be in Metadata; an unknown segment makes the indexer on null throw
            // NullReferenceException.
            string route = (string)GetRouteViewMetadataForSegment(segmentIdent)["route_ident"];
            // The user id is resolved from the MvvmCross container on every call, not held as a
            // dependency.
            string username = Mvx.Resolve<IAuthenticationService>().GetUserId();

            // A null tile is sent as an empty value so that the tile parameter stays in the query.
            string location = _commonService.GetURLWithEnv(RoadDataLocation, new List<string> { segmentIdent, startTimestamp.ToString(), tile ?? "", treatment, count.ToString(), interval.ToString(), route, username });
            DateTime expiration = DateTime.Now.AddMinutes(1);

            if (_indexService.SavedStormCannedMode)
            {
                location += _indexService.GenerateSavedStormArgument();
            }

            return await FetchFromCacheOrInternet(key, location, expiration);
        }

        private async Task<JObject> FetchFromCacheOrInternet(string key, string location, DateTime expiration)
        {
            // Only location drives the request. Network or parse errors propagate to the caller.
            return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetWithCache(location)));
        }

        public string GetRouteSegmentNameDescription(string segmentIdent)
        {
            JObject segmentMetadata = GetRouteViewMetadataForSegment(segmentIdent);
            // Missing fields concatenate as empty text, while an unknown segment throws on the
            // null metadata. Sample output: "I-70: Eastbound\nSeg 3: Mile 10-20".
            return segmentMetadata["route_name"] + ": " + segmentMetadata["route_description"] + "\n" + segmentMetadata["segment_name"] + ": " + segmentMetadata["segment_description"];
        }

        public JObject GetColorForRoute(string segmentId, string routeType, string routeVar, JObject colorData, JObject colorLookup)
        {
            //Get the current value for ti_wind_speed[15] for instance
            string val = (string)colorData[segmentId][routeType]["value"][routeVar];

            //Look up the color, description, and color key information for that value
            JObject colorTemplate = (JObject)colorLookup[routeVar];
            //If there are buckets in the lookup information, perform a bucket lookup
            if (colorTemplate.ContainsKey("buckets"))
            {
                // Bucketed values must be numeric in invariant format; non-numeric text throws
                // FormatException.
                float val_float = float.Parse(val, CultureInfo.InvariantCulture);
                foreach (JObject bucket in (JArray)colorTemplate["buckets"])
                {
                    // Lower bounds are exclusive and upper bounds inclusive. With buckets (0,10]
                    // "low" and (10,20] "mid", 10 maps to "low" and 10.5 to "mid".
                    if (val_float > (float)bucket["lower"] && val_float <= (float)bucket["upper"])
                    {
                        val = (string)bucket["key"];
                        break;
                    }
                }
            }

            // Without buckets the raw value is the key. A bucketed value that matches no bucket
            // stays as its number text, so the lookup usually yields null.
            return (JObject)colorTemplate[val];
        }

        public float[] CentralLatLonForSegment(string segmentId)
        {
            JObject routeMetadata = GetRouteViewMetadataForSegment(segmentId);
            // The center fields are parsed with the invariant culture so that a decimal point
            // reads the same under any device locale.
            return new float[] { float.Parse((string)routeMetadata["central_latitude"], CultureInfo.InvariantCulture), float.Parse((string)routeMetadata["central_longitude"], CultureInfo.InvariantCulture) };
        }
    }
}
