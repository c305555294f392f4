/*
 * Holds one location's forecast data and serves it to a table view as rows and columns, plus daily
 * and current-condition lookups. LoadData fetches hourly data, then daily data, through
 * ICyneDorService and keeps each response's entry under the "lat,lon" key. It then builds the
 * sorted timestamp and date lists that every row-based call indexes into, so it must finish before
 * the table methods run. Column order, headers, widths, cell types and severity colours all come
 * from CyneDorHourlyTableConf, whose order array maps a column index to a variable name. Many
 * lookups fall back to "---", null or empty text instead of throwing.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MDSS_Project
{


    /// <summary>
    /// CyneDor abstraction layer
    /// Singleton
    /// </summary>
    public class CyneDorDataSourceService : ICyneDorDataSourceService
    {
        //  created on state selection
        public IMDSSDataListener DataListener;
        // original, raw data from API
        JObject DataHourly;
        /// <summary>
        /// Per-date daily forecast, read as date/day-or-night/variable/value by GetDailyVariable
        /// and GetIcon.
        /// </summary>
        JObject DataDaily;
        /// <summary>
        /// Current conditions for the location last passed to LoadCurrentConditions; GetIconCurrent
        /// reads its descriptors.
        /// </summary>
        public JObject DataCurrent { get; private set; }

        /// <summary>
        /// Whole response of GetNWSAndLocation; GetLandmark reads its landmark field.
        /// </summary>
        JObject DataLocation;
    
        // timestamps in DataHourly, organized
        public List<String> DataHourlyTimestamps { get; private set; }
        /// <summary>
        /// Sorted keys of DataDaily, indexed by GetDate.
        /// </summary>
        public List<String> DataDailyDates { get; private set; }

        ICyneDorService _cyneDorService;

        protected ICommonService _commonService;

        public CyneDorDataSourceService(ICyneDorService cyneDorService, ICommonService commonService)
        {
            _cyneDorService = cyneDorService;
            _commonService = commonService;

        }

        public async Task LoadCurrentConditions(float latitude, float longitude)
        {
            try
            {
                // use the correct 'zone'. so far () works for multiple sites at once
                var localTask = _cyneDorService.GetCurrentConditions(latitude, longitude);
                // Both requests start before either is awaited, so they run concurrently.
                var dataNWS = _cyneDorService.GetNWSAndLocation(latitude, longitude);

                var data = await localTask;
                // The response is keyed by the coordinates as text; 45.5 and -93.25 give the key
                // 45.5,-93.25. A null response or a missing key throws here, and the catch passes
                // the exception on.
                this.DataCurrent = (JObject)data[latitude.ToString() + "," + longitude.ToString()]["current_conditions"];

                data = await dataNWS;
                this.DataLocation = data;

            }
            catch (Exception)
            {
                // Rethrowing keeps the original stack; failures reach the caller, and DataListener
                // is not told here.
                throw;
            }

        }

        public string GetLandmark()
        {
            try
            {
                // Falls back to Location Unknown when no location was loaded or it has no
                // landmark.
                return (String)this.DataLocation["landmark"];
            }
            catch(Exception ex)
            {
                return "Location Unknown";
            }
        }

        public async Task LoadData(float latitude, float longitude)
        {

            try
            {
                // use the correct 'zone'. so far () works for multiple sites at once
                var data = await _cyneDorService.GetHourlyData(latitude, longitude);
                // Uses the same lat,lon key format as LoadCurrentConditions; the daily request
                // starts only after the hourly one completes.
                this.DataHourly = (JObject)data[latitude.ToString() + "," + longitude.ToString()];

                // get the daily data
                data = await _cyneDorService.GetDailyData(latitude, longitude);
                this.DataDaily = (JObject)data[latitude.ToString() + "," + longitude.ToString()];

                // The lists are rebuilt only when both fetches succeed; if the daily fetch fails,
                // DataHourly is already replaced but the old lists remain.
                GenerateDataTimestamps();
                GenerateDayTimestamps();
            }
            catch(Exception ex)
            {
                // Failures are reported to DataListener, which must be set before LoadData runs.
                DataListener.MDSSDataFailed();
            }

        }

        private void GenerateDataTimestamps()
        {
            List<String> stamps = new List<String>();
            foreach (var timestamp in this.DataHourly)
            {
                stamps.Add(timestamp.Key);
            }
            // Keys sort as strings, which matches time order only while all timestamps have the
            // same digit count, e.g. 1700000000 before 1700003600.
            stamps.Sort(); ;
            DataHourlyTimestamps = stamps;
        }
        private void GenerateDayTimestamps()
        {
            List<String> stamps = new List<String>();
            foreach (var timestamp in this.DataDaily)
            {
                stamps.Add(timestamp.Key);
            }
            stamps.Sort(); ;
            DataDailyDates = stamps;
        }

        public String GetDate(int dayNightIndex)
        {
            // Integer division already drops the remainder before Math.Floor, so both branches
            // pick the same entry: indexes 2 and 3 both map to DataDailyDates[1].
            if (dayNightIndex % 2 == 0)
            {
                // Night index -> date
                return DataDailyDates[dayNightIndex / 2];
            }
            // day index -> date
            return DataDailyDates[((int)Math.Floor((double)(dayNightIndex / 2)))];
        }

        public String GetDailyVariable(String date, String dayOrNight, String variable, String value)
        {
            try
            {
                // date/day-night/variable/value
                return (String)this.DataDaily[date][dayOrNight][variable][value];
            }
            catch (Exception ex)
            {
                // A missing date, period, variable or field yields ---.
                return "---";
            }
        }

        public String GetIcon(String date, String dayOrNight, String variable, String value)
        {
            try
            {
                // date/day-night/variable/value
                String url = ((String)this.DataDaily[date][dayOrNight]["descriptors"][variable][value]).Replace("http://","https://");
                // A url containing error past its first character counts as no icon; a missing
                // entry also gives null, through the catch.
                if (url.IndexOf("error") > 0)
                {
                    return null;
                }
                return url;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        public String GetIconCurrent(string variable, string value)
        {
            try
            {
                // date/day-night/variable/value
                String url = ((String)this.DataCurrent["descriptors"][variable][value]).Replace("http://", "https://");
                // Same https upgrade and error check as GetIcon, applied to the current-conditions
                // descriptors.
                if (url.IndexOf("error") > 0)
                {
                    return null;
                }
                return url;
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        /// <summary>
        /// Represents a variable that is a function of a different, related one.
        /// e.g. snow accumulation collectively. And the sections ... SNOW7, SNOW8, SNOW9. THis function converts 
        /// all into the 'main' variable, i.e. SNOW9 is a %, (SNOWFALL_ACCU.value(100-1000))
        /// </summary>
        /// <param name="timestamp">timestamp</param>
        /// <param name="variable">variable name for 'section'</param>
        /// <param name="parentVariable">variable name for 'whole' </param>
        /// <returns>string value represent partial fraction of parent var</returns>
        public string GetComponentFloatData(String timestamp, String variable, String parentVariable)
        {
            // modify precip / timeframe for severe calcs
            float relationPart = (float)DataHourly[timestamp][variable]["value"]; // 100 - 0
            // The part is a percentage of the parent: parent 3.0 with part 50 gives 3.0 * 0.5 =
            // 1.5. Missing keys are not caught here and throw to the caller of TextForCell.
            float fromStart = ((float)DataHourly[timestamp][parentVariable]["value"]) * (relationPart / 100); // 1 - 0
            // Rounds to one decimal place; a whole result such as 1.0 prints as 1.
            return Math.Round(fromStart, 1).ToString() ?? "";

        }

        private String GetData(String timestamp, String variable, String value)
        {
            try
            {

                // timestamp/variable/value
                return (String)this.DataHourly[timestamp][variable][value];
            }
            catch (Exception ex)
            {
                // --- marks a missing value; GetSeverity cannot parse it and so gives such cells
                // no severity.
                return "---";
            }
        }


        public string GetDataImage(String timestamp, String variable, bool isDescriptor)
        {
            String val;
            try
            {
                // timestamp/variable/value
                if (isDescriptor)
                    val = (String)this.DataHourly[timestamp]["descriptors"][variable]["icon"];
                else
                    val = (String)this.DataHourly[timestamp][variable]["icon"];
                // Descriptor variables keep their icon under the descriptors sub-object; a present
                // variable without an icon returns null.
                return val;
            }
            catch (Exception ex)
            {
                return "---";
            }
        }

        public string GetDataValue(String timestamp, String variable)
        {
            return this.GetData(timestamp, variable, "value");
        }

        public string GetDataUnits(String timestamp, String variable)
        {
            return this.GetData(timestamp, variable, "units");
        }

        /// <summary>
        /// Get severity of a variable
        /// </summary>
        /// <param name="variable"></param>
        /// <param name="value">severity value</param>
        /// <param name="rate">rate of change value</param>
        public string GetSeverity(string variable, string value, string rate)
        {
            String retval = null;
            try
            {
                // A value or rate that is not a number, such as ---, throws here, and the catch
                // leaves the result null.
                float val = float.Parse(value);
                // 0.03-1.5
                float rateVal = float.Parse(rate);
                // Each case gives low, medium or high; an unlisted variable or an unmet threshold
                // leaves null.
                switch (variable)
                {
                    case "conditional_prob_liquid":
                        // Liquid only ever reaches low, at 40 or above, whatever the rate.
                        if (val >= 40)
                        {
                            retval = "low";
                        }
                        break;
                    case "conditional_prob_freezing":
                        // Needs probability 40 or more and a positive rate: probability 60 with
                        // rate 0.5 gives medium. With no partner the rate is -1, so this case
                        // yields nothing.
                        if (val >= 40 && rateVal > 0)
                        {
                            if (rateVal > 0.99)
                            {
                                retval = "high";
                            }
                            else if (rateVal > 0.06)
                            {
                                retval = "medium";
                            }
                            else if (rateVal > 0)
                            {
                                retval = "low";
                            }
                        }
                        break;
                    case "conditional_prob_frozen":
                        // Probability 40 or more is high whatever the rate; below that the rate
                        // decides, so 0.01 gives low and 0.02 gives medium.
                        if (val >= 40)
                        {
                            retval = "high";
                        }
                        else if (rateVal > 0)
                        {
                            if (rateVal > 0.015)
                            {
                                retval = "medium";
                            }
                            else if (rateVal > 0)
                            {
                                retval = "low";
                            }
                        }
                        break;
                    case "conditional_prob_refrozen":
                        // Uses the probability alone: 30 gives medium and 50 gives high.
                        if (val > 40)
                        {
                            retval = "high";
                        }
                        else if (val > 20)
                        {
                            retval = "medium";
                        }
                        else if (val > 0)
                        {
                            retval = "low";
                        }
                        break;
                    case "wind_gust":
                    case "wind_speed":
                        // Gust and speed share thresholds: 20 gives medium, 12 gives low, and
                        // under 12 gives nothing.
                        if (val >= 24)
                        {
                            retval = "high";
                        }
                        else if (val >= 18)
                        {
                            retval = "medium";
                        }
                        else if (val >= 12)
                        {
                            retval = "low";
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
            }
            return retval;
        }

        public int[] ColorForCell(int column, int row, string forceCategory = null)
        {
            // Column -1 has no colour.
            if (column == -1)
            {
                return null;
            }
            // Only columns whose config has severity set to true are coloured; a missing flag
            // throws on the bool cast, and the outer catch returns null.
            try
            {
                // do only for the classes that require it
                if ((bool)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["severity"])
                {
                    // find the relevant data
                    String timestamp = this.DataHourlyTimestamps[row];
                    String variable = (String)_commonService.CyneDorHourlyTableConf["order"][column];
                    // The cell text is reused as the value, so derived columns are judged on their
                    // computed component.
                    String value = this.TextForCell(column, row);
                    String partner = (String)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["severity_partner"];
                    // Without a severity_partner the rate is -1, which fails every positive-rate
                    // test in GetSeverity.
                    String partnerValue = "-1";
                    if (partner != null)
                    {
                        partnerValue = this.GetDataValue(timestamp, partner);
                    }
                    // find the severity
                    String severity = this.GetSeverity(variable, value, partnerValue);
                    if (severity != null)
                    {
                        // get relevant color
                        try
                        {
                            // Colours fill a three-slot array in config order; fewer entries leave
                            // trailing zeros, and more than three throw, so null is returned.
                            int[] retval = new int[3];
                            int count = 0;
                            foreach (int color in (JArray)_commonService.CyneDorHourlyTableConf["severities"][severity])
                            {
                                retval[count++] = color;
                            }
                            return retval;
                        }
                        catch (Exception ex)
                        {
                            return null;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
            }
            return null;
        }

        public string HeaderForColumn(int column)
        {
            return (String)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["text"];
        }

        public string HeaderForRow(int row)
        {
            // Row labels come from the sorted timestamp keys parsed as long, so the keys must be
            // numeric.
            return DateUtil.TimestampToTableHeaderString(long.Parse(this.DataHourlyTimestamps[row]));
        }

        public int NumberOfColumns()
        {
            // The column count equals the length of the configured order array.
            return ((JArray)_commonService.CyneDorHourlyTableConf["order"]).Count;
        }

        public int NumberOfRows()
        {
            return this.DataHourlyTimestamps.Count;
        }

        public string TextForCell(int column, int row)
        {
            // get item for 'row'
            String timestamp = this.DataHourlyTimestamps[row];

            // get item for 'column'
            String variable = (String)_commonService.CyneDorHourlyTableConf["order"][column];
            // A derived_from entry marks the column as a percentage part of another variable,
            // computed by GetComponentFloatData.
            String derivedFrom = (String)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["derived_from"];
            if (derivedFrom != null)
            {
                return this.GetComponentFloatData(timestamp, variable, derivedFrom);
            }

            return this.GetDataValue(timestamp, variable);
        }

        public int WidthForColumn(int column)
        {
            return (int)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["cell_width"];
        }

        public MDSSTableCellType TypeForCell(int column, int row)
        {
            // has variable and variable type
            string type = (string)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["type"];
            // Any type other than image, or no type at all, renders as text.
            if (type != null && type.Equals("image"))
            {
                return MDSSTableCellType.image;
            }
            // otherwise..
            return MDSSTableCellType.text;
        }

        /// <summary>
        /// Returns the url for the image on the row, given this data
        /// </summary>
        public string ImageURLForCell(int column, int row)
        {
            // main variable
            String icon = "";
            try
            {
                String timestamp = this.DataHourlyTimestamps[row];
                String variable = (String)_commonService.CyneDorHourlyTableConf["order"][column];
                // A missing descriptor flag throws on the bool cast, which leaves the icon empty.
                Boolean isDescriptor = (bool)_commonService.CyneDorHourlyTableConf[(string)_commonService.CyneDorHourlyTableConf["order"][column]]["descriptor"];
                // if it's a descriptor varible then we need to get the url from the descriptos sub-object
                icon = this.GetDataImage(timestamp, variable, isDescriptor).Replace("http://","https://");

            }
            catch (Exception ex)
            {
            }
            // The result is empty when a lookup throws or the icon is null, and --- when
            // GetDataImage found no entry.
            return icon;
        }
        /// <summary>
        /// Legacy template functions
        /// </summary>
        /// <returns></returns>

        public bool HasSuperheaders()
        {
            // The superheader and tooltip members return fixed values, so the table shows no
            // superheaders or tooltips.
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

        public int InitialRow()
        {
            // The table opens on row 0, the earliest sorted timestamp.
            return 0;
        }
    }
}
