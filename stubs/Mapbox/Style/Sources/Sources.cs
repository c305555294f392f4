// Stand-in for the Mapbox style sources: GeoJSON sources keep their features, raster sources their tile set.
using System.Collections.Generic;
using Com.Mapbox.Geojson;

namespace Com.Mapbox.Mapboxsdk.Style.Sources
{
    public abstract class Source
    {
        protected Source(string id)
        {
            Id = id;
        }

        public string Id { get; }
    }

    public class GeoJsonSource : Source
    {
        public GeoJsonSource(string id) : base(id)
        {
            FeatureCollection = FeatureCollection.FromFeatures(new List<Feature>());
        }

        public GeoJsonSource(string id, string geoJson) : base(id)
        {
            FeatureCollection = FeatureCollection.FromJson(geoJson);
        }

        public GeoJsonSource(string id, FeatureCollection features) : base(id)
        {
            FeatureCollection = features;
        }

        public FeatureCollection FeatureCollection { get; private set; }

        public void SetGeoJson(FeatureCollection features)
        {
            FeatureCollection = features;
        }

        public void SetGeoJson(Feature feature)
        {
            FeatureCollection = FeatureCollection.FromFeatures(new List<Feature> { feature });
        }
    }

    public class RasterSource : Source
    {
        public RasterSource(string id, TileSet tileSet, int tileSize) : base(id)
        {
            TileSet = tileSet;
            TileSize = tileSize;
        }

        public TileSet TileSet { get; }

        public int TileSize { get; }
    }

    public class TileSet
    {
        public TileSet(string tilejson, params string[] tiles)
        {
            TileJson = tilejson;
            Tiles = tiles;
        }

        public string TileJson { get; }

        public string[] Tiles { get; }
    }
}
