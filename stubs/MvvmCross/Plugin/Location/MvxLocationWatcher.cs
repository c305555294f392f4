// Stand-in for MvvmCross's Location plugin (the phone's GPS): the position comes from the MDSS_LOCATION environment variable ("lat,lon"), read again each second while started.
using System;
using System.Globalization;
using System.Threading;

namespace MvvmCross.Plugin.Location
{
    /// <summary>
    /// Holds no settings, so options passed to Start change nothing. MvvmCross's options set
    /// accuracy, update interval and movement threshold.
    /// </summary>
    public class MvxLocationOptions
    {
    }

    public class MvxCoordinates
    {
        public double Latitude { get; set; }
        public double Longitude { get; set; }
    }

    public class MvxGeoLocation
    {
        public MvxCoordinates Coordinates { get; set; } = new MvxCoordinates();
    }

    /// <summary>
    /// Carries only a message, whereas MvvmCross's MvxLocationError carries an
    /// MvxLocationErrorCode.
    /// </summary>
    public class MvxLocationError
    {
        public MvxLocationError(string message)
        {
            Message = message;
        }

        public string Message { get; }
    }

    public interface IMvxLocationWatcher
    {
        void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error);
        void Stop();
        MvxGeoLocation CurrentLocation { get; }
    }

    public class MvxLocationWatcher : IMvxLocationWatcher
    {
        private Timer _fixes;

        public MvxGeoLocation CurrentLocation { get; private set; }

        /// <summary>
        /// A second Start without Stop is accepted here, whereas MvvmCross throws when the watcher
        /// is already started.
        /// </summary>
        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            CurrentLocation = Read();
            if (CurrentLocation == null)
            {
                error(new MvxLocationError("no location: MDSS_LOCATION is not set as \"lat,lon\""));
                return;
            }
            success(CurrentLocation);
            _fixes = new Timer(_ => Follow(success), null, 1000, 1000);
        }

        public void Stop()
        {
            _fixes?.Dispose();
            _fixes = null;
        }

        // As the phone's GPS does while started: each new position is reported; a new launch of the app ends the old watcher.
        private void Follow(Action<MvxGeoLocation> success)
        {
            if (Mvx.IoCProvider?.CanResolve<IMvxLocationWatcher>() != true || Mvx.IoCProvider.Resolve<IMvxLocationWatcher>() != this)
            {
                Stop();
                return;
            }
            var location = Read();
            if (location != null && (location.Coordinates.Latitude != CurrentLocation.Coordinates.Latitude || location.Coordinates.Longitude != CurrentLocation.Coordinates.Longitude))
            {
                CurrentLocation = location;
                success(location);
            }
        }

        private static MvxGeoLocation Read()
        {
            var parts = (Environment.GetEnvironmentVariable("MDSS_LOCATION") ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                return new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = latitude, Longitude = longitude } };
            }
            return null;
        }
    }
}
