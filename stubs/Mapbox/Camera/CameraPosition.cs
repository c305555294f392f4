// Stand-in for the Mapbox camera position: target, zoom, bearing and tilt, made with its builder.
using Com.Mapbox.Mapboxsdk.Geometry;

namespace Com.Mapbox.Mapboxsdk.Camera
{
    public class CameraPosition
    {
        internal CameraPosition(LatLng target, double zoom, double bearing, double tilt)
        {
            Target = target;
            Zoom = zoom;
            Bearing = bearing;
            Tilt = tilt;
        }

        public LatLng Target { get; }

        public double Zoom { get; }

        public double Bearing { get; }

        public double Tilt { get; }

        public override string ToString()
        {
            return "Target: " + Target + ", Zoom:" + Zoom + ", Bearing:" + Bearing + ", Tilt:" + Tilt;
        }

        public class Builder
        {
            private LatLng target = new LatLng(0, 0);
            private double zoom;
            private double bearing;
            private double tilt;

            public Builder Target(LatLng location)
            {
                target = location;
                return this;
            }

            public Builder Zoom(double value)
            {
                zoom = value;
                return this;
            }

            public Builder Bearing(double value)
            {
                bearing = value;
                return this;
            }

            public Builder Tilt(double value)
            {
                tilt = value;
                return this;
            }

            public CameraPosition Build()
            {
                return new CameraPosition(target, zoom, bearing, tilt);
            }
        }
    }
}
