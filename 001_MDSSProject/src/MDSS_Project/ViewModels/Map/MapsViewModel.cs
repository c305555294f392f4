/*
 * Drives the map screen: it keeps the time shown, the slider, the date label and the map center,
 * and steps the map through time by hand or through the looper. Every time change goes through
 * SetMapTime into Refresh, which updates the label and slider, advances the raster overlay and
 * recolors the route, METAR, RWIS, truck and camera layers. PostStyle must run once the map style
 * loads; until then ApplyRaster does nothing and ViewAppearing skips its refresh. The Refreshing
 * and Sleeping flags make LoopStepped reject looper steps while a refresh or the first-pass pause
 * is under way.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;
using MvvmCross.Plugin.Messenger;
using System.Threading;
using MvvmCross.Plugin.Location;

namespace MDSS_Project
{
	public class MapsViewModel : BaseViewModel, IIndexListener, IMDSSMapLooperListener
	{
        /// <summary>
        /// Set by PostStyle and cleared by AndroidClean; raster setup and refresh on appearing wait
        /// for it.
        /// </summary>
        public bool IsMapStyleLoaded = false;

		private string _dateLabel;
		private Coordinate _coordinate;
        private float _sliderValue;

        public delegate void TimeSteppedEvent(object sender, EventArgs args);
        public event TimeSteppedEvent TimeSteppedItem;

        /// <summary>
        /// Time the map now shows; each slider step or back/forward step is 600 of these units.
        /// </summary>
        private long CurrentMapTimestamp { get; set; }

        /// <summary>
        /// Set before a refresh is dispatched and cleared when its coloring tasks finish, even on
        /// failure.
        /// </summary>
        private bool Refreshing;
        private bool Sleeping;

        public string DateLabel
        {
            get { return _dateLabel; }
            set { _dateLabel = value; RaisePropertyChanged(() => DateLabel); }
        }

        public Coordinate Coordinate
        {
            get { return _coordinate; }
            set { _coordinate = value; RaisePropertyChanged(() => Coordinate); }
        }

        public float SliderValue
        {
            get { return _sliderValue; }
            // SliderChanged runs before the notification, so DateLabel already follows the new
            // slider value.
            set { _sliderValue = value; SliderChanged(); RaisePropertyChanged(() => SliderValue); }
        }

        public IMvxCommand PlayCommand { get; private set; }
		public IMvxCommand StopCommand { get; private set; }
		public IMvxCommand BackCommand { get; private set; }
		public IMvxCommand ForwardCommand { get; private set; }
		public IMvxCommand LegendCommand { get; private set; }
		public IMvxCommand LoopSettingsCommand { get; private set; }
		public IMvxCommand SettingsCommand { get; private set; }
		public IMvxCommand SliderCommand { get; private set; }
        public IMvxCommand SlideDoneCommand { get; private set; }

        public int LastDefaultLayerIndex { get; set; }

        protected virtual void TimeSteppedAltered()
        {
            TimeSteppedItem?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Setting SliderValue to 0 runs SliderChanged, so DateLabel ends up set to the index's
        /// current time, not null.
        /// </summary>
        public void AndroidClean()
        {
            CurrentMapTimestamp = 0;
            IsMapStyleLoaded = false;
            DateLabel = null;
            Coordinate = null;
            SliderValue = 0;
            LastDefaultLayerIndex = 0;
        }

		public MapsViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService
		) : base(logProvider, navigationService, aggregatedService)
		{
			PlayCommand = new MvxCommand(DoPlay);
			StopCommand = new MvxCommand(DoStop);
			BackCommand = new MvxCommand(DoBack);
			ForwardCommand = new MvxCommand(DoForward);
			SliderCommand = new MvxCommand(SliderInteracted);
			SettingsCommand = new MvxCommand(SettingsTapped);
			LegendCommand = new MvxCommand(LegendTapped);
			LoopSettingsCommand = new MvxCommand(LoopSettingsTapped);
            SlideDoneCommand = new MvxCommand(SetMapTimeWithOffset);
        }

		public override void ViewAppearing()
		{
			base.ViewAppearing();
            
            CommonService.CurrentSelectedHomeTab = HomeTab.None;

            IndexService.AddIndexListener(this);

            var indexCurrentTimestamp = IndexService.GetIndexCurrentTimestamp();
            // MapLoop holds two comma-separated offsets: "-3600,3600" starts the loop at current −
            // 3600 and ends it at current + 3600. Any entry that is not an integer makes int.Parse
            // throw.
            var mapLoop = CommonService.MapLoop.Split(',');
            MapLooperService.Initialize(indexCurrentTimestamp + int.Parse(mapLoop[0]), indexCurrentTimestamp + int.Parse(mapLoop[1]), int.Parse(CommonService.MapInterval), int.Parse(CommonService.MapSpeed));
            MapLooperService.SetLooperListener(this);            

            // Before the style loads, PostStyle does the raster setup and first refresh.
            if (IsMapStyleLoaded)
            {
                ApplyRaster();
                Refresh();
            }
        }

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

            IndexService.RemoveIndexListener(this);

            // The looper is stopped before DoStop, so the map is reset to the index time if
            // IsPlaying then reports false.
            MapLooperService.Stop();
			DoStop();

            MapLooperService.SetLooperListener(null);
        }

		private async void SettingsTapped()
		{
			await NavigationService.Navigate<MapSettingsViewModel>();
		}

		private void LegendTapped()
		{
			NavigationService.Navigate<MapLegendViewModel>();
		}

		private void LoopSettingsTapped()
		{
			NavigationService.Navigate<TimeControlsViewModel>();
		}

		private void SliderInteracted()
		{
			MapLooperService.Stop();
		}

		public void SliderChanged()
		{
			// Each whole slider step is 600: a value of 3 labels the current index time + 1800.
			var offset = ((int)SliderValue) * 600;

			DateLabel = DateUtil.TimestampToLongFormatString(IndexService.GetIndexCurrentTimestamp() + offset);
		}

        private void DoPlay()
        {
            RasterOverlayService.InitializeLayer(CommonService.CurrentOverlayName, LastDefaultLayerIndex);
            MapLooperService.Start();
        }

        private void DoStop()
        {
            // When not playing, Stop snaps back to the index's current time; while playing, it
            // only halts and leaves the shown frame in place.
            if (!MapLooperService.IsPlaying())
            {
                SetMapTime(IndexService.GetIndexCurrentTimestamp());
            }
            MapLooperService.Stop();
        }

        private void DoBack()
        {
            MapLooperService.Stop();
            // One step of 600: from time T the map goes to T − 600, and Refresh moves the slider
            // back one notch.
            SetMapTime(CurrentMapTimestamp - 600);
        }

        private void DoForward()
        {
            MapLooperService.Stop();
            SetMapTime(CurrentMapTimestamp + 600);
        }

        public override void Prepare()
		{
			base.Prepare();
		}

        public void SetMapTimeWithOffset()
        {
            // The cast truncates, so a slider released at 2.7 sets current + 1200.
            SetMapTime(IndexService.GetIndexCurrentTimestamp() + ((int)SliderValue) * 600);
        }

        private async Task SetMapTime(long timestamp, long expectedNextTimestamp = -1)
        {
            CurrentMapTimestamp = timestamp;
            await Refresh(expectedNextTimestamp);
        }

        private async Task Refresh(long expectedNextTimestamp = -1)
        {
            Refreshing = true;

            DateLabel = DateUtil.TimestampToLongFormatString(CurrentMapTimestamp);

            // Integer division truncates toward zero: 1200 before the index time gives −2, and 700
            // before it gives −1. The SliderValue setter then rewrites DateLabel as index time +
            // slider × 600, which equals the map time only at whole steps.
            var sliderValueOffset = (CurrentMapTimestamp - IndexService.GetIndexCurrentTimestamp()) / 600;
            SliderValue = sliderValueOffset;
            TimeSteppedAltered();

            // The looper supplies the next frame's time; a manual step assumes the next frame is
            // 600 later.
            if (expectedNextTimestamp > 0)
            {
                RasterOverlayService.Next(CurrentMapTimestamp, expectedNextTimestamp);
            } else {
                RasterOverlayService.Next(CurrentMapTimestamp, CurrentMapTimestamp + 600);
            }

            // All four coloring tasks start before any await, so they run at the same time.
            // Cameras get −1 and are not awaited.
            var routeColorResult = RouteOverlayService.ColorGeom(CurrentMapTimestamp);
            var metarColorResult = METARDataLayerService.ColorGeom(CurrentMapTimestamp);
            var rwisColorResult = RWISDataLayerService.ColorGeom(CurrentMapTimestamp);
            var trucksColorResult = TrucksDataLayerService.ColorGeom(CurrentMapTimestamp);
            CamerasDataLayerService.ColorGeom(-1);

            try
            {
                await routeColorResult;
                await metarColorResult;
                await rwisColorResult;
                await trucksColorResult;
            }
            finally
            {
                Refreshing = false;
            }
        }

        /// <summary>
        /// Returns true at once; the layer geometries are applied later on a background task.
        /// </summary>
        public async Task<bool> PostStyle()
        {
            IsMapStyleLoaded = true;
            CurrentMapTimestamp = IndexService.GetIndexCurrentTimestamp();
            DateLabel = DateUtil.TimestampToLongFormatString(CurrentMapTimestamp);

            InvokeOnMainThread(() => {
                var jsonResponse = RouteViewService.GetBboxForGroup(AuthenticationService.GetMDSSGroup());

                Coordinate coordinate;
                // A saved center and zoom wins. Otherwise the group's box is centered at zoom 5,
                // e.g. min_lat 40 and max_lat 44 give a latitude of 42.
                if (CommonService.MapLat != null && CommonService.MapLon != null && CommonService.MapZoom != null)
                {
                    coordinate = new Coordinate(double.Parse(CommonService.MapLat), double.Parse(CommonService.MapLon), double.Parse(CommonService.MapZoom));
                }
                else
                {
                    var lat = ((double)jsonResponse["min_lat"] + (double)jsonResponse["max_lat"]) / 2.0;
                    var lon = ((double)jsonResponse["min_lon"] + (double)jsonResponse["max_lon"]) / 2.0;

                    coordinate = new Coordinate(lat, lon, 5.0);
                }

                Coordinate = coordinate;

                ApplyRaster();
            });

            // Layers are applied one after another, and only after the last one does the first
            // Refresh run, back on the main thread.
            Task.Run(async () => {
                await RouteOverlayService.ApplyGeom();
                await CamerasDataLayerService.ApplyGeom();
                await METARDataLayerService.ApplyGeom();
                await RWISDataLayerService.ApplyGeom();
                await TrucksDataLayerService.ApplyGeom();

                InvokeOnMainThread(() => {
                    Refresh();
                });
            });

            
            return true;
        }

        private void ApplyRaster()
        {
            if (!IsMapStyleLoaded)
            {
                return;
            }

            RasterOverlayService.InitializeLayer(CommonService.CurrentOverlayName, LastDefaultLayerIndex);
        }

        /// <summary>
        /// Returns false without moving the map while a refresh or the first-pass pause is in
        /// progress.
        /// </summary>
        public bool LoopStepped(long timestamp)
        {
            if (Refreshing || Sleeping)
            {
                return false;
            }

            // Blocks the calling thread for 400 ms on the loop's first pass; Sleeping turns away
            // other steps that arrive meanwhile.
            if (MapLooperService.IsFirstTimeThrough)
            {
                Sleeping = true;
                Thread.Sleep(400);
                Sleeping = false;
            }

            // Set here, not only in Refresh, so a step arriving before the main-thread dispatch
            // runs is rejected.
            Refreshing = true;
            InvokeOnMainThread(() =>
            {
                SetMapTime(timestamp, MapLooperService.Peek(1, timestamp));
            });

            return true;
        }

        public void IndexChanged()
        {
            // A new index rebuilds the raster layer and jumps the map to the index's current time.
            InvokeOnMainThread(() => {
                ApplyRaster();
                SetMapTime(IndexService.GetIndexCurrentTimestamp());
            });
        }

        public void SetCoordinate(string lat, string lon, string zoom)
        {
            // If any value is exactly "0", nothing is saved and the stored center stays.
            if (lat.Equals("0") || lon.Equals("0") || zoom.Equals("0"))
            {
                return;
            }

            CommonService.MapLat = lat;
            CommonService.MapLon = lon;
            CommonService.MapZoom = zoom;
            CommonService.SavePreferences();
        }

        public void DoArbitrary(double latitude, double longitude)
        {
            // Rounding to two places makes nearby taps share one key: 41.8781, −87.6298 gives
            // "arbitrary_41.88_-87.63".
            latitude = Math.Round(latitude, 2);
            longitude = Math.Round(longitude, 2);

            JObject jObject = new JObject();
            jObject["latitude"] = latitude;
            jObject["longitude"] = longitude;
            jObject["mode"] = "arbitrary";
            jObject["recent_key"] = "arbitrary" + "_" + latitude + "_" + longitude;

            NavigationService.Navigate<ArbitraryPointViewModel, JObject>(jObject);
        }

		public void MapFeatureSelected(JObject feature)
		{
            // A feature without "mode" is ignored, and an unknown mode opens no screen.
            string mode = (string)feature["mode"];
            if (mode == null)
            {
                return;
            }
			if (mode.Equals("camera"))
			{
				NavigationService.Navigate<CameraInfoViewModel, JObject>(feature);
			}
			else if(mode.Equals("truck"))
			{
				NavigationService.Navigate<TruckInfoViewModel, JObject>(feature);
			}
            else if(mode.Equals("route"))
            {
                NavigationService.Navigate<RouteInfoViewModel, JObject>(feature);
            }
			else if(mode.Equals("metar"))
			{
                NavigationService.Navigate<METARInfoViewModel, JObject>(feature);
			}
			else if(mode.Equals("rwis"))
			{
                NavigationService.Navigate<RWISInfoViewModel, JObject>(feature);
			}
		}
    }
}
