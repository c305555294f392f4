// Stand-in for the Mapbox map coordinate: a latitude and longitude pair.
namespace Com.Mapbox.Mapboxsdk.Geometry
{
    public class LatLng
    {
        public LatLng(double latitude, double longitude)
        {
            Latitude = latitude;
            Longitude = longitude;
        }

        public double Latitude { get; }

        public double Longitude { get; }

        public override string ToString()
        {
            return "LatLng [latitude=" + Latitude + ", longitude=" + Longitude + "]";
        }
    }
}
