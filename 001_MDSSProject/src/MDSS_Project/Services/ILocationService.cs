/*
 * Exposes the latest location, a checked flag and a start call.
 */
using MvvmCross.Logging;
using MvvmCross.Plugin.Location;

namespace MDSS_Project
{
    public interface ILocationService
    {
        MvxGeoLocation CurrentLocation { get; }

        bool CheckedLocation { get; }

        void Start();
    }
}
