/*
 * Declares the METAR table data source. It loads history for device guids, exposes row timestamps,
 * and notifies a listener when loading finishes.
 */
using Newtonsoft.Json.Linq;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMETARDataSourceService : IMDSSTableViewListener
    {
        IMDSSDataListener DataListener { get; set; }
        bool DataLoaded { get; set; }
        List<string> DataTimestamps { get; }


        Task<bool> LoadMETARData(JArray guids);
        string GetData(string timestamp, string variable, string value);
    }
}
