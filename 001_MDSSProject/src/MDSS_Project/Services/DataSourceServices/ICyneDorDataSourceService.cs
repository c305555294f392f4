/*
 * Declares a forecast data source that also serves a table view through IMDSSTableViewListener. It
 * loads current conditions and hourly and daily data for a latitude and longitude. It then answers
 * string lookups by timestamp or date, day or night, and variable, returning values, units, icons,
 * images and severity.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface ICyneDorDataSourceService : IMDSSTableViewListener
    {
        List<string> DataHourlyTimestamps { get; }
        List<string> DataDailyDates { get; }
        JObject DataCurrent { get; }
        Task LoadCurrentConditions(float latitude, float longitude);
        string GetLandmark();
        Task LoadData(float latitude, float longitude);
        string GetDate(int dayNightIndex);
        string GetDailyVariable(string date, string dayOrNight, string variable, string value);
        string GetIcon(string date, string dayOrNight, string variable, string value);
        string GetIconCurrent(string variable, string value);
        string GetComponentFloatData(string timestamp, string variable, string parentVariable);
        string GetDataImage(string timestamp, string variable, bool isDescriptor);
        string GetDataValue(string timestamp, string variable);
        string GetDataUnits(string timestamp, string variable);
        string GetSeverity(string variable, string value, string rate);
    }
}
