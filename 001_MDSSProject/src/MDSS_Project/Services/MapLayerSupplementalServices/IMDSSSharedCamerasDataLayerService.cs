/*
 * Camera map layer: attach a map, reset, build geometry asynchronously, and color it synchronously
 * by timestamp.
 */
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMDSSSharedCamerasDataLayerService
    {
        void AddMap(object map);

        void Reset();

        Task ApplyGeom();

        void ColorGeom(long nowTimestamp = -1);
    }
}
