/*
 * Callback pair a data source uses to report that its load succeeded or failed.
 */
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IMDSSDataListener
    {
        void MDSSDataReady();
        void MDSSDataFailed();
    }
}
