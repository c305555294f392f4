/*
 * Asynchronous weather lookups for one latitude/longitude point, each resolving to a raw JSON
 * object covering a different time scale or scope.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface ICyneDorService
    {
        Task<JObject> GetHourlyData(float latitude, float longitude);
        Task<JObject> GetDailyData(float latitude, float longitude);
        Task<JObject> GetCurrentConditions(float latitude, float longitude);
        Task<JObject> GetNWSAndLocation(float latitude, float longitude);
    }
}
