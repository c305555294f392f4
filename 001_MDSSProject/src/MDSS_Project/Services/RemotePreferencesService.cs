/*
 * Reads and writes named preferences on a remote JSON endpoint through the injected connection
 * service. A read sends a GET and a write sends a form POST. Both send the name as a one-element
 * JSON array plus the app name, and both pass the response text to one parser.
 */
using MDSS_Project.Services;
using MvvmCross;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class RemotePreferencesService : IRemotePreferencesService
    {
        static string PrefProtocol = "https";
        static string PrefHost = "www.preferences.example";
        static string PrefLocation = "prefs-json.pl";
    
        static string PrefAppName = "mdss";

        static string PrefGetFormat = "[\"{0}\"]";
        /// <summary>
        /// Doubled braces become literal braces; the value is inserted as given, so name "a" with
        /// value "5" yields { "a":5 }.
        /// </summary>
        static string PrefSetFormat = "{{ \"{0}\":{1} }}";
        static string PrefOK = "OK";
        static string PrefERROR = "ERROR";

        private readonly IConnectionService _connectionService;

        public RemotePreferencesService(IConnectionService connectionService) {
            _connectionService = connectionService;
        }

        public async Task<JToken> GetRemotePreferenceAsync(string prefName) {
            var location = GetPrefPrefix() + "?get=" + String.Format(PrefGetFormat, prefName) + GetAppParam();

            return ParsePrefResult(await _connectionService.GetNoCache(location), prefName);
        }

        public async Task<JToken> SetRemotePreferenceAsync(string prefName, string prefValue) {
            var location = GetPrefPrefix ();

            // The get field is sent with set, so the reply carries the stored value in the same
            // shape as a read.
            var values = new Dictionary<string, string> {
                { "get", String.Format(PrefGetFormat, prefName) },
                { "set", String.Format(PrefSetFormat, prefName, prefValue) },
                { "app_name", PrefAppName }
            };
            var content = new FormUrlEncodedContent(values);
            var response = await _connectionService.PostAsync(location, content);

            return ParsePrefResult (response, prefName);
        }

        static JToken ParsePrefResult (string httpResponse, string prefName) {
			JArray result;

			result = JsonConvert.DeserializeObject<JArray> (httpResponse);
			if (result == null)
				throw new CouldNotDeserializePrefException ("The JSON returned could not be deserialized");

			// The response must be an array whose first element is the status and whose second
			// element is the payload.
			string status = (string)result [0];
            if (status.Equals(PrefOK))
            {

                // On OK the payload must be an object, and a name missing from it gives null
                // rather than an error.
                JObject value = (JObject)result[1];
                if (value.ContainsKey(prefName))
                    return value[prefName];
                return null;
            }
            else if (status.Equals(PrefERROR))
                throw new DownloadPrefException("error from server: " + (string)result[1]);
            else
                throw new Exception();
        }

		static string GetPrefPrefix() {
            return PrefProtocol + "://" + PrefHost + "/" + PrefLocation;
        }

        static string GetAppParam() {
            return "&app_name=" + PrefAppName;
        }

    }
}
