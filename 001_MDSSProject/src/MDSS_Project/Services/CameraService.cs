/*
 * Fetches fixed-camera and mobile-camera metadata from the stations service and keeps it in memory
 * for lookup. FetchCameraMetadata builds a bounding-box query from settings, tags each returned
 * feature and indexes it by guid in Sites, which GetSiteWithGuid and GetNearby then read.
 * FetchMobileCameraMetadata fills MobileLookup and GuidLookup, keyed by ident. Every request URL
 * is built the same way: the stations_domain1, stations_domain2 and stations_path settings plus an
 * escaped JSON item, sent with the stations_api_key header. GetNearby and GetSiteWithGuid depend
 * on a fetch or ClearAll having assigned Features and Sites first.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{



    /// <summary>
    /// Loads and stores camera metadata (quick search)
    /// </summary>
    public class CameraService : ICameraService
    {
        IConnectionService _connectionService;
        ICommonService _commonService;
        IIndexService _indexService;
        IRouteViewService _routeViewService;

        private string MetadataLocation = "";
        public JObject Metadata { get; private set; }
        public JObject MobileMetadata { get; private set; }

        public JArray Features { get; private set; }
        public JArray MobileFeatures { get; private set; }

        public string RawGeom { get; private set; }
        public JObject MobileLookup { get; private set; }
        // maps ident (ERCAM-SWX-101) to an array of cam_number+guid (9,guid)
        public JObject GuidLookup { get; private set; }

        /// <summary>
        /// Guid-to-feature index, rebuilt by each FetchCameraMetadata call; it stays null until
        /// that call or ClearAll assigns it.
        /// </summary>
        JObject Sites;

        public JObject GetSiteWithGuid(string guid)
        {
            // A guid not present in Sites yields null rather than an exception, because the
            // Json.NET indexer returns null for a missing key.
            return (JObject)Sites[guid];
        }


        private string MobileMetadataLocation = "";
        private string MetadataLocationMap = "";
        /// <summary>
        /// Has five format slots; GetUrlForCamera passes three values to it through GetURLWithEnv.
        /// </summary>
        private string ImageLocation = "https://wx-static{0}{1}.imagecdn.example/WebApps/WebMDSS/get_cameras.pl?siteId={2}&camId={3}&get=image&time={4}";

        // url -> time stamp that was put on the image url
        public Dictionary<string, long> UrlTimestampLookup { get; } = new Dictionary<string, long>();

        public CameraService(IConnectionService connectionService, ICommonService commonService, IIndexService indexService, IRouteViewService routeViewService)
        {
            _connectionService = connectionService;
            _commonService = commonService;
            _indexService = indexService;
            _routeViewService = routeViewService;

            // Only the mobile lookups are created here; Metadata, Features and Sites stay null
            // until FetchCameraMetadata or ClearAll runs.
            MobileLookup = new JObject();
            GuidLookup = new JObject();
        }

        /// <summary>
        /// Resets only the fixed-camera state; MobileLookup, GuidLookup and the mobile metadata
        /// keep their contents.
        /// </summary>
        public void ClearAll()
        {
            Metadata = new JObject();
            Features = new JArray();
            RawGeom = "";
            Sites = new JObject();
        }

        /// <summary>
        /// load up all data from metadata db
        /// </summary>
        public async Task<bool> FetchCameraMetadata(IList<string> groups)
        {
            Sites = new JObject();

            JObject metadataCameraMap = (JObject)_commonService.AllSettings["metadata_items"]["camera_map"];
            // Only the first group's bounding box is used, so groups must hold at least one entry.
            var bbox = _routeViewService.GetBboxForGroup(groups[0]);

            // Corners are (lon, lat) pairs in this order: north-east, south-east, south-west,
            // north-west.
            var polygon = new JArray(){
                new JArray{ (double)bbox["max_lon"], (double)bbox["max_lat"]},
                new JArray{ (double)bbox["max_lon"], (double)bbox["min_lat"]},
                new JArray{ (double)bbox["min_lon"], (double)bbox["min_lat"]},
                new JArray{ (double)bbox["min_lon"], (double)bbox["max_lat"]}
            };

            // This writes into the settings object itself, so the polygon stays in AllSettings and
            // is replaced on the next fetch.
            metadataCameraMap["polygon"] = polygon;
            MetadataLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + System.Uri.EscapeUriString(   (metadataCameraMap).ToString());

            // The request starts here but is awaited inside the try, so a failed download lands in
            // the catch below.
            var dataMetadata = _connectionService.GetWithDisposable(MetadataLocation, new Dictionary<string, string>() { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });
            try
            {
                // The response body is URL-unescaped before it is parsed as JSON.
                Metadata = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await dataMetadata));
                Features = (JArray)Metadata["features"];

                foreach(JObject feature in Features)
                {
                    // Each feature is tagged in place; for guid abc the recent_key becomes
                    // camera_abc.
                    feature["properties"]["mode"] = "camera";
                    feature["properties"]["mdss"] = true;
                    feature["properties"]["recent_key"] = "camera_" + feature["properties"]["guid"]?.ToString();

                    // A repeated guid overwrites the earlier feature in Sites, while both stay in
                    // Features.
                    Sites[(string)feature["properties"]["guid"]] = feature;

                }

                RawGeom = JsonConvert.SerializeObject(Metadata);

            }
            catch (Exception ex)
            {
                // On failure Features is emptied, so GetNearby finds nothing, but Sites keeps any
                // entries added before the error.
                Features = new JArray();
                return false;
            }

            return true;
        }

        public List<JObject> GetNearby(double latitude, double longitude, int count)
        {
            // Distance is plain Euclidean in degrees: a query at (45, -93) and a site at (46,
            // -93.5) give sqrt(1 + 0.25) ≈ 1.118, under the cut-off of 2. The filter runs lazily
            // in the foreach below and stores nearby_distance on every feature it visits,
            // including rejected ones.
            var arr = Features.Where(arg =>
            {
                JObject site = (JObject)arg;
                JArray coords = (JArray)site["geometry"]["coordinates"];
                double lat = (double)coords[1];
                double lon = (double)coords[0];
                double dist = Math.Sqrt(Math.Pow((latitude - lat), 2) + Math.Pow((longitude - lon), 2));
                site["nearby_distance"] = dist;

                return dist < 2;
            });
            List<JObject> sorted = new List<JObject>();
            foreach (var j in arr)
            {
                sorted.Add((JObject)j);
            }
            // Ascending sort, so the closest site comes first.
            sorted.Sort(delegate (JObject x, JObject y)
            {
                return ((double)x["nearby_distance"]).CompareTo((double)y["nearby_distance"]);
            });
            // count must be zero or more; when fewer sites match than count, all matches are
            // returned.
            if (sorted.Count >= count)
            {
                return sorted.GetRange(0, count);
            }
            else
            {
                return sorted;
            }
        }


        /// <summary>
        /// Load mobile camera metadata
        /// mobileLookup
        /// </summary>
        public async Task<bool> FetchMobileCameraMetadata()
        {
            JObject metadataMobileCam = (JObject)_commonService.AllSettings["metadata_items"]["mobile_camera"];
            MobileMetadataLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + System.Uri.EscapeUriString(   (metadataMobileCam).ToString());

            var dataMobileMetadata = _connectionService.GetWithDisposable(MobileMetadataLocation, new Dictionary<string, string>() { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });
            try
            {
                // load the mobile camera data
                MobileMetadata = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await dataMobileMetadata));
                MobileFeatures = (JArray)MobileMetadata["features"];
                // Convert our data into a dictionary of ident -> [camera] for fast retrieval
                // and ident -> {cam:guid} for fast conversion of ident and cam to guid
                foreach (JObject feature in MobileFeatures)
                {
                    // Each ident gets fresh containers, so a repeated ident keeps only its last
                    // feature's devices; idents from earlier fetches are never removed.
                    MobileLookup[(string)feature["properties"]["ident"]] = new JArray();
                    GuidLookup[(string)feature["properties"]["ident"]] = new JObject();
                    // for each camera, get the cam number and guid, put it into the array for the agency asif they're a location
                    foreach (JObject device in (JArray)feature["properties"]["devices"])
                    {
                        // A device lacking vendor_info throws when indexed and is skipped by this
                        // catch, leaving the other devices in place.
                        try
                        {
                            if(device["vendor_info"]["cam"] != null)
                            {
                                ((JArray)MobileLookup[(string)feature["properties"]["ident"]]).Add(device["vendor_info"]["cam"]);
                                // For cam 9 with guid g, MobileLookup[ident] gains 9 and
                                // GuidLookup[ident] gains the pair "9": g.
                                GuidLookup[(string)feature["properties"]["ident"]][(string)device["vendor_info"]["cam"]] = device["guid"];
                            }
                        }
                        catch (Exception ex) { }
                    }
                }
            }
            catch (Exception ex)
            { return false; }
            return true;
        }


        /// <summary>
        /// Get the url for an image
        /// </summary>
        /// <param name="ident">Ident for camera to query</param>
        /// <param name="camNum">camera number</param>
        /// <returns></returns>
        public string GetUrlForCamera(string ident, string camNum, long timestamp)
        {
            // Passes ident, camNum and timestamp in that order; UrlTimestampLookup is not updated
            // here.
            return _commonService.GetURLWithEnv(ImageLocation, new List<string> { ident, camNum, timestamp.ToString() });
        }

        public async Task<JObject> GetCameraLatestOnly(long latestStartTime, JArray deviceGuids)
        {
            // The settings template receives start = latestStartTime - 10800, end =
            // latestStartTime, and the guid array as JSON text; latestStartTime 1000000 gives
            // start 989200.
            string data_query_path = String.Format((string)_commonService.AllSettings["data_items_depth_latest_only"]["camera"],
                latestStartTime - 10800, // start time is ? hours before end
                latestStartTime,
                deviceGuids);

            var dataLocation = (string)_commonService.AllSettings["stations_domain1"] + (string)_commonService.AllSettings["stations_domain2"] + (string)_commonService.AllSettings["stations_path"] + "?item=" + System.Uri.EscapeUriString(data_query_path);
            var dataData = _connectionService.GetWithDisposable(dataLocation, new Dictionary<string, string>() { { "x-api-key", (string)_commonService.AllSettings["stations_api_key"] } });


            // An empty object, not null, is returned when the request or the parse fails.
            JObject latest = new JObject();
            try
            {
                string latest_data = await dataData;
                latest = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(latest_data));
            }
            catch (Exception ex)
            {
            }

            return latest;
        }

        public JArray GetOrderedCameraDevices(JObject site)
        {
            JArray idevices = (JArray)site["devices"];
            JArray devices = new JArray();

            foreach(JObject device in idevices)
            {
                // Only devices whose sensor_type is camera are kept.
                if(((string)device["sensor_type"]).Equals("camera"))
                {
                    devices.Add(device);
                }
            }
            // sort by the cam number
            devices = new JArray(devices.OrderBy(delegate (JToken sensor)
            {
                // Cam numbers compare as strings, so cams 1, 10 and 2 come out in that order
                // rather than numerically.
                return (string)sensor["vendor_info"]["cam"];
            }));
            return devices;
        }
    }
}
