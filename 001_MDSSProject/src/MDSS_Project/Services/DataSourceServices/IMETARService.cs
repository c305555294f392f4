/*
 * Declares METAR station access. It covers metadata fetched per group, lookups by guid or nearest
 * to a point, summary and history data by timestamp, latest-only data for given devices, and
 * variable definitions by name. History requests default earliestTimestamp to -1.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Security.Cryptography;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMETARService
    {
        JObject Metadata { get; }
        JArray Features { get; }
        string RawGeom { get; }

        JObject GetSiteWithGuid(string guid);
        Task<bool> FetchMetarMetadata(IList<string> groups);
        List<JObject> GetNearby(double latitude, double longitude, int count);
        Task<JObject> FetchMetarSummaryData(long timestamp);
        Task<JObject> FetchMetarHistoryData(long latestTimestamp, JArray deviceGuids, long earliestTimestamp = -1);
        Task<JObject> GetMETARLatestOnly(long latestStartTime, JArray deviceGuids);
        Dictionary<string,string> GetVariableWithName(string name);
        void ClearAll();
    }
}
