// Stand-in for the Mapbox map view: an Android view that hands out its map at once, records its life-cycle state and finishes loading a style once resumed.
using System;
using Android.Content;
using Android.OS;
using Android.Util;
using Android.Views;

namespace Com.Mapbox.Mapboxsdk.Maps
{
    public interface IOnMapReadyCallback
    {
        void OnMapReady(MapboxMap mapboxMap);
    }

    public class MapView : View
    {
        private MapboxMap map;
        private Action styleLoaded;

        public MapView(Context context) : base(context)
        {
        }

        public MapView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public MapboxMap Map => map ?? (map = new MapboxMap(this));

        public string LifeCycleState { get; private set; } = "Initialized";

        public void GetMapAsync(IOnMapReadyCallback callback)
        {
            callback.OnMapReady(Map);
        }

        public void OnCreate(Bundle savedInstanceState) => LifeCycleState = "Created";

        public void OnStart() => LifeCycleState = "Started";

        public void OnResume()
        {
            LifeCycleState = "Resumed";
            Action loaded = styleLoaded;
            styleLoaded = null;
            loaded?.Invoke();
        }

        public void OnPause() => LifeCycleState = "Paused";

        public void OnStop() => LifeCycleState = "Stopped";

        public void OnDestroy() => LifeCycleState = "Destroyed";

        // Runs the action when the view is resumed, at once if it is.
        internal void WhenResumed(Action loaded)
        {
            if (LifeCycleState == "Resumed")
            {
                loaded();
            }
            else
            {
                styleLoaded += loaded;
            }
        }

        public void OnLowMemory()
        {
        }

        public void OnSaveInstanceState(Bundle outState)
        {
        }
    }
}
