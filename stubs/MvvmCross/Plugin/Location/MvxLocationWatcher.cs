// Stand-in for MvvmCross's Location plugin (the phone's GPS): the position comes from the MDSS_LOCATION environment variable ("lat,lon").
using System;
using System.Globalization;

namespace MvvmCross.Plugin.Location
{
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
        public MvxGeoLocation CurrentLocation { get; private set; }

        public void Start(MvxLocationOptions options, Action<MvxGeoLocation> success, Action<MvxLocationError> error)
        {
            var parts = (Environment.GetEnvironmentVariable("MDSS_LOCATION") ?? "").Split(',');
            if (parts.Length == 2
                && double.TryParse(parts[0].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var latitude)
                && double.TryParse(parts[1].Trim(), NumberStyles.Float, CultureInfo.InvariantCulture, out var longitude))
            {
                CurrentLocation = new MvxGeoLocation { Coordinates = new MvxCoordinates { Latitude = latitude, Longitude = longitude } };
                success(CurrentLocation);
                return;
            }
            error(new MvxLocationError("no location: MDSS_LOCATION is not set as \"lat,lon\""));
        }

        public void Stop()
        {
        }
    }
}
