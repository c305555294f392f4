using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project.Services
{
    /// <summary>
    /// Columns are the atmospheric ones from RWISTableConf "order", then, per surface sensor, three
    /// columns (temperature, condition, friction) and one per subsurface sensor. Example: 5 order
    /// entries plus sensors with 2 and 1 subsurface gives 5 + 5 + 4 = 14 columns.
    /// </summary>
    public class RWISDataSourceService : IRWISDataSourceService
    {
        // In MDSS-Local, a lot of things are dynamic. The columns are not predefined with headers, and the number of columns is not constant.
        // In addition, data sources themselves are dynamic: a number of surface sensors, and for each of those are a number of subsurface sensors
        // that depends upon the site chosen (just another thing defined by data).

        private JObject Data;
        public List<string> DataTimestamps { get; private set; }
        private JObject Metadata;
        private int SurfaceColumnCount;
        private Dictionary<string, string> SurfaceData;
        private List<string> SurfaceHeaders;
        private List<string> SurfaceVariables;
        /// <summary>
        /// Indexed by table column: the guid whose data fills that column. The atmospheric guid
        /// repeats once per order entry.
        /// </summary>
        private List<string> GuidsToColumn;
        protected IRWISService RWISService;
        protected IIndexService IndexService;
        protected ICommonService CommonService;
        private JArray Guids;
        private JObject DataLookup;
        public bool DataLoaded { get; set; }
        public IMDSSDataListener DataListener { get; set; }

        public RWISDataSourceService(IRWISService rwisService, IIndexService indexService, ICommonService commonService)
        {
            this.RWISService = rwisService;
            this.IndexService = indexService;
            this.CommonService = commonService;
        }

        private void ResetData()
        {
            this.DataTimestamps = null;
            this.Data = null;
            this.DataLoaded = false;
        }

        /// <summary>
        /// Covers the last 86400 s (24 h). Between ResetData and the fetch completing,
        /// DataTimestamps is null and NumberOfRows throws.
        /// </summary>
        public async Task<bool> LoadRWISData(JArray guids, JObject site)
        {
            Guids = guids;
            ResetData();

            long now = DateTimeOffset.Now.ToUnixTimeSeconds();
            long startTime = now - (86400);
            Data = await RWISService.FetchRwisHistoryData(now, guids, startTime);

            // Reads the Guids field, so it must run after Guids is set above.
            GenerateDataTimestamps(Data);
            DataLoaded = true;
            // Fires before the surface column lists below are rebuilt. Code reading columns inside
            // this callback sees the previous load's surface columns.
            DataListener?.MDSSDataReady();

            // Now go through and build surface sensor metadata.
            SurfaceColumnCount = 0;

            SurfaceData = new Dictionary<string, string>();
            SurfaceHeaders = new List<string>();
            SurfaceVariables = new List<string>();
            GuidsToColumn = new List<string>();



            JObject atmosSensor = RWISService.GetAtmosSensor(site);
            JArray surfaceSensors = RWISService.GetOrderedSurfaceSensors(site);

            // Record the atmospheric sensor GUID for each atmospheric column.
            JArray order = (JArray)CommonService.RWISTableConf["order"];
            // One entry per order item keeps GuidsToColumn aligned with column indices. A null
            // atmosSensor throws here.
            foreach (string column in order)
            {
                GuidsToColumn.Add((string)atmosSensor["guid"]);
            }

            // surfaceSensor is a JObject with various guid bindings.
            foreach (JObject surfaceSensor in surfaceSensors)
            {
                // Three columns, matching the three header, variable and guid additions below.
                SurfaceColumnCount += 3;
                string sensorId = (string)surfaceSensor["vendor_info"]["sensor"];

                // For the subsurface sensors...
                JArray subsurfaceSensors = RWISService.GetOrderedSubsurfaceSensors(site, sensorId);

                SurfaceHeaders.Add("Pvmt Sensor " + sensorId + " Temperature");
                SurfaceVariables.Add("surface_temperature");
                SurfaceHeaders.Add("Pvmt Sensor " + sensorId + " Condition");
                SurfaceVariables.Add("surface_condition");
                SurfaceHeaders.Add("Pvmt Sensor " + sensorId + " Friction");
                SurfaceVariables.Add("friction");

                GuidsToColumn.Add((string)surfaceSensor["guid"]);
                GuidsToColumn.Add((string)surfaceSensor["guid"]);
                GuidsToColumn.Add((string)surfaceSensor["guid"]);

                foreach (JObject subsurfaceSensor in subsurfaceSensors)
                {
                    SurfaceColumnCount++;
                    string sensorId2 = (string)subsurfaceSensor["vendor_info"]["sensor"];
                    // A missing depth shows as "UNK" in the header.
                    string subsurfaceId = (string)subsurfaceSensor["blob"]["depth"] ?? "UNK";
                    SurfaceHeaders.Add("Pvmt Sensor " + sensorId + " Subsensor (" + subsurfaceId + ") Temp");
                    SurfaceVariables.Add("subsurface_temperature");
                    GuidsToColumn.Add((string)subsurfaceSensor["guid"]);
                }
            }

            return true;
        }

        private void GenerateDataTimestamps(JObject weatherData)
        {
            // Data timestamps are found from the data, instead of requesting it from the server.
            HashSet<String> timestampSet = new HashSet<String>();
            DataLookup = new JObject();

            foreach (String guid in Guids)
            {
                // Use set to avoid duplicates since guids are combined
                if (!weatherData.ContainsKey(guid))
                {
                    // Guids with no data are skipped; they add no timestamps.
                    continue;
                }
                foreach (JObject data in (JArray)(weatherData[guid]))
                {
                    if (!DataLookup.ContainsKey((string)data["timestamp"]))
                    {
                        // This makes DataLookup[(string)data["timestamp"]] actually a JObject instead of null, which is useful later
                        DataLookup[(string)data["timestamp"]] = new JObject();
                    }
                    // Each timestamp holds every guid's properties side by side. A repeated
                    // timestamp for one guid overwrites, so the last one wins.
                    DataLookup[(string)data["timestamp"]][guid] = data["data"]["properties"];
                    timestampSet.Add((string)data["timestamp"]);
                }
            }
            // Get the unique timestamps and sort them
            List<string> timestampList = new List<string>(timestampSet);

            // Default string sort, so numeric order needs equal-length timestamps, as in
            // GetTimestampsForLayer.
            timestampList.Sort();
            this.DataTimestamps = timestampList;
        }

        /// <summary>
        /// Any missing piece gives "---". Variables listed under "round" become whole numbers using
        /// banker's rounding: "3.6" gives "4" and "2.5" gives "2". A non-numeric value there also
        /// gives "---".
        /// </summary>
        public string GetData(string timestamp, string variable, string value, int column)
        {
            try
            {
                // We call this so many places that we decided to make a method. Returns the data at the described time+variable+value+column.
                string result = (string)this.DataLookup[timestamp][this.GuidsToColumn[column]][variable];

                JObject rounder = (JObject)CommonService.RWISTableConf["round"];
                if (rounder[variable] != null)
                {
                    result = Math.Round(Double.Parse(result), 0).ToString() ?? "";
                }

                return result;
            }
            catch (Exception)
            {
                return "---";
            }
        }

        /// <summary>
        /// Valid only after LoadRWISData has counted the surface columns.
        /// </summary>
        public int NumberOfColumns()
        {
            // Everything is after query performed, so the count is whatever is currently available.
            JArray order = (JArray)CommonService.RWISTableConf["order"];
            return order.Count + SurfaceColumnCount;
        }

        public int NumberOfRows()
        {
            return DataTimestamps.Count;
        }

        public string HeaderForColumn(int column)
        {
            try
            {
                // Indexes past "order" throw and fall through to the surface headers at column
                // minus order.Count.
                string key = (string)((JArray)CommonService.RWISTableConf["order"])[column];
                return (string)CommonService.RWISTableConf[key]["text"];
            }
            catch (Exception)
            {
                // we are placing the surfaceColumns after the atmosColumns
                try
                {
                    JArray order = (JArray)CommonService.RWISTableConf["order"];
                    return SurfaceHeaders[column - order.Count];
                }
                catch (Exception)
                {
                    return "---";
                }
            }
        }

        public string HeaderForRow(int row)
        {
            return DateUtil.TimestampToTableHeaderString(long.Parse(this.DataTimestamps[row]));
        }

        public int WidthForColumn(int column)
        {
            try
            {
                // Surface columns always fall outside "order", so they always get 140.
                string key = (string)((JArray)CommonService.RWISTableConf["order"])[column];
                return (int)CommonService.RWISTableConf[key]["cell_width"];
            }
            catch (Exception)
            {
                // Default width when width not specified
                return 140;
            }
        }

        public MDSSTableCellType TypeForCell(int column, int row)
        {
            // Only text is used in RWIS table
            return MDSSTableCellType.text;
        }

        public string TextForCell(int column, int row)
        {
            string timestamp = DataTimestamps[row];
            try
            {
                // Surface columns throw here and are read through SurfaceVariables below.
                string variable = (string)((JArray)CommonService.RWISTableConf["order"])[column];
                return GetData(timestamp, variable, "value", column);
            }
            catch (Exception)
            {
                try
                {
                    string surfaceVariable = SurfaceVariables[column - ((JArray)CommonService.RWISTableConf["order"]).Count];
                    return GetData(timestamp, surfaceVariable, "value", column);
                }
                catch (Exception)
                {
                    return "---";
                }
            }
        }

        public string ImageURLForCell(int column, int row)
        {
            // Only text is used in RWIS table
            return null;
        }

        public int[] ColorForCell(int column, int row, string forceCategory = null)
        {
            try
            {
                string timestamp = DataTimestamps[row];
                if (column == -1)
                {
                    return null;
                }
                // Surface columns throw here, so only atmospheric columns get colors.
                string variable = (string)((JArray)CommonService.RWISTableConf["order"])[column];
                string severity = GetData(timestamp, variable, "severity", column);
                if (severity != null)
                {
                    try
                    {
                        int[] color = new int[3];
                        int index = 0;
                        // Colors come from the triplet under severities[severity]. A missing entry
                        // or more than three parts throws and gives null.
                        foreach (int colorPart in (JArray)CommonService.RWISTableConf["severities"][severity])
                        {
                            color[index++] = colorPart;
                        }
                        return color;
                    }
                    catch (Exception)
                    {
                        return null;
                    }
                }
                else
                {
                    return null;
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        public bool HasSuperheaders()
        {
            // No superheaders are used in RWIS table
            return false;
        }

        public int SuperheaderCount()
        {
            // No superheaders are used in RWIS table
            return 0;
        }

        public int CellWidthForSuperheader(int superheader)
        {
            // No superheaders are used in RWIS table
            return 0;
        }

        public string TitleForSuperheader(int superheader)
        {
            // No superheaders are used in RWIS table
            return null;
        }

        public int[] ColorForSuperheader(int superheader)
        {
            // No superheaders are used in RWIS table
            return null;
        }

        public string TooltipForCell(int column, int row, string forceCategory = null)
        {
            // No tooltips are used in RWIS table
            return null;
        }

        /// <summary>
        /// Row 0 is the earliest timestamp, since DataTimestamps is sorted ascending.
        /// </summary>
        public int InitialRow()
        {
            return 0;
        }
    }
}
