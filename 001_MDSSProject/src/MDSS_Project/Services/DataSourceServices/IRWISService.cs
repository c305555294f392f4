/*
 * Declares road weather station access: metadata by group, guid, ident or proximity, plus summary
 * and history data. Helpers pick a site's atmospheric sensor, its ordered surface sensors, the
 * subsurface sensors under one surface sensor, and the first surface sensor of a type.
 * GetVariableWithName resolves a definition from name, type and an optional surface.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IRWISService
    {
        JObject Metadata { get; }
        JArray Features { get; }
        string RawGeom { get; }

        JObject GetSiteWithGuid(string guid);
        Task<bool> FetchRwisMetadata(IList<string> groups);
        JObject GetMetadataForIdent(string ident);
        List<JObject> GetNearby(double latitude, double longitude, int count);
        Task<JObject> FetchRwisSummaryData(long timestamp);
        Task<JObject> FetchRwisHistoryData(long latestTimestamp, JArray deviceGuids, long earliestTimestamp = -1);
        Task<JObject> GetRWISLatestOnly(long latestStartTime, JArray deviceGuids);
        JObject GetAtmosSensor(JObject site);
        JArray GetOrderedSurfaceSensors(JObject site);
        JArray GetOrderedSubsurfaceSensors(JObject site, string parentId);
        JObject GetFirstSurfaceSensor(JObject site, string surfaceType);
        Dictionary<string, string> GetVariableWithName(string name, string type, string surface = null);
        void ClearAll();
    }
}
