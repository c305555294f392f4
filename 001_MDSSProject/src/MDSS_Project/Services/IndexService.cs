/*
 * Keeps the current data index and tells registered listeners when it changes. The index is JSON
 * in which each layer's first entry holds data keyed by timestamp. FetchIndex downloads the main
 * index and a route color index together, merges the color index's DB_alerts into the main one,
 * and replaces CurrentIndex. Once SetUpLongLiveds starts it, UpdateIndexOnce repeats this on a
 * timer. The other methods read layer data and sorted timestamps from CurrentIndex and match any
 * timestamp to the nearest earlier index timestamp.
 */
using System;
using System.Linq;
using System.Threading;
using System.Collections.Generic;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class IndexService : IIndexService
    {
        private string IndexLocation = "https://wx-api{0}{1}.weather-cdn.example/get_new_index_cynedor.pl";
        /// <summary>
        /// The doubled braces are escapes for string.Format, so with group g the query reads
        /// groups={"g":"forever"}.
        /// </summary>
        private string RouteColorIndexLocation = "https://wx-api{0}{1}.weather-cdn.example/get_route_color_index.pl?trim=true&groups={{\"{2}\":\"forever\"}}";
        public string StormRegion { get; set; } = "Minnesota";
        public string StormName { get; set; } = "2023-03-11";
        private long BaseStormTime = 1678536000;

        private readonly string SavedStormIndex = "https://wx-api{0}{1}.weather-cdn.example/get_new_index_cynedor_savedstorm.pl?fenrarel_extended=1&time={2}";
        private readonly string RouteColorSavedStormIndex = "https://wx-api{0}{1}.weather-cdn.example/get_route_color_index.pl?trim=true&groups={{%22mndot-mdss%22:%22forever%22}}&stormregion=Minnesota&stormname=2023-03-11&stormtime={2}";

        /// <summary>
        /// Always false, so FetchIndex uses the live index URLs and never reaches the saved-storm
        /// branch.
        /// </summary>
        public bool SavedStormCannedMode => false;
        public string MapsSavedStormArg => "&SAVEDSTORM=Minnesota%3A2023-03-11";
        private int CurrentSavedStormIndex = 0;

        /// <summary>
        /// Needs a loaded index, because GetIndexCurrentTimestamp parses index_current_timestamp
        /// and throws when it is absent.
        /// </summary>
        public string GenerateSavedStormArgument()
        {
            return "&stormname="
               + StormName
               + "&stormtime="
               + GetIndexCurrentTimestamp()
               + "&stormregion="
               + StormRegion;
        }

        public JObject CurrentIndex { get; private set; }

        /// <summary>
        /// A set, so a listener added twice is notified once.
        /// </summary>
        HashSet<IIndexListener> IndexListeners;

        private readonly IAuthenticationService _authenticationService;
        private readonly ICommonService _commonService;
        private readonly IConnectionService _connectionService;

        public IndexService(IAuthenticationService authenticationService, ICommonService commonService, IConnectionService connectionService)
        {
            _authenticationService = authenticationService;
            _commonService = commonService;
            _connectionService = connectionService;

            // Starts as an empty object, so readers get empty results rather than a null reference
            // before the first fetch.
            CurrentIndex = new JObject();

            IndexListeners = new HashSet<IIndexListener>();
        }

        public void AddIndexListener(IIndexListener listener)
        {
            IndexListeners.Add(listener);
        }

        public void RemoveIndexListener(IIndexListener listener)
        {
            IndexListeners.Remove(listener);
        }

        /// <summary>
        /// Starts the refresh loop only when none has been started. Later calls do nothing.
        /// </summary>
        public void SetUpLongLiveds()
        {
            if (IndexTask == null)
            {
                UpdateIndexOnce();
            }
        }

        private Task IndexTask;
        /// <summary>
        /// Schedules one refresh: wait index_refresh_rate_milliseconds from AllSettings, fetch the
        /// index for the user's MDSS group, ignore any failure, then call itself to schedule the
        /// next. The result is an endless loop in which the wait comes before every fetch,
        /// including the first. Each call starts a new task, so the chain does not deepen the
        /// stack. AllSettings must hold that key, because the wait is outside the try.
        /// </summary>
        public void UpdateIndexOnce()
        {
            IndexTask = Task.Run(async () =>
            {
                await Task.Delay((int)_commonService.AllSettings["index_refresh_rate_milliseconds"]);
                try
                {
                    await FetchIndex(new List<string>() { _authenticationService.GetMDSSGroup() });
                }
                catch (Exception)
                {

                }
                UpdateIndexOnce();
            });
        }

        /// <summary>
        /// Drops listeners as well as data, so views must register again after a clear.
        /// </summary>
        public void ClearAll()
        {
            CurrentIndex = new JObject();
            IndexListeners = new HashSet<IIndexListener>();
        }

        public async Task<bool> FetchIndex(IList<string> groups)
        {
            // An empty group list returns false without making any request.
            if(groups.Count < 1)
            {
                // Nothing to load.
                return false;
            }

            string indexUrl = null;
            string indexUrlC = null;
            if (SavedStormCannedMode)
            {
                // Saved-storm frames step 600 seconds per call. The counter advances only on the
                // second line, so both URLs share one time: BaseStormTime on one call, then
                // BaseStormTime+600 on the next.
                indexUrl = _commonService.GetURLWithEnv(SavedStormIndex, new List<string>() { ((BaseStormTime + (600 * CurrentSavedStormIndex)).ToString()) });
                indexUrlC = _commonService.GetURLWithEnv(RouteColorSavedStormIndex, new List<string>() { (BaseStormTime + (600 * CurrentSavedStormIndex++)).ToString() });
            }
            else
            {
                indexUrl = _commonService.GetURLWithEnv(IndexLocation, new List<string>() { groups[0] });
                indexUrlC = _commonService.GetURLWithEnv(RouteColorIndexLocation, new List<string>() { groups[0] });
            }

            // Both requests start before either is awaited, so they run together.
            Task<string> fetchIndex = _connectionService.GetWithCache(indexUrl);
            Task<string> fetchColorIndex = _connectionService.GetWithCache(indexUrlC);


            string result = "";

            JObject index = null;
            JObject colorIndex = null;

            try
            {
                result = await fetchIndex;

                index = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(result));
            }
            catch (Exception)
            {
                // If the main index fails, this returns false and leaves CurrentIndex and the
                // listeners untouched.
                return false;
            }
            try
            {
                // A failed color index is tolerated, and the main index then keeps its own
                // DB_alerts.
                result = await fetchColorIndex;

                colorIndex = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(result));
            }
            catch (Exception)
            {

            }

            // A body that parses to null still returns true but changes nothing.
            if (index != null)
            {
                CurrentIndex = index;
                if (colorIndex != null)
                {
                    CurrentIndex["index"]["DB_alerts"] = colorIndex["index"]["DB_alerts"];
                }
                // Listeners are copied to a list first, so IndexChanged can add or remove
                // listeners without breaking the loop.
                foreach (IIndexListener listener in IndexListeners.ToList())
                {
                    listener.IndexChanged();
                }
            }

            return true;
        }

        public long GetIndexCurrentTimestamp()
        {
            // Throws when no index is loaded or the value is not an integer string.
            return Int64.Parse((string)CurrentIndex["index_current_timestamp"]);
        }

        public JObject GetDataForLayer(string layerName)
        {
            if (layerName == null)
            {
                return new JObject();
            }

            // The null-conditional steps turn a missing index, a missing layer or absent data into
            // an empty object.
            JObject data = (JObject)CurrentIndex["index"]?[layerName]?[0]?["data"] ?? new JObject();

            return data;
        }

        public JObject GetDataForLayer(string layerName, string subtype)
        {
            if (layerName == null)
            {
                return new JObject();
            }

            // Returns the data of the first entry whose subtype matches. Every entry must carry a
            // subtype, because a missing one throws here.
            List<JToken> props = (CurrentIndex["index"]?[layerName]?.Children() ?? Enumerable.Empty<JToken>()).Where((prop, index) =>
            {
                return ((string)prop["subtype"]).Equals(subtype);
            }).ToList();

            if (props.Count == 0)
            {
                return new JObject();
            }
            else
            {
                return (JObject)props[0]["data"];
            }
        }

        public List<string> GetTimestampsForLayer(string layerName)
        {
            if (layerName == null)
            {
                return new List<string>();
            }

            JObject data = (JObject)CurrentIndex["index"]?[layerName]?[0]?["data"] ?? new JObject();


            IEnumerable<string> names = data.Properties().Select(p => p.Name);

            List<string> list = names.ToList();
            // List.Sort uses the default string comparer, so the order is chronological only while
            // all timestamps have the same number of digits; 600 would sort after 1200.
            list.Sort();

            return list;
        }

        public List<string> GetTimestampsForData(JObject data)
        {
            // Sorts the same way as GetTimestampsForLayer, but for data already in hand. data must
            // not be null.
            IEnumerable<string> names = data.Properties().Select(p => p.Name);

            List<string> list = names.ToList();
            list.Sort();

            return list;
        }

        /**
         * @return Given the {@param timestamp} that you want to know for mapping into an index timestamp
         *         and given a list of timestamps that could be partners (i.e. iterate through them), find
         *         the one that the given timestamp would belong ("next to") in index timestamp context and
         *         return it.
         */
        public string GetIndexTimestampForTimestamps(List<string> timestamps, string timestamp)
        {
            // Expects the timestamps sorted ascending and returns the last one not after the given
            // time. For 100, 200 and 300, a request of 250 gives 200, 200 gives 200, and 400 gives
            // 300. A request of 50 gives 100, because nothing earlier exists. An empty list gives
            // null.
            long currTimestampNum = Int64.Parse(timestamp);
            string previousTimestamp = null;
            foreach (string indexTimestamp in timestamps)
            {
                long indexTimestampNum = Int64.Parse(indexTimestamp);
                if (currTimestampNum < indexTimestampNum)
                {
                    // Seeing it here means that there is none. Earliest data frame for this data is requested
                    // *before* the earliest data we have for this layer. Time to "lie" and provide the closest
                    // data we do have.
                    if (previousTimestamp == null)
                    {
                        return timestamps[0];
                    }
                    return previousTimestamp;
                }
                previousTimestamp = indexTimestamp;
            }
            return previousTimestamp;
        }
    }
}
