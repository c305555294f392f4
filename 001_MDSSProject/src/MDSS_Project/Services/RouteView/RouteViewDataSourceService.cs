/*
 * Loads weather, pavement-treatment and alert-colour data for one route segment and serves it as a
 * table whose rows are the weather timestamps and whose columns are the configured route
 * variables. LoadRouteViewData must finish before any table method is called, because those
 * methods read the shared Data, RouteConf, Superheaders and DataTimestamps fields that loading
 * fills. Loading resets state, fetches segment metadata, then runs the table fetch and the alert
 * fetch at the same time. It tells RouteViewListener once both are done. Cell lookups walk JSON
 * paths and turn a missing value into "---" or null.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MDSS_Project.Models;
using MvvmCross;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class RouteViewDataSourceService : IRouteViewDataSourceService, IMDSSTableViewListener
    {
        /// <summary>
        /// Only these forecast types get pavement data fetched; TextForCell and ColorForCell also
        /// use this list to tell treatment columns from weather columns.
        /// </summary>
        private static readonly List<string> ValidTreatments = new List<string> {"mdss", "none"};

        /// <summary>
        /// Keyed by "weather", by each loaded treatment name and by "color"; each treatment and
        /// weather entry maps timestamp strings to per-variable arrays.
        /// </summary>
        private Dictionary<string, JObject> Data;
        /// <summary>
        /// Forecast types from the metadata that passed the ValidTreatments filter; they decide
        /// which route columns and superheaders are kept.
        /// </summary>
        private List<string> MyTreatments;
        /// <summary>
        /// Ordered names of the RouteTableConf entries shown as columns; a column index from the
        /// table view indexes into this array.
        /// </summary>
        private JArray RouteConf;
        private JArray Superheaders;

        protected IRouteViewService RouteViewService;
        protected IIndexService IndexService;
        protected ICommonService CommonService;

        private string SegmentIdent;
        private string Tile;
        private JObject Metadata;

        /// <summary>
        /// The current index time floored to the hour; it marks the row that gets highlighted and
        /// the one InitialRow scrolls to.
        /// </summary>
        public long CurrentTimestamp { get; set; }
        /// <summary>
        /// Sorted keys of the weather data, one per table row.
        /// </summary>
        public List<string> DataTimestamps { get; private set; }
        public IMDSSDataListener RouteViewListener { get; set; }
        public bool DataLoaded { get; set; }

        /// <summary>
        /// Creates a new instance of one of these guys
        /// </summary>
        public RouteViewDataSourceService(IRouteViewService routeViewService, IIndexService indexService, ICommonService commonService)
        {
            RouteViewService = routeViewService;
            IndexService = indexService;
            CommonService = commonService;
        }

        /// <summary>
        /// Metadata is not cleared here because LoadRouteViewData replaces it right after this
        /// call.
        /// </summary>
        private void ResetData()
        {
            SegmentIdent = null;
            Tile = null;
            DataTimestamps = null;
            Data = null;
            DataLoaded = false;
            MyTreatments = null;
            RouteConf = null;
            Superheaders = null;
            CurrentTimestamp = 0;
        }

        /// <summary>
        /// Relies on Metadata from a prior load; "mdss" wins whenever it is listed, for example
        /// "none,mdss" gives "mdss". A missing "forecast types" value becomes "", which splits into
        /// one empty entry and so gives "none".
        /// </summary>
        public string GetPriorityTreatment()
        {
            var treatments = new List<string> (((string) Metadata["forecast types"] ?? "").Split(','));

            if (treatments.IndexOf("mdss") != -1)
            {
                return "mdss";
            }

            return "none";
        }

        public async Task<bool> LoadRouteViewData(string segmentIdent, string tile)
        {
            ResetData();

            SegmentIdent = segmentIdent;
            Tile = tile;

            // The prefetch is awaited first, so the metadata lookup on the next line finds the
            // segment's entry.
            await RouteViewService.PrefetchMetadataForSegment(segmentIdent);
            Metadata = RouteViewService.GetRouteViewMetadataForSegment(segmentIdent);
            Data = new Dictionary<string, JObject>();

            // Both fetches start before either is awaited, so they run at the same time and write
            // to different keys of Data.
            var routeTask = GetRouteTableData();
            var colorDataTask = GetRouteAlertsData();

            await routeTask;
            await colorDataTask;
            if (RouteViewListener != null)
            {
                RouteViewListener.MDSSDataReady();
            }

            // Returns true once both fetches complete; an exception from either one reaches the
            // caller instead.
            return true;
        }

        private async Task GetRouteTableData()
        {
            // Without forecast types nothing below runs, so RouteConf, Superheaders and
            // DataTimestamps stay null and DataLoaded stays false.
            if (Metadata["forecast types"] != null)
            {
                var treatments = new List<string> (((string) Metadata["forecast types"]).Split(','));
                long currentTime = IndexService.GetIndexCurrentTimestamp();
                // Floors to the hour: for example 1000000 minus 1000000 % 3600 (2800) gives
                // 997200.
                currentTime -= currentTime % 3600;
                CurrentTimestamp = currentTime;
                currentTime -= 86400; // start 24 hrs in past

                int dataEndTime           = 48; // fetching (24 Hrs before + 24 Hrs after)
                const int timeResolution  = 3600;    // 1 hour resolution
                try {
                    // Any failure reading forecast_period, such as a missing key or a value that
                    // isn't a number, keeps the default of 48; a period of 72 gives 96.
                    dataEndTime = 24 + (int)CommonService.GroupConf["forecast_period"];
                } catch (Exception) { }

                Task<JObject> weatherTask = RouteViewService.GetRouteWeatherData(SegmentIdent, currentTime, dataEndTime, timeResolution);

                var pavementTasks = new Dictionary<string, Task<JObject>>();
                MyTreatments = new List<string>();
                // The weather request is already running, and each valid treatment adds a pavement
                // request that runs alongside it. A repeated treatment is added to MyTreatments
                // twice, and its later task replaces the earlier one in pavementTasks.
                foreach (var treatment in treatments)
                {
                    if (ValidTreatments.Contains(treatment))
                    {
                        MyTreatments.Add(treatment);
                        Task<JObject> pavementTask = RouteViewService.GetRoutePavementData(SegmentIdent, currentTime, Tile, treatment, dataEndTime, timeResolution);
                        pavementTasks[treatment] = pavementTask;
                    }
                }

                var weatherData = await weatherTask;
                Data["weather"] = (JObject) weatherData["data"];
                foreach (var pavementTask in pavementTasks)
                {
                    var pavementData = await pavementTask.Value;
                    Data[pavementTask.Key] = (JObject) pavementData["data"];
                }

                // Timestamps come from the weather data
                GenerateDataTimestamps((JObject) weatherData["data"]);

                DataLoaded = true;

                // Create the route conf out of the configed treatments/data
                RouteConf = new JArray();
                // Keeps the configured column order and drops columns whose category is neither
                // "weather" nor a loaded treatment.
                foreach (var routeVariableToken in (JArray) CommonService.RouteTableConf["order"])
                {
                    var routeVariable = (string) routeVariableToken;
                    var conf = (JObject) CommonService.RouteTableConf[routeVariable];
                    if (((string)conf["category"]).Equals("weather") || MyTreatments.Contains((string)conf["category"]))
                    {
                        RouteConf.Add(routeVariable);
                    }
                }

                // Create the superheaders out of the configed treatments
                Superheaders = new JArray();
                // Superheaders are filtered the same way, by their "for" field.
                foreach (JObject superHeader in (JArray) CommonService.RouteTableConf["superheaders"])
                {
                    if (((string)superHeader["for"]).Equals("weather") || MyTreatments.Contains((string)superHeader["for"]))
                    {
                        Superheaders.Add(superHeader);
                    }
                }
            }
        }

        private async Task GetRouteAlertsData()
        {
            var alerts = IndexService.GetDataForLayer("DB_alerts", "alerts_mdss");
            var timeStamps = IndexService.GetTimestampsForData(alerts);
            // Picks the alert layer's index entry for the current index time; its c_time is sent
            // as the layer update time.
            string index = IndexService.GetIndexTimestampForTimestamps(timeStamps, IndexService.GetIndexCurrentTimestamp().ToString());
            long currentLayerUpdateTime = (long) ((JObject) alerts[index])["c_time"];

            long time = IndexService.GetIndexCurrentTimestamp();
            time -= time % 3600;
            long startTime = time;
            // 82800 is 23 × 3600, so the window runs from the current hour to 23 hour steps after
            // it.
            long endTime = startTime + 82800;

            var group = Mvx.Resolve<IAuthenticationService>().GetMDSSGroup();
            Data["color"] = await RouteViewService.GetRouteDetails(currentLayerUpdateTime, startTime, endTime, group, SegmentIdent);
        }

        public JObject GetColorData()
        {
            return Data["color"];
        }

        private void GenerateDataTimestamps(JObject weatherData)
        {
            var times = new List<string>();
            foreach(KeyValuePair<string, JToken> entry in weatherData)
            {
                times.Add(entry.Key);
            }
            times.Sort();

            DataTimestamps = times;
        }

        public string GetWeatherData(string timestamp, string variable, string value)
        {
            try
            {
                // A missing step before the last index throws and gives "---"; a missing final key
                // casts to null instead, which ColorForCell checks for.
                return (string) Data["weather"][timestamp][variable][0][value];
            }
            catch (Exception)
            {
                return "---";
            }
        }

        public string GetStartOrEndTime(string treatment, string timestamp, string variable, string value)
        {
            try
            {
                // Reads a treatment value by the same path as GetWeatherData, with the same "---"
                // fallback.
                return (string) Data[treatment][timestamp][variable][0][value];
            }
            catch (Exception)
            {
                return "---";
            }
        }

        public JObject GetJObjectForTimestamp(string treatment, string timestamp)
        {
            try
            {
                return (JObject) Data[treatment][timestamp];
            }
            catch (Exception)
            {
                return null;
            }
        }

        public string GetRoadScalarData(string treatment, string timestamp, string variable, string value)
        {
            try
            {
                // Any failure on the way, such as a missing path or a null string, gives "---"
                // through the catch below.
                if (variable.Equals("maintenance_action_description"))
                {
                    string action = (string) Data[treatment][timestamp][variable][0][value];
                    int idx = action.IndexOf('(');
                    if (idx != -1)
                    {
                        // Drops everything from the first parenthesis: "Plow (route 5)" becomes
                        // "Plow " with its trailing space.
                        action = action.Substring(0, idx);
                    }
                    return action;
                }
                if (variable.Equals("maintenance_action_rate"))
                {
                    string actionRate = (string) Data[treatment][timestamp][variable][0][value];
                    var actionRateList = actionRate.Split(' ');
                    // A first token of "-9999" or "0", as in "0 gal", shows as "---".
                    if (actionRateList[0].Equals("-9999") || actionRateList[0].Equals("0"))
                    {
                        return "---";                        
                    }
                    return actionRate;
                }
                if (variable.Equals("maintenance_action_icon_name") || variable.Equals("practice_nature"))
                {
                    return (string) Data[treatment][timestamp][variable][0][value];
                }
                // Here the value node is an array and its first element is returned; an empty
                // array throws and gives "---".
                if (value.Equals("value"))
                {
                    // We allow any scalar with value type, but it must not be an empty array!
                    return (string)Data[treatment][timestamp][variable][0][value][0];
                }
                return (string) Data[treatment][timestamp][variable][0][value];
            }
            catch (Exception)
            {
                return "---";
            }
        }

        /// <summary>
        /// Valid only after GetRouteTableData has built RouteConf; the same holds for every table
        /// method below that reads RouteConf or DataTimestamps.
        /// </summary>
        public int NumberOfColumns()
        {
            return RouteConf.Count;
        }

        public int NumberOfRows()
        {
            return DataTimestamps.Count;
        }

        public string HeaderForColumn(int column)
        {
            return (string) CommonService.RouteTableConf[(string)RouteConf[column]]["text"];
        }

        public string HeaderForRow(int row)
        {
            // Row keys are Unix-style timestamp strings, parsed back to long for formatting.
            return DateUtil.TimestampToTableHeaderString(long.Parse(DataTimestamps[row]));
        }

        public string TextForCell(int column, int row)
        {
            string timeStamp = DataTimestamps[row];
            JObject conf = (JObject) CommonService.RouteTableConf[(string)RouteConf[column]];
            string variable = (string) conf["variable"];
            string category = (string) conf["category"];
            // Treatment columns read their own treatment's data and other columns read weather
            // data, both from the "value" field.
            if (ValidTreatments.Contains(category))
            {
                return GetRoadScalarData(category, timeStamp, variable, "value");
            }
            return GetWeatherData(timeStamp, variable, "value");
        }

        public int[] ColorForCell(int column, int row, string forceCategory = null)
        {
            int[] color = null;
            string timeStamp = DataTimestamps[row];

            // Column -1 is the row-header column: only the current-hour row gets the 0,255,255
            // colour.
            if (column == -1)
            {
                if (CurrentTimestamp == long.Parse(timeStamp))
                {
                    return new [] {0, 255, 255};
                }
                else
                {
                    return null;
                }
            }
            JObject conf = (JObject) CommonService.RouteTableConf[(string)RouteConf[column]];
            string variable = (string) conf["variable"];
            string category = (string) conf["category"];

            if (!ValidTreatments.Contains(category))
            {
                // A weather cell's colour comes from its "severity" name looked up in the
                // "severities" table. A "---" or unknown name makes the lookup throw, and then no
                // colour is set.
                var colorName = GetWeatherData(timeStamp, variable, "severity");
                if (colorName != null)
                {
                    try
                    {
                        var colorArray = new int[3];
                        int count = 0;
                        // More than three channels overflow colorArray and throw, which also
                        // leaves no colour.
                        foreach (int channel in (JArray) CommonService.RouteTableConf["severities"][colorName])
                        {
                            colorArray[count++] = channel;
                        }
                        color = colorArray;
                    }
                    catch (Exception)
                    {
                        color = null;
                    }
                }
            }
            else if (variable.Contains("maintenance") || forceCategory != null)
            {
                // forceCategory overrides the column's category so a maintenance colour can be
                // read from another treatment's data.
                if (forceCategory != null)
                {
                    category = forceCategory;
                }
                string iconName = GetRoadScalarData(category, timeStamp, "maintenance_action_icon_name", "value");
                string practiceNature = GetRoadScalarData(category, timeStamp, "practice_nature", "value");

                JArray colorArray = null;
                // Priority is "performed", then "imposed", then the practice_nature colour; a
                // lookup that fails returns "---", which matches neither name and finds no colour
                // entry.
                if (iconName.Contains("performed"))
                {
                    colorArray = (JArray) CommonService.RouteTableConf["maintenance_colors"]["performed"];
                }
                else if (iconName.Contains("imposed"))
                {
                    colorArray = (JArray) CommonService.RouteTableConf["maintenance_colors"]["imposed"];
                }
                else if (practiceNature != null)
                {
                    colorArray = (JArray) CommonService.RouteTableConf["maintenance_colors"][practiceNature];
                }
                if (colorArray != null)
                {
                    color = new[] {(int) colorArray[0], (int) colorArray[1], (int) colorArray[2]};
                }
            }
            // A cell with no other colour still gets the current-hour highlight.
            if (color == null && CurrentTimestamp == long.Parse(timeStamp))
            {
                color = new [] {0, 255, 255};
            }
            return color;
        }

        public int WidthForColumn(int column)
        {
            return (int) CommonService.RouteTableConf[(string)RouteConf[column]]["cell_width"];
        }

        public string ImageURLForCell(int column, int row)
        {
            // Route tables show text and local images only
            return null;
        }

        public MDSSTableCellType TypeForCell(int column, int row)
        {
            string localImage = (string) CommonService.RouteTableConf[(string)RouteConf[column]]["local_image"];
            // Only the exact string "true" in the column's local_image field makes an image cell.
            if (localImage != null && localImage.Equals("true"))
            {
                return MDSSTableCellType.local_image;
            }
            return MDSSTableCellType.text;
        }

        public int InitialRow()
        {
            int idx = DataTimestamps.IndexOf(CurrentTimestamp.ToString() ?? "");
            if (idx < 0)
            {
                // When the current hour is not among the rows, the view starts at row 22.
                idx = 22;
            }
            return idx;
        }

        public bool HasSuperheaders()
        {
            // Always true; the count may still be zero when no superheader matches a loaded
            // treatment.
            return true;
        }

        public int SuperheaderCount()
        {
            return Superheaders.Count;
        }

        public int CellWidthForSuperheader(int superheader)
        {
            // Superheader indexes refer to the filtered Superheaders array, not to the full
            // configured list.
            return (int) Superheaders[superheader]["cell_span"];
        }

        public string TitleForSuperheader(int superheader)
        {
            return (string) Superheaders[superheader]["title"];
        }

        public int[] ColorForSuperheader(int superheader)
        {
            return new[]
            {
                (int) Superheaders[superheader]["color"][0],
                (int) Superheaders[superheader]["color"][1],
                (int) Superheaders[superheader]["color"][2]
            };
        }

        public string TooltipForCell(int column, int row, string forceCategory = null)
        {
            try
            {
                JObject conf = (JObject) CommonService.RouteTableConf[(string)RouteConf[column]];
                string variable = (string) conf["variable"];
                string category = (string) conf["category"];

                // Only maintenance columns, or a forced category, get a tooltip; every other
                // column falls through to null.
                if (variable.Contains("maintenance") || forceCategory != null)
                {
                    if (forceCategory != null)
                    {
                        category = forceCategory;
                    }
                    string timeStamp = DataTimestamps[row];
                    JArray descriptions = (JArray) Data[category][timeStamp]["maintenance_action_description"];
                    JArray rates = (JArray) Data[category][timeStamp]["maintenance_action_rate"];

                    string tooltip = "";
                    // Descriptions and rates are paired by index, giving entries such as "Plow\n@
                    // 200 lbs / lane mile\n\n". When rates has fewer entries, the index throws and
                    // that description gets no rate.
                    for (int i = 0; i < descriptions.Count; i++)
                    {
                        string description = (string) descriptions[i]["value"];
                        string rate = "";
                        try
                        {
                            rate = (string) rates[i]["value"];
                            var rate_units = rate.Split(' ');
                            // A second token of "na" hides the rate. A rate with no second token
                            // throws on rate_units[1] and is appended as read, without the " /
                            // lane mile" formatting.
                            if (rate_units[0].Equals("-9999") || rate_units[0].Equals("0") || rate_units[1].Equals("na"))
                            {
                                // IF value is -9999, indicates sensitive data so don't show a rate
                                rate = "";
                            }
                            else
                            {
                                rate = "\n@ " + rate + " / lane mile";
                            }
                        }
                        catch (Exception) { }

                        tooltip += description + rate + "\n\n";
                    }
                    try
                    {
                        // Begin and End lines are added only when both times read; if the end time
                        // fails, the start line is skipped too.
                        long startTime = (long) Data[category][timeStamp]["start_time"][0]["value"];
                        long endTime = (long) Data[category][timeStamp]["end_time"][0]["value"];
                        tooltip += "Begin: " + DateUtil.TimestampToMaintenanceString(startTime) + "\n";
                        tooltip += "End: " + DateUtil.TimestampToMaintenanceString(endTime);
                    }
                    catch (Exception) { }
                    return tooltip;
                }
            }
            catch (Exception) { }

            return null;
        }
    }
}
