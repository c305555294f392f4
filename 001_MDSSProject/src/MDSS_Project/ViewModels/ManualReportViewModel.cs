/*
 * Drives a multi-tab form that builds a manual road report and sends it as one HTTP GET request.
 * Each tab command calls SelectTab, which sets the tab's colours and underline. SelectTab then
 * calls one SelectTab* builder, which replaces ListItems with the cells for that tab. Row taps go
 * to ItemSelectedAsync, which changes the shared key fields or the cell state and then rebuilds
 * the current tab, so cells appear or disappear as toggles change. The salt/sand helpers keep
 * SaltUsageValue and SandUsageValue consistent with MaterialRateCell for the chosen distribution
 * mode. SubmitReport reads the same shared state to build the query string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MDSS_Project.Models;
using MDSS_Project.Services;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    /// <summary>
    /// List view model whose ListItems content is rebuilt per tab from long-lived cell instances.
    /// The cells are created once in the constructor, so user choices survive switching tabs.
    /// </summary>
    public class ManualReportViewModel : BaseListViewModel<JObject>
    {
        public delegate void ReloadTableEvent(object sender, System.EventArgs args);

        public event ReloadTableEvent ReloadTableItem;

        /// <summary>
        /// Raises ReloadTableItem with empty event args; the null-conditional call means nothing
        /// happens when no handler is attached.
        /// </summary>
        protected virtual void ReloadTable()
        {
            ReloadTableItem?.Invoke(this, System.EventArgs.Empty);
        }

        //Command to load segment listing
        public IMvxCommand SegmentsSelectedCommand { get; private set; }
        public IMvxCommand EnvironmentSelectedCommand { get; private set; }
        public IMvxCommand MaintenanceSelectedCommand { get; private set; }
        public IMvxCommand TimingSelectedCommand { get; private set; }
        public IMvxCommand ReviewSelectedCommand { get; private set; }
        /// <summary>
        /// Asks for confirmation and sends the report; the view only shows it on the Review tab
        /// because SelectTab sets SubmitVisible only there.
        /// </summary>
        public IMvxCommand SubmitCommand { get; private set; }

        /// <summary>
        /// Re-entry guard for DoSaltSand, so a nested call made while the salt/sand values are
        /// being recomputed returns at once instead of recalculating.
        /// </summary>
        private bool CurrentlyCalculatingSaltSand = false;

        /// <summary>
        /// Selected option keys, looked up in CommonService.ManualReportingConf to get display text
        /// and sent unchanged in the submit URL; each default must exist in the matching config
        /// array or the ToArray()[0] lookups throw.
        /// </summary>
        private String RoadConditionKey = "DRY";
        private String WeatherConditionKey = "NOPRECIP";
        private String MaterialFormKey = "DRY";
        private String MaterialTypeKey = "NACL";
        private String PrewetMaterialTypeKey = "NACL";
        /// <summary>
        /// Distribution mode for salt/sand; it must be one of the three strings offered in the
        /// ProvideSaltSandCell action sheet, because DoSaltSand and GetCurrentSaltSand compare
        /// against those exact strings.
        /// </summary>
        private String ProvideSaltSandKey = "by ratio";
        /// <summary>
        /// Meaning depends on ProvideSaltSandKey: relative parts in "by ratio", percent in "by
        /// percentage", pounds per lane mile in "in pounds".
        /// </summary>
        private int SaltUsageValue = 1;
        private int SandUsageValue = 1;

        /// <summary>
        /// Lookup from segment ident to its cell, used to render the selected segments in selection
        /// order; idents from the route metadata must be unique because Dictionary.Add throws on a
        /// duplicate key.
        /// </summary>
        private Dictionary<string, SegmentListingCellViewModel> SegmentCells;
        /// <summary>
        /// The same cells in display order, sorted once by route text plus segment text; unselected
        /// listings filter a copy of it.
        /// </summary>
        private List<SegmentListingCellViewModel> SegmentCellsList;

        /// <summary>
        /// Idents chosen by the user, in the order they were picked; every entry must be a key of
        /// SegmentCells, or GetSelectedSegments throws.
        /// </summary>
        private List<string> SelectedSegmentIdents;
        private string SearchText = "";

        private ManualReportTab SelectedTab;

        BasicTitleOnOffCellViewModel ReportRoadCell;
        BasicTitleOnOffCellViewModel ReportWeatherCell;
        AlternatingInfoCellViewModel RoadConditionCell;
        AlternatingInfoCellViewModel WeatherConditionCell;
        BasicTitleOnOffCellViewModel ReportMaintenanceCell;
        AlternatingInfoCellViewModel PlowPositionCell;
        BasicTitleOnOffCellViewModel TruckApplyingMaterialCell;
        AlternatingInfoCellViewModel MaterialFormCell;
        AlternatingInfoCellViewModel MaterialTypeCell;
        AlternatingInfoCellViewModel MaterialRateCell;
        AlternatingInfoCellViewModel PrewetTypeCell;
        AlternatingInfoCellViewModel PrewetRateCell;
        AlternatingInfoCellViewModel ProvideSaltSandCell;
        TwoEditableTextBoxCellViewModel SaltSandCell;
        TitleAndLargeEditableTextCellViewModel CommentCell;

        /// <summary>
        /// Pickable report times, Unix seconds on 15-minute boundaries, filled by the constructor.
        /// </summary>
        List<long> AvailableReportTimestamps = new List<long>();
        /// <summary>
        /// Unix seconds sent as timestamp_user and shown by TimeCell.
        /// </summary>
        long SelectedReportTimestamp;
        AlternatingInfoCellViewModel TimeCell;

        private Color _segmentsColor;
        public Color SegmentsColor
        {
            get => _segmentsColor;
            set
            {
                _segmentsColor = value;
                RaisePropertyChanged(() => SegmentsColor);
            }
        }

        private bool _segmentsUnderlineVisible;
        public bool SegmentsUnderlineVisible
        {
            get => _segmentsUnderlineVisible;
            set
            {
                _segmentsUnderlineVisible = value;
                RaisePropertyChanged(() => SegmentsUnderlineVisible);
            }
        }

        private Color _environmentColor;
        public Color EnvironmentColor
        {
            get => _environmentColor;
            set
            {
                _environmentColor = value;
                RaisePropertyChanged(() => EnvironmentColor);
            }
        }

        private bool _environmentUnderlineVisible;
        public bool EnvironmentUnderlineVisible
        {
            get => _environmentUnderlineVisible;
            set
            {
                _environmentUnderlineVisible = value;
                RaisePropertyChanged(() => EnvironmentUnderlineVisible);
            }
        }

        private Color _maintenanceColor;
        public Color MaintenanceColor
        {
            get => _maintenanceColor;
            set
            {
                _maintenanceColor = value;
                RaisePropertyChanged(() => MaintenanceColor);
            }
        }

        private bool _maintenanceUnderlineVisible;
        public bool MaintenanceUnderlineVisible
        {
            get => _maintenanceUnderlineVisible;
            set
            {
                _maintenanceUnderlineVisible = value;
                RaisePropertyChanged(() => MaintenanceUnderlineVisible);
            }
        }

        private Color _timingColor;
        public Color TimingColor
        {
            get => _timingColor;
            set
            {
                _timingColor = value;
                RaisePropertyChanged(() => TimingColor);
            }
        }

        private bool _timingUnderlineVisible;
        public bool TimingUnderlineVisible
        {
            get => _timingUnderlineVisible;
            set
            {
                _timingUnderlineVisible = value;
                RaisePropertyChanged(() => TimingUnderlineVisible);
            }
        }

        private Color _reviewColor;
        public Color ReviewColor
        {
            get => _reviewColor;
            set
            {
                _reviewColor = value;
                RaisePropertyChanged(() => ReviewColor);
            }
        }

        private bool _reviewUnderlineVisible;
        public bool ReviewUnderlineVisible
        {
            get => _reviewUnderlineVisible;
            set
            {
                _reviewUnderlineVisible = value;
                RaisePropertyChanged(() => ReviewUnderlineVisible);
            }
        }

        private bool _searchVisible;
        public bool SearchVisible
        {
            get => _searchVisible;
            set
            {
                _searchVisible = value;
                RaisePropertyChanged(() => SearchVisible);
            }
        }

        private bool _submitVisible;
        public bool SubmitVisible
        {
            get => _submitVisible;
            set
            {
                _submitVisible = value;
                RaisePropertyChanged(() => SubmitVisible);
            }
        }

        /// <summary>
        /// Returns true on every read.
        /// </summary>
        public override bool HandleSelection
        {
            get
            {
                return true;
            }
        }

        public ManualReportViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            // Read once at construction and used only as the user id for the analytics event after
            // submission.
            var webmdssAuthMeridianUserEmail = (string)aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian("email");

            SegmentsSelectedCommand = new MvxCommand(() =>
            {
                this.SelectTab(ManualReportTab.Segments);
            });

            EnvironmentSelectedCommand = new MvxCommand(() =>
            {
                this.SelectTab(ManualReportTab.Environment);
            });

            MaintenanceSelectedCommand = new MvxCommand(() =>
            {
                this.SelectTab(ManualReportTab.Maintenance);
            });

            TimingSelectedCommand = new MvxCommand(() =>
            {
                this.SelectTab(ManualReportTab.Timing);
            });

            ReviewSelectedCommand = new MvxCommand(() =>
            {
                this.SelectTab(ManualReportTab.Review);
            });

            // The async lambda awaits the submit flow, then records an analytics event only when
            // CommonService.iOSCanTrack is set.
            SubmitCommand = new MvxCommand(async () =>
            {
                await SubmitReport();
                if (this.CommonService.iOSCanTrack)
                {
                    Segment.Analytics.Client.Track(webmdssAuthMeridianUserEmail, "Mobile - Submitted Manual Report");
                }
            });

            // Created before Initialize runs, since Initialize may add a preselected ident to it.
            SelectedSegmentIdents = new List<string>();

            ReportRoadCell = new BasicTitleOnOffCellViewModel("Include Road Condition", false);
            ReportWeatherCell = new BasicTitleOnOffCellViewModel("Include Weather Condition", false);
            RoadConditionCell = new AlternatingInfoCellViewModel("Road Condition", "Dry Pavement", null, Color.White, null);
            WeatherConditionCell = new AlternatingInfoCellViewModel("Weather Condition", "No Precipitation", null, Color.White, null);

            ReportMaintenanceCell = new BasicTitleOnOffCellViewModel("Include Maintenance Report", false);
            PlowPositionCell = new AlternatingInfoCellViewModel("Plow Position", "Up", null, Color.White, null);
            TruckApplyingMaterialCell = new BasicTitleOnOffCellViewModel("Applying Material", false);
            MaterialFormCell = new AlternatingInfoCellViewModel("Material Form", "Dry", null, Color.White, null);
            MaterialTypeCell = new AlternatingInfoCellViewModel("Material Type", "Salt (NaCl)", null, Color.White, null);
            MaterialRateCell = new AlternatingInfoCellViewModel("Material Rate", "0", "lbs / ln mi", Color.White, null);
            PrewetTypeCell = new AlternatingInfoCellViewModel("Prewet Liquid Type", "Salt (NaCl)", null, Color.White, null);
            PrewetRateCell = new AlternatingInfoCellViewModel("Prewet Liquid Rate", "0", "gallons / ton", Color.White, null);
            ProvideSaltSandCell = new AlternatingInfoCellViewModel("Provide", "by ratio", null, Color.White, null);
            // The two text-box commands pass the raw entered string to SetSalt and SetSand, which
            // parse it and recompute the distribution.
            SaltSandCell = new TwoEditableTextBoxCellViewModel("Salt", "Sand", SaltUsageValue.ToString() ?? "", SandUsageValue.ToString() ?? "", null, null, new MvxCommand<object>((arg) => { this.SetSalt((string)arg); }), new MvxCommand<object>((arg) => { this.SetSand((string)arg); }));

            // Rounds the current time down to a 15-minute boundary, e.g. 3700 seconds becomes 3700
            // - (3700 % 900) = 3600.
            SelectedReportTimestamp = DateTimeOffset.Now.ToUnixTimeSeconds();
            SelectedReportTimestamp -= (SelectedReportTimestamp % (15 * 60));
            AvailableReportTimestamps = new List<long>();
            // Produces 50 choices: i runs from -1800 to 42300 in steps of 900, so the list goes
            // from 30 minutes after the rounded time down to 11 hours 45 minutes before it, newest
            // first.
            for (long i = -30 * 60; i < 12 * 60 * 60; i += (15 * 60))
            {
                AvailableReportTimestamps.Add((SelectedReportTimestamp - i));
            }
            TimeCell = new AlternatingInfoCellViewModel("Report Time", DateUtil.TimestampToTableHeaderString(SelectedReportTimestamp), null, Color.White, null);

            CommentCell = new TitleAndLargeEditableTextCellViewModel("Comment (Optional)", null);

            CreateSegmentCells();
        }

        /// <summary>
        /// Builds one cell per route-view metadata row for the user's group. Each cell shows
        /// "route: description" and "segment: description" text and is keyed by segment_ident, with
        /// a missing ident becoming an empty string. The cells are stored in both SegmentCells and
        /// SegmentCellsList.
        /// </summary>
        private void CreateSegmentCells()
        {
            var routes = RouteViewService.GetRouteViewMetadataForGroup(AuthenticationService.GetMDSSGroup());

            SegmentCells = new Dictionary<string, SegmentListingCellViewModel>();
            SegmentCellsList = new List<SegmentListingCellViewModel>();

            foreach (JObject route in routes)
            {
                var cell = new SegmentListingCellViewModel(((string)route["route_name"]) + ": " + ((string)route["route_description"]),
                                                           ((string)route["segment_name"]) + ": " + ((string)route["segment_description"]),
                                                           ((string)route["segment_ident"]) ?? "",
                                                           Constants.CellLightGreen,
                                                           Constants.icon_routes,
                                                           ItemListing.Segment);

                SegmentCells.Add((string)route["segment_ident"] ?? "", cell);
                SegmentCellsList.Add(cell);
            }
            // Sorts by the concatenated route and segment text, so rows group by route first and
            // then by segment text within a route.
            SegmentCellsList.Sort((x, y) => (x.Route + x.Segment).CompareTo(y.Route + y.Segment));
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        /// <summary>
        /// After base initialization, preselects the segment passed as the navigation parameter, if
        /// any, and opens the Segments tab.
        /// </summary>
        public async override Task Initialize()
        {
            await base.Initialize();

            if (Parameter != null)
            {
                SelectedSegmentIdents.Add((string)Parameter["segment_ident"]);
            }

            await SelectTab(ManualReportTab.Segments);
        }

        /// <summary>
        /// Sets the active tab's label to black with its underline shown and the other four to
        /// light blue without underline. It shows search only on Segments and submit only on
        /// Review, then rebuilds ListItems for that tab. The work is synchronous and the method
        /// returns an already completed task.
        /// </summary>
        private Task SelectTab(ManualReportTab tab)
        {
            SelectedTab = tab;
            switch (SelectedTab)
            {
                case ManualReportTab.Segments:
                    SegmentsColor = Constants.Black;
                    SegmentsUnderlineVisible = true;
                    EnvironmentColor = Constants.LightBlue;
                    EnvironmentUnderlineVisible = false;
                    MaintenanceColor = Constants.LightBlue;
                    MaintenanceUnderlineVisible = false;
                    TimingColor = Constants.LightBlue;
                    TimingUnderlineVisible = false;
                    ReviewColor = Constants.LightBlue;
                    ReviewUnderlineVisible = false;

                    SearchVisible = true;
                    SubmitVisible = false;
                    SelectTabSegments();
                    break;
                case ManualReportTab.Environment:
                    SegmentsColor = Constants.LightBlue;
                    SegmentsUnderlineVisible = false;
                    EnvironmentColor = Constants.Black;
                    EnvironmentUnderlineVisible = true;
                    MaintenanceColor = Constants.LightBlue;
                    MaintenanceUnderlineVisible = false;
                    TimingColor = Constants.LightBlue;
                    TimingUnderlineVisible = false;
                    ReviewColor = Constants.LightBlue;
                    ReviewUnderlineVisible = false;

                    SearchVisible = false;
                    SubmitVisible = false;
                    SelectTabEnvironment();
                    break;
                case ManualReportTab.Maintenance:
                    SegmentsColor = Constants.LightBlue;
                    SegmentsUnderlineVisible = false;
                    EnvironmentColor = Constants.LightBlue;
                    EnvironmentUnderlineVisible = false;
                    MaintenanceColor = Constants.Black;
                    MaintenanceUnderlineVisible = true;
                    TimingColor = Constants.LightBlue;
                    TimingUnderlineVisible = false;
                    ReviewColor = Constants.LightBlue;
                    ReviewUnderlineVisible = false;

                    SearchVisible = false;
                    SubmitVisible = false;
                    SelectTabMaintenance();
                    break;
                case ManualReportTab.Timing:
                    SegmentsColor = Constants.LightBlue;
                    SegmentsUnderlineVisible = false;
                    EnvironmentColor = Constants.LightBlue;
                    EnvironmentUnderlineVisible = false;
                    MaintenanceColor = Constants.LightBlue;
                    MaintenanceUnderlineVisible = false;
                    TimingColor = Constants.Black;
                    TimingUnderlineVisible = true;
                    ReviewColor = Constants.LightBlue;
                    ReviewUnderlineVisible = false;

                    SearchVisible = false;
                    SubmitVisible = false;
                    SelectTabTiming();
                    break;
                case ManualReportTab.Review:
                    SegmentsColor = Constants.LightBlue;
                    SegmentsUnderlineVisible = false;
                    EnvironmentColor = Constants.LightBlue;
                    EnvironmentUnderlineVisible = false;
                    MaintenanceColor = Constants.LightBlue;
                    MaintenanceUnderlineVisible = false;
                    TimingColor = Constants.LightBlue;
                    TimingUnderlineVisible = false;
                    ReviewColor = Constants.Black;
                    ReviewUnderlineVisible = true;

                    SearchVisible = false;
                    SubmitVisible = true;
                    SelectTabReview();
                    break;
            }
            return Task.CompletedTask;
        }

        /// <summary>
        /// Rebuilds the Segments tab list as a "Selected Segments" header, the selected cells, an
        /// "Available Segments" header, then the unselected cells that match the search. The search
        /// text is stored so later rebuilds keep the same filter.
        /// </summary>
        public void FilterSegments(string searchText)
        {
            this.SearchText = searchText;
            var selected = GetSelectedSegments();
            var unselected = GetUnselectedSegments(this.SearchText);

            var items = new List<BaseCellViewModel> { new SectionHeaderCellViewModel("Selected Segments") }.Concat(selected).Concat(new List<BaseCellViewModel> { new SectionHeaderCellViewModel("Available Segments") }).Concat(unselected).ToList();
            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }

        /// <summary>
        /// Returns the selected cells in selection order and paints each light green. This resets
        /// any gray that GetUnselectedSegments may have given the shared cell instance.
        /// </summary>
        private List<SegmentListingCellViewModel> GetSelectedSegments()
        {
            var selectedCellList = new List<SegmentListingCellViewModel>();
            foreach (string segment in SelectedSegmentIdents)
            {
                SegmentCells[segment].BackgroundColor = Constants.CellLightGreen;
                selectedCellList.Add(SegmentCells[segment]);
            }
            return selectedCellList;
        }

        /// <summary>
        /// Returns the sorted segment cells that are neither selected nor excluded by the search,
        /// with alternating light and dark gray backgrounds. A cell matches only if its SearchKey
        /// contains every space-separated term after lowercasing.
        /// </summary>
        private List<SegmentListingCellViewModel> GetUnselectedSegments(string searchText)
        {
            var segmentCellsList = new List<SegmentListingCellViewModel>(SegmentCellsList);

            var listCopy = new List<SegmentListingCellViewModel>();

            // An empty search gives the single term "" and every string contains "", so no cell is
            // filtered. Consecutive spaces also produce empty terms, which likewise match
            // everything.
            string[] searchTerms = searchText.Split(' ');
            for (int i = 0; i < searchTerms.Length; ++i)
            {
                searchTerms[i] = searchTerms[i].ToLower();
            }

            // Collects cells to drop into listCopy: selected cells first, then any cell missing at
            // least one term. They are removed from the copy afterwards rather than during this
            // enumeration, because changing a list while iterating over it throws.
            foreach (var cell in segmentCellsList)
            {
                if (SelectedSegmentIdents.Contains(cell.SegmentIdent))
                {
                    listCopy.Add(cell);
                    continue;
                }

                bool remove = false;
                foreach (var searchTerm in searchTerms)
                {
                    if (!cell.SearchKey.Contains(searchTerm))
                    {
                        remove = true;
                        break;
                    }
                }

                if (remove)
                {
                    listCopy.Add(cell);
                    continue;
                }
            }

            foreach (var seg in listCopy)
            {
                segmentCellsList.Remove(seg);
            }

            // Colours by position in the filtered result, so stripes stay alternating after
            // filtering, e.g. three remaining cells become light, dark, light.
            var color = 0;
            foreach (var seg in segmentCellsList)
            {
                seg.BackgroundColor = (color++ % 2) == 0 ? Constants.CellLightGray : Constants.CellDarkGray;
            }

            return segmentCellsList;
        }

        private void SelectTabSegments()
        {
            FilterSegments(this.SearchText);
        }

        /// <summary>
        /// Lists each include toggle and, when it is on, the matching condition cell. The condition
        /// cell's text is resolved from the current key against the config array on every rebuild,
        /// so it always reflects the key last chosen in ItemSelectedAsync.
        /// </summary>
        private void SelectTabEnvironment()
        {
            var items = new List<BaseCellViewModel>();

            items.Add(ReportRoadCell);
            if (ReportRoadCell.On)
            {
                var roadConditions = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]).Where(p => ((string)p["key"]).Equals(RoadConditionKey)).Select(p => (string)p["text"]);
                RoadConditionCell.Info = roadConditions.ToArray()[0];
                items.Add(RoadConditionCell);
            }
            items.Add(ReportWeatherCell);
            if (ReportWeatherCell.On)
            {
                var weatherConditions = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]).Where(p => ((string)p["key"]).Equals(WeatherConditionKey)).Select(p => (string)p["text"]);
                WeatherConditionCell.Info = weatherConditions.ToArray()[0];
                items.Add(WeatherConditionCell);
            }

            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }

        /// <summary>
        /// Builds the Maintenance tab as a nested reveal. Plow and material sections show only when
        /// maintenance is on. Form, type and rate show only when material is being applied. The
        /// salt/sand block shows only for type SALTSAND, and the prewet cells only when the form's
        /// display text is "Prewet".
        /// </summary>
        private void SelectTabMaintenance()
        {
            var items = new List<BaseCellViewModel>();

            items.Add(ReportMaintenanceCell);
            if (ReportMaintenanceCell.On)
            {
                items.Add(new SectionHeaderCellViewModel("Plow Usage"));
                items.Add(PlowPositionCell);

                items.Add(new SectionHeaderCellViewModel("Material Usage"));
                items.Add(TruckApplyingMaterialCell);
                if (TruckApplyingMaterialCell.On)
                {
                    var materialForms = ((JArray)CommonService.ManualReportingConf["reportable_material_forms"]).Where(p => ((string)p["key"]).Equals(MaterialFormKey)).Select(p => (string)p["text"]);
                    MaterialFormCell.Info = materialForms.ToArray()[0];
                    items.Add(MaterialFormCell);

                    // Material types are grouped per material form in the config, so the current
                    // MaterialTypeKey must exist under the current MaterialFormKey; changing the
                    // form in ItemSelectedAsync resets the type to that form's default for this
                    // reason.
                    var materialTypes = ((JArray)CommonService.ManualReportingConf["reportable_material_types"][MaterialFormKey]).Where(p => ((string)p["key"]).Equals(MaterialTypeKey)).Select(p => (string)p["text"]);
                    MaterialTypeCell.Info = materialTypes.ToArray()[0];
                    items.Add(MaterialTypeCell);

                    items.Add(MaterialRateCell);
                    if (MaterialTypeKey.Equals("SALTSAND"))
                    {
                        items.Add(new SectionHeaderCellViewModel("Salt / Sand Distribution"));
                        ProvideSaltSandCell.Info = ProvideSaltSandKey;
                        items.Add(ProvideSaltSandCell);

                        // Refreshes both text boxes from the stored values, which the salt/sand
                        // helpers may have clamped or recomputed since the last rebuild.
                        SaltSandCell.TextBoxText1 = SaltUsageValue.ToString() ?? "";
                        SaltSandCell.TextBoxText2 = SandUsageValue.ToString() ?? "";
                        items.Add(SaltSandCell);
                    }

                    if (MaterialFormCell.Info.Equals("Prewet"))
                    {
                        var prewetMaterialTypes = ((JArray)CommonService.ManualReportingConf["reportable_prewet_material_types"][MaterialFormKey]).Where(p => ((string)p["key"]).Equals(PrewetMaterialTypeKey)).Select(p => (string)p["text"]);
                        PrewetTypeCell.Info = prewetMaterialTypes.ToArray()[0];
                        items.Add(PrewetTypeCell);

                        items.Add(PrewetRateCell);
                    }
                }
            }

            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }

        /// <summary>
        /// Shows the single report-time cell with text regenerated from SelectedReportTimestamp.
        /// </summary>
        private void SelectTabTiming()
        {
            var items = new List<BaseCellViewModel>();

            // Time Cell
            TimeCell.Info = DateUtil.TimestampToTableHeaderString(SelectedReportTimestamp);
            items.Add(TimeCell);

            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }

        /// <summary>
        /// Builds a read-only summary of every cell that will be reported, then the comment cell.
        /// It first checks that at least one segment is chosen and then that at least one section
        /// is included. If a check fails, it alerts and moves the user back to the tab that needs
        /// input.
        /// </summary>
        private void SelectTabReview()
        {
            var items = new List<BaseCellViewModel>();

            items.Add(TimeCell);

            items.Add(new SectionHeaderCellViewModel("Report Summary"));
            items.AddRange(GetSelectedSegments());
            // Two items means only the time cell and the summary header were added, i.e. no
            // segment is selected; the early return keeps the redirected tab's list from being
            // overwritten.
            if (items.Count == 2)
            {
                UserDialogs.Alert("You must choose at least one segment to report on.");
                SelectTab(ManualReportTab.Segments);
                return;
            }

            bool havedata = false;

            if (ReportRoadCell.On)
            {
                havedata = true;
                items.Add(RoadConditionCell);
            }
            if (ReportWeatherCell.On)
            {
                havedata = true;
                items.Add(WeatherConditionCell);
            }
            if (ReportMaintenanceCell.On)
            {
                havedata = true;
                items.Add(PlowPositionCell);

                // Mirrors the Maintenance tab's nesting, so the summary lists exactly the material
                // cells whose values SubmitReport will send.
                if (TruckApplyingMaterialCell.On)
                {
                    items.Add(MaterialFormCell);
                    items.Add(MaterialTypeCell);
                    items.Add(MaterialRateCell);

                    if (MaterialTypeKey.Equals("SALTSAND"))
                    {
                        items.Add(SaltSandCell);
                    }

                    if (MaterialFormCell.Info.Equals("Prewet"))
                    {
                        items.Add(PrewetTypeCell);
                        items.Add(PrewetRateCell);
                    }
                }
            }

            // Only the road, weather and maintenance toggles count as data; selecting segments and
            // a time alone is not enough to reach the summary.
            if (!havedata)
            {
                UserDialogs.Alert("You must choose to report at least one condition or a maintenance action.");
                SelectTab(ManualReportTab.Environment);
                return;
            }

            items.Add(CommentCell);

            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }

        /// <summary>
        /// Handles a tap according to the active tab and then rebuilds that tab so the list
        /// reflects the change. Toggle cells flip their On flag. Picker cells open an action sheet
        /// of the configured display texts and map the chosen text back to its key through the
        /// first config entry with that text. "Cancel" leaves state unchanged.
        /// </summary>
        public override async Task ItemSelectedAsync(BaseCellViewModel item)
        {
            if (SelectedTab == ManualReportTab.Segments)
            {
                // Headers and other non-segment rows on the Segments tab are ignored, since only
                // segment cells carry a SegmentIdent.
                if (item.GetType() != typeof(SegmentListingCellViewModel))
                {
                    return;
                }
                var cell = (SegmentListingCellViewModel)item;
                // A tap toggles membership, so tapping a selected cell moves it back to the
                // available list on the rebuild.
                if (SelectedSegmentIdents.Contains(cell.SegmentIdent))
                {
                    SelectedSegmentIdents.Remove(cell.SegmentIdent);
                }
                else
                {
                    SelectedSegmentIdents.Add(cell.SegmentIdent);
                }
                FilterSegments(this.SearchText);
            }
            else if (SelectedTab == ManualReportTab.Environment)
            {
                if (item == ReportRoadCell)
                {
                    ReportRoadCell.On = !ReportRoadCell.On;
                }
                else if (item == ReportWeatherCell)
                {
                    ReportWeatherCell.On = !ReportWeatherCell.On;
                }
                else if (item == RoadConditionCell)
                {
                    var roadConditions = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]).Select(p => (string)p["text"]);

                    var result = await this.UserDialogs.ActionSheetAsync("Road Conditions", "Cancel", null, null, roadConditions.ToArray());
                    if (!result.Equals("Cancel"))
                    {
                        var roads = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]).Where(p => ((string)p["text"]).Equals(result)).Select(p => (string)p["key"]);
                        RoadConditionKey = roads.ToArray()[0];
                    }
                }
                else if (item == WeatherConditionCell)
                {
                    var weatherConditions = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]).Select(p => (string)p["text"]);

                    var result = await this.UserDialogs.ActionSheetAsync("Weather Conditions", "Cancel", null, null, weatherConditions.ToArray());
                    if (!result.Equals("Cancel"))
                    {
                        var weathers = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]).Where(p => ((string)p["text"]).Equals(result)).Select(p => (string)p["key"]);
                        WeatherConditionKey = weathers.ToArray()[0];
                    }
                }
                SelectTabEnvironment();
            }
            else if (SelectedTab == ManualReportTab.Maintenance)
            {
                if (item == ReportMaintenanceCell)
                {
                    ReportMaintenanceCell.On = !ReportMaintenanceCell.On;
                }
                else if (item == PlowPositionCell)
                {
                    var result = await this.UserDialogs.ActionSheetAsync("Plow Position", "Cancel", null, null, new string[] { "Up", "Down" });
                    if (!result.Equals("Cancel"))
                    {
                        PlowPositionCell.Info = result;
                    }
                }
                else if (item == TruckApplyingMaterialCell)
                {
                    TruckApplyingMaterialCell.On = !TruckApplyingMaterialCell.On;
                }
                else if (item == MaterialFormCell)
                {
                    var materialForms = ((JArray)CommonService.ManualReportingConf["reportable_material_forms"]).Select(p => (string)p["text"]);

                    var result = await this.UserDialogs.ActionSheetAsync("Material Forms", "Cancel", null, null, materialForms.ToArray());
                    if (!result.Equals("Cancel"))
                    {
                        // Only a change to a different form resets the dependent state. The type
                        // becomes the form's default_material_type, the rate returns to "0" and
                        // the units come from the form. Re-picking the same form keeps the current
                        // type and rate.
                        var form = (JObject)((JArray)CommonService.ManualReportingConf["reportable_material_forms"]).Where(p => ((string)p["text"]).Equals(result)).ToArray()[0];
                        if (!MaterialFormKey.Equals((string)form["key"]))
                        {
                            MaterialFormKey = (string)form["key"];

                            MaterialTypeKey = (string)form["default_material_type"];

                            MaterialRateCell.Info = "0";
                            MaterialRateCell.SecondaryInfo = (string)form["units"];
                        }
                    }
                }
                else if (item == MaterialTypeCell)
                {
                    var materialTypes = ((JArray)CommonService.ManualReportingConf["reportable_material_types"][MaterialFormKey]).Select(p => (string)p["text"]);

                    var result = await this.UserDialogs.ActionSheetAsync("Material Types", "Cancel", null, null, materialTypes.ToArray());
                    if (!result.Equals("Cancel"))
                    {
                        var mat = (JObject)((JArray)CommonService.ManualReportingConf["reportable_material_types"][MaterialFormKey]).Where(p => ((string)p["text"]).Equals(result)).ToArray()[0];
                        MaterialTypeKey = (string)mat["key"];
                    }
                }
                else if (item == MaterialRateCell)
                {
                    var materialRates = new List<string>();

                    // Offers 60 rates, 10 through 600 in steps of 10, as strings so the chosen
                    // text can be stored in the cell and parsed later by the salt/sand helpers.
                    for (int i = 10; i <= 600; i += 10)
                    {
                        materialRates.Add("" + i);
                    }
                    var rate = await this.UserDialogs.ActionSheetAsync("Material Rate", "Cancel", null, null, materialRates.ToArray());

                    if (!rate.Equals("Cancel"))
                    {
                        MaterialRateCell.Info = rate;
                        // A new total rate changes every derived salt/sand amount, so the split is
                        // recomputed right away; DoSaltSand returns early unless the type is
                        // SALTSAND.
                        DoSaltSand();
                    }
                }
                else if (item == PrewetTypeCell)
                {
                    var prewetMaterialTypes = ((JArray)CommonService.ManualReportingConf["reportable_prewet_material_types"][MaterialFormKey]).Select(p => (string)p["text"]);

                    var result = await this.UserDialogs.ActionSheetAsync("Prewet Material Types", "Cancel", null, null, prewetMaterialTypes.ToArray());
                    if (!result.Equals("Cancel"))
                    {
                        var pretyp = (JObject)((JArray)CommonService.ManualReportingConf["reportable_prewet_material_types"][MaterialFormKey]).Where(p => ((string)p["text"]).Equals(result)).ToArray()[0];
                        PrewetMaterialTypeKey = (string)pretyp["key"];
                    }
                }
                else if (item == PrewetRateCell)
                {
                    // Casts each configured prewet rate element to string to fill the action
                    // sheet.
                    var rates = ((JArray)CommonService.ManualReportingConf["possible_prewet_rates"]).Select((arg1, arg2) => (string)arg1).ToArray();

                    var rate = await this.UserDialogs.ActionSheetAsync("Prewet Material Rate", "Cancel", null, null, rates);
                    if (!rate.Equals("Cancel"))
                    {
                        PrewetRateCell.Info = rate;
                    }
                }
                else if (item == ProvideSaltSandCell)
                {
                    string[] choices = { "by ratio", "by percentage", "in pounds" };
                    var result = await this.UserDialogs.ActionSheetAsync("Distribute By", "Cancel", null, null, choices);
                    // Choosing the mode already in use is ignored, so the user's current salt and
                    // sand values are kept.
                    if (!result.Equals("Cancel") && !ProvideSaltSandKey.Equals(result))
                    {
                        ProvideSaltSandKey = result;
                        if (ProvideSaltSandKey.Equals(choices[0]))
                        {
                            SaltUsageValue = 1;
                            SandUsageValue = 1;
                            SaltSandCell.DoInteraction(true);
                        }
                        else if (ProvideSaltSandKey.Equals(choices[1]))
                        {
                            SaltUsageValue = 50;
                            SandUsageValue = 50;
                            SaltSandCell.DoInteraction(false);
                        }
                        else if (ProvideSaltSandKey.Equals(choices[2]))
                        {
                            // Starts "in pounds" with an even split of the current rate, sand
                            // taking the odd pound: for a rate of 251, half is 125, salt is 125
                            // and sand is 126.
                            var max = int.Parse(MaterialRateCell.Info);
                            var half = max / 2;
                            SaltUsageValue = half;
                            SandUsageValue = max - half;
                            SaltSandCell.DoInteraction(false);
                        }
                        // Recomputes with the new starting values; GetSaltSandPercentage or
                        // GetSaltSandPounds may still clamp them.
                        DoSaltSand();
                    }
                }
                SelectTabMaintenance();
            }
            else if (SelectedTab == ManualReportTab.Timing && item == TimeCell)
            {
                // Matches the picked text back to its timestamp by position, because both lists
                // are built in the same order.
                var formattedTimestamps = AvailableReportTimestamps.Select(x => DateUtil.TimestampToTableHeaderString(x)).ToList();
                var result = await this.UserDialogs.ActionSheetAsync("Select Report Time", "Cancel", null, null, formattedTimestamps.ToArray());
                if (!result.Equals("Cancel"))
                {
                    SelectedReportTimestamp = AvailableReportTimestamps[formattedTimestamps.IndexOf(result)];
                }
                SelectTabTiming();
            }
        }

        /// <summary>
        /// Parses the typed salt value and recomputes the split. It returns false and leaves the
        /// stored value unchanged if int.Parse throws, e.g. for empty or non-numeric text. SetSand
        /// below follows the same rule for the sand value.
        /// </summary>
        public bool SetSalt(String usage)
        {
            try
            {
                int salt = int.Parse(usage);
                this.SaltUsageValue = salt;

                DoSaltSand();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        public bool SetSand(String usage)
        {
            try
            {
                int sand = int.Parse(usage);
                this.SandUsageValue = sand;

                DoSaltSand();
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }


        /// <summary>
        /// Recomputes the salt/sand display for the current mode, only for SALTSAND material. The
        /// flag makes a call that arrives while a calculation is running return at once. The flag
        /// is set before the mode dispatch and cleared after it.
        /// </summary>
        private void DoSaltSand()
        {
            if (!MaterialTypeKey.Equals("SALTSAND"))
            {
                return;
            }
            if (CurrentlyCalculatingSaltSand)
            {
                return;
            }

            CurrentlyCalculatingSaltSand = true;
            if (ProvideSaltSandKey.Equals("by ratio"))
            {
                DoRatio();
            }
            else if (ProvideSaltSandKey.Equals("by percentage"))
            {
                DoPercentage();
            }
            else if (ProvideSaltSandKey.Equals("in pounds"))
            {
                DoPounds();
            }
            CurrentlyCalculatingSaltSand = false;
        }

        /// <summary>
        /// Shows each part's share of the material rate with two decimals under the matching text
        /// box.
        /// </summary>
        private void DoRatio()
        {
            var result = GetSaltSandRatio();
            this.SaltSandCell.BottomText1 = result[0].ToString("0.00") + " lbs / ln mi";
            this.SaltSandCell.BottomText2 = result[1].ToString("0.00") + " lbs / ln mi";
        }

        /// <summary>
        /// Splits the material rate by the salt:sand parts after clamping negatives to zero. For
        /// example, rate 300 with salt 1 and sand 2 gives total 3, salt share 1/3, salt 100 and
        /// sand 200. If both parts are zero, the salt share is zero and all of the rate goes to
        /// sand.
        /// </summary>
        private List<float> GetSaltSandRatio()
        {
            // Throws if MaterialRateCell.Info is not a number; callers rely on it being "0" or a
            // value from the rate picker.
            var mat = float.Parse(MaterialRateCell.Info);

            if (SaltUsageValue < 0)
            {
                SaltUsageValue = 0;
            }
            if (SandUsageValue < 0)
            {
                SandUsageValue = 0;
            }
            var total = (float)SaltUsageValue + SandUsageValue;
            var ratioSalt = total > 0 ? (float)SaltUsageValue / total : 0;
            var salt = mat * ratioSalt;

            return new List<float> { salt, mat - salt };
        }

        /// <summary>
        /// Shows the pound amounts and also writes the derived sand percentage back into the second
        /// text box, because in this mode sand is always 100 minus salt.
        /// </summary>
        private void DoPercentage()
        {
            var result = GetSaltSandPercentage();
            this.SaltSandCell.BottomText1 = result[0].ToString("0.00") + " lbs / ln mi";
            this.SaltSandCell.BottomText2 = result[1].ToString("0.00") + " lbs / ln mi";
            this.SaltSandCell.TextBoxText2 = result[2].ToString() ?? "";
        }

        /// <summary>
        /// Clamps salt to 0..100 and treats it as a percent of the rate. For example, rate 200 with
        /// salt 30 gives salt 60, sand 140 and a stored sand value of 70. Returns salt pounds, sand
        /// pounds, then the sand percent.
        /// </summary>
        private List<float> GetSaltSandPercentage()
        {
            var mat = float.Parse(MaterialRateCell.Info);

            if (SaltUsageValue < 0)
            {
                SaltUsageValue = 0;
            }
            else if (SaltUsageValue > 100)
            {
                SaltUsageValue = 100;
            }
            var ratioSalt = (float)SaltUsageValue / 100.0f;
            var salt = mat * ratioSalt;

            SandUsageValue = (100 - SaltUsageValue);

            return new List<float> { salt, mat - salt, (float)SandUsageValue };
        }

        /// <summary>
        /// Writes the derived sand pounds into the second text box; the labels under both boxes are
        /// the unit text set by GetSaltSandPounds.
        /// </summary>
        private void DoPounds()
        {
            var result = GetSaltSandPounds();
            this.SaltSandCell.TextBoxText2 = result[1].ToString() ?? "";
        }

        /// <summary>
        /// Treats both values as pounds per lane mile. Salt is clamped to 0..rate and sand becomes
        /// whatever remains of the rate. For example, rate 250 with salt 100 gives sand 150, and
        /// salt 300 is clamped to 250 with sand 0. The int casts drop any fractional part of the
        /// rate.
        /// </summary>
        private List<float> GetSaltSandPounds()
        {
            this.SaltSandCell.BottomText1 = "lbs / ln mi";
            this.SaltSandCell.BottomText2 = "lbs / ln mi";

            var mat = float.Parse(MaterialRateCell.Info);

            if (SaltUsageValue < 0)
            {
                SaltUsageValue = 0;
            }
            else if (SaltUsageValue > mat)
            {
                SaltUsageValue = (int)mat;
            }
            SandUsageValue = (int)(mat - SaltUsageValue);

            return new List<float> { (float)SaltUsageValue, (float)SandUsageValue };
        }

        //0 = salt, 1 = sand
        private List<float> GetCurrentSaltSand()
        {
            // Dispatches to the helper for the current mode; these helpers also clamp and store
            // the values as a side effect, so the submitted amounts match what the user last saw.
            if (ProvideSaltSandKey.Equals("by ratio"))
            {
                return GetSaltSandRatio();
            }

            if (ProvideSaltSandKey.Equals("by percentage"))
            {
                return GetSaltSandPercentage();
            }

            if (ProvideSaltSandKey.Equals("in pounds"))
            {
                return GetSaltSandPounds();
            }

            // Returned only when ProvideSaltSandKey holds none of the three modes.
            return null;
        }

        /// <summary>
        /// Confirms with the user, then builds one GET URL from the config's report domain and
        /// path, the report time, each selected segment, and one parameter group per included
        /// section. It sends the URL and treats a trimmed body of "OK" as success, which closes
        /// this view model; any other body shows an error alert.
        /// </summary>
        private async Task SubmitReport()
        {
            var sheet = await this.UserDialogs.ActionSheetAsync("Confirm", "Cancel", null, null, "Submit Report");

            // Any answer other than the confirm button, including Cancel, sends nothing.
            if (!sheet.Equals("Submit Report"))
            {
                return;
            }

            var url1 = "https://";
            var url2 = (string)CommonService.ManualReportingConf["report_domain"];
            var url3 = (string)CommonService.ManualReportingConf["report_path"];

            var routesUrl = url1 + url2 + url3 + "?M_runmode=record&source=MDSSApp&truck=OTHER";
            var timestampUrl = "&timestamp_user=" + SelectedReportTimestamp.ToString();

            var segmentsUrl = "";
            int iii = 0;
            // Numbers segments from zero in selection order, e.g. two segments give
            // "&route0=A&route1=B".
            foreach (String segment in SelectedSegmentIdents)
            {
                segmentsUrl = segmentsUrl + "&route" + (iii++) + "=" + segment;
            }

            var conditionsUrl1 = "&report_road=0";
            if (ReportRoadCell.On)
            {
                conditionsUrl1 = "&report_road=1&road=" + RoadConditionKey;
            }

            var conditionsUrl2 = "&report_weather=0";
            if (ReportWeatherCell.On)
            {
                conditionsUrl2 = "&report_weather=1&weather=" + WeatherConditionKey;
            }

            // With maintenance off only report_action=0 is sent. With it on, the plow flag is 1
            // for "Down" and 0 otherwise, and material parameters are added only when material is
            // being applied.
            var conditionsUrl3 = "&report_action=0";
            if (ReportMaintenanceCell.On)
            {
                conditionsUrl3 = "&report_truck=1&report_action=1&action_waypoint=midpoint&truck_plow=" + (PlowPositionCell.Info.Equals("Down") ? 1 : 0);
                if (TruckApplyingMaterialCell.On)
                {
                    // Plain sand goes as grit only. Every other type is reported as chemical with
                    // its form and type. SALTSAND is reported as NACL chemical, with the salt part
                    // as chemrate and the sand part as gritrate, both from the current
                    // distribution mode.
                    if (MaterialTypeKey.Equals("SAND"))
                    {
                        conditionsUrl3 += "&truck_chem=0&truck_grit=1&truck_gritrate=" + MaterialRateCell.Info;
                    }
                    else
                    {
                        conditionsUrl3 += "&truck_chem=1&truck_chemform=" + MaterialFormKey;

                        var mat = MaterialTypeKey;
                        if (mat.Equals("SALTSAND"))
                        {
                            mat = "NACL";
                        }
                        conditionsUrl3 += "&truck_chemtype=" + mat;

                        if (MaterialTypeKey.Equals("SALTSAND"))
                        {
                            var rates = GetCurrentSaltSand();
                            // Invariant culture keeps a dot as the decimal separator in the query
                            // string whatever the device locale, e.g. 100.5 and not 100,5.
                            conditionsUrl3 += "&truck_chemrate=" + rates[0].ToString(CultureInfo.InvariantCulture) + "&truck_grit=1&truck_gritrate=" + rates[1].ToString(CultureInfo.InvariantCulture);
                        }
                        else
                        {
                            conditionsUrl3 += "&truck_chemrate=" + MaterialRateCell.Info;
                        }

                        if (MaterialFormKey.Equals("PREWET"))
                        {
                            conditionsUrl3 += "&truck_chem_prewet_type=" + PrewetMaterialTypeKey;
                            conditionsUrl3 += "&truck_chem_prewet_rate=" + PrewetRateCell.Info;
                        }
                    }
                }
            }

            // The comment is percent-encoded so spaces, ampersands and other reserved characters
            // cannot break the query string; an empty comment adds no parameter.
            var commentUrl = (!string.IsNullOrEmpty(CommentCell.EditableText)) ? "&comment=" + Uri.EscapeDataString(CommentCell.EditableText) : "";

            var url = routesUrl + timestampUrl + segmentsUrl + conditionsUrl1 + conditionsUrl2 + conditionsUrl3 + commentUrl;

            var response = await this.ConnectionService.GetNoCache(url);

            // Trims the body before comparing, so a trailing newline after "OK" still counts as
            // success.
            if ("OK".Equals(response.Trim()))
            {
                await this.UserDialogs.AlertAsync("Report Submitted Successfully");
                await this.CloseAsync();
            }
            else
            {
                await this.UserDialogs.AlertAsync("Could not submit report at this time. If this issue persists, please contact support@vendor.example");
            }
        }
    }
}
