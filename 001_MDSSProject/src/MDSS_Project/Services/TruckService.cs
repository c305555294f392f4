/*
 * Loads truck metadata for each group over HTTP, caches it, and uses it to annotate truck report
 * and breadcrumb features fetched later. FetchMetadata fills Listings and Details for every group
 * it is given. It builds GroupAssignedIdentLookup from the first group only. Later lookups index
 * those dictionaries by group name, so they fail or come back empty until that group has been
 * fetched. Every response is URL-unescaped before it is parsed as JSON. The remaining methods
 * format, filter, sort or classify the cached or returned JSON without further network calls.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using MvvmCross.Plugin.Messenger;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class TruckService : ITruckService
    {
        private IConnectionService _connectionService;
        private ICommonService _commonService;
        private IIndexService _indexService;
        private IRouteViewService _routeViewService;
        private ICameraService _cameraService;

        /// <summary>
        /// Keyed by group name; each value maps truck ids to that truck's listing object, as read
        /// by GetPropertyForTruckId.
        /// </summary>
        public Dictionary<string, JObject> Listings { get; private set; }
        public Dictionary<string, JObject> Details { get; private set; }
        /// <summary>
        /// Maps each group_assigned_ident to its listing object; when two trucks share an ident,
        /// the later one in the listing wins.
        /// </summary>
        public JObject GroupAssignedIdentLookup { get; private set; }

        /// <summary>
        /// Assigns new, empty instances rather than clearing the old ones, so references obtained
        /// earlier still hold the previous data.
        /// </summary>
        public void ClearAll()
        {
            Listings = new Dictionary<string, JObject>();
            Details = new Dictionary<string, JObject>();
            GroupAssignedIdentLookup = new JObject();
        }

        /// <summary>
        /// The eight combinations of camera, motion and reporting state; GetIconNameForProperties
        /// only ever produces one of these names.
        /// </summary>
        public List<string> PossibleTruckImageNames { get; } = new List<string>()
        {
            Constants.icon_truck_camera_notstopped_notreporting,
            Constants.icon_truck_camera_notstopped_reporting,
            Constants.icon_truck_camera_stopped_notreporting,
            Constants.icon_truck_camera_stopped_reporting,
            Constants.icon_truck_nocamera_notstopped_notreporting,
            Constants.icon_truck_nocamera_notstopped_reporting,
            Constants.icon_truck_nocamera_stopped_notreporting,
            Constants.icon_truck_nocamera_stopped_reporting
        };

        /// <summary>
        /// {0} is the group name; the breadth and depth templates also take the earliest and latest
        /// start times, and depth takes the truck id.
        /// </summary>
        private string ListingLocation = "https://wx-mdc.fleet.example/prod/mdcavl-v2?group={0}&endpoint=listing";
        private string DetailsLocation = "https://wx-mdc.fleet.example/prod/mdcavl-v2?group={0}&endpoint=details";
        private string BreadthLocation = "https://wx-mdc.fleet.example/prod/mdcavl-v2?group={0}&endpoint=reports&earliest_start_time={1}&latest_start_time={2}";
        private string DepthLocation = "https://wx-mdc.fleet.example/prod/mdcavl-v2?group={0}&endpoint=breadcrumb&earliest_start_time={1}&latest_start_time={2}&truck_id={3}";
        /// <summary>
        /// Placeholders in order: region, the current Unix time as the assumed time, start bound,
        /// end bound, truck ident; timezone and JSON output are fixed.
        /// </summary>
        private string EndOfShiftLocation = "https://wx-api.fleet.example/eos.pl?arg_0=--region&arg_1={0}&arg_2=--assumed_unix&arg_3={1}&arg_4=--start_unix&arg_5={2}&arg_6=--end_unix&arg_7={3}&arg_8=--tzspec&arg_9=CST6CDT&arg_10=--json&arg_11=1&arg_12=--truck&arg_13={4}";

        public TruckService(IConnectionService connectionService, ICommonService commonService, IIndexService indexService, IRouteViewService routeViewService, ICameraService cameraService)
        {
            _connectionService = connectionService;
            _commonService = commonService;
            _indexService = indexService;
            _routeViewService = routeViewService;
            _cameraService = cameraService;

            Listings = new Dictionary<string, JObject>();
            Details = new Dictionary<string, JObject>();
            GroupAssignedIdentLookup = new JObject();
        }

        /// <summary>
        /// Issues both requests for every group before awaiting any response, then parses them
        /// group by group. Returns false on the first parse or request failure. Groups stored
        /// before the failure stay cached, and the ident lookup is not rebuilt. A repeated group
        /// name makes Dictionary.Add throw outside the try. An empty list throws at groups[0].
        /// </summary>
        public async Task<bool> FetchMetadata(IList<string> groups)
        {
            Dictionary<string, List<Task<string>>> mappedTasks = new Dictionary<string, List<Task<string>>>();

            foreach (string group in groups)
            {
                // The same key from the shared group configuration is sent for every group.
                string apiKey = (string)_commonService.GroupConf["api_key"];

                List<Task<string>> newGroup = new List<Task<string>>()
                {
                    _connectionService.GetWithDisposable(
                        string.Format(ListingLocation, group),
                        new Dictionary<string, string>()
                        {
                            { "x-api-key", apiKey }
                        }
                    ),
                    _connectionService.GetWithDisposable(
                        string.Format(DetailsLocation, group),
                        new Dictionary<string, string>()
                        {
                            { "x-api-key", apiKey }
                        }
                    )
                };

                mappedTasks.Add(group, newGroup);
            }

            foreach (KeyValuePair<string, List<Task<string>>> kv in mappedTasks)
            {
                try
                {
                    JObject j = JObject.Parse(Uri.UnescapeDataString(await kv.Value[0]));
                    Listings[kv.Key] = j;

                    j = JObject.Parse(Uri.UnescapeDataString(await kv.Value[1]));
                    Details[kv.Key] = j;
                }
                catch (Exception e)
                {
                    return false;
                }
            }

            // Only the first group feeds the ident lookup; other groups are cached but not indexed
            // by ident.
            CreateGroupAssignedIdentLookup(groups[0]);

            return true;
        }

        private void CreateGroupAssignedIdentLookup(string group)
        {
            foreach (var file in Listings[group])
            {
                GroupAssignedIdentLookup[(string)file.Value["group_assigned_ident"]] = file.Value;
            }
        }

        /// <summary>
        /// Builds a three-part text: the application name, then the rate with the unit of the
        /// heaviest material form per lane mile, then one indented line per form. For example,
        /// multipliers 0.7 and 0.3 give lines starting "70%" and "30%", and the unit comes from the
        /// 0.7 form. A missing group, application or field yields an empty string.
        /// </summary>
        public string GenerateApplicationStringForApplication(JObject application, string groupName)
        {
            string retval = "";

            try
            {
                string rate = (string)application["rate"];
                string application_id = (string)application["application_id"];
                JObject details = (JObject)Details[groupName]["detailed_applications"][application_id];

                float largestMultiplier = 0.0f;
                string unit = "lbs";
                string materialFormsString = "";

                foreach (KeyValuePair<string, JToken> kv in (JObject)details["material_forms"])
                {
                    JObject materialForm = (JObject)kv.Value;
                    float multiplier = (float)materialForm["multiplier"];

                    // Strict comparison keeps the first form on ties; if no multiplier exceeds
                    // zero the unit stays "lbs".
                    if (multiplier > largestMultiplier)
                    {
                        largestMultiplier = multiplier;
                        unit = (string)materialForm["unit"];
                    }

                    materialFormsString += "        " + Math.Round(multiplier * 100.0f).ToString() + "% " +
                                                (string)materialForm["form"] + " " +
                                                (string)materialForm["material_name"] + " (" +
                                                (string)materialForm["ident"] + ")\n";
                }

                retval = (string)details["name"] + "\n" + rate + " " + unit + " / ln mi\n" + materialFormsString;
            }
            catch (Exception e)
            {

            }

            return retval;
        }

        /// <summary>
        /// An unknown group throws here, outside the try. An unknown truck makes the chained
        /// indexer throw, which returns "". A known truck without the property returns null.
        /// </summary>
        public string GetPropertyForTruckId(string truckId, string property, string groupName)
        {
            JObject truckListing = Listings[groupName];

            try
            {
                return (string)truckListing[truckId][property];
            }
            catch (Exception)
            {
                return "";
            }
        }

        /// <summary>
        /// Returns the raw report features for the time window, with each feature's properties
        /// enriched for display. Any request, parse or lookup failure returns an empty JObject, so
        /// callers reading "features" get null.
        /// </summary>
        public async Task<JObject> GetTrucksBreadth(
            long earliestStartTime,
            long latestStartTime,
            string group)
        {
            try
            {
                string service = string.Format(BreadthLocation,
                                               group,
                                               earliestStartTime,
                                               latestStartTime);

                JObject response = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(
                    await _connectionService.GetWithDisposable(service, new Dictionary<string, string>()
                    {
                        { "x-api-key", (string)_commonService.GroupConf["api_key"] }
                    })));

                foreach (JObject item in (JArray)response["features"])
                {
                    // Ident comes from the cached listing, so it is empty if FetchMetadata never
                    // loaded this truck; an unloaded group throws and hits the catch.
                    item["properties"]["group_assigned_ident"] =
                        GetPropertyForTruckId((string)item["properties"]["truck_id"], "group_assigned_ident", group);
                    item["properties"]["mode"] = "truck";
                    item["properties"]["mdss"] = "1";

                    // For example, truck_id "42" becomes "truck_42".
                    item["properties"]["recent_key"] = "truck_" + (string)item["properties"]["truck_id"];
                }

                return response;
            }
            catch (Exception e)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// Same enrichment and failure behaviour as GetTrucksBreadth, but for one truck's
        /// breadcrumb trail.
        /// </summary>
        public async Task<JObject> GetTrucksDepth(
            long earliestStartTime,
            long latestStartTime,
            string group,
            string truckId)
        {
            try
            {
                string service = string.Format(DepthLocation,
                                               group,
                                               earliestStartTime,
                                               latestStartTime,
                                               truckId);

                JObject response = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(
                    await _connectionService.GetWithDisposable(service, new Dictionary<string, string>()
                    {
                        { "x-api-key", (string)_commonService.GroupConf["api_key"] }
                    })));

                foreach (JObject item in (JArray)response["features"])
                {
                    item["properties"]["group_assigned_ident"] =
                        GetPropertyForTruckId((string)item["properties"]["truck_id"], "group_assigned_ident", group);
                    item["properties"]["mode"] = "truck";
                    item["properties"]["mdss"] = "1";

                    item["properties"]["recent_key"] = "truck_" + (string)item["properties"]["truck_id"];
                }

                return response;
            }
            catch (Exception e)
            {
                return new JObject();
            }
        }

        /// <summary>
        /// Keeps the single feature with the greatest start_time; ties keep the earliest in order.
        /// An empty or failed depth result leaves features null, the loop throws into the catch,
        /// and an empty JObject comes back. Starting at -1 means a start_time of -1 or lower is
        /// never chosen.
        /// </summary>
        public async Task<JObject> GetTrucksLatestOnly(
            long earliestStartTime,
            long latestStartTime,
            string group,
            string truckId)
        {
            JObject truckData = await GetTrucksDepth(earliestStartTime, latestStartTime, group, truckId);

            JObject finalObj = new JObject();
            long latest = -1;

            try
            {
                foreach (JObject item in truckData["features"])
                {
                    long startTime = (long)(item["properties"]["start_time"]);

                    if (latest < startTime)
                    {
                        latest = startTime;
                        finalObj = item;
                    }
                }
            }
            catch (Exception)
            {
            }

            return finalObj;
        }

        /// <summary>
        /// Unlike the other fetches this has no try and no API key header, so request and parse
        /// errors reach the caller.
        /// </summary>
        public async Task<JObject> GetEndOfShift(long earliestStartTime,
                                                 long latestStartTime,
                                                 string region,
                                                 string groupAssignedIdent)
        {
            string service = string.Format(EndOfShiftLocation,
                                           region,
                                           DateTimeOffset.UtcNow.ToUnixTimeSeconds(),
                                           earliestStartTime,
                                           latestStartTime,
                                           groupAssignedIdent);

            JObject response = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(
                await _connectionService.GetNoCache(service)));

            return response;
        }

        /// <summary>
        /// Uses plain Euclidean distance in degrees, with coordinates in longitude, latitude order,
        /// and keeps features closer than 2. For example, from (10, 20) a feature at [20.5, 11] is
        /// sqrt(1 + 0.25) ≈ 1.118 away and is kept. The result is sorted nearest first and cut to
        /// count; a negative count makes GetRange throw.
        /// </summary>
        public List<JObject> GetNearby(double latitude, double longitude, int count, JArray features)
        {
            IEnumerable<JToken> nearby = features.Where((JToken arg) =>
            {
                JObject obj = (JObject)arg;
                JArray coordinates = (JArray)obj["geometry"]["coordinates"];
                double lat = (double)coordinates[1];
                double lon = (double)coordinates[0];

                double dx = Math.Sqrt(Math.Pow(latitude - lat, 2) + Math.Pow(longitude - lon, 2));
                // Writes the distance onto the caller's feature, including rejected ones, when the
                // lazy Where is enumerated below; the sort relies on this field.
                obj["nearby_distance"] = dx;

                return dx < 2;
            });

            List<JObject> sorted = new List<JObject>();

            foreach (var item in nearby)
            {
                sorted.Add((JObject)item);
            }

            sorted.Sort((JObject x, JObject y) =>
            {
                return ((double)x["nearby_distance"]).CompareTo((double)y["nearby_distance"]);
            });

            // When fewer matches than count exist, all of them are returned.
            if (sorted.Count >= count)
            {
                return sorted.GetRange(0, count);
            }

            return sorted;
        }

        /// <summary>
        /// A truck counts as stopped only when both lat_move and lon_move are at most 0.001. For
        /// example, lat_move 0.0005 with lon_move 0.002 is "notstopped_". Reporting depends only on
        /// the "reported" key being present, not on its value. Any missing or unconvertible field
        /// falls back to the no-camera, stopped, not-reporting icon.
        /// </summary>
        public string GetIconNameForProperties(JObject properties)
        {
            try
            {
                bool hasCamera = _cameraService.GuidLookup.ContainsKey((string)properties["group_assigned_ident"]);
                string cameraString = hasCamera ? "camera_" : "nocamera_";

                string stoppedString = (double)properties["lat_move"] > 0.001f ||
                          (double)properties["lon_move"] > 0.001f ? "notstopped_" : "stopped_";

                string reporting = properties.ContainsKey("reported") ? "reporting" : "notreporting";

                return "icon_truck_" + cameraString + stoppedString + reporting;
            }
            catch (Exception e)
            {
                return "icon_truck_nocamera_stopped_notreporting";
            }
        }

        /// <summary>
        /// Returns the group's listing objects ordered by group_assigned_ident with the default
        /// string comparer. OrderBy is stable, so equal idents keep listing order. An unloaded
        /// group throws.
        /// </summary>
        public JArray GetSortedTrucksByGroupAssignedIdent(string group)
        {
            JArray arr = new JArray();

            foreach (var truck in Listings[group])
            {
                arr.Add(truck.Value);
            }

            arr = new JArray(arr.OrderBy((JToken obj) => { return (string)obj["group_assigned_ident"]; }));

            return arr;
        }
    }
}
