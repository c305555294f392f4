/*
 * Drives the operator radar map. It chooses where the camera starts, loops a raster overlay over
 * the newest two hours of index timestamps, and moves the overlay forward on each loop step. Once
 * PostStyle runs, the camera goes to the device location the first time, else to the saved lat,
 * lon and zoom, else to the centre of the group's bounding box. ViewAppearing registers with
 * IndexService and MapLooperService, and ViewDisappeared unregisters and stops the looper. In
 * between, IndexChanged rebuilds the loop and LoopStepped advances the overlay.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class OperatorMapViewModel : BaseViewModel, IIndexListener, IMDSSMapLooperListener
    {

        public IMvxCommand SwapModes { get; private set; }

        /// <summary>
        /// Set only by PostStyle; until then ApplyRaster returns early and ViewAppearing skips
        /// camera and raster work.
        /// </summary>
        public bool IsMapStyleLoaded;
        /// <summary>
        /// Becomes true once the camera has been placed at the device location, so later attempts
        /// fall back or do nothing.
        /// </summary>
        public bool LoadedAtLocation;
        public bool PlacingAtLoaction;
        /// <summary>
        /// Timestamp of the overlay frame currently shown; PostStyle takes it from the index and
        /// LoopStepped from the looper.
        /// </summary>
        private long CurrentMapTimestamp;
        public int LastDefaultLayerIndex = 0;

        private string _onOfLabel = "Follow Is Currently Off";

        public string OnOffLabel
        {
            get => _onOfLabel;
            set
            {
                _onOfLabel = value;
                RaisePropertyChanged<string>(() => OnOffLabel);
            }
        }

        private bool _followIsOn = true;

        public bool FollowIsOn
        {
            get => _followIsOn;
            set
            {
                _followIsOn = value;
                RaisePropertyChanged<bool>(() => FollowIsOn);
            }
        }

        string _dateLabel;

        public string DateLabel
        {
            get => _dateLabel;
            set
            {
                _dateLabel = value;
                RaisePropertyChanged(() => DateLabel);
            }
        }

        public OperatorMapViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {

        }

        public delegate void LocationEvent(object sender, EventArgs args);

        public event LocationEvent LocationItem;

        /// <summary>
        /// Raised from the LocationStartedMessage subscription made in Prepare.
        /// </summary>
        protected virtual void LocationStarted()
        {
            var handler = LocationItem;

            handler?.Invoke(this, EventArgs.Empty);
        }

        public override void Prepare()
        {
            base.Prepare();
            //Because LocationStartedMessage is defined in the platform code, we need to wait until the platform code to call the base Android library 
            //call this message needs to be referenced and wrapped with a method that calls the subscriber
            this.SubscribeForMessage<LocationStartedMessage>(obj => { LocationStarted(); });
        }

        /// <summary>
        /// Stores the camera as strings and saves preferences; ViewAppearing and PostStyle read
        /// them back with Double.Parse.
        /// </summary>
        public void SetCoordinate(string lat, string lon, string zoom)
        {
            CommonService.MapLat = lat;
            CommonService.MapLon = lon;
            CommonService.MapZoom = zoom;
            CommonService.SavePreferences();
        }

        private Coordinate _coordinate;

        public Coordinate Coordinate
        {
            get => _coordinate;
            set
            {
                _coordinate = value;
                // since the coordinate is an object type, we will need to use the fully qualified name of the property for it to update in the view
                RaisePropertyChanged(() => this.Coordinate);
            }
        }

        /// <summary>
        /// Moves the camera to the device location at zoom 5 only when the style is loaded and this
        /// has not happened yet. The thrown exception jumps to the empty catch, which also absorbs
        /// a failure to read the location.
        /// </summary>
        public void DoManualLocation()
        {
            try
            {
                if (LoadedAtLocation || !IsMapStyleLoaded)
                {
                    throw new Exception();
                }
                PlacingAtLoaction = true;
                Coordinate = new Coordinate(LocationService.CurrentLocation.Coordinates.Latitude,
                                             LocationService.CurrentLocation.Coordinates.Longitude, 5);
                LoadedAtLocation = true;
            }
            catch (Exception)
            {
                //couldn't get location. Oh well, just let this be.
            }
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            IndexService.AddIndexListener(this);
            MapLooperService.SetLooperListener(this);
            // When returning to the view with the style already loaded, restores the saved camera
            // and restarts the raster loop.
            if (IsMapStyleLoaded)
            {
                if (CommonService.MapLat != null && CommonService.MapLon != null && CommonService.MapZoom != null)
                {
                    Coordinate = new Coordinate(Double.Parse(CommonService.MapLat), Double.Parse(CommonService.MapLon), Double.Parse(CommonService.MapZoom));
                }
                ApplyRaster();
            }
        }

        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            IndexService.RemoveIndexListener(this);
            MapLooperService.Stop();
            MapLooperService.SetLooperListener(null);
        }

        #region - Styling stuff

        public async Task<bool> PostStyle()
        {
            // Set first so that ApplyRaster, called at the end of the main-thread block, does not
            // return early.
            IsMapStyleLoaded = true;

            CurrentMapTimestamp = IndexService.GetIndexCurrentTimestamp();

            InvokeOnMainThread(() =>
            {
                JObject bbox = RouteViewService.GetBboxForGroup(AuthenticationService.GetMDSSGroup());
                Coordinate c = null;
                try
                {
                    // The throw skips to the fallbacks once the device location has been used, as
                    // does any failure reading the location.
                    if (LoadedAtLocation)
                    {
                        throw new Exception();
                    }
                    PlacingAtLoaction = true;
                    c = new Coordinate(LocationService.CurrentLocation.Coordinates.Latitude,
                                       LocationService.CurrentLocation.Coordinates.Longitude, 5);
                    LoadedAtLocation = true;
                }
                catch (Exception)
                {
                    PlacingAtLoaction = false;
                    //couldn't get location, just don't use it.
                    try
                    {
                        if (CommonService.MapLat != null && CommonService.MapLon != null && CommonService.MapZoom != null)
                        {
                            c = new Coordinate(Double.Parse(CommonService.MapLat), Double.Parse(CommonService.MapLon), Double.Parse(CommonService.MapZoom));
                        }
                        else
                        {
                            // Example: min_lat 40 and max_lat 42 give a centre latitude of 41,
                            // shown at zoom 5.
                            double centerLat = ((double)bbox["min_lat"] + (double)bbox["max_lat"]) / 2.0;
                            double centerLon = ((double)bbox["min_lon"] + (double)bbox["max_lon"]) / 2.0;
                            c = new Coordinate(centerLat, centerLon, 5);
                        }
                    }
                    catch (Exception)
                    {

                    }
                }
                // c is still null here if parsing the preferences or the bounding box failed.
                Coordinate = c;
                ApplyRaster();
            }, true);

            return true;
        }
        #endregion

        #region - Raster style layer

        private void ApplyRaster()
        {

            if (!IsMapStyleLoaded)
            {
                return;
            }

            long TimeStampMostRecent = IndexService.GetIndexCurrentTimestamp();
            //Look at the last 2 Hours, new data added every 5 minutes, buffer shouldn't be longer than 10 minutes:
            long TimeStampStart = TimeStampMostRecent - 7200;
            // Rebuilds the loop over the last 7200 seconds; a newest index time of 1,000,000 gives
            // a loop from 992,800 to 1,000,000. Refresh uses the same 600-second step as its
            // default.
            MapLooperService.Initialize(TimeStampStart, TimeStampMostRecent, 600, 200);

            //begin putting it on the map
            RasterOverlayService.InitializeLayer("radar_with_forecast", LastDefaultLayerIndex);
            MapLooperService.Start();
        }

        private void Refresh(long expectedNextTimestamp = -1)
        {
            if (!MapLooperService.IsPlaying())
            {
                //don't do anything
                return;
            }
            
            // Uses the looper's next timestamp when one is given (positive), else assumes the
            // frame 600 seconds after the current one.
            if (expectedNextTimestamp > 0)
            {
                RasterOverlayService.Next(CurrentMapTimestamp, expectedNextTimestamp);
            }
            else
            {
                RasterOverlayService.Next(CurrentMapTimestamp, CurrentMapTimestamp + 600);
            }
        }


        public void IndexChanged()
        {
            InvokeOnMainThread(() =>
            {
                // A new index resets the loop window to the newest timestamp before the overlay is
                // refreshed.
                ApplyRaster();

                Refresh();
            }, true);
        }

        public bool LoopStepped(long timestamp)
        {
            this.CurrentMapTimestamp = timestamp;
            this.DateLabel = DateUtil.TimestampToLongFormatString(CurrentMapTimestamp);
            // Looks one frame ahead so the overlay can move from this frame to the one the looper
            // will show next.
            long next = MapLooperService.Peek(1, timestamp);
            InvokeOnMainThread(() =>{
                Refresh(next);
            }, true);
            return true;
        }

        #endregion
    }
}
