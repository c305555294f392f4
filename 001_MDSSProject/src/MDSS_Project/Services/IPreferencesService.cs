/*
 * Declares string preference storage keyed by a prefix and a name. It can delete one entry, a
 * prefix group, or everything. CommonService uses the user id as the prefix.
 */
using Akavache;
using MvvmCross.Logging;


using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IPreferencesService
    {
        void SetPreference(string prefPrefix, string prefName, string prefValue);
        string GetPreference(string prefPrefix, string prefName);
        bool DeletePreference(string prefPrefix, string prefName);
        bool DeletePreferenceGroup(string prefPrefix);
        bool DeleteAllPreferences();
    }
}
