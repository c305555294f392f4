/*
 * Declares camera data access. It fetches site and mobile-camera metadata, looks sites up by guid
 * or proximity, builds image URLs from ident, camera number and timestamp, fetches the latest
 * images for devices, and clears cached data.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface ICameraService
    {
        JObject GetSiteWithGuid(string guid);
        Task<bool> FetchCameraMetadata(IList<string> groups);
        Task<bool> FetchMobileCameraMetadata();
        List<JObject> GetNearby(double latitude, double longitude, int count);
        Dictionary<string, long> UrlTimestampLookup { get; }
        JObject Metadata { get; }
        JObject MobileMetadata { get; }
        JArray Features { get; }
        JObject MobileLookup { get; }
        JObject GuidLookup { get; }
        string RawGeom { get; }
        string GetUrlForCamera(string ident, string camNum, long timestamp);
        Task<JObject> GetCameraLatestOnly(long latestStartTime, JArray deviceGuids);
        JArray GetOrderedCameraDevices(JObject site);
        void ClearAll();
    }
}
