// Stand-in for GeoJSON features and feature collections: a geometry with Gson properties, read from GeoJSON text.
using System.Collections.Generic;
using System.Linq;
using GoogleGson;
using Newtonsoft.Json.Linq;

namespace Com.Mapbox.Geojson
{
    public class Feature
    {
        private readonly IGeometry geometry;
        private readonly JsonObject properties;

        private Feature(IGeometry geometry, JsonObject properties)
        {
            this.geometry = geometry;
            this.properties = properties ?? new JsonObject();
        }

        public static Feature FromGeometry(IGeometry geometry) => new Feature(geometry, null);

        public IGeometry Geometry() => geometry;

        public JsonObject Properties() => properties;

        public JsonElement GetProperty(string key) => properties.Get(key);

        /// <summary>
        /// Only the geometry and properties are read here, so an id or bbox in the JSON is dropped;
        /// the Mapbox Feature keeps both.
        /// </summary>
        internal static Feature FromToken(JToken feature)
        {
            return new Feature(Geometries.Parse(feature["geometry"]), JsonElement.FromToken(feature["properties"]) as JsonObject);
        }
    }

    public class FeatureCollection
    {
        private readonly List<Feature> features;

        private FeatureCollection(List<Feature> features)
        {
            this.features = features;
        }

        public static FeatureCollection FromFeatures(IList<Feature> features) => new FeatureCollection(features.ToList());

        // Reads a FeatureCollection; a single Feature or a bare geometry becomes a one-feature collection.
        public static FeatureCollection FromJson(string json)
        {
            JToken token = JsonElement.ReadToken(json);
            switch ((string)token["type"])
            {
                case "FeatureCollection":
                    return new FeatureCollection(token["features"].Select(Feature.FromToken).ToList());
                case "Feature":
                    return new FeatureCollection(new List<Feature> { Feature.FromToken(token) });
                default:
                    return new FeatureCollection(new List<Feature> { Feature.FromGeometry(Geometries.Parse(token)) });
            }
        }

        public IList<Feature> Features() => features;
    }
}
