/*
 * Truck map layer with the same attach, reset, geometry and coloring calls as the other data
 * layers. It also exposes a string-to-integer lookup table named for Android.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMDSSSharedTrucksDataLayerService
    {
        void AddMap(object map);

        void Reset();

        Task ApplyGeom();

        Task<bool> ColorGeom(long nowTimestamp = -1);

        Dictionary<string, int> AndroidLookups { get; }
    }
}
