/*
 * Declares route overlay coloring for a timestamp, applying it to added maps, and a reset.
 */
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IMDSSharedRouteOverlayService
    {
        Task<bool> ColorGeom(long nowTimestamp);

        Task<bool> ApplyGeom();

        void AddMap(object map);

        void Reset();
    }
}
