/*
 * Defines the contract for the data index: fetching it for a list of groups, reading the current
 * copy and its timestamp, and finding data and timestamps per layer. It also holds the saved-storm
 * settings and lets callers add and remove index listeners.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using Akavache;

using MvvmCross.Logging;


using Newtonsoft.Json.Linq;


namespace MDSS_Project
{
    public interface IIndexService
    {
        void ClearAll();
        bool SavedStormCannedMode { get; }
        string MapsSavedStormArg { get; }
        string StormRegion { get; set; }
        string StormName { get; set; }
        string GenerateSavedStormArgument();
        void AddIndexListener(IIndexListener listener);
        void RemoveIndexListener(IIndexListener listener);
        void SetUpLongLiveds();
        void UpdateIndexOnce();
        JObject CurrentIndex { get; }
        /// <summary>
        /// The fetch is asynchronous and reports its outcome as a bool for the given groups.
        /// </summary>
        Task<bool> FetchIndex(IList<string> groups);
        long GetIndexCurrentTimestamp();
        JObject GetDataForLayer(string layerName);
        JObject GetDataForLayer(string layerName, string subtype);
        List<string> GetTimestampsForLayer(string layerName);
        List<string> GetTimestampsForData(JObject data);
        string GetIndexTimestampForTimestamps(List<string> timestamps, string timestamp);
    }
}
