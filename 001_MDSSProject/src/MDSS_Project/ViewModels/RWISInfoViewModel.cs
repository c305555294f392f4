/*
 * Shows a weather station's details as tabs of list cells: camera images, atmospheric readings,
 * and readings for one chosen surface sensor. Initialize reads the Parameter JSON to build the
 * forecast coordinate, the surface-sensor choices and the device guid lists, then fetches the
 * latest readings into data once and opens the Images tab. SelectTab sets the tab highlight and
 * calls GetItems, which rebuilds ListItems from data for the current SelectedTab. GetAtmospheric,
 * GetPavement and GetCamera each turn one part of data into cells; a failed field shows as "---"
 * or "UNK" instead of stopping the list. Commands open table, forecast and fullscreen-camera
 * screens, toggle the favorite and change the surface sensor.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MDSS_Project.Models.Messages;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    /// <summary>
    /// One title/value row in the info list; both properties raise change notifications so a bound
    /// cell updates when either is reassigned.
    /// </summary>
    public class RWISInfoPlainCellViewModel : BaseCellViewModel
    {
        private string _title;
        private string _value;

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Value
        {
            get { return _value; }
            set
            {
                _value = value;
                RaisePropertyChanged(() => Value);
            }
        }

        /// <summary>
        /// Assigns through the properties, so change notifications fire even during construction.
        /// </summary>
        public RWISInfoPlainCellViewModel(string title, string value)
        {
            Title = title;
            Value = value;
        }
    }

    /// <summary>
    /// Summary row at the top of the atmospheric tab, holding a precipitation icon name and its
    /// text; either may be an empty string when no lookup matched.
    /// </summary>
    public class RWISInfoSummaryCellViewModel : BaseCellViewModel
    {
        private string _weatherIcon;
        private string _weather;

        public string WeatherIcon
        {
            get { return _weatherIcon; }
            set
            {
                _weatherIcon = value;
                RaisePropertyChanged(() => WeatherIcon);
            }
        }

        public string Weather
        {
            get { return _weather; }
            set
            {
                _weather = value;
                RaisePropertyChanged(() => Weather);
            }
        }

        public RWISInfoSummaryCellViewModel(string icon, string weather)
        {
            WeatherIcon = icon;
            Weather = weather;
        }
    }

    /// <summary>
    /// Assumes Parameter is the station's JSON record with "guid", "ident", "site_id",
    /// "coordinates", "devices" and "blob" entries; the methods below index those keys directly.
    /// </summary>
    public class RWISInfoViewModel : BaseRecentInfoListViewModel
    {
        /// <summary>
        /// Unix-seconds time taken in Initialize and sent with the latest-readings request.
        /// </summary>
        private long LatestStartTime = 0;
        /// <summary>
        /// Latest readings keyed by device guid, each holding an array whose first element has
        /// "timestamp" and "data.properties"; stays null if the fetch fails.
        /// </summary>
        private JObject data;

        public enum RWISTab { Images, Atmospheric, Surface }

        public IMvxCommand FavoriteCommand { get; private set; }
        public IMvxCommand ShowTableCommand { get; private set; }
        public IMvxCommand ShowForecastCommand { get; private set; }
        public IMvxCommand DetailsSelectedCommand { get; private set; }
        public IMvxCommand ImagesSelectedCommand { get; private set; }
        public IMvxCommand SurfaceSelectedCommand { get; private set; }
        public IMvxCommand SwitchSensorsCommand { get; private set; }

        /// <summary>
        /// Each tab has a colour and an underline flag; SelectTab keeps exactly one tab black and
        /// underlined and the other two light blue.
        /// </summary>
        private Color _detailsColor;
        public Color DetailsColor
        {
            get { return _detailsColor; }
            set
            {
                _detailsColor = value;
                RaisePropertyChanged(() => DetailsColor);
            }
        }

        private bool _detailsUnderlineVisible;
        public bool DetailsUnderlineVisible
        {
            get { return _detailsUnderlineVisible; }
            set
            {
                _detailsUnderlineVisible = value;
                RaisePropertyChanged(() => DetailsUnderlineVisible);
            }
        }

        private Color _imagesColor;
        public Color ImagesColor
        {
            get { return _imagesColor; }
            set
            {
                _imagesColor = value;
                RaisePropertyChanged(() => ImagesColor);
            }
        }

        private bool _imagesUnderlineVisible;
        public bool ImagesUnderlineVisible
        {
            get { return _imagesUnderlineVisible; }
            set
            {
                _imagesUnderlineVisible = value;
                RaisePropertyChanged(() => ImagesUnderlineVisible);
            }
        }

        private Color _surfaceColor;
        public Color SurfaceColor
        {
            get { return _surfaceColor; }
            set
            {
                _surfaceColor = value;
                RaisePropertyChanged(() => SurfaceColor);
            }
        }

        private bool _surfaceUnderlineVisible;
        public bool SurfaceUnderlineVisible
        {
            get { return _surfaceUnderlineVisible; }
            set
            {
                _surfaceUnderlineVisible = value;
                RaisePropertyChanged(() => SurfaceUnderlineVisible);
            }
        }

        /// <summary>
        /// The Images tab starts visible and is hidden by GetItems once a camera list comes back
        /// empty.
        /// </summary>
        private bool _imagesTabVisible;
        public bool ImagesTabVisible
        {
            get { return _imagesTabVisible; }
            set
            {
                _imagesTabVisible = value;
                RaisePropertyChanged(() => ImagesTabVisible);
            }
        }

        private bool _surfaceTabVisible;
        public bool SurfaceTabVisible
        {
            get { return _surfaceTabVisible; }
            set
            {
                _surfaceTabVisible = value;
                RaisePropertyChanged(() => SurfaceTabVisible);
            }
        }

        /// <summary>
        /// True only while the Surface tab is selected, because only that tab has more than one
        /// sensor to choose from.
        /// </summary>
        private bool _switchSensorsButtonVisible;
        public bool SwitchSensorsButtonVisible
        {
            get { return _switchSensorsButtonVisible; }
            set
            {
                _switchSensorsButtonVisible = value;
                RaisePropertyChanged(() => SwitchSensorsButtonVisible);
            }
        }

        public override bool HandleSelection => true;

        /// <summary>
        /// Gates the three tab commands; while false a tab tap does nothing.
        /// </summary>
        private bool TabsActive = true;

        /// <summary>
        /// Starting value only; once the fetch succeeds, Initialize switches to Images.
        /// </summary>
        private RWISTab SelectedTab = RWISTab.Atmospheric;

        /// <summary>
        /// Toggles the favorite keyed by the "rwis" category and the station guid, then raises
        /// FavoriteAlteredItem so subscribers can re-read IsFavorite.
        /// </summary>
        private async Task AlterFavorite()
        {
            await FavoriteService.ToggleFavorite("rwis", (string)Parameter["guid"]);
            FavoriteAltered();
        }

        public bool IsFavorite()
        {
            return FavoriteService.IsFavorite("rwis", (string)Parameter["guid"]);
        }

        public delegate void FavoriteAlteredEvent(object sender, EventArgs args);
        public event FavoriteAlteredEvent FavoriteAlteredItem;

        protected virtual void FavoriteAltered()
        {
            FavoriteAlteredItem?.Invoke(this, EventArgs.Empty);
        }

        private string _siteName;
        public string SiteName
        {
            get { return _siteName; }
            set
            {
                _siteName = value;
                RaisePropertyChanged(() => SiteName);
            }
        }

        private string _date;
        public string Date
        {
            get { return _date; }
            set
            {
                _date = value;
                RaisePropertyChanged(() => Date);
            }
        }

        private string _noData;
        public string NoData
        {
            get { return _noData; }
            set
            {
                _noData = value;
                RaisePropertyChanged(() => NoData);
            }
        }

        /// <summary>
        /// Forecast coordinate as "latitude,longitude"; null until Initialize, and
        /// ShowForecastCommand does nothing while it is null.
        /// </summary>
        private string Coord = null;

        public RWISInfoViewModel(IMvxLogProvider logProvider,
                                  IMvxNavigationService navigationService,
                                  IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            // Read once here and captured by the command lambdas below as the identity for their
            // analytics events.
            string email = (string)aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian("email");

            ImagesTabVisible = true;
            SurfaceTabVisible = true;

            ShowTableCommand = new MvxAsyncCommand(async () =>
            {
                // Passes TableDeviceGuids, which holds the non-camera devices only, so the table
                // shows sensor readings but no camera entries.
                NavigationService.Navigate<TableViewModel, TableViewModelParameter>(
                    new TableViewModelParameter(TableViewType.Rwis,
                                                (string)Parameter["site_id"],
                                                "0",
                                                TableDeviceGuids,
                                                Parameter));

                if (CommonService.iOSCanTrack)
                {
                    Segment.Analytics.Client.Track(email, "Mobile - Opened RWIS Table",
                                                   new Segment.Model.Properties() { { "ident", (string)Parameter["ident"] } });
                }
            });

            ShowForecastCommand = new MvxAsyncCommand(async () =>
            {
                if (Coord == null)
                    return;

                // Only "Table" and "Calendar" navigate; any other result, such as cancel, leaves
                // the screen as it is.
                string action = await UserDialogs.ActionSheetAsync("Select View", "Cancel", null, null, "Calendar", "Table");

                if (action.Equals("Table"))
                {
                    // Both forecast views receive Coord, not a device guid.
                    NavigationService.Navigate<TableViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0", null, null));
                    if (CommonService.iOSCanTrack)
                    {
                        Segment.Analytics.Client.Track(email, "Mobile - Opened RWIS 10-Day Table",
                                                       new Segment.Model.Properties() { { "ident", (string)Parameter["ident"] } });
                    }
                }
                else if (action.Equals("Calendar"))
                {
                    NavigationService.Navigate<CalViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0", null, null));
                    if (CommonService.iOSCanTrack)
                    {
                        Segment.Analytics.Client.Track(email, "Mobile - Opened RWIS 10-Day Calendar",
                                                       new Segment.Model.Properties() { { "ident", (string)Parameter["ident"] } });
                    }
                }
            });

            FavoriteCommand = new MvxCommand(async () => await AlterFavorite());

            // The three tab commands only change the selected tab; SelectTab then rebuilds the
            // list from data already loaded, with no new fetch.
            ImagesSelectedCommand = new MvxCommand(() =>
            {
                if (!TabsActive)
                    return;

                SelectTab(RWISTab.Images);
            });

            DetailsSelectedCommand = new MvxCommand(() =>
            {
                if (!TabsActive)
                    return;

                SelectTab(RWISTab.Atmospheric);
            });

            SurfaceSelectedCommand = new MvxCommand(() =>
            {
                if (!TabsActive)
                    return;

                SelectTab(RWISTab.Surface);
            });

            SwitchSensorsCommand = new MvxCommand(() =>
            {
                SwitchSensors();
            });
        }

        /// <summary>
        /// The selected surface sensor object and its display title; GetPavement uses the title for
        /// its header and the object's vendor sensor to find matching subsurface sensors.
        /// </summary>
        private JObject SelectedSurfaceSensor;
        private string SelectedSurfaceSensorName;
        /// <summary>
        /// Maps each "sensor / type / direction" title to its sensor JSON, giving the choices in
        /// SwitchSensors.
        /// </summary>
        private Dictionary<string, JObject> SurfaceSensorLookup;
        private JArray OrderedSurfaceSensors;
        /// <summary>
        /// Needs Initialize to have filled SurfaceSensorLookup. Shows the titles in sorted order
        /// and, on a real choice, stores the sensor and its title and rebuilds the list;
        /// SelectedTab stays Surface because this button is shown only there.
        /// </summary>
        private async void SwitchSensors()
        {
            List<string> keys = new List<string>(SurfaceSensorLookup.Keys);
            keys.Sort();

            string selection = await UserDialogs.ActionSheetAsync("Surface Sensors", "Cancel", null, null, keys.ToArray());
             
            // A result equal to the cancel label keeps the current sensor and list.
            if (selection.Equals("Cancel"))
            {
                return;
            }

            // The selection is one of the dictionary's own keys, so this lookup matches an entry.
            SelectedSurfaceSensor = SurfaceSensorLookup[selection];
            SelectedSurfaceSensorName = selection;
            GetItems();
        }

        /// <summary>
        /// DeviceGuids lists every device and is what the fetch requests; TableDeviceGuids leaves
        /// out cameras for the table view.
        /// </summary>
        JArray DeviceGuids;
        JArray TableDeviceGuids;
        public override void Prepare()
        {
            base.Prepare();

            // Matches camera cells by URL without regard to case; when the download reports a
            // Last-Modified time, it is cached in Unix seconds under the message URL and shown on
            // the cell, and GetCamera reads that cache to label later cells.
            SubscribeForMessage<CameraImageDownloadedMessage>(obj =>
            {
                foreach (CameraContainerCellViewModel cell in ListItems.OfType<CameraContainerCellViewModel>().Where(arg => arg.ImageUrl.ToLower().Equals(obj.Url.ToLower())))
                {
                    if (obj.LastModified.HasValue)
                    {
                        CameraService.UrlTimestampLookup[obj.Url] = obj.LastModified.Value.ToUnixTimeSeconds();
                        cell.Time = DateUtil.TimestampToLongFormatString(obj.LastModified.Value.ToUnixTimeSeconds());
                    }
                }
            });
        }

        public override async System.Threading.Tasks.Task Initialize()
        {
            await base.Initialize();

            Console.WriteLine("PARAMETER INIT: " + Parameter.ToString());
            string email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");

            if (CommonService.iOSCanTrack)
            {
                Segment.Analytics.Client.Track(email, "Mobile - Opened RWIS Info Panel",
                                               new Segment.Model.Properties() { { "selectedHomeTab", CommonService.CurrentSelectedHomeTab.ToString() }, { "ident", (string)Parameter["ident"] } });
            }

            // Unix seconds at the moment the panel opens; this start time goes with the request
            // below.
            this.LatestStartTime = DateTimeOffset.Now.ToUnixTimeSeconds();

            JArray coordinates = (JArray)Parameter["coordinates"];
            // Coordinates are stored longitude first, so index 1 goes first: [-93.2, 44.9] gives
            // "44.9,-93.2".
            Coord = coordinates[1]?.ToString() + "," + coordinates[0]?.ToString();

            // Rebuilt on each Initialize; Dictionary.Add throws if two sensors produce the same
            // title.
            SurfaceSensorLookup = new Dictionary<string, JObject>();
            OrderedSurfaceSensors = RWISService.GetOrderedSurfaceSensors(Parameter);
            foreach (JObject surfaceSensor in OrderedSurfaceSensors)
            {
                string sensor = (string)surfaceSensor["vendor_info"]["sensor"];
                string type = (string)surfaceSensor["blob"]["type"];
                string direction = (string)surfaceSensor["blob"]["dir"];

                // A sensor with no direction gets "unknown", so "S1", "asphalt" and no direction
                // give "S1 / asphalt / unknown".
                if (direction == null)
                    direction = "unknown";

                string title = sensor + " / " + type + " / " + direction;

                SurfaceSensorLookup.Add(title, surfaceSensor);

                // Takes the first title in service order, which belongs to the same sensor chosen
                // as SelectedSurfaceSensor just below.
                if (SelectedSurfaceSensorName == null)
                {
                    SelectedSurfaceSensorName = sensor + " / " + type + " / " + direction;
                }
            }

            // With no surface sensors, SelectedSurfaceSensor stays null and the Surface tab shows
            // the no-data message.
            if (OrderedSurfaceSensors.Count > 0)
            {
                SelectedSurfaceSensor = (JObject)OrderedSurfaceSensors[0];
            }

            DeviceGuids = new JArray();
            TableDeviceGuids = new JArray();
            foreach (JObject device in (JArray)Parameter["devices"])
            {
                DeviceGuids.Add(device["guid"]);
                // Every device enters DeviceGuids; only those whose sensor_type is not "camera"
                // also enter TableDeviceGuids.
                if (!((string)device["sensor_type"]).Equals("camera"))
                {
                    TableDeviceGuids.Add(device["guid"]);
                }
            }

            await GetFromApi(
                async () =>
                {
                    //// fetch Station Latest
                    try
                    {
                        // On success the Images tab opens first; when it has no cameras GetItems
                        // falls back to Atmospheric. On failure no tab is selected, data stays
                        // null and only the message is set.
                        data = await RWISService.GetRWISLatestOnly(this.LatestStartTime, DeviceGuids);
                        SelectTab(RWISTab.Images);
                    }
                    catch (Exception)
                    {
                        NoData = "No observations in the last 3 hours";
                    }
                }
            );
        }

        /// <summary>
        /// Logs the Parameter JSON, then leaves the rest to the base class.
        /// </summary>
        public override async void ViewAppearing()
        {
            Console.WriteLine("PARAMETER APPEARING: " + Parameter.ToString());

            base.ViewAppearing();
        }

        // Build cells from the current data for the selected tab.
        private void GetItems()
        {
            // Null parts become empty text, so ident "X1", no name and description "Bridge" give
            // "X1  Bridge".
            SiteName = Parameter["ident"]?.ToString() + " " +
                       Parameter["blob"]["name"]?.ToString() + " " +
                       Parameter["blob"]["description"]?.ToString();

            string timestamp = null;
            JObject reading = null;
            List<BaseCellViewModel> tableCellData = new List<BaseCellViewModel>();

            // Each branch either returns early after ShowNoData or a tab switch, or falls through
            // to publish tableCellData.
            if (SelectedTab.Equals(RWISTab.Atmospheric))
            {
                // The atmospheric sensor is picked by the service from Parameter; its readings are
                // found in data under its guid.
                string deviceGuid = (string)RWISService.GetAtmosSensor(Parameter)["guid"];

                JObject ATMOS_data = null;
                if (data != null && data.ContainsKey(deviceGuid))
                {
                    // EX: { "JSON_STRING_STRING DEVICE GUID" : [ { "timestamp" : int, "data": {"properties": {...}} } ] }
                    ATMOS_data = (JObject)data[deviceGuid][0];
                }

                if (ATMOS_data == null)
                {
                    ShowNoData();
                    return;
                }

                timestamp = (string)ATMOS_data["timestamp"];
                reading = (JObject)ATMOS_data["data"]["properties"];

                // A record with no timestamp or no properties counts as no data, not as an empty
                // list.
                if (reading == null || timestamp == null)
                {
                    ShowNoData();
                    return;
                }

                tableCellData = GetAtmospheric(timestamp, reading);
            }
            else if (SelectedTab.Equals(RWISTab.Images))
            {
                tableCellData = GetCamera();

                // An empty camera list hides the Images tab and switches to Atmospheric, which
                // calls GetItems again; the return keeps this empty list from replacing the list
                // that call builds.
                if (tableCellData.Count == 0)
                {
                    ImagesTabVisible = false;
                    SelectTab(RWISTab.Atmospheric);
                    return;
                }
            }
            else if (SelectedTab.Equals(RWISTab.Surface))
            {
                // A null SelectedSurfaceSensor, when the station has no surface sensors, makes the
                // indexer throw; the catch leaves the guid null so the branch below shows no data.
                string surfaceDeviceGuid = null;
                try
                {
                    surfaceDeviceGuid = (string)SelectedSurfaceSensor["guid"];
                }
                catch (Exception) { }

                if (surfaceDeviceGuid == null)
                {
                    ShowNoData();
                    return;
                }

                JObject PAVE_data = null;
                if (data != null && data.ContainsKey(surfaceDeviceGuid))
                {
                    // EX: { "JSON_STRING_STRING DEVICE GUID" : [ { "timestamp" : int, "data": {"properties": {...}} } ] }
                    PAVE_data = (JObject)data[surfaceDeviceGuid][0];
                }

                if (PAVE_data == null)
                {
                    ShowNoData();
                    return;
                }

                timestamp = (string)PAVE_data["timestamp"];
                reading = (JObject)PAVE_data["data"]["properties"];

                if (reading == null || timestamp == null)
                {
                    ShowNoData();
                    return;
                }
                tableCellData = GetPavement(timestamp, reading);
            }

            // Reached only with cells to show, so the no-data message is cleared and the list
            // replaced with a new collection.
            NoData = "";
            ListItems = new MvxObservableCollection<BaseCellViewModel>(tableCellData);
        }

        /// <summary>
        /// Builds a header with the formatted time, a precipitation summary and five reading rows
        /// in fixed order; each row that cannot be read shows "---".
        /// </summary>
        private List<BaseCellViewModel> GetAtmospheric(String timestamp, JObject reading)
        {
           
            // EX: { "JSON_STRING_STRING DEVICE GUID" : [ { "timestamp" : int, "data": {"properties": {...}} } ] }
            List<BaseCellViewModel> atmosCellData = new List<BaseCellViewModel>();
            // The timestamp string is parsed as Unix seconds, the same unit Prepare caches for
            // camera times.
            String friendlyTimestamp = DateUtil.TimestampToLongFormatString(Int64.Parse(timestamp));
            string icon = "";
            string preciptype = "";


            try
            {
                // The lower-cased precip_type is the IconLookup key; a missing field or unknown
                // key leaves icon and text empty while the summary cell is still added.
                string lookup = ((string)reading["precip_type"]).ToLower();

                preciptype = "Precip: " + (string)CommonService.IconLookup[lookup]["description"];
                icon = (string)CommonService.IconLookup[lookup]["icon_name"];
            }
            catch (Exception) { }

            atmosCellData.Add(new SectionHeaderCellViewModel(friendlyTimestamp));
            atmosCellData.Add(new RWISInfoSummaryCellViewModel(icon, preciptype));

            String value = "---";
            // Air Temp
            try
            {
                // Invariant culture makes "31.6" parse the same on every device locale; Math.Round
                // with no mode rounds halves to even, so 72.5 gives "72 ºF" and 73.5 gives "74
                // ºF".
                double airTemp = Double.Parse((string)reading["air_temperature"], CultureInfo.InvariantCulture);
                airTemp = Math.Round(airTemp, 0);
                value = airTemp + " ºF";
            }
            catch (Exception) { }

            atmosCellData.Add(new RWISInfoPlainCellViewModel("Air Temp.", value));

            // Dew Point
            value = "---";
            try
            {
                // Same parse and round as air temperature; a missing field makes Double.Parse
                // throw, which leaves "---".
                double dewpoint = Double.Parse((string)reading["dewpoint_temperature"], CultureInfo.InvariantCulture);
                dewpoint = Math.Round(dewpoint, 0);
                value = dewpoint + " ºF";
            }
            catch (Exception) { }

            atmosCellData.Add(new RWISInfoPlainCellViewModel("Dew Point.", value));

            // Humidity
            value = "---";
            try
            {
                // Relative humidity is rounded to a whole percent, so "87.6" gives "88 %".
                double humidity = Double.Parse((string)reading["relative_humidity"], CultureInfo.InvariantCulture);
                humidity = Math.Round(humidity, 0);
                value = humidity + " %";
            }
            catch (Exception) { }

            atmosCellData.Add(new RWISInfoPlainCellViewModel("Humidity", value));

            // Visibility
            value = "---";
            try
            {
                // Visibility is rounded to whole miles, so "9.7" gives "10 miles".
                double vis = Double.Parse((string)reading["visibility"], CultureInfo.InvariantCulture);
                vis = Math.Round(vis, 0);
                string temp = "" + vis;
                if (temp != null && !temp.Equals(""))
                {
                    value = temp + " miles";
                }
            }
            catch (Exception) { }

            atmosCellData.Add(new RWISInfoPlainCellViewModel("Visibility", value));

            // Winds
            value = "---";
            try
            {

                // Direction, speed and gust are read separately, so a missing gust does not hide
                // direction and speed.
                string tempDir = "UNK";
                string tempSp = "---";
                string tempGu = null;

                try
                {
                    tempDir = (string)reading["wind_direction_cardinal"];
                }
                catch (Exception) { }

                try
                {
                    double speed = Double.Parse((string)reading["wind_speed_mph"], CultureInfo.InvariantCulture);
                    speed = Math.Round(speed, 0);
                    tempSp = speed + "";
                }
                catch (Exception) { }

                try
                {
                    double gust = Double.Parse((string)reading["wind_gust_mph"], CultureInfo.InvariantCulture);
                    gust = Math.Round(gust, 0);
                    tempGu = gust + "";
                }
                catch (Exception) { }
                // "NW", "12.4" and "20.6" give "NW 12 G 21 mph"; with no gust the text is "NW 12
                // mph".
                if (tempGu == null)
                    value = tempDir + " " + tempSp + " mph";
                else
                    value = tempDir + " " + tempSp + " G " + tempGu + " mph";
            }
            catch (Exception) { }

            atmosCellData.Add(new RWISInfoPlainCellViewModel("Winds", value));

            return atmosCellData;
        }

        /// <summary>
        /// Builds two headers, the sensor title and the formatted time, then one row per configured
        /// surface field, then one row per subsurface sensor of the selected sensor.
        /// </summary>
        private List<BaseCellViewModel> GetPavement(String timestamp, JObject reading)
        {
            // EX: { "JSON_STRING_STRING DEVICE GUID" : [ { "timestamp" : int, "data": {"properties": {...}} } ] }
            List<BaseCellViewModel> pavementCellData = new List<BaseCellViewModel>();
            String friendlyTimestamp = DateUtil.TimestampToLongFormatString(Int64.Parse(timestamp));

            pavementCellData.Add(new SectionHeaderCellViewModel("Sensor: " + SelectedSurfaceSensorName));
            pavementCellData.Add(new SectionHeaderCellViewModel(friendlyTimestamp));

            String value;

            // Rows follow RWISTableConf's info_panel surface list, each giving the reading key in
            // "ident", the label in "text" and a "units" suffix; a field missing from the reading
            // shows "---" plus the units.
            foreach (JObject item in CommonService.RWISTableConf["info_panel"]["surface"])
            {
                value = "---";
                try
                {
                    string dataToPull = (string)item["ident"];
                    if (reading.ContainsKey(dataToPull))
                    {
                        value = (string)reading[dataToPull];
                    }

                    // The surface condition is a code translated through RWISTableConf's lookup
                    // table by its lower-cased value; an unknown code shows "UNK".
                    if (dataToPull.Equals("sfc_condition"))
                    {
                        try
                        {
                            pavementCellData.Add(new RWISInfoPlainCellViewModel((string)item["text"], (string)CommonService.RWISTableConf["lookup"][value.ToLower()]["text"]));
                        }
                        catch (Exception)
                        {
                            pavementCellData.Add(new RWISInfoPlainCellViewModel((string)item["text"], "UNK"));
                        }

                    }
                    else
                    {
                        pavementCellData.Add(new RWISInfoPlainCellViewModel((string)item["text"], value + " " + (string)item["units"]));
                    }
                }
                catch (Exception) { }
            }

            // Resolve ordered subsurface sensors and create cells for them
            try
            {
                // Subsurface sensors are those the service ties to the selected sensor's vendor
                // sensor; any exception stops this loop but keeps the rows already added.
                foreach (JObject subsurfaceSensor in RWISService.GetOrderedSubsurfaceSensors(Parameter, ((string)SelectedSurfaceSensor["vendor_info"]["sensor"])))
                {
                    value = "---";
                    string subsurfaceGuid = (string)subsurfaceSensor["guid"];
                    // A subsurface device with no readings or no subsurface_temperature keeps
                    // "---".
                    if (data.ContainsKey(subsurfaceGuid) && data[subsurfaceGuid].FirstOrDefault()?["data"]["properties"]["subsurface_temperature"] != null)
                    {
                        value = (string)data[subsurfaceGuid][0]["data"]["properties"]["subsurface_temperature"];
                    }

                    // The label gives depth in inches when the blob has one, such as "Sub Temp (2
                    // in)", and otherwise "Sub Temp (UNK)".
                    if (subsurfaceSensor["blob"]["depth"] == null)
                    {
                        pavementCellData.Add(new RWISInfoPlainCellViewModel("Sub Temp (UNK)", value + " F"));
                    }
                    else
                    {
                        pavementCellData.Add(new RWISInfoPlainCellViewModel("Sub Temp (" + subsurfaceSensor["blob"]["depth"]?.ToString() + " in)", value + " F"));
                    }
                }
            }
            catch (Exception) { }

            return pavementCellData;
        }

        /// <summary>
        /// Builds one camera cell per device in service order; an exception stops the loop and
        /// returns the cells built so far, which GetItems treats as no cameras when none were
        /// built.
        /// </summary>
        private List<BaseCellViewModel> GetCamera()
        {
            // EX: { "JSON_STRING_STRING DEVICE GUID" : [ { "timestamp" : int, "data": {"properties": {...}} } ] }

            JArray orderedCameraDevices = CameraService.GetOrderedCameraDevices(Parameter);

            List<BaseCellViewModel> cameraCellData = new List<BaseCellViewModel>();

            try
            {
                foreach (JObject cameraDevice in orderedCameraDevices)
                {
                    string deviceGuid = (string)cameraDevice["guid"];

                    string s3Key = null;
                    // A camera without readings leaves the key null, so its URL ends with "/".
                    if (data.ContainsKey(deviceGuid))
                    {
                        s3Key = (string)data[deviceGuid].FirstOrDefault()?["data"]["properties"]["s3_key"];
                    }

                    // The image URL is the camera_location setting, a slash and the reading's
                    // s3_key; the same string is the key in CameraService.UrlTimestampLookup.
                    string cameraUrl = CommonService.AllSettings["camera_location"]?.ToString() + "/" + s3Key;
                    cameraCellData.Add(new CameraContainerCellViewModel((string)cameraDevice["ident"],
                                                                        (string)cameraDevice["blob"]?["description"],
                                                                        CameraService.UrlTimestampLookup.ContainsKey(cameraUrl) ? DateUtil.TimestampToLongFormatString(CameraService.UrlTimestampLookup[cameraUrl]) : "",
                                                                        cameraUrl));
                }
            }
            catch
            {
            }

            return cameraCellData;
        }

        /// <summary>
        /// Camera cells open full screen by their image URL; every item, camera or not, is then
        /// passed to the base handler.
        /// </summary>
        public override Task ItemSelectedAsync(BaseCellViewModel item)
        {
            if (item is CameraContainerCellViewModel)
            {
                CameraContainerCellViewModel cell = (CameraContainerCellViewModel)item;

                NavigationService.Navigate<FullscreenCameraViewModel, string>(cell.ImageUrl);
            }

            return base.ItemSelectedAsync(item);
        }

        /// <summary>
        /// Shared by every empty-data path: sets the message and swaps in an empty list.
        /// </summary>
        private void ShowNoData()
        {
            NoData = "No observations in the last 3 hours";
            ListItems = new MvxObservableCollection<BaseCellViewModel>(new List<BaseCellViewModel>());
        }

        /// <summary>
        /// Sets the field before calling GetItems, which branches on SelectedTab. GetItems may call
        /// back here with Atmospheric after an empty Images list; the Atmospheric branch never
        /// switches tabs, so the calls end.
        /// </summary>
        private void SelectTab(RWISTab tab)
        {
            SelectedTab = tab;

            switch (tab)
            {
                case RWISTab.Atmospheric:
                    DetailsColor = Constants.Black;
                    DetailsUnderlineVisible = true;
                    ImagesColor = Constants.LightBlue;
                    ImagesUnderlineVisible = false;
                    SurfaceColor = Constants.LightBlue;
                    SurfaceUnderlineVisible = false;

                    SwitchSensorsButtonVisible = false;

                    GetItems();
                    break;
                case RWISTab.Images:
                    DetailsColor = Constants.LightBlue;
                    DetailsUnderlineVisible = false;
                    ImagesColor = Constants.Black;
                    ImagesUnderlineVisible = true;
                    SurfaceColor = Constants.LightBlue;
                    SurfaceUnderlineVisible = false;

                    SwitchSensorsButtonVisible = false;

                    GetItems();
                    break;
                case RWISTab.Surface:
                    DetailsColor = Constants.LightBlue;
                    DetailsUnderlineVisible = false;
                    ImagesColor = Constants.LightBlue;
                    ImagesUnderlineVisible = false;
                    SurfaceColor = Constants.Black;
                    SurfaceUnderlineVisible = true;

                    SwitchSensorsButtonVisible = true;

                    GetItems();
                    break;
            }
        }
    }
}
