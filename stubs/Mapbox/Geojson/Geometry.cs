// Stand-in for the GeoJSON geometry types: points, line strings and polygons with their coordinates.
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;

namespace Com.Mapbox.Geojson
{
    public interface IGeometry
    {
        string Type();
    }

    public class Point : IGeometry
    {
        private readonly double longitude;
        private readonly double latitude;

        private Point(double longitude, double latitude)
        {
            this.longitude = longitude;
            this.latitude = latitude;
        }

        public static Point FromLngLat(double longitude, double latitude) => new Point(longitude, latitude);

        public double Longitude() => longitude;

        public double Latitude() => latitude;

        public string Type() => "Point";
    }

    public class LineString : IGeometry
    {
        private readonly IList<Point> coordinates;

        /// <summary>
        /// Only the parser in this assembly can build line strings, multi-line strings and
        /// polygons. Mapbox's GeoJSON library offers public factories such as
        /// LineString.FromLngLats.
        /// </summary>
        internal LineString(IList<Point> coordinates)
        {
            this.coordinates = coordinates;
        }

        public IList<Point> Coordinates() => coordinates;

        public string Type() => "LineString";
    }

    public class MultiLineString : IGeometry
    {
        private readonly IList<IList<Point>> coordinates;

        internal MultiLineString(IList<IList<Point>> coordinates)
        {
            this.coordinates = coordinates;
        }

        public IList<IList<Point>> Coordinates() => coordinates;

        public string Type() => "MultiLineString";
    }

    public class Polygon : IGeometry
    {
        private readonly IList<IList<Point>> coordinates;

        internal Polygon(IList<IList<Point>> coordinates)
        {
            this.coordinates = coordinates;
        }

        public IList<IList<Point>> Coordinates() => coordinates;

        public string Type() => "Polygon";
    }

    internal static class Geometries
    {
        internal static IGeometry Parse(JToken geometry)
        {
            if (geometry == null || geometry.Type == JTokenType.Null)
            {
                return null;
            }
            JToken coordinates = geometry["coordinates"];
            switch ((string)geometry["type"])
            {
                case "Point":
                    return ToPoint(coordinates);
                case "LineString":
                    return new LineString(ToPoints(coordinates));
                case "MultiLineString":
                    return new MultiLineString(ToLines(coordinates));
                case "Polygon":
                    return new Polygon(ToLines(coordinates));
                default:
                    // MultiPoint, MultiPolygon and GeometryCollection throw NotSupportedException
                    // here, although Mapbox's GeoJSON library reads them.
                    throw new NotSupportedException("GeoJSON geometry type " + geometry["type"]);
            }
        }

        // The geometry as lists of vertices; a point is a one-vertex list.
        internal static IEnumerable<IList<Point>> Paths(IGeometry geometry)
        {
            switch (geometry)
            {
                case Point point:
                    return new[] { new[] { point } };
                case LineString line:
                    return new[] { line.Coordinates() };
                case MultiLineString lines:
                    return lines.Coordinates();
                case Polygon polygon:
                    return polygon.Coordinates();
                default:
                    return Array.Empty<IList<Point>>();
            }
        }

        /// <summary>
        /// Any third coordinate (altitude) is dropped here, whereas Mapbox's Point keeps it.
        /// </summary>
        private static Point ToPoint(JToken coordinate) => Point.FromLngLat((double)coordinate[0], (double)coordinate[1]);

        private static IList<Point> ToPoints(JToken coordinates) => coordinates.Select(ToPoint).ToList();

        private static IList<IList<Point>> ToLines(JToken coordinates) => coordinates.Select(ToPoints).ToList();
    }
}
