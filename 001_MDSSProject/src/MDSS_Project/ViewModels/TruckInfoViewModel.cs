/*
 * Backs a truck detail panel with a Details tab and an Images tab, both filled from the truck's
 * JSON report held in Parameter. Prepare subscribes to camera download messages, Initialize
 * reloads data and sends an analytics event, and ViewAppearing either fetches the latest report
 * for the last 30 minutes or uses the passed Parameter as is. DoMDSSSegment then fills the header
 * and picks a tab, and SelectTab restyles the tabs and rebuilds ListItems through GetItems or
 * GetItemsCamera. Lanes and _lane hold the chosen lane across rebuilds, and TabsActive gates both
 * tab commands.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MDSS_Project.Models.Messages;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Segment;

namespace MDSS_Project {

    public class TruckInfoViewModel : BaseRecentInfoListViewModel {

        private Color _detailsColor;
        private bool _detailsUnderlineVisible;
        private Color _imagesColor;
        private bool _imagesUnderlineVisible;
        private bool _imagesTabVisible;
        private string _imagePath;

        /// <summary>
        /// Lane keys of the report, filled once by GetItems and offered by SwitchLanes; _lane is
        /// the lane whose rows are shown.
        /// </summary>
        private List<string> Lanes;
        private string _lane;
        private bool _hasMultipleLanes;

        private string _ident;
        private string _segment;
        private string _truckIcon;

        /// <summary>
        /// Running index into AlternatingColors, reset to 0 at the start of each section.
        /// </summary>
        private int ColorIdx;

        public Color DetailsColor {
            get => _detailsColor;
            set {
                _detailsColor = value;
                RaisePropertyChanged(() => DetailsColor);
            }
        }

        public bool DetailsUnderlineVisible {
            get => _detailsUnderlineVisible;
            set {
                _detailsUnderlineVisible = value;
                RaisePropertyChanged(() => DetailsUnderlineVisible);
            }
        }

        public Color ImagesColor {
            get => _imagesColor;
            set {
                _imagesColor = value;
                RaisePropertyChanged(() => ImagesColor);
            }
        }

        public bool ImagesUnderlineVisible {
            get => _imagesUnderlineVisible;
            set {
                _imagesUnderlineVisible = value;
                RaisePropertyChanged(() => ImagesUnderlineVisible);
            }
        }

        public bool ImagesTabVisible {
            get => _imagesTabVisible;
            set {
                _imagesTabVisible = value;
                RaisePropertyChanged(() => ImagesTabVisible);
            }
        }

        public string ImagePath {
            get => _imagePath;
            set {
                _imagePath = value;
                RaisePropertyChanged(() => ImagePath);
            }
        }

        public IMvxCommand DetailsSelectedCommand { get; private set; }
        public IMvxCommand ImagesSelectedCommand { get; private set; }

        public IMvxCommand FavoriteCommand { get; private set; }

        #region List Info Implementation

        /// <summary>
        /// Row taps are handled by ItemSelectedAsync below; navigation and pull-to-refresh are off.
        /// </summary>
        public override bool HandleNavigation => false;
        public override bool HandleSelection => true;
        public override bool SupportPullRefresh => false;

        #endregion List Info Implementation

        public IMvxCommand LaneSwitchCommand { get; private set; }

        /// <summary>
        /// Starts true and is set false only when the reload finds no recent report, which turns
        /// both tab commands into no-ops.
        /// </summary>
        private bool TabsActive = true;

        #region Columns

        public string Ident {
            get => _ident;
            set {
                _ident = value;
                RaisePropertyChanged(() => Ident);
            }
        }

        public string Segment {
            get => _segment;
            set {
                _segment = value;
                RaisePropertyChanged(() => Segment);
            }
        }

        public string TruckIcon {
            get => _truckIcon;
            set {
                _truckIcon = value;
                RaisePropertyChanged(() => TruckIcon);
            }
        }

        #endregion Columns

        public TruckInfoViewModel(IMvxLogProvider logProvider,
            IMvxNavigationService navigationService,
            IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService) {
            _ = (string)aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian("email");

            ImagesTabVisible = true;

            ImagesSelectedCommand = new MvxCommand(() => {
                if (!TabsActive)
                    return;
                SelectTab(TruckInfoTab.Images);
            });

            DetailsSelectedCommand = new MvxCommand(() => {
                if (!TabsActive)
                    return;
                SelectTab(TruckInfoTab.Details);
            });

            LaneSwitchCommand = new MvxCommand(async () => {
                await SwitchLanes();
            });

            Lanes = new List<string>();

            FavoriteCommand = new MvxCommand(async () => {
                await AlterFavorite();
            });
        }

        public override void Prepare() {
            base.Prepare();
            SubscribeForMessage<CameraImageDownloadedMessage>(msg => {
                // URLs are compared case-insensitively, but the timestamp cache is keyed by the
                // message's own URL casing, which is what GetItemsCamera looks up later.
                foreach (CameraContainerCellViewModel row in ListItems.OfType<CameraContainerCellViewModel>().Where(arg => arg.ImageUrl.ToLower().Equals(msg.Url.ToLower()))) {
                    // Without a LastModified value the row's time and the cache are left as they
                    // were.
                    if (msg.LastModified != null) {
                        CameraService.UrlTimestampLookup[msg.Url] = msg.LastModified.Value.ToUnixTimeSeconds();
                        row.Time = DateUtil.TimestampToLongFormatString(msg.LastModified.Value.ToUnixTimeSeconds());
                    }
                }
            }, false);
        }

        public override async Task Initialize() {
            await base.Initialize();
            await ReloadDataAsync();
            string email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");
            if (CommonService.iOSCanTrack) {
                // The property named Segment hides the Segment namespace inside this class, so the
                // analytics types need the global:: prefix.
                var properties = new global::Segment.Model.Properties() {
                    { "selectedHomeTab", CommonService.CurrentSelectedHomeTab.ToString() },
                    { "ident", Ident }
                };
                global::Segment.Analytics.Client.Track(email, "Mobile - Opened Truck Info Panel", properties);
            }
        }

        public override async void ViewAppearing() {
            base.ViewAppearing();

            // A JObject indexer yields null for a missing key, so any "reload_data" entry,
            // whatever its value, triggers the fetch.
            if (Parameter["reload_data"] != null) {
                long latestStartTime = DateTimeOffset.Now.ToUnixTimeSeconds();
                // Query window of the last 1800 seconds; with now = 1,000,000 the range is 999,200
                // to 1,000,000.
                long earliestStartTime = latestStartTime - (1800); // 30 Minutes.
                await GetFromApi(async () => {
                    JObject properties = await TruckService.GetTrucksLatestOnly(earliestStartTime, latestStartTime, (string)CommonService.GroupConf["mdcavl_group"], (string)Parameter["truck_id"]);
                    // No "properties" means no report in the window: the header shows the ident, a
                    // fixed message and a gray icon, with the camera variant when the ident has a
                    // registered camera, and no list is built.
                    if (properties["properties"] == null) {
                        Ident = (string)Parameter["group_assigned_ident"];
                        Segment = "No reports in the last 30 minutes";
                        if (CameraService.GuidLookup.ContainsKey((string)Parameter["group_assigned_ident"]))
                            ImagePath = Constants.icon_truck_gray_camera;
                        else
                            ImagePath = Constants.icon_truck_gray;
                        TabsActive = false;
                    } else {
                        // Replaces the passed parameters with the fetched report so every later
                        // read uses the latest data.
                        Parameter = (JObject)properties["properties"];
                        DoMDSSSegment();
                    }
                });
            } else {
                DoMDSSSegment();
            }
        }

        /// <summary>
        /// Fills Ident, the icon and the segment text from Parameter, then opens the Images tab
        /// when the truck has a camera and otherwise hides that tab and opens Details.
        /// </summary>
        private void DoMDSSSegment() {
            Ident = (string)Parameter["group_assigned_ident"];

            ImagePath = TruckService.GetIconNameForProperties(Parameter);

            Segment = "MDSS Segment: Not Yet Determined";
            try {
                // Compute a string for MDSS Segment/Route
                JObject jobj = Parameter;
                // Only the first lane key is used for the segment text.
                string key = null;
                foreach (KeyValuePair<string, JToken> lane in (JObject)jobj["lanes"]) {
                    key = lane.Key;
                    break;
                }
                if (key != null) {
                    JObject lane = (JObject)jobj["lanes"][key];
                    // With no MDSS points, the text changes only if distance or duration is
                    // non-null; when both are JSON null it stays "Not Yet Determined". A missing
                    // key throws and is swallowed by the catch below.
                    if (((JArray)lane["mdss_points"]).Count == 0)
                        if (!jobj["distance"].Equals(JValue.CreateNull()) || !jobj["duration"].Equals(JValue.CreateNull()))
                            Segment = "Not on an MDSS route";
                    // Only the first point counts: its segment name is looked up for a name and
                    // description, e.g. "A: B".
                    foreach (JToken point in (JArray)lane["mdss_points"]) {
                        var segment_name = (string)((JObject)point)["mdss_segment_name"];
                        var result = RouteViewService.GetRouteViewMetadataForSegment(segment_name);
                        Segment = result["segment_name"] + ": " + result["segment_description"];
                        break;
                    }
                }
            } catch (Exception) { }

            if (CameraService.GuidLookup.ContainsKey((string)Parameter["group_assigned_ident"]))
                SelectTab(TruckInfoTab.Images);
            else {
                ImagesTabVisible = false;
                SelectTab(TruckInfoTab.Details);
            }
        }

        /// <summary>
        /// Resolves the camera as the first serial number listed for the ident, then that serial's
        /// GUID; a failed lookup leaves ListItems unchanged.
        /// </summary>
        private void GetItemsCamera() {
            List<BaseCellViewModel> items = new List<BaseCellViewModel>();
            string gai = (string)Parameter["group_assigned_ident"];
            try {
                string serial_num = (string)CameraService.MobileLookup[gai][0];
                string guid = (string)CameraService.GuidLookup[gai][serial_num];

                // GetFromApi is not awaited, so this method returns before the list is replaced
                // inside the callback.
                GetFromApi(async () => {
                    try {
                        JArray guids = new JArray { guid };

                        // Asks for the latest image of this one camera at the report's start_time;
                        // the response is keyed by GUID.
                        JToken images = await CameraService.GetCameraLatestOnly((long)Parameter["start_time"], guids);

                        // The image URL is the configured camera location, a slash, then the S3
                        // key of the first image.
                        String url = CommonService.AllSettings["truck_camera_location"]?.ToString() + "/" + images[guid][0]["data"]["properties"]["s3_key"];

                        Console.WriteLine(url);

                        // A time is shown only if a download message has already cached a
                        // timestamp for this URL.
                        items.Add(new CameraContainerCellViewModel("", gai, (CameraService.UrlTimestampLookup.ContainsKey(url)) ? DateUtil.TimestampToLongFormatString(CameraService.UrlTimestampLookup[url]) : "", url));
                    } catch (Exception) {
                        // Any failure in the request or in reading the response gives a single
                        // placeholder cell.
                        items.Add(new CameraContainerCellViewModel("", "No Image Available", "", Constants.icon_camera_big));
                    }
                    ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
                });
            } catch (Exception) { }
        }

        /// <summary>
        /// Maps each row label to its key in the lane's "environment" object; the first array
        /// element is shown.
        /// </summary>
        private static Dictionary<string, string> EnvironmentalVariables = new Dictionary<string, string>() {
            {"Air Temp","air_temp"},
            {"Weather","weather"},
            {"Pavement Temp","pavement_temp" },
            {"Pavement Condition","pavement_condition" }
        };

        /// <summary>
        /// Rows pick AlternatingColors[ColorIdx++ % 2], so each section starts dark; five rows go
        /// dark, light, dark, light, dark.
        /// </summary>
        private static List<Color> AlternatingColors = new List<Color>() { Constants.CellDarkGray, Constants.CellLightGray };

        /// <summary>
        /// Builds the Details rows: the date and time, then Environment (including speed), Plow
        /// Usage and Applications for lane _lane. Any exception discards the whole list and leaves
        /// ListItems unchanged.
        /// </summary>
        private void GetItems() {
            List<BaseCellViewModel> items_final = new List<BaseCellViewModel>();

            JObject jobj = Parameter;

            try {
                items_final.Add(new DateTimeCellViewModel(DateUtil.TimestampToDateOnly((long)(jobj["start_time"])), DateUtil.TimestampToTimeOnly((long)(jobj["start_time"])), null));

                // Lanes are collected only while no lane is chosen, so later rebuilds after tab or
                // lane switches add no duplicates; the first key becomes the default lane.
                if (_lane == null) {
                    foreach (KeyValuePair<string, JToken> lane in (JObject)jobj["lanes"]) {
                        if (_lane == null)
                            _lane = lane.Key;
                        Lanes.Add(lane.Key);
                    }
                }

                _hasMultipleLanes = Lanes.Count > 1;

                if (_lane != null) {
                    JObject lane = (JObject)jobj["lanes"][_lane];

                    ColorIdx = 0;
                    items_final.Add(new SectionHeaderCellViewModel("Environment"));

                    foreach (KeyValuePair<string, string> env_var in EnvironmentalVariables) {
                        string value = "---";
                        try {
                            // A missing key or empty array keeps "---".
                            value = (string)lane["environment"][env_var.Value][0];
                        } catch (Exception) { }
                        items_final.Add(new AlternatingInfoCellViewModel(env_var.Key, value, null, AlternatingColors[ColorIdx++ % 2], null));
                    }

                    // A missing or null speed shows "---".
                    string speed = (string)jobj["speed"] == null ? "---" : (string)jobj["speed"];

                    items_final.Add(new AlternatingInfoCellViewModel("Speed", speed, null, AlternatingColors[ColorIdx++ % 2], null));

                    ColorIdx = 0;

                    items_final.Add(new SectionHeaderCellViewModel("Plow Usage"));

                    bool has_row = false;

                    foreach (JObject plow_usage in (JArray)lane["plow_usage"]) {
                        // Each plow entry becomes a row of mount position and plow position, both
                        // with the first letter capitalized.
                        string mount = StringUtil.CapatilizeFirstLetter((string)plow_usage["mount_position"]);
                        string pos = StringUtil.CapatilizeFirstLetter((string)plow_usage["plow_position"]);
                        items_final.Add(new AlternatingInfoCellViewModel(mount, pos, null, AlternatingColors[ColorIdx++ % 2], null));

                        has_row = true;
                    }
                    // An empty plow list still gets one "None Reported" row so the section is not
                    // bare.
                    if (!has_row)
                        items_final.Add(new AlternatingInfoCellViewModel("None Reported", null, null, AlternatingColors[ColorIdx++ % 2], null));

                    ColorIdx = 0;

                    items_final.Add(new SectionHeaderCellViewModel("Applications"));

                    has_row = false;

                    foreach (JObject application in (JArray)lane["application_usage"]) {
                        // Application text is built by TruckService for the group set in
                        // CommonService.GroupConf.
                        items_final.Add(new TruckApplicationCellViewModel(TruckService.GenerateApplicationStringForApplication(application, (string)CommonService.GroupConf["mdcavl_group"]), AlternatingColors[ColorIdx++ % 2]));
                        has_row = true;
                    }

                    if (!has_row)
                        items_final.Add(new AlternatingInfoCellViewModel("None Reported", null, null, AlternatingColors[ColorIdx++ % 2], null));
                }

                ListItems = new MvxObservableCollection<BaseCellViewModel>(items_final);
            } catch (Exception) { }
        }

        #region Tab selection code

        public delegate void FavoriteAlteredEvent(object sender, EventArgs args);

        /// <summary>
        /// Raised after each favorite toggle so listeners can refresh.
        /// </summary>
        public event FavoriteAlteredEvent FavoriteAlteredItem;

        protected virtual void FavoriteAltered() {
            FavoriteAlteredItem?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Toggles the favorite keyed by "recent_key": deletes it if stored, otherwise stores
        /// Parameter under that key, then raises FavoriteAlteredItem.
        /// </summary>
        private async Task AlterFavorite() {
            if (await IsFavorite())
                await FavoritesStore.DeleteAsync((string)Parameter["recent_key"]);
            else {
                var item = new MDSSFavoritesItem((string)Parameter["recent_key"], Parameter);
                await FavoritesStore.UpsertAsync(item);
            }
            FavoriteAltered();
        }

        public async Task<bool> IsFavorite() {
            // Any stored entry with this key counts as a favorite.
            return await FavoritesStore.GetById((string)Parameter["recent_key"]) != null;
        }

        /// <summary>
        /// The active tab gets black text and an underline, the other light blue and no underline;
        /// the list for that tab is then rebuilt.
        /// </summary>
        private void SelectTab(TruckInfoTab tab) {
            switch (tab) {
                case TruckInfoTab.Details:
                    DetailsColor = Constants.Black;
                    DetailsUnderlineVisible = true;
                    ImagesColor = Constants.LightBlue;
                    ImagesUnderlineVisible = false;

                    GetItems();
                    break;
                case TruckInfoTab.Images:
                    DetailsColor = Constants.LightBlue;
                    DetailsUnderlineVisible = false;
                    ImagesColor = Constants.Black;
                    ImagesUnderlineVisible = true;

                    GetItemsCamera();
                    break;
            }
        }

        #endregion Tab selection code

        private async Task SwitchLanes() {
            // Lists the lanes gathered by GetItems; choosing "Cancel" changes nothing.
            string result = await UserDialogs.ActionSheetAsync("Select Lane", "Cancel", null, null, Lanes.ToArray());
            if (result != "Cancel") {
                _lane = result;
                // Rebuilds the Details rows for the chosen lane.
                GetItems();
            }
        }

        public override Task ItemSelectedAsync(BaseCellViewModel item) {
            if (item is CameraContainerCellViewModel) {
                // Camera cells open a full-screen view of their image URL; every item still goes
                // to the base handler afterwards.
                NavigationService.Navigate<FullscreenCameraViewModel, string>((item as CameraContainerCellViewModel).ImageUrl);
            }

            return base.ItemSelectedAsync(item);
        }
    }
}
