/*
 * Loads road weather station (RWIS) metadata and readings from a stations web endpoint and answers
 * lookups over them. FetchRwisMetadata has to run first, because it fills Features, Sites,
 * Metadata and RawGeom, which GetSiteWithGuid, GetMetadataForIdent and GetNearby then read. Each
 * fetch builds its URL from _commonService.AllSettings by filling a query template with a time
 * window and either a bounding-box polygon or device guids. It sends the request with an x-api-key
 * header and parses the unescaped response; the data fetches return an empty JObject on any
 * failure. The sensor helpers pick atmospheric, surface and subsurface devices out of a site's
 * "devices" array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class RWISService : IRWISService
    {
        //instance members
        private IConnectionService _connectionService;
        private ICommonService _commonService;
        private IIndexService _indexService;
        private IRouteViewService _routeViewService;

        /// <summary>
        /// Each entry has "variable", "type" and "pretty"; "round" appears only on numeric
        /// readings. Every rwis_sfc entry also has "surface_type", because the same variable name
        /// occurs once for pavement and once for deck.
        /// </summary>
        public static List<Dictionary<string, string>> RwisVariables = new List<Dictionary<string, string>>()
        {
            new Dictionary<string, string>()
            {
                { "variable", "air_temperature" },
                { "type", "rwis_atmos" },
                { "pretty", "Air Temp" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "dewpoint_temperature" },
                { "type", "rwis_atmos" },
                { "pretty", "Dew Point" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "wind_speed_mph" },
                { "type", "rwis_atmos" },
                { "pretty", "Wind Speed" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "wind_gust_mph" },
                { "type", "rwis_atmos" },
                { "pretty", "Wind Gust" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "wind_direction_cardinal" },
                { "type", "rwis_atmos" },
                { "pretty", "Wind Direction" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "visibility" },
                { "type", "rwis_atmos" },
                { "pretty", "Visibility" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "precip_type" },
                { "type", "rwis_atmos" },
                { "pretty", "Precip Type" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "surface_temperature" },
                { "type", "rwis_sfc" },
                { "surface_type", "pavement" },
                { "pretty", "Pavement Temp" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "surface_condition" },
                { "type", "rwis_sfc" },
                { "surface_type", "pavement" },
                { "pretty", "Pavement Condition" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "friction" },
                { "type", "rwis_sfc" },
                { "surface_type", "pavement" },
                { "pretty", "Pavement Friction" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "surface_temperature" },
                { "type", "rwis_sfc" },
                { "surface_type", "deck" },
                { "pretty", "Bridge Temp" },
                { "round", "1" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "surface_condition" },
                { "type", "rwis_sfc" },
                { "surface_type", "deck" },
                { "pretty", "Bridge Condition" },
            },
            new Dictionary<string, string>()
            {
                { "variable", "friction" },
                { "type", "rwis_sfc" },
                { "surface_type", "deck" },
                { "pretty", "Bridge Friction" },
            }
        };

        /// <summary>
        /// Finds the first table entry that matches, or returns null. For rwis_atmos the surface
        /// argument is ignored. For other types a null surface matches any surface, so the pavement
        /// entry wins because it comes first: ("friction", "rwis_sfc") gives "Pavement Friction",
        /// and ("friction", "rwis_sfc", "deck") gives "Bridge Friction".
        /// </summary>
        public Dictionary<string, string> GetVariableWithName(string name, string type, string surface = null)
        {
            if (type.Equals("rwis_atmos"))
            {
                return RwisVariables.FirstOrDefault((v) => v["variable"].Equals(name) && v["type"].Equals(type));
            }
            // The type test comes before the "surface_type" lookup, so the short-circuit keeps
            // atmos entries, which lack that key, from being indexed.
            return RwisVariables.FirstOrDefault((v) => v["variable"].Equals(name) && v["type"].Equals(type) && (surface == null || v["surface_type"].Equals(surface)));
        }

        /// <summary>
        /// Maps each site guid to its feature object, the same instance stored in Features. It
        /// stays null until ClearAll or FetchRwisMetadata runs, so GetSiteWithGuid would throw
        /// before then.
        /// </summary>
        private JObject Sites; //guid:StationInfoElement
        public JObject Metadata { get; private set; }
        public JArray Features { get; private set; }
        public string RawGeom { get; private set; }
        private string MetadataLocation = "";
        private string MetadataLocationMap = "";

        public JObject GetSiteWithGuid(string guid)
        {
            // An unknown guid yields null rather than an exception.
            return (JObject)Sites[guid];
        }

        public RWISService(IConnectionService connectionService,
                           ICommonService commonService,
                           IIndexService indexService,
                           IRouteViewService routeViewService)
        {
            _connectionService = connectionService;
            _commonService = commonService;
            _indexService = indexService;
            _routeViewService = routeViewService;
        }

        public void ClearAll()
        {
            // Resets everything to empty values, so later lookups find nothing instead of stale
            // sites.
            Metadata = new JObject(); Features = new JArray(); Sites = new JObject(); RawGeom = "";
        }

        //this function loads basic metadata on all the stations in a certain area
        //which is necessary to assemble our initial map.
        public async Task<bool> FetchRwisMetadata(IList<string> groups)
        {
            // Sites is reset before the request, so a failed fetch leaves no old sites behind;
            // Metadata keeps its previous value.
            Sites = new JObject();
            // The indexer returns the stored settings token, so the polygon below is written into
            // that shared settings entry and overwritten on every call.
            JObject metadataItems = (JObject)_commonService.AllSettings["metadata_items"]["rwis_map"];
            // Only the first group sets the area; an empty list throws here, outside the try.
            JObject bbox = _routeViewService.GetBboxForGroup(groups[0]);
            // The corners are [lon, lat] pairs, in the order NE, SE, SW, NW.
            metadataItems["polygon"] = new JArray()
            {
                new JArray() { (double) bbox["max_lon"], (double) bbox["max_lat"] },
                new JArray() { (double) bbox["max_lon"], (double) bbox["min_lat"] },
                new JArray() { (double) bbox["min_lon"], (double) bbox["min_lat"] },
                new JArray() { (double) bbox["min_lon"], (double) bbox["max_lat"] }
            };
            MetadataLocation = $"{_commonService.AllSettings["stations_domain1"]}" +
                               $"{_commonService.AllSettings["stations_domain2"]}" +
                               $"{_commonService.AllSettings["stations_path"]}" +
                               $"?item={Uri.EscapeUriString(metadataItems.ToString())}";
            // The request starts here but is awaited inside the try, so network failures are
            // caught below.
            var task = _connectionService.GetWithDisposable(MetadataLocation,
                                                            headers: new Dictionary<string, string>() {
                                                                { "x-api-key", (string) _commonService.AllSettings["stations_api_key"]}
                                                            });
            try
            {
                Metadata = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await task));
                Features = (JArray)Metadata["features"];

                // Each feature is tagged for the map and indexed by guid. Since Sites holds the
                // same objects, the changes are visible through both Features and Sites.
                foreach (JObject feature in Features)
                {
                    feature["properties"]["mode"] = "rwis";
                    feature["properties"]["mdss"] = true;
                    feature["properties"]["coordinates"] = feature["geometry"]["coordinates"];
                    feature["properties"]["recent_key"] = "rwis_" + feature["properties"]["guid"];
                    Sites[(string)feature["properties"]["guid"]] = feature;
                }
                // Serialized after the tagging, so RawGeom includes the added properties.
                RawGeom = JsonConvert.SerializeObject(Metadata);
            }
            catch (Exception)
            {
                // On failure Features is emptied and false is returned. Sites may still hold the
                // entries added before the error.
                Features = new JArray();
                return false;
            }
            return true;
        }

        public JObject GetMetadataForIdent(string guid)
        {
            // Returns the first feature whose guid matches, or null if there is none.
            IEnumerable<JToken> features = Features.Where(arg1 => ((string)arg1["properties"]["guid"]).Equals(guid));
            JObject output = null;
            foreach (JToken item in features)
            {
                output = (JObject)item; break;
            }
            return output;
        }

        public List<JObject> GetNearby(double latitude, double longitude, int count)
        {
            // Where is lazy, so this lambda runs, and writes "nearby_distance" onto each site,
            // only when the foreach below enumerates it.
            IEnumerable<JToken> features = Features.Where(arg => {
                JObject site = (JObject)arg;
                JArray location = (JArray)site["geometry"]["coordinates"];
                double siteLat = (double)location[1];
                double siteLong = (double)location[0];
                // Plain Euclidean distance in degrees, not miles or kilometres. Example: query
                // (43, -92) and site (44, -93) give sqrt(1 + 1) ≈ 1.41, which is under 2.0, so the
                // site is kept.
                double dist = Math.Sqrt(Math.Pow(latitude - siteLat, 2) + Math.Pow(longitude - siteLong, 2));
                site["nearby_distance"] = dist;
                return dist < 2.0;
            });

            List<JObject> outList = new List<JObject>();
            foreach (JToken f in features)
            {
                outList.Add((JObject)f);
            }
            // Ascending by distance. The comparer never returns 0, so equal distances get an
            // arbitrary order.
            outList.Sort((x, y) => (double)x["nearby_distance"] - (double)y["nearby_distance"] < 0 ? -1 : 1);
            // Returns at most count sites, nearest first.
            if (outList.Count >= count)
            {
                return outList.GetRange(0, count);
            }
            else
            {
                return outList;
            }
        }

        //fetches summary data from the server for a region for all RWIS sensors
        public async Task<JObject> FetchRwisSummaryData(long timestamp)
        {
            // The window starts three hours (10800 s) before timestamp.
            long startTime = timestamp - 10800;
            // When the requested time is the index's current time, the end is pushed 600 s later.
            // For example, 1,000,000 becomes a window from 989,200 to 1,000,600.
            if (_indexService.GetIndexCurrentTimestamp() == timestamp)
            {
                timestamp += 600;
            }

            // The area comes from the authenticated user's MDSS group, resolved through the Mvx
            // container, not from a parameter.
            JObject bbox = _routeViewService.GetBboxForGroup(Mvx.Resolve<IAuthenticationService>().GetMDSSGroup());
            JArray polygon = new JArray()
            {
                new JArray() { (double) bbox["max_lon"], (double) bbox["max_lat"] },
                new JArray() { (double) bbox["max_lon"], (double) bbox["min_lat"] },
                new JArray() { (double) bbox["min_lon"], (double) bbox["min_lat"] },
                new JArray() { (double) bbox["min_lon"], (double) bbox["max_lat"] }
            };

            // The template is chosen by _commonService.RwisType. It is filled with {0} start, {1}
            // end, {2} the selected variable and {3} the polygon JSON, then escaped into the item
            // parameter.
            string url = $"{_commonService.AllSettings["stations_domain1"]}" +
                               $"{_commonService.AllSettings["stations_domain2"]}" +
                               $"{_commonService.AllSettings["stations_path"]}" +
                               $"?item={Uri.EscapeUriString(string.Format((string)_commonService.AllSettings["data_items_breadth"][_commonService.RwisType], startTime, timestamp, _commonService.RwisVariable, polygon.ToString()))}";
            try
            {
                // Any request or parse failure falls through to the empty JObject below, so
                // callers cannot tell an error from an empty result.
                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetWithDisposable(url, headers: new Dictionary<string, string>() { { "x-api-key", (string) _commonService.AllSettings["stations_api_key"]}})));
            }
            catch (Exception)
            {
            }
            return new JObject();
        }

        //This function fetches historical data for a group of device guids
        public async Task<JObject> FetchRwisHistoryData(long latestTimestamp, JArray deviceGuids, long earliestTimestamp = -1)
        {
            if (earliestTimestamp == -1)
            {
                // The default window is 87000 s, which is 24 hours plus 10 minutes, ending at
                // latestTimestamp.
                earliestTimestamp = latestTimestamp - 87000;
            }
            try
            {
                // The "rwis" depth template takes {0} earliest, {1} latest and {2} the guid array
                // as JSON.
                string url = $"{_commonService.AllSettings["stations_domain1"]}" +
                               $"{_commonService.AllSettings["stations_domain2"]}" +
                               $"{_commonService.AllSettings["stations_path"]}" +
                               $"?item={Uri.EscapeUriString(string.Format((string)_commonService.AllSettings["data_items_depth"]["rwis"], earliestTimestamp, latestTimestamp, deviceGuids.ToString()))}";
                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetWithDisposable(url, headers: new Dictionary<string, string>() { { "x-api-key", (string) _commonService.AllSettings["stations_api_key"]}})));
            }
            catch (Exception)
            {
            }
            return new JObject();
        }

        public async Task<JObject> GetRWISLatestOnly(long latestStartTime, JArray deviceGuids)
        {
            // The window is the three hours before latestStartTime. string.Format turns
            // deviceGuids into text through its ToString, which gives the array's JSON.
            string url = $"{_commonService.AllSettings["stations_domain1"]}" +
                               $"{_commonService.AllSettings["stations_domain2"]}" +
                               $"{_commonService.AllSettings["stations_path"]}" +
                               $"?item={Uri.EscapeUriString(string.Format(_commonService.AllSettings["data_items_depth_latest_only"]["rwis"].ToString(), latestStartTime - 10800, latestStartTime, deviceGuids))}";

            // Starts empty, so any failure returns an empty object.
            JObject latest = new JObject();
            try
            {
                string result = await _connectionService.GetWithDisposable(url, headers: new Dictionary<string, string>() { { "x-api-key", (string) _commonService.AllSettings["stations_api_key"]}});
                latest = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(result));
            }
            catch (Exception)
            {
            }
            return latest;
        }

        //Returns the atmos sensor from the "devices" array of an rwis site JObject
        public JObject GetAtmosSensor(JObject site)
        {
            // Returns the first device whose sensor_type is rwis_atmos, or null if the site has
            // none.
            JArray devices = (JArray)site["devices"];
            JObject sensor = null;
            foreach (JObject element in devices)
            {
                if (((string)element["sensor_type"]).Equals("rwis_atmos"))
                {
                    sensor = element;
                    break;
                }
            }
            return sensor;
        }

        /// <summary>
        /// Collects the rwis_sfc devices in array order, then sorts them by vendor_info.sensor.
        /// </summary>
        public JArray GetOrderedSurfaceSensors(JObject site)
        {
            JArray sensors = (JArray)site["devices"];
            JArray surfaceSensors = new JArray();

            foreach (JObject sensor in sensors)
            {
                if (((string)sensor["sensor_type"]).Equals("rwis_sfc"))
                {
                    surfaceSensors.Add(sensor);
                }
            }

            // The sort key is a string, so "10" sorts before "2"; the result is a new JArray.
            surfaceSensors = new JArray(surfaceSensors.OrderBy(sensor => (string)sensor["vendor_info"]["sensor"]));
            return surfaceSensors;
        }

        public JArray GetOrderedSubsurfaceSensors(JObject site, string parentId)
        {
            JArray sensors = (JArray)site["devices"];
            JArray subsurfaceSensors = new JArray();

            foreach (JObject sensor in sensors)
            {
                // Keeps only subsurface devices whose vendor_info.parent equals parentId, which
                // ties them to one surface sensor.
                if (((string)sensor["sensor_type"]).Equals("rwis_subsfc") && ((string)sensor["vendor_info"]["parent"]).Equals(parentId))
                {
                    subsurfaceSensors.Add(sensor);
                }
            }

            subsurfaceSensors = new JArray(subsurfaceSensors.OrderBy(sensor => (string)sensor["vendor_info"]["sensor"]));

            return subsurfaceSensors;
        }

        /// <summary>
        /// Uses the sorted surface list. It returns the first sensor whose blob.type equals
        /// surfaceType. For "pavement" only, it falls back to the first sensor typed "unknown";
        /// otherwise it returns null.
        /// </summary>
        public JObject GetFirstSurfaceSensor(JObject site, string surfaceType)
        {
            JArray surfaceSensors = GetOrderedSurfaceSensors(site);

            JObject returnSensor = null;
            JObject unknownSensor = null;
            foreach (JObject sensor in surfaceSensors)
            {
                // The exact match is checked first and ends the loop, so a later pavement sensor
                // wins over an earlier unknown one.
                if (((string)sensor["blob"]["type"]).Equals(surfaceType))
                {
                    returnSensor = sensor; break;
                }
                if (surfaceType.Equals("pavement")
                    && ((string)sensor["blob"]["type"]).Equals("unknown")
                    && unknownSensor == null)
                {
                    unknownSensor = sensor;
                }
            }
            if (returnSensor == null)
            {
                returnSensor = unknownSensor;
            }
            return returnSensor;
        }
    }
}
