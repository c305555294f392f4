// Stand-in for the Mapbox style layers: each layer keeps its id, its source id and the property values set on it.
using System.Collections.Generic;

namespace Com.Mapbox.Mapboxsdk.Style.Layers
{
    public abstract class Layer
    {
        private readonly Dictionary<string, PropertyValue> properties = new Dictionary<string, PropertyValue>();

        protected Layer(string id, string sourceId)
        {
            Id = id;
            SourceId = sourceId;
        }

        public string Id { get; }

        public string SourceId { get; }

        public void SetProperties(params PropertyValue[] values)
        {
            lock (properties)
            {
                foreach (PropertyValue value in values)
                {
                    properties[value.Name] = value;
                }
            }
        }

        public PropertyValue GetProperty(string name)
        {
            lock (properties)
            {
                return properties.TryGetValue(name, out PropertyValue value) ? value : null;
            }
        }
    }

    public class SymbolLayer : Layer
    {
        public SymbolLayer(string id, string sourceId) : base(id, sourceId)
        {
        }

        public SymbolLayer WithProperties(params PropertyValue[] values)
        {
            SetProperties(values);
            return this;
        }
    }

    public class LineLayer : Layer
    {
        public LineLayer(string id, string sourceId) : base(id, sourceId)
        {
        }
    }

    public class CircleLayer : Layer
    {
        public CircleLayer(string id, string sourceId) : base(id, sourceId)
        {
        }
    }

    public class RasterLayer : Layer
    {
        public RasterLayer(string id, string sourceId) : base(id, sourceId)
        {
        }

        public TransitionOptions RasterOpacityTransition { get; set; }
    }

    public class TransitionOptions
    {
        public TransitionOptions(long duration, long delay)
        {
            Duration = duration;
            Delay = delay;
        }

        public long Duration { get; }

        public long Delay { get; }
    }

    public class PropertyValue
    {
        public PropertyValue(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; }

        public object Value { get; }

        public override string ToString()
        {
            return Name + ": " + Value;
        }
    }
}
