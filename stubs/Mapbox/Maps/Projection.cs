// Stand-in for the Mapbox map projection: a linear one, the camera target at the view's centre, 512 pixels per 360 degrees at zoom 0.
using System;
using Android.Graphics;
using Com.Mapbox.Mapboxsdk.Geometry;

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public class Projection
    {
        private readonly MapboxMap map;

        internal Projection(MapboxMap map)
        {
            this.map = map;
        }

        public PointF ToScreenLocation(LatLng location)
        {
            LatLng target = map.CameraPosition.Target;
            double scale = Scale();
            // Bearing and tilt play no part here, while Mapbox's projection uses Web Mercator and
            // both of them.
            return new PointF((float)(CenterX() + (location.Longitude - target.Longitude) * scale),
                (float)(CenterY() - (location.Latitude - target.Latitude) * scale));
        }

        public LatLng FromScreenLocation(PointF point)
        {
            LatLng target = map.CameraPosition.Target;
            double scale = Scale();
            return new LatLng(target.Latitude - (point.Y - CenterY()) / scale,
                target.Longitude + (point.X - CenterX()) / scale);
        }

        private double Scale() => 512 * Math.Pow(2, map.CameraPosition.Zoom) / 360;

        private double CenterX() => map.View.Width / 2.0;

        private double CenterY() => map.View.Height / 2.0;
    }
}
