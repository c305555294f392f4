/*
 * Holds app-wide state behind one service: downloaded configuration JSON, the URL templates for
 * it, the user's map and layer choices, and operator-mode reporting. GetURLWithEnv fills the
 * templates. The loaded JSON is read back through the map-settings helpers and BuildGroupConf.
 * SavePreferences and LoadPreferences store and restore the user's choices as one JSON object in
 * the preferences store, keyed by user id. Operator mode runs a background task that restarts
 * itself and posts a location report about once a minute. Reports that fail are kept in the
 * preferences store and resent with the next upload.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.Navigation;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class CommonService: ICommonService
    {
        public string VersionString { get; set; } = "4.18.10";
        public int GlobalRequestRetryCount { get; private set; } = 4;
        /// <summary>
        /// Set by the location service on each fix or error. StartOperatorMode will not run while
        /// it is false.
        /// </summary>
        public bool LocationWorking { get; set;}
        /// <summary>
        /// Always false as written, because the getter has no backing state.
        /// </summary>
        public bool CacheOn
        {
            get
            {
                return false;
            }
        }
        /// <summary>
        /// Fills the {0} slot of every location template below, through GetURLWithEnv.
        /// </summary>
        public string EnvString { get { return ".demo"; } }
        /// <summary>
        /// Fills the {1} slot. Being empty, it adds nothing to the host name.
        /// </summary>
        public string MachineString { get { return ""; } }

        /// <summary>
        /// Each location template takes EnvString at {0}, MachineString at {1}, and the first
        /// argument passed to GetURLWithEnv at {2}. With the argument g, the host prefix here
        /// becomes wx-static.demo and the path ends in MDSS/g/settings.pl.
        /// </summary>
        public string GroupSettingsLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/settings.pl"; } }
        public string MainMenuSettingsLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/main_menu_settings.pl"; }  }
        public string MapSettingsLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/map_configuration.json"; } }
        public string RouteColorsLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/route_color_lookup.json"; } }
        public string RouteTableConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/route_table_conf.pl"; } }
        public string METARTableConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/metar_table_conf.pl"; } }
        public string RWISTableConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/rwis_table_conf.pl"; } }
        public string CyneDorHourlyTableConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/cynedor_hourly_table_conf.pl"; } }
        public string LegendsLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/legends.json"; } }
        public string IconLookupLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/icon_lookup.json"; } }
        public string RegionsConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/regions.json"; } }
        public string ManualReportingConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/manual_reporting_conf.pl"; } }
        public string HelpConfLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/help.pl"; } }
        public string RegionSelectLocation { get { return "https://wx-static{0}{1}.weather-cdn.example/MobileApps/MDSS/{2}/region_select.json"; } }

        public bool AreInitialDownloadsCompleted { get; set; }
        /// <summary>
        /// Builds a concrete URL from a template. The caller's list is copied first, so it is never
        /// changed. A null list yields only the two environment slots. Extra arguments beyond the
        /// template's slots are ignored by string.Format, while a template with more slots than
        /// arguments throws FormatException.
        /// </summary>
        public string GetURLWithEnv(string formatUrl, List<string> args)
        {
            if(null == args)
            {
                args = new List<string>();
            }
            else
            {
                args = new List<string>(args);
            }
            // Order matters. Inserting Machine and then Env at index 0 leaves Env at [0] and
            // Machine at [1], matching {0} and {1} in the templates.
            args.Insert(0, MachineString);
            args.Insert(0, EnvString);
            // Only a template that literally contains wx-api0 is rewritten, using the prefix
            // supplied by the authentication service, and this happens before formatting.
            if (formatUrl.Contains("wx-api0"))
            {
                formatUrl = formatUrl.Replace("wx-api0", Mvx.Resolve<IAuthenticationService>().GetWXAPIPrefix());
            }
            return string.Format(formatUrl, args.ToArray());
        }

        public string ImageType { get { return "image"; } }
        public HomeTab CurrentSelectedHomeTab { get; set; }

		/*
            Returns group components for the configure map action sheet
        */
		public List<string> GetMapSettingsHeaders()
        {
            // MapSettings must be loaded before any of these helpers run. Each reads one key from
            // one level of the nested groups, sections and rows. An entry that lacks the key adds
            // a null to the list.
            return MapSettings.Children().Select(prop => (string)prop["text"] ).ToList();
        }
		/*
            Returns section titles for a given group
        */
		public List<string> GetSectionTitles(int topSection)
        {
            // topSection indexes the MapSettings array, so an index out of range throws.
            return MapSettings[topSection]["sections"].Children().Select(prop => (string)prop["text"]).ToList();
        }

		/*
            Returns row titles for a given section
        */
		public List<string> GetRowTitles(int topSection, int section)
        {
            return MapSettings[topSection]["sections"][section]["rows"].Children().Select(prop => (string)prop["text"]).ToList();
        }

		/*
            Returns row ids for a given section
        */
		public List<string> GetRowIds(int topSection, int section)
        {
            // Ids come out in the same order as the titles from GetRowTitles, so the two lists can
            // be paired by index. The same holds for types, subtypes and modes.
            return MapSettings[topSection]["sections"][section]["rows"].Children().Select(prop => (string)prop["id"]).ToList();
        }

		/*
            Returns row types for a given section
        */
		public List<string> GetRowTypes(int topSection, int section)
        {
            return MapSettings[topSection]["sections"][section]["rows"].Children().Select(prop => (string)prop["type"]).ToList();
        }

		/*
            Returns row subtypes for a given section
        */
		public List<string> GetRowSubtypes(int topSection, int section)
		{
			return MapSettings[topSection]["sections"][section]["rows"].Children().Select(prop => (string)prop["subtype"]).ToList();
		}

		/*
            Returns row modes for a given section
        */
		public List<string> GetRowModes(int topSection, int section)
		{
			return MapSettings[topSection]["sections"][section]["rows"].Children().Select(prop => (string)prop["mode"]).ToList();
		}

        /// <summary>
        /// Flattens one top-level group into a single list for display, with each section followed
        /// directly by its rows. Sections A(r1, r2) and B(r3) give A, r1, r2, B, r3. A section
        /// without a mode is marked header, so a consumer can tell section entries from rows.
        /// </summary>
        public JArray FlattenTopSection(int topSection)
        {
            JArray flattened = new JArray();

            foreach(JObject section in MapSettings[topSection]["sections"])
            {
                JArray rows = (JArray)section["rows"];
                // The mode is written into the MapSettings section object itself, so later calls
                // and other readers see it too.
                if(!section.ContainsKey("mode"))
                {
                    section.Add("mode", "header");
                }
                flattened.Add(section);
                foreach(JObject row in rows)
                {
                    flattened.Add(row);
                }
            }

            return flattened;
        }

        /// <summary>
        /// Set from outside once the downloads finish. Nothing in this class loads these.
        /// </summary>
        public JArray MainMenuSettings { get; set; }
        public JArray MapSettings { get; set; }
        public JObject AllSettings { get; set; }
        public JObject RouteColorLookup { get; set; }
        public JObject RouteTableConf { get; set; }
        public JObject METARTableConf { get; set; }
        public JObject RWISTableConf { get; set; }
        public JObject CyneDorHourlyTableConf { get; set; }
        public JObject RegionConf { get; set; }
        /// <summary>
        /// Built by BuildGroupConf and read by AgencyHasTrucks and the operator upload.
        /// </summary>
        public JObject GroupConf { get; set; }
        public JObject ManualReportingConf { get; set; }
        public JObject HelpConf { get; set; }
        public JObject RegionSelectConf { get; set; }
        public JArray HomeScreenTrucks { get; set; }

        /// <summary>
        /// Produces the group's configuration by taking a deep copy of RegionConf's default entry
        /// and replacing its top-level keys with the group's own. Default {has_trucks: false, x: 1}
        /// with group {has_trucks: true} gives {has_trucks: true, x: 1}. Nested objects are
        /// replaced whole, not merged. RegionConf must hold a default entry, because the clone runs
        /// before the try.
        /// </summary>
        public void BuildGroupConf(string group)
        {
            JObject groupConf = (JObject)RegionConf["default"].DeepClone();

            try
            {
                // An unknown group casts to null and the loop throws. The catch then leaves
                // GroupConf equal to the defaults.
                foreach (KeyValuePair<string, JToken> kvp in (JObject)RegionConf[group])
                {
                    groupConf[kvp.Key] = kvp.Value;
                }
            }
            catch(Exception e)
            {

            }

            GroupConf = groupConf;
        }
        /// <summary>
        /// Returns false when GroupConf is unset, has no has_trucks key, or holds a value that
        /// cannot convert to bool.
        /// </summary>
        public bool AgencyHasTrucks()
        {
            try
            {
                return (bool)GroupConf["has_trucks"];
            }
            catch (Exception e)
            {

            }

            return false;
        }

        /// <summary>
        /// Serializes the user's map and layer choices into one JSON object, stored as main_prefs
        /// under the current user id. The key names must match those read in LoadPreferences.
        /// </summary>
        public void SavePreferences()
        {
            JObject mainPrefs = new JObject
            {
                ["CurrentOverlayName"] = CurrentOverlayName,
                ["RouteWorst"] = RouteWorst,
                ["RoutesType"] = RoutesType,
                ["RoutesVar"] = RoutesVar,
                ["RwisOn"] = RwisOn,
                ["RwisVariable"] = RwisVariable,
                ["RwisType"] = RwisType,
                ["RwisSurfaceType"] = RwisSurfaceType,
                ["MetarOn"] = MetarOn,
                ["MetarVariable"] = MetarVariable,
                ["TrucksOn"] = TrucksOn,
                ["CamerasOn"] = CamerasOn,
                ["MapLoop"] = MapLoop,
                ["MapSpeed"] = MapSpeed,
                ["MapInterval"] = MapInterval,
                ["MapLat"] = MapLat,
                ["MapLon"] = MapLon,
                ["MapZoom"] = MapZoom,
                ["MapRotateEnabled"] = MapRotateEnabled,
                ["MapTiltEnabled"] = MapTiltEnabled,
                ["MapStyle"] = MapStyle,
                ["MapRouteBorder"] = MapRouteBorder,
                ["SearchRoutesOn"] = SearchRoutesOn,
                ["SearchMETAROn"] = SearchMETAROn,
                ["SearchRWISOn"] = SearchRWISOn,
                ["SearchCamerasOn"] = SearchCamerasOn,
                ["SearchTrucksOn"] = SearchTrucksOn,
                ["MeridianGroup"] = MeridianGroup,
                ["AppMode"] = AppMode,
                ["CurrentOperatorTruck"] = CurrentOperatorTruck,
                ["CurrentOperatorTruckVendor"] = CurrentOperatorTruckVendor
            };
            Mvx.Resolve<IPreferencesService>().SetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), "main_prefs", JsonConvert.SerializeObject(mainPrefs));
        }

        /// <summary>
        /// Restores the choices written by SavePreferences. If nothing is stored, or the body
        /// parses to null, every property keeps its current value.
        /// </summary>
        public void LoadPreferences()
        {
            string mainPrefString = Mvx.Resolve<IPreferencesService>().GetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), "main_prefs");
            
            if(mainPrefString == null || mainPrefString.Equals(""))
            {
                return;
            }

            JObject mainPrefs = JsonConvert.DeserializeObject<JObject>(mainPrefString);
            
            if(mainPrefs == null)
            {
                return;
            }

            CurrentOverlayName = (string)mainPrefs["CurrentOverlayName"];
            // A stored overlay name of radar is upgraded to radar_with_forecast.
            if(CurrentOverlayName != null && CurrentOverlayName.Equals("radar"))
            {
                CurrentOverlayName = "radar_with_forecast";
            }
            // Keys from here through MapZoom are read without a presence check. A stored object
            // missing one of the bool keys therefore throws, and the remaining properties are not
            // restored.
            RouteWorst = (bool)mainPrefs["RouteWorst"];
            RoutesType = (string)mainPrefs["RoutesType"];
            RoutesVar = (string)mainPrefs["RoutesVar"];
            RwisOn = (bool)mainPrefs["RwisOn"];
            RwisVariable = (string)mainPrefs["RwisVariable"];
            RwisType = (string)mainPrefs["RwisType"];
            RwisSurfaceType = (string)mainPrefs["RwisSurfaceType"];
            MetarOn = (bool)mainPrefs["MetarOn"];
            MetarVariable = (string)mainPrefs["MetarVariable"];
            TrucksOn = (bool)mainPrefs["TrucksOn"];
            CamerasOn = (bool)mainPrefs["CamerasOn"];
            MapLoop = (string)mainPrefs["MapLoop"];
            MapSpeed = (string)mainPrefs["MapSpeed"];
            MapInterval = (string)mainPrefs["MapInterval"];
            MapLat = (string)mainPrefs["MapLat"];
            MapLon = (string)mainPrefs["MapLon"];
            MapZoom = (string)mainPrefs["MapZoom"];
            // Later keys fall back to a default when absent, and these fallbacks differ from the
            // property initializers. MapStyle becomes dark instead of streets, and MapRouteBorder
            // and the Search flags become false instead of true.
            MapRotateEnabled = mainPrefs.ContainsKey("MapRotateEnabled") ? (bool)mainPrefs["MapRotateEnabled"] : true;
            MapTiltEnabled = mainPrefs.ContainsKey("MapTiltEnabled") ? (bool)mainPrefs["MapTiltEnabled"] : true;
            MapStyle = mainPrefs.ContainsKey("MapStyle") ? (string)mainPrefs["MapStyle"] : "dark";
            MapRouteBorder = mainPrefs.ContainsKey("MapRouteBorder") ? (bool)mainPrefs["MapRouteBorder"] : false;
            SearchRoutesOn = mainPrefs.ContainsKey("SearchRoutesOn") ? (bool)mainPrefs["SearchRoutesOn"] : false;
            SearchMETAROn = mainPrefs.ContainsKey("SearchMETAROn") ? (bool)mainPrefs["SearchMETAROn"] : false;
            SearchRWISOn = mainPrefs.ContainsKey("SearchRWISOn") ? (bool)mainPrefs["SearchRWISOn"] : false;
            SearchCamerasOn = mainPrefs.ContainsKey("SearchCamerasOn") ? (bool)mainPrefs["SearchCamerasOn"] : false;
            SearchTrucksOn = mainPrefs.ContainsKey("SearchTrucksOn") ? (bool)mainPrefs["SearchTrucksOn"] : false;
            MeridianGroup = mainPrefs.ContainsKey("MeridianGroup") ? (string)mainPrefs["MeridianGroup"] : "garsavik-mdss";
            AppMode = mainPrefs.ContainsKey("AppMode") ? (string)mainPrefs["AppMode"] : "";
            CurrentOperatorTruck = mainPrefs.ContainsKey("CurrentOperatorTruck") ? (string)mainPrefs["CurrentOperatorTruck"] : "";
            CurrentOperatorTruckVendor = mainPrefs.ContainsKey("CurrentOperatorTruckVendor") ? (string)mainPrefs["CurrentOperatorTruckVendor"] : "";
            
            // Missing RWIS selections get the same defaults as the initializers before they are
            // checked.
            if(RwisVariable == null)
            {
                RwisVariable = "air_temperature";
            }
            if(RwisType == null)
            {
                RwisType = "rwis_atmos";
            }
            if(RwisSurfaceType == null)
            {
                RwisSurfaceType = "pavement";
            }
            // If the RWIS service cannot resolve the saved combination, whether it returns null or
            // throws, all three RWIS fields are reset together. This keeps a mixed combination
            // from surviving.
            Dictionary<string, string> rwisLookup = null;
            try
            {
                rwisLookup = Mvx.Resolve<IRWISService>().GetVariableWithName(RwisVariable, RwisType, RwisSurfaceType);
            }
            catch (Exception e)
            {

            }
            if(rwisLookup == null)
            {
                RwisVariable = "air_temperature";
                RwisType = "rwis_atmos";
                RwisSurfaceType = "pavement";
            }

            if(MetarVariable == null)
            {
                MetarVariable = "air_temperature";
            }
            // The METAR variable is checked the same way and falls back to air_temperature.
            Dictionary<string, string> metarLookup = null;
            try
            {
                metarLookup = Mvx.Resolve<IMETARService>().GetVariableWithName(MetarVariable);
            }
            catch (Exception e)
            {

            }
            if(metarLookup == null)
            {
                MetarVariable = "air_temperature";
            }
        }
        
        /// <summary>
        /// Defaults used until LoadPreferences finds a saved value.
        /// </summary>
        public string CurrentOverlayName { get; set; } = "radar_with_forecast";
        public string RoutesType { get; set;} = "alerts_mdss";
        public string RoutesVar { get; set; } = "weather";
        public string RwisVariable { get; set; } = "air_temperature";
        public string RwisType { get; set; } = "rwis_atmos";
        public string RwisSurfaceType { get; set; } = "pavement";
        public string MetarVariable { get; set; } = "air_temperature";
        public bool RouteWorst { get; set; }
        public bool RwisOn { get; set; }
        public bool MetarOn { get; set; }
        public bool TrucksOn { get; set; }
        public bool CamerasOn { get; set; }
        public float CyneDorLat { get; set; } = 47.0f;
        public float CyneDorLon { get; set; } = -97.0f;
        public JObject Legends { get; set; }
        public JObject IconLookup { get; set; }

        /// <summary>
        /// These have no default and stay null until set or loaded.
        /// </summary>
        public string MapLat { get; set; }
        public string MapLon { get; set; }
        public string MapZoom { get; set; }

        public string MapLoop { get; set; } = "-7200,0";
        public string MapSpeed { get; set; } = "300";
        public string MapInterval { get; set; } = "600";
        public bool MapRotateEnabled { get; set; } = true;
        public bool MapTiltEnabled { get; set; } = true;
        public string MapStyle { get; set; } = "streets";
        public bool MapRouteBorder { get; set; } = true;

        public bool SearchRoutesOn { get; set; } = true;
        public bool SearchMETAROn { get; set; } = true;
        public bool SearchRWISOn { get; set; } = true;
        public bool SearchCamerasOn { get; set; } = true;
        public bool SearchTrucksOn { get; set; } = true;

        public string MeridianGroup { get; set; } = "garsavik-mdss";

        public bool iOSCanTrack { get; set; } = true;
        public string AppMode { get; set; } = "";
        public string OperatorMode { get; } = "Operator";
        public string MainMode { get; } = "Main";
        

        #region Operator
        /// <summary>
        /// The truck and vendor identifiers name the vehicle in each uploaded report. They are
        /// saved with the other preferences.
        /// </summary>
        public string CurrentOperatorTruck { get; set; } = "";
        public string CurrentOperatorTruckVendor { get; set; } = "";
        public bool OperatorModeIsRunning { get; set; } = false;
        /// <summary>
        /// Road and weather conditions sent with every report. Both start as NONE.
        /// </summary>
        public string OperatorModeRoadCondition { get; set; } = "NONE";
        public string OperatorModeWeatherCondition { get; set; } = "NONE";
        public bool LastReportWasSuccess { get; set; }

        /// <summary>
        /// Preference key for unsent reports, stored per user id as a JSON object holding a
        /// backfill_reports array.
        /// </summary>
        private string OperatorPref = "operator_mode_reports";

        /// <summary>
        /// Times in Unix seconds, where -1 means unset. StopOperatorMode returns all three to -1.
        /// </summary>
        public long ReportingStarted { get; set; } = -1;
        public long ReportingWillEnd { get; set; } = -1;
        public long LastReported { get; set; } = -1;

        /// <summary>
        /// Wait between the end of one upload attempt and the start of the next: 60000 ms, or one
        /// minute.
        /// </summary>
        private int IntervalMS = 60000;

        /// <summary>
        /// Runs one upload cycle on a background task: upload, stamp LastReported, wait IntervalMS,
        /// then call itself with a new cancellation source to begin the next cycle. Reports
        /// therefore repeat about every minute plus upload time until cancelled. Upload errors are
        /// swallowed, so one failure never ends the loop. When location is not working, it stops
        /// operator mode instead, which also ends a running loop on its next cycle.
        /// </summary>
        public void StartOperatorMode()
        {
            if(!LocationWorking)
            {
                StopOperatorMode();
                return;
            }

            OperatorModeCancellationSource = new CancellationTokenSource();
            OperatorModeCancellationToken = OperatorModeCancellationSource.Token;
            OperatorModeUploadTask = Task.Run(async () =>
            {
                CancellationToken token = OperatorModeCancellationToken;

                try
                {
                    await DoOperatorModeUpload();
                }catch(Exception)
                {

                }

                // LastReported is set even when the upload failed.
                LastReported = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

                // Cancellation is checked before and during the wait, so StopOperatorMode ends the
                // loop without another upload.
                token.ThrowIfCancellationRequested();
                await Task.Delay(IntervalMS, token);

                // The final check and the restart run under the same lock that StopOperatorMode
                // cancels under. A stop therefore cannot fall between the check and the creation
                // of the next cancellation source. The lock is re-entrant, so the nested call can
                // reach StopOperatorMode without deadlocking.
                lock (OperatorModeLock)
                {
                    token.ThrowIfCancellationRequested();
                    StartOperatorMode();
                }
            }, OperatorModeCancellationSource.Token);

            // Only the first start of a run records ReportingStarted. Later self-restarts keep the
            // original value.
            if (ReportingStarted == -1)
            {
                ReportingStarted = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            }
            OperatorModeIsRunning = true;
        }

        readonly object OperatorModeLock = new object();
        CancellationTokenSource OperatorModeCancellationSource;
        CancellationToken OperatorModeCancellationToken;
        Task OperatorModeUploadTask;
        Task OperatorModeTimeoutTask;

        /// <summary>
        /// Cancels the current cycle's token, which ends the loop at its next cancellation check or
        /// during its delay, and clears the running flag and timestamps. It does not wait for an
        /// upload already in progress.
        /// </summary>
        public void StopOperatorMode()
        {
            lock (OperatorModeLock)
            {
                if(OperatorModeCancellationSource != null)
                {
                    OperatorModeCancellationSource.Cancel();
                }
            }
            OperatorModeIsRunning = false;

            ReportingStarted = -1;
            ReportingWillEnd = -1;
            LastReported = -1;
        }

        /// <summary>
        /// Posts one report with the truck identity, group, current position, Unix-second
        /// timestamp, and road and weather conditions, bundled with any stored backfill reports.
        /// The server reply counts as success only when it echoes the same timestamp. Success
        /// clears the backfill store. A mismatch or an unreadable reply appends this report to the
        /// store for the next attempt. Exceptions while building the report or posting escape to
        /// StartOperatorMode, so that report is neither sent nor stored.
        /// </summary>
        private async Task<bool> DoOperatorModeUpload()
        {
            long timestamp = DateTimeOffset.UtcNow.ToUnixTimeSeconds();

            JObject report = new JObject
            {
                ["group_assigned_ident"] = CurrentOperatorTruck,
                ["vendor_assigned_ident"] = CurrentOperatorTruckVendor,
                ["mdcavl_group"] = (string)GroupConf["mdcavl_group"],
                ["latitude"] = Mvx.Resolve<ILocationService>().CurrentLocation.Coordinates.Latitude,
                ["longitude"] = Mvx.Resolve<ILocationService>().CurrentLocation.Coordinates.Longitude,
                ["timestamp"] = timestamp,
                ["road"] = OperatorModeRoadCondition,
                ["weather"] = OperatorModeWeatherCondition
            };

            string url = "https://reports-api.example/dev/submit";

            JObject bundle = new JObject
            {
                ["report"] = report
            };

            // After a successful delete this returns an empty array. The bundle then carries an
            // empty backfill_reports list rather than omitting it.
            JArray backfillReports = GetBackfillReports();
            if(backfillReports != null)
            {
                bundle["backfill_reports"] = backfillReports;
            }

            HttpContent content = new StringContent(JsonConvert.SerializeObject(bundle));
            string result = "{ }";
            // The API key comes from stations_api_key in AllSettings, so AllSettings must be
            // loaded first.
            result = await Mvx.Resolve<IConnectionService>().PostAsyncWithDisposable(url, content, new Dictionary<string, string>
            {
                { "x-api-key", (string)AllSettings["stations_api_key"] }
            });

            try
            {
                // The reply is URL-unescaped before it is parsed.
                JObject resultObject = JsonConvert.DeserializeObject<JObject>(Uri.UnescapeDataString(result));
                if(timestamp == (long)resultObject["timestamp"])
                {
                    //success!
                    Console.WriteLine("Success at: " + timestamp);
                    DeleteBackfillReports();
                    LastReportWasSuccess = true;
                }
                else
                {
                    throw new Exception("Timestamps did not match");
                }
            }catch(Exception e)
            {
                LastReportWasSuccess = false;
                AddBackfillReport(report);
            }

            return true;
        }

        /// <summary>
        /// Appends a report to the per-user backfill list, starting an empty list when nothing is
        /// stored. The whole list is read, changed and written back each time. It grows by one per
        /// failed upload until a success clears it.
        /// </summary>
        private void AddBackfillReport(JObject report)
        {
            string backfillReports = Mvx.Resolve<IPreferencesService>().GetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), OperatorPref);
            if (backfillReports == null || backfillReports.Equals(""))
            {
                backfillReports = "{\"backfill_reports\":[]}";
            }

            JObject allReports = JsonConvert.DeserializeObject<JObject>(backfillReports);
            if(allReports == null)
            {
                return;
            }

            JArray reportsArray = (JArray)allReports["backfill_reports"];
            reportsArray.Add(report);
            backfillReports = JsonConvert.SerializeObject(allReports);
            Mvx.Resolve<IPreferencesService>().SetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), OperatorPref, backfillReports);
        }

        /// <summary>
        /// Returns null when nothing is stored. Otherwise it returns the stored array, which may be
        /// empty.
        /// </summary>
        private JArray GetBackfillReports()
        {
            string backfillReports = Mvx.Resolve<IPreferencesService>().GetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), OperatorPref);

            if(backfillReports == null || backfillReports.Equals(""))
            {
                return null;
            }

            JObject allReports = JsonConvert.DeserializeObject<JObject>(backfillReports);

            if(allReports == null)
            {
                return null;
            }

            return (JArray)allReports["backfill_reports"];
        }

        /// <summary>
        /// Resets the store to an empty list rather than deleting the preference.
        /// </summary>
        private void DeleteBackfillReports()
        {
            Mvx.Resolve<IPreferencesService>().SetPreference(Mvx.Resolve<IAuthenticationService>().GetUserId(), OperatorPref, "{\"backfill_reports\":[]}");
        }

        #endregion

    }
}
