/*
 * Drives a home screen that pairs a tabbed list of sites (Recent, Favorites, Nearby) with a
 * background map showing an animated radar loop. The tab commands call SelectTab, which restyles
 * the tab headers and calls GetItems; GetItems runs the matching loader, and every JSON entity
 * goes through CreateCellForEntity, which picks a cell builder from the entity's "mode". On the
 * map side, PostStyle marks the style as loaded and picks a starting Coordinate, then ApplyRaster
 * sets up the looper and raster layer. The looper calls LoopStepped for each frame, which updates
 * DateLabel and advances the overlay through Refresh, and IndexChanged restarts the raster when
 * the index moves. ViewAppearing registers this object as index and looper listener and
 * ViewDisappeared removes it, so these callbacks are only wired while the screen is visible.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using MvvmCross.Plugin.Location;
using Drawing = System.Drawing;
using MvvmCross.Binding;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using MvvmCross.Navigation;
using System.Net.Http;

namespace MDSS_Project
{
	public class HomeViewModel : BaseListViewModel, IIndexListener, IMDSSMapLooperListener
	{
        /// <summary>
        /// PostStyle sets this to true. It gates ApplyRaster, the map restore in ViewAppearing, and
        /// DoManualLocation.
        /// </summary>
        public bool IsMapStyleLoaded = false;
        /// <summary>
        /// Set once the map has been centered on the device location, so later PostStyle or
        /// DoManualLocation calls do not center it again.
        /// </summary>
        public bool LoadedAtLocation = false;
        /// <summary>
        /// Set to true just before centering on the device location and left true when that works.
        /// It is reset to false whenever the attempt is skipped or throws.
        /// </summary>
        public bool PlacingAtLoaction = false;
        /// <summary>
        /// Timestamp of the radar frame now shown. PostStyle seeds it from the index, LoopStepped
        /// advances it, and Refresh uses it as the frame to move from.
        /// </summary>
        long CurrentMapTimestamp = 0;
        /// <summary>
        /// Layer index handed to RasterOverlayService.InitializeLayer each time ApplyRaster runs.
        /// </summary>
        public int LastDefaultLayerIndex = 0;
        private bool Refreshing = false;
        /// <summary>
        /// Tab commands. Each one only calls SelectTab with its own tab.
        /// </summary>
        public IMvxCommand NearbySelectedCommand { get; private set; }
        public IMvxCommand RecentSelectedCommand { get; private set; }
        public IMvxCommand FavoritesSelectedCommand { get; private set; }
        public IMvxAsyncCommand GoToMapsCommand { get; private set; }

        /// <summary>
        /// The three color and underline pairs are always set together by SelectTab: the selected
        /// tab gets Black and a visible underline, the other two get LightBlue and no underline.
        /// </summary>
        private Drawing.Color _nearbyColor;
        public Drawing.Color NearbyColor
        {
            get => _nearbyColor;
            set { _nearbyColor = value; RaisePropertyChanged(() => NearbyColor); }
        }

        private bool _nearbyUnderlineVisible;
        public bool NearbyUnderlineVisible
        {
            get => _nearbyUnderlineVisible;
            set { _nearbyUnderlineVisible = value; RaisePropertyChanged(() => NearbyUnderlineVisible); }
        }

        private Drawing.Color _recentColor;
        public Drawing.Color RecentColor
        {
            get => _recentColor;
            set { _recentColor = value; RaisePropertyChanged(() => RecentColor); }
        }

        private bool _recentUnderlineVisible;
        public bool RecentUnderlineVisible
        {
            get => _recentUnderlineVisible;
            set { _recentUnderlineVisible = value; RaisePropertyChanged(() => RecentUnderlineVisible); }
        }

        private Drawing.Color _favoritesColor;
        public Drawing.Color FavoritesColor
        {
            get => _favoritesColor;
            set { _favoritesColor = value; RaisePropertyChanged(() => FavoritesColor); }
        }

        private bool _favoritesUnderlineVisible;
        public bool FavoritesUnderlineVisible
        {
            get => _favoritesUnderlineVisible;
            set { _favoritesUnderlineVisible = value; RaisePropertyChanged(() => FavoritesUnderlineVisible); }
        }

        /// <summary>
        /// Starts as Recent. The async loaders read it again after their awaits, so results for a
        /// tab the user has already left are not shown.
        /// </summary>
        HomeTab SelectedTab = HomeTab.Recent;

        /// <summary>
        /// Long-format text of the current loop frame, written by LoopStepped.
        /// </summary>
        private string _dateLabel;
        public string DateLabel
        {
            get => _dateLabel;
            set { _dateLabel = value; RaisePropertyChanged(() => DateLabel); }
        }

        public HomeViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService)
            : base(logProvider, navigationService, aggregatedService)
        {
            FavoritesSelectedCommand = new MvxCommand(() => SelectTab(HomeTab.Favorites));
            NearbySelectedCommand = new MvxCommand(() => SelectTab(HomeTab.Nearby));
            RecentSelectedCommand = new MvxCommand(() => SelectTab(HomeTab.Recent));
            // The lambda does not await Navigate, so the command finishes as soon as navigation
            // has been started.
            GoToMapsCommand = new MvxAsyncCommand(async () => { NavigationService.Navigate<MapsViewModel>(); });
        }

        /// <summary>
        /// Runs on every return to the screen. It publishes the selected tab, reloads the list,
        /// and, once the map style has loaded, restores the saved center and zoom before restarting
        /// the raster loop. double.Parse is not guarded here, so a saved string that is not a
        /// number throws out of this method.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            IndexService.AddIndexListener(this);
            MapLooperService.SetLooperListener(this);

            CommonService.CurrentSelectedHomeTab = SelectedTab;

            GetItems();

            if (IsMapStyleLoaded)
            {
                if (CommonService.MapLat != null && CommonService.MapLon != null && CommonService.MapZoom != null)
                    Coordinate = new Coordinate(double.Parse(CommonService.MapLat), double.Parse(CommonService.MapLon), double.Parse(CommonService.MapZoom));
                ApplyRaster();
            }
        }

        /// <summary>
        /// Undoes ViewAppearing. The looper is stopped and its listener cleared, so LoopStepped is
        /// not called while the screen is hidden.
        /// </summary>
        public override void ViewDisappeared()
        {
            base.ViewDisappeared();
            IndexService.RemoveIndexListener(this);
            MapLooperService.Stop();
            MapLooperService.SetLooperListener(null);
        }

        public delegate void LocationEvent(object sender, EventArgs args);
        /// <summary>
        /// Raised through LocationStarted whenever a LocationStartedMessage arrives; Prepare sets
        /// up that subscription.
        /// </summary>
        public event LocationEvent LocationItem;
        protected virtual void LocationStarted()
        {
            LocationItem?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Selecting Recent here also triggers the first list load, because SelectTab calls
        /// GetItems.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();

            SubscribeForMessage<LocationStartedMessage>(obj => LocationStarted());
            SelectTab(HomeTab.Recent);
        }

        public override Task Initialize()
        {
            return ReloadDataAsync();
        }

        /// <summary>
        /// The loader tasks are not awaited, so loads for different tabs can overlap. The Recent
        /// and Favorites loaders, and the truck update in the Nearby loader, check SelectedTab
        /// again before assigning ListItems.
        /// </summary>
        void GetItems()
        {
            switch (SelectedTab)
            {
                case HomeTab.Recent:
                    GetRecentItems();
                    break;
                case HomeTab.Favorites:
                    GetFavoriteItems();
                    break;
                case HomeTab.Nearby:
                    GetNearbyItems();
                    break;
            }
        }

        /// <summary>
        /// Shows the recent store in reverse order: stored A, B, C appear as C, B, A. An entity
        /// whose cell cannot be built is skipped without notice.
        /// </summary>
        private async Task GetRecentItems()
        {
            var items = new List<BaseCellViewModel>();
            var entities = await RecentStore.GetAllAsync();
            entities.Reverse();

            foreach (var recentItem in entities)
            {
                var entity = recentItem.Entity;
                try
                {
                    items.Add(CreateCellForEntity(entity));
                }
                catch (Exception)
                {

                }
            }
            if (SelectedTab == HomeTab.Recent)
                ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }
        /// <summary>
        /// Builds the Favorites list from two sources. Entries in FavoriteService.Favorites hold a
        /// "type" and an "id", which are resolved through the matching service to a "properties"
        /// object; whole entities from FavoritesStore are then appended after them.
        /// </summary>
        private async Task GetFavoriteItems()
        {
            var items = new List<BaseCellViewModel>();
            foreach (var favorite in FavoriteService.Favorites)
            {
                try
                {
                    JObject entity = null;
                    // If the type is not one of the four handled, entity stays null and
                    // CreateCellForEntity throws when it indexes it. The catch below then drops
                    // that favorite.
                    if (((string)favorite["type"]).Equals("metar"))
                    {
                        entity = (JObject)METARService.GetSiteWithGuid((string)favorite["id"])["properties"];
                    }
                    else if (((string)favorite["type"]).Equals("rwis"))
                    {
                        entity = (JObject)RWISService.GetSiteWithGuid((string)favorite["id"])["properties"];
                    }
                    else if (((string)favorite["type"]).Equals("camera"))
                    {
                        entity = (JObject)CameraService.GetSiteWithGuid((string)favorite["id"])["properties"];
                    }
                    else if (((string)favorite["type"]).Equals("route"))
                    {
                        // Route favorites are looked up by route id through the route-view
                        // metadata, not through a site GUID.
                        entity = (JObject)RouteViewService.GetRouteViewMetadataForRoute((string)favorite["id"])["properties"];
                    }
                    items.Add(CreateCellForEntity(entity));
                }
                catch (Exception)
                {

                }
            }
            // Stored favorites are appended after the service-resolved favorites, so they always
            // appear below them in the list.
            foreach (var favoriteItem in await FavoritesStore.GetAllAsync())
            {
                try
                {
                    items.Add(CreateCellForEntity(favoriteItem.Entity));
                }
                catch (Exception)
                {

                }
            }
            if (SelectedTab == HomeTab.Favorites)
                ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }
        /// <summary>
        /// Asks four services for sites within 20 of the device position, merges them into one
        /// list, sorts it and publishes it at once. When the agency has trucks, nearby trucks are
        /// then merged into the same list on a background thread and the list is published again.
        /// If there is no location, the list shows a single header cell instead.
        /// </summary>
        private async Task GetNearbyItems()
        {
            var items = new List<BaseCellViewModel>();
            MvxGeoLocation currentLocation = LocationService.CurrentLocation;
            if (currentLocation != null)
            {
                var close = METARService.GetNearby(currentLocation.Coordinates.Latitude, currentLocation.Coordinates.Longitude, 20);
                close.AddRange(RWISService.GetNearby(currentLocation.Coordinates.Latitude, currentLocation.Coordinates.Longitude, 20));
                close.AddRange(RouteViewService.GetNearby(currentLocation.Coordinates.Latitude, currentLocation.Coordinates.Longitude, 20));
                close.AddRange(CameraService.GetNearby(currentLocation.Coordinates.Latitude, currentLocation.Coordinates.Longitude, 20));
                // Sorts ascending by "nearby_distance": distances 3.2, 0.5 and 7 are ordered 0.5,
                // 3.2, 7. An item without a numeric distance makes the cast throw, and that is not
                // caught.
                close.Sort((x, y) => ((double)x["nearby_distance"]).CompareTo((double)y["nearby_distance"]));

                foreach (var item in close)
                {
                    items.Add(CreateCellForEntity((JObject)item["properties"]));
                }

                // This first result is assigned without checking SelectedTab, unlike the truck
                // update below.
                ListItems = new MvxObservableCollection<BaseCellViewModel>(items);

                if (CommonService.AgencyHasTrucks())
                {
                    // The truck merge works on the same close and items lists, then re-sorts and
                    // rebuilds every cell. It switches back to the main thread to replace
                    // ListItems, and does so only while Nearby is still selected.
                    await Task.Run(async () =>
                    {
                        if (CommonService.HomeScreenTrucks != null)
                        {
                            var truckItems = TruckService.GetNearby(currentLocation.Coordinates.Latitude, currentLocation.Coordinates.Longitude, 20, CommonService.HomeScreenTrucks);
                            close.AddRange(truckItems);
                            close.Sort((x, y) => ((double)x["nearby_distance"]).CompareTo((double)y["nearby_distance"]));

                            items.Clear();

                            foreach (var item in close)
                            {
                                items.Add(CreateCellForEntity((JObject)item["properties"]));
                            }

                            InvokeOnMainThread(() =>
                            {
                                if (SelectedTab == HomeTab.Nearby)
                                    ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
                            });
                        }
                    });
                }
            }
            else
            {
                items.Add(new SectionHeaderCellViewModel("Unable to Access Location"));
                ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
            }
        }

        /// <summary>
        /// Chooses the builder from the entity's "mode". An unknown mode returns null, and a null
        /// entity throws here.
        /// </summary>
        private BaseCellViewModel CreateCellForEntity(JObject entity)
        {
            BaseCellViewModel cell = null;
            switch ((string)entity["mode"])
            {
                case "camera":
                    cell = CreateCameraCell(entity);
                    break;
                case "truck":
                    cell = CreateTruckCell(entity);
                    break;
                case "route":
                    cell = CreateRouteCell(entity);
                    break;
                case "rwis":
                    cell = CreateRwisCell(entity);
                    break;
                case "metar":
                    cell = CreateMetarCell(entity);
                    break;
                case "arbitrary":
                    cell = CreateArbitraryCell(entity);
                    break;
            }
            return cell;
        }

        /// <summary>
        /// Arbitrary points are titled by "landmark". Tapping the cell passes the entity itself to
        /// ArbitraryPointViewModel.
        /// </summary>
        private BaseCellViewModel CreateArbitraryCell(JObject entity)
        {
            return new HomeCellViewModel((string)entity["landmark"], null, Constants.icon_map, typeof(ArbitraryPointViewModel), entity, async (cell) =>
            {
                await NavigationService.Navigate<ArbitraryPointViewModel, JObject>(cell.ParameterValue as JObject);
            });
        }

        /// <summary>
        /// The title is the ident followed by the blob name, for example "ABC Main St".
        /// </summary>
        private BaseCellViewModel CreateCameraCell(JObject entity)
        {
            return new HomeCellViewModel($"{entity["ident"]} {entity["blob"]["name"]}", null, Constants.icon_camera, typeof(CameraInfoViewModel), entity, async (cell) =>
            {
                await NavigationService.Navigate<CameraInfoViewModel, JObject>(cell.ParameterValue as JObject);
            });
        }

        /// <summary>
        /// Returns null when HomeScreenTrucks is not loaded. Otherwise it looks for the live truck
        /// with the same "truck_id". If one is found, the cell uses that truck's properties and the
        /// icon from TruckService, and the stored entity's reload_data is cleared. If none is
        /// found, the stored entity is kept with reload_data set to "true" for TruckInfoViewModel
        /// to read.
        /// </summary>
        private BaseCellViewModel CreateTruckCell(JObject entity)
        {
            if (CommonService.HomeScreenTrucks == null)
                return null;

            // This icon choice only lasts if no live truck is found: the camera variant is used
            // when the truck's group ident has mobile camera metadata.
            var iconFile = CameraService.MobileMetadata.ContainsKey((string)entity["group_assigned_ident"]) ? Constants.icon_truck_gray_camera : Constants.icon_truck_gray;

            var truckId = (string)entity["truck_id"];
            // The query is lazy; the loop below takes just its first match, or leaves foundTruck
            // null when there is none.
            var trucks = from s in CommonService.HomeScreenTrucks where ((string)s["properties"]["truck_id"]).Equals(truckId) select s;
            JObject foundTruck = null;
            foreach (var v in trucks)
            {
                foundTruck = (JObject)v;
                break;
            }
            if (foundTruck != null)
            {
                entity["reload_data"] = null;
                entity = (JObject)foundTruck["properties"];
                iconFile = TruckService.GetIconNameForProperties(entity);
            }
            else
            {
                entity["reload_data"] = "true";
            }

            return new HomeCellViewModel((string)entity["group_assigned_ident"], null, iconFile, typeof(TruckInfoViewModel), entity, async (cell) =>
            {
                await NavigationService.Navigate<TruckInfoViewModel, JObject>(cell.ParameterValue as JObject);
            });
        }

        /// <summary>
        /// The title comes from the route-view metadata for "route_ident", formatted as "name:
        /// description". The entity is passed on unchanged.
        /// </summary>
        private BaseCellViewModel CreateRouteCell(JObject entity)
        {
            var metadata = RouteViewService.GetRouteViewMetadataForRoute((string)entity["route_ident"]);
            string routeName = (string)metadata["route_name"];
            string interstateName = (string)metadata["route_description"];
            return new HomeCellViewModel($"{routeName}: {interstateName}", null, Constants.icon_routes, typeof(RouteInfoViewModel), entity, async (cell) =>
            {
                await NavigationService.Navigate<RouteInfoViewModel, JObject>(cell.ParameterValue as JObject);
            });
        }

        private BaseCellViewModel CreateRwisCell(JObject entity)
        {
            // Marks the entity with reload_data "true" before it is wrapped, so that flag travels
            // to RWISInfoViewModel as part of the navigation parameter.
            entity["reload_data"] = "true";
            return new HomeCellViewModel($"{entity["ident"]} {entity["blob"]["name"]}", null, Constants.icon_rwis, typeof(RWISInfoViewModel), entity, async (cell) =>
            {
                await NavigationService.Navigate<RWISInfoViewModel, JObject>(cell.ParameterValue as JObject);
            });
        }

        private BaseCellViewModel CreateMetarCell(JObject entity)
        {
            // Same reload flag as the RWIS cell. The title also appends the blob's state after the
            // name.
            entity["reload_data"] = "true";
            return new HomeCellViewModel($"{entity["ident"]} {entity["blob"]["name"]} {entity["blob"]["state"]}", null, Constants.icon_faa_nws, typeof(METARInfoViewModel), entity,
                async (cell) =>
                {
                    await NavigationService.Navigate<METARInfoViewModel, JObject>(cell.ParameterValue as JObject);
                });
        }

        /// <summary>
        /// Returns a completed Task, so callers never wait for the list load that GetItems starts.
        /// The selected tab is written to CommonService so other code can read it.
        /// </summary>
        Task SelectTab(HomeTab tab)
        {
            SelectedTab = tab;
            System.Console.WriteLine("SELECTED TAB: " + SelectedTab.ToString());
            CommonService.CurrentSelectedHomeTab = SelectedTab;
            switch (SelectedTab)
            {
                case HomeTab.Favorites:
                    FavoritesColor = Constants.Black;
                    FavoritesUnderlineVisible = true;
                    NearbyColor = Constants.LightBlue;
                    NearbyUnderlineVisible = false;
                    RecentColor = Constants.LightBlue;
                    RecentUnderlineVisible = false;
                    break;
                case HomeTab.Nearby:
                    FavoritesColor = Constants.LightBlue;
                    FavoritesUnderlineVisible = false;
                    NearbyColor = Constants.Black;
                    NearbyUnderlineVisible = true;
                    RecentColor = Constants.LightBlue;
                    RecentUnderlineVisible = false;
                    break;
                case HomeTab.Recent:
                    FavoritesColor = Constants.LightBlue;
                    FavoritesUnderlineVisible = false;
                    NearbyColor = Constants.LightBlue;
                    NearbyUnderlineVisible = false;
                    RecentColor = Constants.Black;
                    RecentUnderlineVisible = true;
                    break;
            }

            GetItems();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Saves the map center and zoom as strings and persists the preferences. ViewAppearing and
        /// PostStyle later read them back with double.Parse.
        /// </summary>
        public void SetCoordinate(string lat, string lon, string zoom)
        {
            CommonService.MapLat = lat;
            CommonService.MapLon = lon;
            CommonService.MapZoom = zoom;
            CommonService.SavePreferences();
        }

        private Coordinate _coordinate;
        /// <summary>
        /// Setting this raises a change notification; that is how PostStyle, ViewAppearing and
        /// DoManualLocation move the map.
        /// </summary>
        public Coordinate Coordinate
        {
            get => _coordinate;
            set { _coordinate = value; RaisePropertyChanged(() => this.Coordinate); }
        }

        /// <summary>
        /// Centers the map on the device location at zoom 5, at most once and only after the style
        /// has loaded. Those two conditions, and a missing CurrentLocation, all end in the catch
        /// block, which leaves PlacingAtLoaction false.
        /// </summary>
        public void DoManualLocation()
        {
            try
            {
                if (LoadedAtLocation || !IsMapStyleLoaded)
                    throw new Exception();
                PlacingAtLoaction = true;
                Coordinate = new Coordinate(LocationService.CurrentLocation.Coordinates.Latitude, LocationService.CurrentLocation.Coordinates.Longitude, 5);
                LoadedAtLocation = true;
            }
            catch (Exception)
            {
                PlacingAtLoaction = false;
            }
        }

        /// <summary>
        /// Called once the map style is ready. On the main thread it picks the start position in
        /// this order: the device location (first time only), then the saved preferences, then the
        /// middle of the group's bounding box. For example, min_lat 40 and max_lat 44 give a center
        /// latitude of 42. If every option throws, c stays null and Coordinate is set to null. The
        /// method returns true without waiting for that main-thread work.
        /// </summary>
        public async Task<bool> PostStyle()
        {
            IsMapStyleLoaded = true;
            CurrentMapTimestamp = IndexService.GetIndexCurrentTimestamp();
            InvokeOnMainThread(() =>
            {
                var bounds = RouteViewService.GetBboxForGroup(AuthenticationService.GetMDSSGroup());
                Coordinate c = null;
                try {
                    if (LoadedAtLocation)
                        throw new Exception();
                    PlacingAtLoaction = true;
                    c = new Coordinate(LocationService.CurrentLocation.Coordinates.Latitude, LocationService.CurrentLocation.Coordinates.Longitude, 5);
                    LoadedAtLocation = true;
                }
                catch (Exception) {
                    PlacingAtLoaction = false;
                    try {
                        if (CommonService.MapLat != null && CommonService.MapLon != null && CommonService.MapZoom != null)
                            c = new Coordinate(double.Parse(CommonService.MapLat), double.Parse(CommonService.MapLon), double.Parse(CommonService.MapZoom));
                        else
                        {
                            var center_lat = ((double)bounds["min_lat"] + (double)bounds["max_lat"]) / 2.0;
                            var center_lon = ((double)bounds["min_lon"] + (double)bounds["max_lon"]) / 2.0;
                            c = new Coordinate(center_lat, center_lon, 5);
                        }
                    } catch (Exception) { }
                }
                Coordinate = c;
                ApplyRaster();
            }, true);
            return true;
        }

        /// <summary>
        /// Restarts the loop over a window that ends at the newest index timestamp and starts
        /// 60*60*2 = 7200 earlier. For example, a maximum of 10000 gives a minimum of 2800.
        /// </summary>
        void ApplyRaster()
        {
            if (!IsMapStyleLoaded) return;
            long maxTimestamp = IndexService.GetIndexCurrentTimestamp();
            long minTimestamp = maxTimestamp - (60 * 60 * 2);
            // The 600 here matches the default step Refresh uses when no next frame is known.
            MapLooperService.Initialize(minTimestamp, maxTimestamp, 600, 200);
            RasterOverlayService.InitializeLayer("radar_with_forecast", LastDefaultLayerIndex);
            MapLooperService.Start();
        }

        /// <summary>
        /// Does nothing unless the looper is playing. It asks the overlay to move from the current
        /// frame to the expected next one, or to CurrentMapTimestamp + 600 when the argument is not
        /// positive. For example, current 1000 with -1 gives Next(1000, 1600).
        /// </summary>
        void Refresh(long expectedNextTimestamp = -1)
        {
            if (!MapLooperService.IsPlaying())
                return;
            if (expectedNextTimestamp > 0)
                RasterOverlayService.Next(CurrentMapTimestamp, expectedNextTimestamp);
            else
                RasterOverlayService.Next(CurrentMapTimestamp, CurrentMapTimestamp + 600);
        }

        /// <summary>
        /// Index callback. On the main thread it rebuilds the raster window around the new newest
        /// timestamp, then advances by the default step.
        /// </summary>
        public void IndexChanged()
        {
            InvokeOnMainThread(() =>
            {
                ApplyRaster();
                Refresh(-1);
            }, true);
        }

        /// <summary>
        /// Looper callback for each frame. It records the timestamp, updates the date label, peeks
        /// one frame ahead, and moves the overlay toward that frame on the main thread. It always
        /// returns true.
        /// </summary>
        public bool LoopStepped(long timestamp)
        {
            CurrentMapTimestamp = timestamp;
            DateLabel = DateUtil.TimestampToLongFormatString(CurrentMapTimestamp);
            var next = MapLooperService.Peek(1, timestamp);
            InvokeOnMainThread(() =>
            {
                Refresh(next);
            }, true);
            return true;
        }

    }
};
