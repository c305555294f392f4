/*
 * Map hooks for applying the current timestamp and removing or adding a layer.
 */
namespace MDSS_Project
{
    public interface IMDSSSharedMap
    {
        void ApplyTimestamp();

        void RemoveLayer();

        void AddLayer();
    }
}
