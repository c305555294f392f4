// Stand-in for the Mapbox map style: keeps its URI and the sources, layers and images added to it.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public class Style
    {
        // Every loaded style has the layer of the map's own annotations; the app adds its rasters above it.
        private const string AnnotationsLayerId = "com.mapbox.annotations.points";

        private readonly List<Source> sources = new List<Source>();
        private readonly List<Layer> layers = new List<Layer>();
        private readonly Dictionary<string, Bitmap> images = new Dictionary<string, Bitmap>();

        internal Style(Builder builder)
        {
            Uri = builder.Uri;
            AddSource(new GeoJsonSource("com.mapbox.annotations"));
            AddLayer(new SymbolLayer(AnnotationsLayerId, "com.mapbox.annotations"));
            builder.Sources.ForEach(AddSource);
            builder.Layers.ForEach(AddLayer);
            foreach (KeyValuePair<string, Bitmap> image in builder.Images)
            {
                AddImage(image.Key, image.Value);
            }
        }

        public interface IOnStyleLoaded
        {
            void OnStyleLoaded(Style style);
        }

        public string Uri { get; }

        public IList<Layer> Layers
        {
            get
            {
                lock (layers)
                {
                    return layers.ToList();
                }
            }
        }

        public IList<Source> Sources
        {
            get
            {
                lock (layers)
                {
                    return sources.ToList();
                }
            }
        }

        public void AddImage(string name, Bitmap image)
        {
            lock (layers)
            {
                images[name] = image;
            }
        }

        public Bitmap GetImage(string name)
        {
            lock (layers)
            {
                return images.TryGetValue(name, out Bitmap image) ? image : null;
            }
        }

        public void AddSource(Source source)
        {
            lock (layers)
            {
                if (sources.Any(s => s.Id == source.Id))
                {
                    // A duplicate id throws InvalidOperationException here, where Mapbox throws
                    // CannotAddSourceException.
                    throw new InvalidOperationException("Source " + source.Id + " already exists");
                }
                sources.Add(source);
            }
        }

        public Source GetSource(string id)
        {
            lock (layers)
            {
                return sources.FirstOrDefault(s => s.Id == id);
            }
        }

        // A source still used by a layer of the style stays, as the renderer refuses to remove it.
        public bool RemoveSource(Source source)
        {
            lock (layers)
            {
                return source != null && !layers.Any(l => l.SourceId == source.Id) && sources.Remove(source);
            }
        }

        public void AddLayer(Layer layer)
        {
            AddLayerAt(layer, -1);
        }

        public void AddLayerAbove(Layer layer, string above)
        {
            lock (layers)
            {
                int index = layers.FindIndex(l => l.Id == above);
                if (index < 0)
                {
                    // Mapbox reports this case and a duplicate layer id with
                    // CannotAddLayerException; this stub throws InvalidOperationException for
                    // both.
                    throw new InvalidOperationException("Could not find layer " + above);
                }
                AddLayerAt(layer, index + 1);
            }
        }

        public Layer GetLayer(string id)
        {
            lock (layers)
            {
                return layers.FirstOrDefault(l => l.Id == id);
            }
        }

        public bool RemoveLayer(Layer layer)
        {
            lock (layers)
            {
                return layers.Remove(layer);
            }
        }

        private void AddLayerAt(Layer layer, int index)
        {
            lock (layers)
            {
                if (layers.Any(l => l.Id == layer.Id))
                {
                    throw new InvalidOperationException("Layer " + layer.Id + " already exists");
                }
                layers.Insert(index < 0 ? layers.Count : index, layer);
            }
        }

        public class Builder
        {
            internal string Uri { get; private set; }

            internal List<Source> Sources { get; } = new List<Source>();

            internal List<Layer> Layers { get; } = new List<Layer>();

            internal Dictionary<string, Bitmap> Images { get; } = new Dictionary<string, Bitmap>();

            public Builder FromUri(string uri)
            {
                Uri = uri;
                return this;
            }

            public Builder WithSource(Source source)
            {
                Sources.Add(source);
                return this;
            }

            public Builder WithLayer(Layer layer)
            {
                Layers.Add(layer);
                return this;
            }

            public Builder WithImage(string id, Bitmap image)
            {
                Images[id] = image;
                return this;
            }
        }
    }
}
