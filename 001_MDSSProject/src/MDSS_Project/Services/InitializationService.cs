/*
 * Downloads and caches everything the app needs before its main screens open, and can reload the
 * data that depends on the signed-in group. DoInitialDownloads walks a fixed sequence: favorites,
 * the index and route metadata, a series of versioned JSON configuration files stored on the
 * shared common service, an access check against the user's groups, per-group metadata for routes,
 * weather stations, cameras and, when the agency has them, trucks, and finally preferences. Each
 * step reports a progress string through the caller's callback. ResetGroupSpecificData clears the
 * per-group caches of the data services and refetches them, overlapping independent downloads but
 * keeping route boundaries and metadata ahead of geometry. Both methods rebuild the common
 * service's group configuration before reading its truck group.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

using MvvmCross.Plugin.Messenger;
using Segment;

namespace MDSS_Project
{
    /// <summary>
    /// Holds no state of its own beyond the injected services; every downloaded result is kept by
    /// those services or on the common service.
    /// </summary>
    public class InitializationService : IInitializationService
    {
        private readonly IFavoriteService _favoriteService;
        private readonly IIndexService _indexService;
        private readonly IRouteViewService _routeViewService;
        private readonly IAuthenticationService _authenticationService;
        private readonly IPreferencesService _preferencesService;
        private readonly IConnectionService _connectionService;
        private readonly ICommonService _commonService;
        private readonly IRWISService _rwisService;
        private readonly IMETARService _metarService;
        private readonly ITruckService _truckService;
        private readonly ICameraService _cameraService;

        /// <summary>
        /// Takes every service the download sequences touch, and initializes the Segment analytics
        /// client as soon as this service is constructed.
        /// </summary>
        public InitializationService(IFavoriteService favoriteService, IIndexService indexService,
                                    IRouteViewService routeViewService,
                                    IAuthenticationService authenticationService, IPreferencesService preferencesService,
                                    IConnectionService connectionService, ICommonService commonService,
                                    IRWISService rwisService, IMETARService metarService,
                                    ITruckService truckService, ICameraService cameraService)
        {
            _favoriteService = favoriteService;
            _indexService = indexService;
            _routeViewService = routeViewService;
            _authenticationService = authenticationService;
            _preferencesService = preferencesService;
            _connectionService = connectionService;
            _commonService = commonService;
            _rwisService = rwisService;
            _metarService = metarService;
            _truckService = truckService;
            _cameraService = cameraService;

            Analytics.Initialize("YOUR_SEGMENT_WRITE_KEY");
        }

        /// <summary>
        /// Clears and refetches all data tied to the group returned by GetMDSSGroup, and returns
        /// true once every fetch has completed. Exceptions thrown by the fetches reach the caller,
        /// except those from the truck observation request.
        /// </summary>
        public async Task<bool> ResetGroupSpecificData()
        {
            // clear out anything...
            _indexService.ClearAll();
            _routeViewService.ClearAll();
            _truckService.ClearAll();
            _cameraService.ClearAll();
            _metarService.ClearAll();
            _rwisService.ClearAll();

            // GroupConf is rebuilt for the current group before anything below reads it, including
            // the mdcavl_group lookup for trucks.
            _commonService.BuildGroupConf(_authenticationService.GetMDSSGroup());

            // The index is awaited on its own first because its current timestamp anchors the
            // truck observation window further down.
            await _indexService.FetchIndex(new List<string>() { _authenticationService.GetMDSSGroup() });
            // Route metadata is started without awaiting so it downloads while the boundaries are
            // fetched; both are awaited before the geometry prefetch begins.
            var routeMetadataTask = _routeViewService.FetchRouteViewMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            await _routeViewService.FetchRouteViewBbox(new List<string>() { _authenticationService.GetMDSSGroup() }); // bbox must finish before geom
            await routeMetadataTask; // route meta must finish before geom
            // The geometry prefetch runs in the background while the truck data loads, and is
            // awaited only after that.
            var geomTask = _routeViewService.PrefetchGeometryForGroups(new List<string>() { _authenticationService.GetMDSSGroup() });
            if (_commonService.AgencyHasTrucks())
            {
                // Truck metadata is requested for the group's mdcavl_group value from GroupConf,
                // not for the MDSS group name used elsewhere.
                await _truckService.FetchMetadata(new List<string>() { (string)_commonService.GroupConf["mdcavl_group"] });
                long currentTimestamp = _indexService.GetIndexCurrentTimestamp();
                // The observation window ends at the index's current timestamp and starts 1800
                // earlier; for example, a current value of 1000000 gives a start of 998200.
                long startTimestamp = currentTimestamp - 1800;
                try
                {
                    // The features array of the breadth response becomes the home screen truck
                    // list; `as JArray` gives null if features is not an array. An exception here
                    // does not stop the reset, and HomeScreenTrucks keeps its previous value.
                    _commonService.HomeScreenTrucks = (await _truckService.GetTrucksBreadth(startTimestamp, currentTimestamp, (string)_commonService.GroupConf["mdcavl_group"]))["features"] as JArray;
                } catch (Exception e) { }
            }
            await geomTask;

            // The RWIS, METAR and camera metadata fetches do not depend on each other, so all
            // three are started together and then awaited.
            var rwisMetadataTask = _rwisService.FetchRwisMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            var metarMetadataTask = _metarService.FetchMetarMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            var cameraMetadataTask = _cameraService.FetchCameraMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            await rwisMetadataTask;
            await metarMetadataTask;
            await cameraMetadataTask;

            return true;
        }

        /// <summary>
        /// Runs the full first-launch download sequence, calling doOnLoad with a progress message
        /// before each step. Returns false when the group access check rejects the user, leaving
        /// AreInitialDownloadsCompleted unset; otherwise returns true after marking downloads
        /// complete.
        /// </summary>
        public async Task<bool> DoInitialDownloads(Action<string> doOnLoad)
        {
            // There are 23 numbered steps without trucks. Two truck steps are added once GroupConf
            // is built, giving 25, so messages sent before that point show /23 either way.
            int total = 23;
            int now = 0;

            /*******
             * Download Favorites
             */
            doOnLoad("Loading Favorites (" + (++now) + "/" + total + ")");
            await _favoriteService.FetchFavorites();

            /*******
             * Load Index Configuration
             */
            doOnLoad("Loading Index (" + (++now) + "/" + total + ")");
            await _indexService.FetchIndex(new List<string>() { _authenticationService.GetMDSSGroup() });

            /*******
             * Load Configured Routes
             */
            doOnLoad("Loading Route Metadata (" + (++now) + "/" + total + ")");
            await _routeViewService.FetchRouteViewMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });

            // Every configuration URL below is built by GetURLWithEnv from its location plus this
            // single version string.
            var versionList = new List<string>() { _commonService.VersionString };

            /*******
			 * Load Map Settings
			 */
            doOnLoad("Loading Map Settings (" + (++now) + "/" + total + ")");
            // Each configuration file is fetched through the connection cache and URL-unescaped
            // before being parsed as JSON. Map settings and the main menu are arrays; all the
            // other files are objects.
            var configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.MapSettingsLocation, versionList)
            );
            _commonService.MapSettings = JsonConvert.DeserializeObject<JArray>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Groups Configuration
			 */
            doOnLoad("Loading General Settings (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.GroupSettingsLocation, versionList)
            );
            _commonService.AllSettings = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            // Access starts allowed. Membership in any deny group revokes it, and membership in
            // any force-allow group restores it because that loop runs second. Example: a user in
            // groups A and B, with deny_groups [B] and force_allow_groups [A], is allowed.
            bool publicAccess = true;
            foreach (string groupName in _commonService.AllSettings["deny_groups"])
            {
                // The user's groups are the keys of the groups object in the auth cookie data,
                // which is read again for each candidate group name.
                if (((JObject)_authenticationService.GetCookieWebmdssAuthMeridian(null)["groups"]).ContainsKey(groupName))
                {
                    publicAccess = false;
                    break;
                }
            }
            foreach (string groupName in _commonService.AllSettings["force_allow_groups"])
            {
                if (((JObject)_authenticationService.GetCookieWebmdssAuthMeridian(null)["groups"]).ContainsKey(groupName))
                {
                    publicAccess = true;
                    break;
                }
            }
            // A rejected user stops here after five progress steps, before the menu settings and
            // any group data are downloaded.
            if (!publicAccess)
            {
                return false;
            }

            /*******
             * Load Main Menu Configuration
             */
            doOnLoad("Loading Menu Settings (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.MainMenuSettingsLocation, versionList)
            );
            _commonService.MainMenuSettings = JsonConvert.DeserializeObject<JArray>(
                Uri.UnescapeDataString(configurationData)
            );

            /*******
			 * Load Route Colors
			 */
            doOnLoad("Loading Route Color Lookup (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.RouteColorsLocation, versionList)
            );
            _commonService.RouteColorLookup = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Route Table Configuration
			 */
            doOnLoad("Loading Route Table Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.RouteTableConfLocation, versionList)
            );
            _commonService.RouteTableConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load METAR Table Configuration
			 */
            doOnLoad("Loading FAA / NWS Table Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.METARTableConfLocation, versionList)
            );
            _commonService.METARTableConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load RWIS Table Configuration
			 */
            doOnLoad("Loading RWIS Table Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.RWISTableConfLocation, versionList)
            );
            _commonService.RWISTableConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Agriculture Table Configuration
			 */
            doOnLoad("Loading 10 Day Forecast Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.CyneDorHourlyTableConfLocation, versionList)
            );
            _commonService.CyneDorHourlyTableConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Legends
			 */
            doOnLoad("Loading Legends (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.LegendsLocation, versionList)
            );
            _commonService.Legends = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
             * Load Icon Legends
			 */
            doOnLoad("Loading Icon Legend (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.IconLookupLocation, versionList)
            );
            _commonService.IconLookup = JsonConvert.DeserializeObject<JObject>(
               Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Region Conf
			 */
            doOnLoad("Loading Region Metadata (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.RegionsConfLocation, versionList)
            );
            _commonService.RegionConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            // GroupConf is built only after all settings and the region configuration have loaded,
            // and before the truck checks and mdcavl_group lookups that follow.
            _commonService.BuildGroupConf(_authenticationService.GetMDSSGroup());

            /*******
             * Count the truck steps
             */
            if (_commonService.AgencyHasTrucks())
            {
                // Two extra steps: truck metadata and recent truck observations.
                total += 2;
            }

            /*******
             * Load Manual Reporting Configuration
             */
            doOnLoad("Loading Manual Report Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.ManualReportingConfLocation, versionList)
            );
            _commonService.ManualReportingConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Help Configuration
			 */
            doOnLoad("Loading Help Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.HelpConfLocation, versionList)
            );
            _commonService.HelpConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Region Selector Configuration
			 */
            doOnLoad("Loading Region Config (" + (++now) + "/" + total + ")");
            configurationData = await _connectionService.GetWithCache(
                _commonService.GetURLWithEnv(_commonService.RegionSelectLocation, versionList)
            );
            _commonService.RegionSelectConf = JsonConvert.DeserializeObject<JObject>(
                Uri.UnescapeDataString(configurationData)
            );
            /*******
			 * Load Route Boundaries
			 */
            doOnLoad("Loading Route Boundaries (" + (++now) + "/" + total + ")");
            // Route boundaries load well before route geometry, the same order
            // ResetGroupSpecificData enforces.
            await _routeViewService.FetchRouteViewBbox(new List<string>() { _authenticationService.GetMDSSGroup() });
            /*******
			 * Load RWIS Metadata
			 */
            doOnLoad("Loading RWIS Metadata (" + (++now) + "/" + total + ")");
            await _rwisService.FetchRwisMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            /*******
			 * Load METAR Metadata
			 */
            doOnLoad("Loading FAA / NWS Metadata (" + (++now) + "/" + total + ")");
            await _metarService.FetchMetarMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            /*******
			 * Load Camera Metadata
			 */
            doOnLoad("Loading Camera Metadata (" + (++now) + "/" + total + ")");
            await _cameraService.FetchCameraMetadata(new List<string>() { _authenticationService.GetMDSSGroup() });
            /*******
             * Load Mobile Camera Metadata
             */
            doOnLoad("Loading Mobile Camera Metadata (" + (++now) + "/" + total + ")");
            await _cameraService.FetchMobileCameraMetadata();
            /*******
			 * Load Route Geometry
			 */
            doOnLoad("Loading Route Geometry (" + (++now) + "/" + total + ")");
            // Geometry is step 23, so without trucks the counter ends at 23/23.
            await _routeViewService.PrefetchGeometryForGroups(new List<string>() { _authenticationService.GetMDSSGroup() });
            if (_commonService.AgencyHasTrucks())
            {
                /*******
                 * Load Truck Metadata
                 */
                 doOnLoad("Loading Truck Metadata (" + (++now) + "/" + total + ")");
                await _truckService.FetchMetadata(new List<string>() { (string)_commonService.GroupConf["mdcavl_group"] });
                long currentTimestamp = _indexService.GetIndexCurrentTimestamp();
                // Same 1800-before-current window as in ResetGroupSpecificData.
                long startTimestamp = currentTimestamp - 1800;
                try
                {
				    /*******
				     * Load Trucks for homepage
				     */
                     doOnLoad("Loading Recent Truck Observations (" + (++now) + "/" + total + ")");
                    // As in ResetGroupSpecificData, an exception here leaves HomeScreenTrucks
                    // unchanged and lets the sequence continue.
                    _commonService.HomeScreenTrucks = (await _truckService.GetTrucksBreadth(startTimestamp, currentTimestamp, (string)_commonService.GroupConf["mdcavl_group"]))["features"] as JArray;
                }
                catch (Exception e) { }
            }


            /*******
             * Mark network stuff as done
             */
            doOnLoad("Finishing Up");
            // Runs after all network steps; the remaining progress messages carry no step number.
            _indexService.SetUpLongLiveds();

            /*******
             * Load Preferences
             */
            doOnLoad("Applying Preferences");
            _commonService.LoadPreferences();

            // When IsMeridianUser is true, the whole group-specific set is cleared and downloaded
            // again through ResetGroupSpecificData before completion is flagged.
            if (_authenticationService.IsMeridianUser())
            {
                await ResetGroupSpecificData();
            }

            // exit gracefully
            doOnLoad("Done!");
            // Set only on the success path, after preferences and any group reload are done.
            _commonService.AreInitialDownloadsCompleted = true;
            return true;
        }
    }
}
