/*
 * RWIS map layer: attach a map, reset, build geometry, and color it asynchronously, reporting a
 * boolean.
 */
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMDSSSharedRWISDataLayerService
    {
        void AddMap(object map);

        void Reset();

        Task ApplyGeom();

        Task<bool> ColorGeom(long nowTimestamp = -1);
    }
}
