/*
 * Declares asynchronous get and set of named preferences held remotely, each returning a JSON
 * token.
 */
using System.Threading.Tasks;

using Akavache;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IRemotePreferencesService
    {
        Task<JToken> GetRemotePreferenceAsync(string prefName);
        Task<JToken> SetRemotePreferenceAsync(string prefName, string prefValue);
    }
}
