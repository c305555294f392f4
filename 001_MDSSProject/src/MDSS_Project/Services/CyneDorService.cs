/*
 * Wraps the four remote requests used by CyneDorDataSourceService: hourly, daily and current
 * forecasts, plus a location lookup. Each method fills its URL template with the coordinates,
 * fetches with GetNoCache, URL-unescapes the body and parses it as JSON. The three forecast
 * templates also take the app id and key from settings. Any failure in the fetch or the parse
 * returns null, so callers must cope with a null result.
 */
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Threading.Tasks;

namespace MDSS_Project
{


    /// <summary>
    /// CyneDor abstraction layer
    /// Singleton
    /// </summary>
    public class CyneDorService : ICyneDorService
    {
        private readonly IConnectionService _connectionService;

        private readonly ICommonService _commonService;

        // tagged values, must be replaced
        private string CyneDorDailyLocation = "https://ag.clearapis.com/v1.1/forecast/daily?app_id={0}&app_key={1}&start=0&end=9&location={2},{3}";
        /// <summary>
        /// Slots 0 to 3 of the forecast templates take app id, app key, latitude and longitude,
        /// filled by String.Format in the fetch methods.
        /// </summary>
        private string CyneDorHourlyLocation = "https://ag.clearapis.com/v1.1/forecast/hourly?app_id={0}&app_key={1}&start=0&end=240&location={2},{3}";
        private string CyneDorCurrentConditionsLocation = "https://ag.clearapis.com/v1.1/currentconditions?app_id={0}&app_key={1}&start=0&end=240&location={2},{3}";
        /// <summary>
        /// Unlike the forecast templates, this one is filled through GetURLWithEnv and is given
        /// only latitude and longitude.
        /// </summary>
        private string NWSAndLocationLocation = "https://www{0}{1}.weatherportal.example/get_nws.pl?lat={2}&lon={3}";
    

        public CyneDorService(IConnectionService connectionService, ICommonService commonService)
        {
           _connectionService = connectionService;
            _commonService = commonService;
        }


        /// <summary>
        /// Fetch hourly forecast data for a location
        /// </summary>
        /// <param name="latitude">latitude</param>
        /// <param name="longitude">longitude</param>
        /// <returns>object containing weather data</returns>
        public async Task<JObject> GetHourlyData(float latitude, float longitude)
        {
            try
            {

                // Coordinates use their default float text; a failed request or an unparsable body
                // returns null, which LoadData then meets when it indexes the result.
                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetNoCache(String.Format(CyneDorHourlyLocation, _commonService.AllSettings["cynedor_app_id"],
                    _commonService.AllSettings["cynedor_app_key"], latitude, longitude))));
            }
            catch (Exception ex)
            {
                return null;

            }
        }

        public async Task<JObject> GetDailyData(float latitude, float longitude)
        {
            try
            {

                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetNoCache(String.Format(CyneDorDailyLocation, _commonService.AllSettings["cynedor_app_id"],
                    _commonService.AllSettings["cynedor_app_key"], latitude, longitude))));
            }
            catch (Exception ex)
            {
                return null;

            }
      
        }

        public async Task<JObject> GetCurrentConditions(float latitude, float longitude)
        {
            try
            {

                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetNoCache(String.Format(CyneDorCurrentConditionsLocation, _commonService.AllSettings["cynedor_app_id"],
                    _commonService.AllSettings["cynedor_app_key"], latitude, longitude))));
            }
            catch (Exception ex)
            {
                return null;
            }
        }


        public async Task<JObject> GetNWSAndLocation(float latitude, float longitude)
        {
            try
            {

                // The coordinates are turned into strings by concatenation before they are passed
                // as the two values.
                return JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(await _connectionService.GetNoCache(_commonService.GetURLWithEnv(NWSAndLocationLocation, new System.Collections.Generic.List<string> { latitude + "", longitude + "" }))));

            }
            catch (Exception ex)
            {
                return null;
            }
        }


    }
}
