// Stand-in for the Mapbox annotations: the marker and polyline types the map's click listeners receive.
namespace Com.Mapbox.Mapboxsdk.Annotations
{
    public class Marker
    {
    }

    public class Polyline
    {
    }
}
