/*
 * Contract for a route view data source that is also an IMDSSTableViewListener. It exposes a data
 * listener, the current timestamp and a loaded flag. It loads data per segment and tile, and
 * returns weather, road scalar, color and per-timestamp values as strings or Newtonsoft.Json
 * JObjects.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IRouteViewDataSourceService : IMDSSTableViewListener
    {
        IMDSSDataListener RouteViewListener { get; set; }
        /// <summary>
        /// Held as a long, while the lookup methods below take timestamps as strings.
        /// </summary>
        long CurrentTimestamp { get; set; }
        bool DataLoaded { get; set; }
        // A list of all the timestamps for which we have data
        List<String> DataTimestamps { get; }
        Task<bool> LoadRouteViewData(String segmentIdent, String tile);
        String GetWeatherData(string timestamp, string variable, string value);
        String GetRoadScalarData(string treatment, string timestamp, string variable, string value);
        JObject GetColorData();
        String GetPriorityTreatment();
        String GetStartOrEndTime(string treatment, string timestamp, string variable, string value);
        // Get all data for route for timestamp
        JObject GetJObjectForTimestamp(string treatment, string timestamp);
    }
}
