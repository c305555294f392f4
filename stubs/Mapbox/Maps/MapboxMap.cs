// Stand-in for the Mapbox map controller: style, camera, projection, click listeners and the query of rendered features.
using System;
using System.Collections.Generic;
using System.Linq;
using Android.Graphics;
using Com.Mapbox.Geojson;
using Com.Mapbox.Mapboxsdk.Annotations;
using Com.Mapbox.Mapboxsdk.Camera;
using Com.Mapbox.Mapboxsdk.Geometry;
using Com.Mapbox.Mapboxsdk.Style.Layers;
using Com.Mapbox.Mapboxsdk.Style.Sources;

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public class MapboxMap
    {
        private readonly List<IOnMapClickListener> mapClickListeners = new List<IOnMapClickListener>();
        private readonly List<IOnMapLongClickListener> mapLongClickListeners = new List<IOnMapLongClickListener>();
        private IOnPolylineClickListener polylineClickListener;
        private IOnMarkerClickListener markerClickListener;
        private CameraPosition cameraPosition = new CameraPosition.Builder().Build();
        private bool moving;

        internal MapboxMap(MapView view)
        {
            View = view;
            Projection = new Projection(this);
        }

        public event EventHandler CameraMove;

        public event EventHandler CameraIdle;

        public interface IOnMapClickListener
        {
            bool OnMapClick(LatLng point);
        }

        public interface IOnMapLongClickListener
        {
            bool OnMapLongClick(LatLng point);
        }

        public interface IOnPolylineClickListener
        {
            void OnPolylineClick(Polyline polyline);
        }

        public interface IOnMarkerClickListener
        {
            bool OnMarkerClick(Marker marker);
        }

        public Style Style { get; private set; }

        public Projection Projection { get; }

        internal MapView View { get; }

        // A change of camera is a camera move followed by idle; positions set by those listeners raise nothing more.
        public CameraPosition CameraPosition
        {
            get => cameraPosition;
            set
            {
                // Here both events fire synchronously inside the setter, and a position that
                // prints the same raises none; Mapbox reports camera moves and idle to its
                // listeners after the map renders.
                bool changed = cameraPosition.ToString() != value.ToString();
                cameraPosition = value;
                if (!changed || moving)
                {
                    return;
                }
                moving = true;
                try
                {
                    CameraMove?.Invoke(this, EventArgs.Empty);
                    CameraIdle?.Invoke(this, EventArgs.Empty);
                }
                finally
                {
                    moving = false;
                }
            }
        }

        public void SetStyle(Style.Builder builder)
        {
            // The style is in place as soon as this returns; in Mapbox it loads asynchronously,
            // and Style stays null until loading ends.
            Style = new Style(builder);
        }

        // Sets the style and calls back once it has loaded, which is when the map view is resumed.
        public void SetStyle(Style.Builder builder, Style.IOnStyleLoaded loaded)
        {
            SetStyle(builder);
            View.WhenResumed(() => loaded.OnStyleLoaded(Style));
        }

        /// <summary>
        /// This stub never calls the stored listener; Mapbox calls it when a polyline is tapped.
        /// </summary>
        public void SetOnPolylineClickListener(IOnPolylineClickListener listener) => polylineClickListener = listener;

        public void SetOnMarkerClickListener(IOnMarkerClickListener listener) => markerClickListener = listener;

        public void AddOnMapClickListener(IOnMapClickListener listener) => mapClickListeners.Add(listener);

        public void AddOnMapLongClickListener(IOnMapLongClickListener listener) => mapLongClickListeners.Add(listener);

        // The user taps the map at a point: the listeners are called until one consumes the click.
        public bool Click(LatLng point) => mapClickListeners.ToList().Any(l => l.OnMapClick(point));

        public bool LongClick(LatLng point) => mapLongClickListeners.ToList().Any(l => l.OnMapLongClick(point));

        // The features of the named visible layers' GeoJSON sources that lie in the box, top layer first.
        public IList<Feature> QueryRenderedFeatures(RectF box, params string[] layerIds)
        {
            var found = new List<Feature>();
            if (Style == null)
            {
                return found;
            }
            foreach (Layer layer in Style.Layers.Reverse())
            {
                if ((layerIds.Length > 0 && !layerIds.Contains(layer.Id)) || Equals(layer.GetProperty("visibility")?.Value, "none")
                    || !(Style.GetSource(layer.SourceId) is GeoJsonSource source))
                {
                    continue;
                }
                found.AddRange(source.FeatureCollection.Features().Where(f => f.Geometry() != null && Hits(box, f.Geometry())));
            }
            return found;
        }

        /// <summary>
        /// Only the bare geometry is tested here; Mapbox tests what is drawn, so icon size, line
        /// width or circle radius can also bring a feature into the box.
        /// </summary>
        private bool Hits(RectF box, IGeometry geometry)
        {
            foreach (IList<Com.Mapbox.Geojson.Point> path in Geometries.Paths(geometry))
            {
                for (int i = 0; i < path.Count; i++)
                {
                    if (Crosses(box, path[i], path[Math.Min(i + 1, path.Count - 1)]))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        // Whether the screen segment between two positions (a point when they are equal) meets the box.
        private bool Crosses(RectF box, Com.Mapbox.Geojson.Point from, Com.Mapbox.Geojson.Point to)
        {
            PointF a = Projection.ToScreenLocation(new LatLng(from.Latitude(), from.Longitude()));
            PointF b = Projection.ToScreenLocation(new LatLng(to.Latitude(), to.Longitude()));
            double enter = 0;
            double leave = 1;
            double[] direction = { a.X - b.X, b.X - a.X, a.Y - b.Y, b.Y - a.Y };
            double[] room = { a.X - box.Left, box.Right - a.X, a.Y - box.Top, box.Bottom - a.Y };
            for (int i = 0; i < 4; i++)
            {
                if (direction[i] == 0)
                {
                    if (room[i] < 0)
                    {
                        return false;
                    }
                }
                else if (direction[i] < 0)
                {
                    enter = Math.Max(enter, room[i] / direction[i]);
                }
                else
                {
                    leave = Math.Min(leave, room[i] / direction[i]);
                }
            }
            return enter <= leave;
        }
    }
}
