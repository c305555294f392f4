/*
 * Supplies a table view with one day of METAR observations for a single station. LoadMETARData
 * fetches the last 24 hours of history, indexes the first requested guid's records by timestamp,
 * sorts the timestamps into rows and then notifies the data listener. The table callbacks read
 * column order, headers, widths, rounding and severity colours from CommonService.METARTableConf,
 * and the row and cell methods assume loading has finished. Superheaders, images and tooltips are
 * not provided.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class METARDataSourceService : IMETARDataSourceService, IMDSSTableViewListener
	{
        private JObject Data;
        protected IMETARService METARService;
        protected IIndexService IndexService;
        protected ICommonService CommonService;
        public List<string> DataTimestamps { get; private set; }
        public bool DataLoaded { get; set; } = false;
        public IMDSSDataListener DataListener { get; set; }

        /// <summary>
        /// Guids passed to the last load; only the first one is read when building rows.
        /// </summary>
        private JArray Guids;
        /// <summary>
        /// Maps a timestamp string to that record's properties object.
        /// </summary>
        private JObject DataLookup;

        public METARDataSourceService(IMETARService mETARService, IIndexService indexService, ICommonService commonService)
        {
            METARService = mETARService;
            IndexService = indexService;
            CommonService = commonService;
        }

        private void ResetData()
        {
            DataTimestamps = null;
            Data = null;
            DataLoaded = false;
        }

        /// <summary>
        /// DataTimestamps is null from here until the fetch completes, so row and cell callbacks
        /// must wait for MDSSDataReady or DataLoaded.
        /// </summary>
        public async Task<bool> LoadMETARData(JArray guids)
        {
            Guids = guids;
            ResetData();
            long currentTimestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            // 1 × 86400 seconds back from now, a 24-hour window ending at the current Unix time.
            long startTimestamp = currentTimestamp - (1 * (60 * 60 * 24));
            var weatherData = await METARService.FetchMetarHistoryData(currentTimestamp, guids, startTimestamp);
            GenerateDataTimestamps(weatherData);
            DataLoaded = true;
            if (DataListener != null)
            {
                DataListener.MDSSDataReady();
            }
            return true;
        }

        private void GenerateDataTimestamps(JObject weatherData)
        {
            var timestamps = new HashSet<string>();
            DataLookup = new JObject();
            // Needs at least one guid, and the response must hold an array under that guid's
            // string. A repeated timestamp keeps the later record's properties and appears only
            // once in the rows.
            foreach (JObject location in (JArray)weatherData[Guids[0].ToString()])
            {
                DataLookup[location["timestamp"].ToString()] = location["data"]["properties"];
                timestamps.Add(location["timestamp"].ToString());
            }
            var t = new List<string>(timestamps);
            // The timestamps are sorted as strings, which matches numeric order as long as every
            // timestamp has the same number of digits; row 0 is the oldest.
            t.Sort();
            DataTimestamps = t;
        }

        /// <summary>
        /// Returns the variable's property as text, rounded to a whole number when
        /// METARTableConf.round lists the variable; for example, 3.6 becomes 4, and Math.Round's
        /// default rounding turns 2.5 into 2. Any failure, such as an unknown timestamp or a
        /// non-numeric value that needs rounding, yields ---.
        /// </summary>
        public string GetData(string timestamp, string variable, string value)
        {
            try
            {
                string result = (string)DataLookup[timestamp][variable];
                if (CommonService.METARTableConf["round"][variable] != null)
                {
                    result = Math.Round(double.Parse(result), 0).ToString() ?? "";
                }
                return result;
            }
            catch (Exception e)
            {
                return "---";
            }
        }

        public int NumberOfColumns()
        {
            // Each entry in the order array is one column, and its position is the column index
            // used by the methods below.
            return ((JArray)CommonService.METARTableConf["order"]).Count;
        }

        public int NumberOfRows()
        {
            return DataTimestamps.Count;
        }

        public string HeaderForColumn(int column)
        {
            // Each order entry names a key of METARTableConf whose object supplies the column's
            // text and cell_width.
            return (string)CommonService.METARTableConf[(string)((JArray)CommonService.METARTableConf["order"])[column]]["text"];
        }

        public string HeaderForRow(int row)
        {
            // Rows hold Unix-second strings, which are parsed back to long for formatting.
            return DateUtil.TimestampToTableHeaderString(long.Parse(DataTimestamps[row]));
        }

        public int WidthForColumn(int column)
        {
            return (int)CommonService.METARTableConf[(string)((JArray)CommonService.METARTableConf["order"])[column]]["cell_width"];
        }

        public MDSSTableCellType TypeForCell(int column, int row)
        {
            return MDSSTableCellType.text;
        }

        public string TextForCell(int column, int row)
        {
            string timestamp = DataTimestamps[row];
            string variable = (string)((JArray)CommonService.METARTableConf["order"])[column];
            return GetData(timestamp, variable, "value");
        }

        public string ImageURLForCell(int column, int row)
        {
            return null;
        }

        /// <summary>
        /// The cell's text from GetData is used as a key into METARTableConf.severities, whose
        /// array fills red, green and blue in order. An unknown key or an array with more than
        /// three values gives null, and a shorter array leaves zeros. Column -1 returns null.
        /// </summary>
        public int[] ColorForCell(int column, int row, string forceCategory = null)
        {
            string timestamp = DataTimestamps[row];
            if(column == -1)
            {
                return null;
            }
            string variable = (string)((JArray)CommonService.METARTableConf["order"])[column];
            string result = GetData(timestamp, variable, "severity");
            if (result != null)
            {
                int[] rgb;
                try
                {
                    rgb = new int[3];
                    var j = 0;
                    foreach (int i in (JArray)CommonService.METARTableConf["severities"][result])
                    {
                        rgb[j++] = i;
                    }
                }
                catch (Exception e)
                {
                    rgb = null;
                }
                return rgb;
            }
            else
            {
                return null;
            }
        }

        public bool HasSuperheaders()
        {
            return false;
        }

        public int SuperheaderCount()
        {
            return 0;
        }

        public int CellWidthForSuperheader(int superheader)
        {
            return 0;
        }

        public string TitleForSuperheader(int superheader)
        {
            return null;
        }

        public int[] ColorForSuperheader(int superheader)
        {
            return null;
        }

        public string TooltipForCell(int column, int row, string forceCategory = null)
        {
            return null;
        }

        /// <summary>
        /// The table opens on row 0, the oldest timestamp.
        /// </summary>
        public int InitialRow()
        {
            return 0;
        }
    }
}
