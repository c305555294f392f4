/*
 * Declares the RWIS table data source. It loads history for the given guids and site, then serves
 * cell values by timestamp, variable, value kind and column.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IRWISDataSourceService : IMDSSTableViewListener
    {
        IMDSSDataListener DataListener { get; set; }
        bool DataLoaded { get; set; }
        List<string> DataTimestamps { get; }

        Task<bool> LoadRWISData(JArray guids, JObject site);
        string GetData(string timestamp, string variable, string value, int column);
    }
}
