/*
 * Defines the home screen tab choices: None and three named tabs.
 */
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public enum HomeTab
    {
        None, Nearby, Recent, Favorites
    }
}
