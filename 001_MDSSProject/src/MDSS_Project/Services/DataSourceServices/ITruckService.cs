/*
 * Declares the contract for a truck data source that holds Listings and Details as JObjects keyed
 * by string, which ClearAll empties. FetchMetadata loads data for a list of groups and reports
 * success as a bool. The query methods each take an earliest and latest start time as longs, plus
 * a group or region, and return JObject results asynchronously.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface ITruckService
    {
        void ClearAll();

        Dictionary<String, JObject> Listings { get; }

		Dictionary<String, JObject> Details { get; }

        JObject GroupAssignedIdentLookup { get; }

        Task<bool> FetchMetadata(IList<String> groups);

        Task<JObject> GetTrucksBreadth(long earliestStartTime, long latestStartTime, String group);
        
        String GetPropertyForTruckId(String truckId, String property, String groupName);

        String GenerateApplicationStringForApplication(JObject application, String groupName);

        /// <summary>
        /// Unlike GetTrucksBreadth, it also takes a truckId, so the query covers one truck in the
        /// group.
        /// </summary>
        Task<JObject> GetTrucksDepth(long earliestStartTime, long latestStartTime, String group, String truckId);

		Task<JObject> GetTrucksLatestOnly(long earliestStartTime, long latestStartTime, String group, String truckId);

		/// <summary>
		/// Works on the features array passed in, using count to set how many entries come back
		/// near the given point.
		/// </summary>
		List<JObject> GetNearby(double latitude, double longitude, int count, JArray features);

		List<String> PossibleTruckImageNames { get; }
        
        String GetIconNameForProperties(JObject properties);

        JArray GetSortedTrucksByGroupAssignedIdent(String group);

        Task<JObject> GetEndOfShift(long earliestStartTime, long latestStartTime, String region, String groupAssignedIdent);
    }
}
