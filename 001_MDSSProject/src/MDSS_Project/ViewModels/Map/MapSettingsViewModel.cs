/*
 * Builds the map-settings list for one of three tabs and applies taps on its rows to the shared
 * preferences held by CommonService. SelectTab picks a top-section index, GetItems flattens that
 * section's JSON menu, and CreateCell turns each entry into a header, check, switch or
 * check-with-variable cell according to its mode. ItemSelectedAsync first reports an enable event
 * to analytics when tracking is allowed, then flips the matching CommonService flag or selection
 * and copies it onto the cell. Routes and overlays behave as single-choice lists through
 * SelectedRouteModel and SelectedOverlayModel, and preferences are saved when the view disappears.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Segment;
using Segment.Model;

namespace MDSS_Project
{
    public class MapSettingsViewModel : BaseListViewModel
    {
        /// <summary>
        /// Index passed to CommonService.FlattenTopSection; SelectTab sets it to 0 for Routes, 1
        /// for Overlays and 2 for Observations before rebuilding the list.
        /// </summary>
        int CurrentTopSection = 0;

        /// <summary>
        /// The three tab headers share one pattern of colour and underline flag, written only by
        /// SelectTab: the active tab gets Constants.Black with its underline shown, and the other
        /// two get Constants.LightBlue with it hidden.
        /// </summary>
        private Color _routesColor;

        public Color RoutesColor
        {
            get => _routesColor;
            set
            {
                _routesColor = value;
                RaisePropertyChanged(() => RoutesColor);
            }
        }

        private bool _routesUnderlineVisible;

        public bool RouteUnderlineVisible
        {
            get => _routesUnderlineVisible;
            set
            {
                _routesUnderlineVisible = value;
                RaisePropertyChanged(() => RouteUnderlineVisible);
            }
        }

        public IMvxCommand RoutesSelectedCommand
        {
            get;
            private set;
        }

        private Color _overlaysColor;

        public Color OverlaysColor
        {
            get => _overlaysColor;
            set
            {
                _overlaysColor = value;
                RaisePropertyChanged(() => OverlaysColor);
            }
        }

        private bool _overlaysUnderlineVisible;

        public bool OverlaysUnderlineVisible
        {
            get => _overlaysUnderlineVisible;
            set
            {
                _overlaysUnderlineVisible = value;
                RaisePropertyChanged(() => OverlaysUnderlineVisible);
            }
        }

        public IMvxCommand OverlaysSelectedCommand
        {
            get;
            private set;
        }


        private Color _observationsColor;

        public Color ObservationsColor
        {
            get => _observationsColor;
            set
            {
                _observationsColor = value;
                RaisePropertyChanged(() => ObservationsColor);
            }
        }

        private bool _observationsUnderlineVisible;

        public bool ObservationsUnderlineVisible
        {
            get => _observationsUnderlineVisible;
            set
            {
                _observationsUnderlineVisible = value;
                RaisePropertyChanged(() => ObservationsUnderlineVisible);
            }
        }

        public IMvxCommand ObservationsSelectedCommand
        {
            get;
            private set;
        }

        private bool _extremeOn;

        public bool ExtremeOn
        {
            get => _extremeOn;
            set
            {
                _extremeOn = value;
                RaisePropertyChanged(() => ExtremeOn);
            }
        }

        private string _alertsType;

        public string AlertsType
        {
            get => _alertsType;
            set
            {
                _alertsType = value;
                RaisePropertyChanged(() => AlertsType);
            }
        }

        private string _alertsVar;

        public string AlertsVar
        {
            get => _alertsVar;
            set
            {
                _alertsVar = value;
                RaisePropertyChanged(() => AlertsVar);
            }
        }

        private bool _nwsOn;

        public bool NwsOn
        {
            get => _nwsOn;
            set
            {
                _nwsOn = value;
                RaisePropertyChanged(() => NwsOn);
            }
        }

        private string _selectedOverlay;

        public string SelectedOverlay
        {
            get => _selectedOverlay;
            set
            {
                _selectedOverlay = value;
                RaisePropertyChanged(() => SelectedOverlay);
            }
        }

        public override bool HandleSelection { get => true; }
        /// <summary>
        /// Route cell that currently holds the mark. Routes act as a single choice: tapping another
        /// route clears this cell's Checked before marking the new one. CreateCell seeds it with
        /// the cell that matches the stored RoutesType and RoutesVar.
        /// </summary>
        private MapSettingsCheckCellViewModel SelectedRouteModel;

        /// <summary>
        /// Overlay cell that currently holds the mark. CreateCell seeds it from
        /// CommonService.CurrentOverlayName, and ItemSelectedAsync keeps it in step so that tapping
        /// a new overlay unmarks the old one.
        /// </summary>
        private MapSettingsCheckCellViewModel SelectedOverlayModel;

        /// <summary>
        /// Each tab command only calls SelectTab, which restyles the headers and rebuilds ListItems
        /// for that tab.
        /// </summary>
        public MapSettingsViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            RoutesSelectedCommand = new MvxCommand(() =>
            {
                SelectTab(MapSettingsTab.Routes);
            });

            OverlaysSelectedCommand = new MvxCommand(() =>
            {
                SelectTab(MapSettingsTab.Overlays);
            });

            ObservationsSelectedCommand = new MvxCommand(() =>
            {
                SelectTab(MapSettingsTab.Observations);
            });
        }

        /// <summary>
        /// Opens on the Routes tab. This also builds the first list and seeds the selected route
        /// and overlay cells.
        /// </summary>
        public override void Prepare()
        {
            base.Prepare();
            SelectTab(MapSettingsTab.Routes);
        }

        public override Task Initialize()
        {
            return ReloadDataAsync();
        }

        protected override async Task ReloadDataAsync()
        { }

        /// <summary>
        /// Rebuilds the list on each appearance, so the cells are re-read from CommonService's
        /// current values when the user returns from another page, such as the variable page opened
        /// by a check-variable cell.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            GetItems();
        }

        /// <summary>
        /// Toggles made here are assigned to CommonService properties as they happen; saving them
        /// is left to this single call when the page is left.
        /// </summary>
        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            CommonService.SavePreferences();
        }

        /// <summary>
        /// Replaces ListItems wholesale instead of editing it, so every rebuild creates new cell
        /// objects. When a cell matches the stored selection, CreateCell re-seeds
        /// SelectedRouteModel or SelectedOverlayModel, which keeps them pointing at cells in the
        /// new list.
        /// </summary>
        private void GetItems()
        {
            var data = new List<BaseCellViewModel>();
            foreach (var menuItem in CommonService.FlattenTopSection(CurrentTopSection))
            {
                data.Add(CreateCell((JObject)menuItem));
            }

            ListItems = new MvxObservableCollection<BaseCellViewModel>(data);
        }

        /// <summary>
        /// Reads id, type, subtype and mode from one menu entry and dispatches on mode. Before
        /// that, it decides whether the entry is the stored selection. An entry whose id equals
        /// CurrentOverlayName counts as the chosen overlay. Otherwise, a routes entry counts as the
        /// chosen route only when its subtype equals RoutesType and its id equals RoutesVar. For
        /// example, with RoutesType r and RoutesVar v, a routes entry with subtype r and id v
        /// starts checked, but one with subtype r and a different id does not.
        /// </summary>
        private MapSettingsBaseCellViewModel CreateCell(JObject data)
        {
            MapSettingsBaseCellViewModel result = null;

            var id = (string)data["id"];
            var type = (string)data["type"];
            var subtype = (string)data["subtype"];

            var mode = (string)data["mode"];

            bool checkOn = false;
            bool routeOn = false;

            if (id.Equals(CommonService.CurrentOverlayName))
            {
                checkOn = true;
            }
            else if (type != null && type.Equals("routes") && subtype.Equals(CommonService.RoutesType) && id.Equals(CommonService.RoutesVar))
            {
                routeOn = true;
            }

            // Header entries return at once and skip the selection bookkeeping below.
            switch (mode)
            {
                case "header":
                    return CreateHeaderCell(data);
                case "check":
                    result = CreateCheckCell(data, checkOn || routeOn);

                    // Remember the pre-checked cell so that the first tap on another row can clear
                    // its mark. An overlay match wins over a route match because checkOn is tested
                    // first.
                    if (checkOn)
                    {
                        SelectedOverlayModel = (MapSettingsCheckCellViewModel)result;
                    }
                    else if (routeOn)
                    {
                        SelectedRouteModel = (MapSettingsCheckCellViewModel)result;
                    }
                    break;
                case "switch":
                    if (type.Equals("extreme"))
                    {
                        result = CreateSwitchCell(data, CommonService.RouteWorst);
                    }
                    else if (type.Equals("truck"))
                    {
                        result = CreateSwitchCell(data, CommonService.TrucksOn);
                    }
                    else if (type.Equals("cameras"))
                    {
                        result = CreateSwitchCell(data, CommonService.CamerasOn);
                    }
                    break;
                case "check_variable":
                    if (type.Equals("metar"))
                    {
                        result = CreateCheckVariableCell(data, CommonService.MetarOn, CommonService.MetarVariable);
                    }
                    else if (type.Equals("rwis"))
                    {
                        result = CreateCheckVariableCell(data, CommonService.RwisOn, CommonService.RwisVariable);
                    }
                    break;
            }

            return result;
        }

        /// <summary>
        /// Checked is a string flag: X means selected and null means not. ItemSelectedAsync tests
        /// and flips it against null.
        /// </summary>
        private MapSettingsBaseCellViewModel CreateCheckCell(JObject data, bool on)
        {
            return new MapSettingsCheckCellViewModel((string)data["text"], data, on ? "X" : null);
        }

        private MapSettingsBaseCellViewModel CreateHeaderCell(JObject data)
        {
            return new MapSettingsHeaderCellViewModel((string)data["text"], data);
        }

        private MapSettingsBaseCellViewModel CreateSwitchCell(JObject data, bool on)
        {
            return new MapSettingsSwitchCellViewModel((string)data["text"], data, on);
        }

        /// <summary>
        /// Finds the display name of the stored variable in the METAR or RWIS variable table. The
        /// returned cell gets a callback that opens MapSettingsVariableViewModel with a string
        /// argument supplied by the cell.
        /// </summary>
        private MapSettingsBaseCellViewModel CreateCheckVariableCell(JObject data, bool on, string variable)
        {
            string description = null;

            IEnumerable<Dictionary<string, string>> varList = null;

            if (((string)data["type"]).Equals("metar"))
            {
                varList = MDSS_Project.METARService.MetarVariables.Where(arg => arg["variable"].Equals(variable));
            }
            else if (((string)data["type"]).Equals("rwis"))
            {
                varList = MDSS_Project.RWISService.RwisVariables.Where(arg => arg["variable"].Equals(variable));
            }

            if (varList != null)
            {
                // When several rows share the variable, the row whose surface_type equals
                // CommonService.RwisSurfaceType supplies the text, and this test is applied to
                // METAR rows too. Example: for two rows with surface types a and b and
                // RwisSurfaceType b, row b's pretty text is used; if neither row matches,
                // description stays null, as it also does when no row is found.
                if (varList.Count() > 1) // multiple same surface, different suffixes
                {
                    foreach (var v in varList)
                    {
                        if (v["surface_type"].Equals(CommonService.RwisSurfaceType))
                        {
                            description = v["pretty"];
                            break;
                        }
                    }
                }
                else
                {
                    foreach (var v in varList)
                    {
                        description = v["pretty"];
                    }
                }
            }

            return new MapSettingsCheckVariableCellViewModel((string)data["text"], data, on, description, (arg1) =>
            {
                NavigationService.Navigate<MapSettingsVariableViewModel, string>(arg1);
            });
        }

        /// <summary>
        /// Handles a tap in two passes over the row's JSON type: first an analytics event when the
        /// tap is about to turn something on, then the state change itself. The order matters
        /// because the first pass reads the pre-tap state (Checked null or On false) as the sign of
        /// enabling; moved after the toggle, it would report disabling instead. Tracking is sent
        /// only when CommonService.iOSCanTrack is set, with the email value from the authentication
        /// cookie as the user id.
        /// </summary>
        public override Task ItemSelectedAsync(BaseCellViewModel cell)
        {
            var item = (MapSettingsBaseCellViewModel)cell;

            // Header rows carry no setting to change.
            if (item is MapSettingsHeaderCellViewModel)
            {
                return Task.CompletedTask;
            }

            var data = item.Data;

            var type = (string)data["type"];
            var subtype = (string)data["subtype"];
            var id = (string)data["id"];

            string email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");

            if (type.Equals("routes"))
            {
                if (((MapSettingsCheckCellViewModel)item).Checked == null)
                {
                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Enabled Route Alerts", new Properties()
                        {
                            { "type", type },
                            { "subtype", subtype },
                            { "id", id },
                        });
                    }
                }
            }
            else if (type.Equals(CommonService.ImageType))
            {
                if (((MapSettingsCheckCellViewModel)item).Checked == null)
                {
                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Enabled Overlay", new Properties()
                        {
                            { "type", type },
                            { "subtype", subtype },
                            { "id", id },
                        });
                    }
                }
            }
            else if (type.Equals("metar") || type.Equals("rwis"))
            {
                var rwisModel = (MapSettingsCheckVariableCellViewModel)item;

                if (!rwisModel.On)
                {
                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Enabled Observation Map Feature", new Properties()
                        {
                            { "type", type },
                            { "subtype", subtype },
                            { "id", id },
                            { "variable", rwisModel.Variable },
                        });
                    }
                }
            }
            else if (id.Equals("extreme"))
            {
                var switchModel = (MapSettingsSwitchCellViewModel)item;

                if (!switchModel.On)
                {
                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Enabled Extreme Route Alerts", new Properties()
                        {
                            { "type", type },
                            { "subtype", subtype },
                            { "id", id },
                        });
                    }
                }
            }
            else
            {
                // Every other row, such as truck or cameras, is read as a switch cell for the
                // enabled test.
                var switchModel = (MapSettingsSwitchCellViewModel)item;

                if (!switchModel.On)
                {
                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Enabled Observation Map Feature", new Properties()
                        {
                            { "type", type },
                            { "subtype", subtype },
                            { "id", id },
                        });
                    }
                }
            }

            // Overlay rows use CommonService.ImageType as their type.
            if (type != null && type.Equals(CommonService.ImageType))
            {
                var checkModel = (MapSettingsCheckCellViewModel)item;

                // Tapping the marked overlay again flips it, and CurrentOverlayName is cleared
                // when it turns off. Tapping a different overlay selects it and unmarks the
                // previous cell. Example: with A marked, a tap on B sets CurrentOverlayName to B,
                // unmarks A and marks B; a second tap on B unmarks it and sets CurrentOverlayName
                // to null.
                if (SelectedOverlayModel == item)
                {
                    checkModel.Checked = (checkModel.Checked == null ? "X" : null);
                    if (checkModel.Checked == null)
                    {
                        CommonService.CurrentOverlayName = null;
                    }
                    else
                    {
                        CommonService.CurrentOverlayName = id;
                    }
                }
                else
                {
                    CommonService.CurrentOverlayName = id;

                    if (SelectedOverlayModel != null)
                    {
                        SelectedOverlayModel.Checked = null;
                    }

                    checkModel.Checked = "X";
                }

                // Track the tapped cell even when it was just unmarked, so a further tap lands in
                // the same-cell branch and marks it again.
                SelectedOverlayModel = checkModel;
            }
            else if (type != null && type.Equals("routes"))
            {
                var routeModel = (MapSettingsCheckCellViewModel)item;
                // Same single-choice rule as overlays. RoutesVar and RoutesType hold the chosen
                // route's id and subtype, and the two are set or cleared together.
                if (SelectedRouteModel == routeModel)
                {
                    routeModel.Checked = (routeModel.Checked == null ? "X" : null);

                    if (routeModel.Checked != null)
                    {
                        CommonService.RoutesVar = id;
                        CommonService.RoutesType = subtype;
                    }
                    else
                    {
                        CommonService.RoutesVar = null;
                        CommonService.RoutesType = null;
                    }
                }
                else
                {
                    CommonService.RoutesVar = id;
                    CommonService.RoutesType = subtype;

                    if (SelectedRouteModel != null)
                    {
                        SelectedRouteModel.Checked = null;
                    }

                    routeModel.Checked = "X";
                }

                SelectedRouteModel = routeModel;
            }
            else if (type != null && type.Equals("extreme"))
            {
                // Switch rows flip the stored flag and then copy it onto the cell, so the cell
                // shows the stored value rather than its own previous state.
                var switchModel = (MapSettingsSwitchCellViewModel)item;
                CommonService.RouteWorst = !CommonService.RouteWorst;
                switchModel.On = CommonService.RouteWorst;
            }
            else if (type != null && type.Equals("rwis"))
            {
                var switchModel = (MapSettingsCheckVariableCellViewModel)item;
                CommonService.RwisOn = !CommonService.RwisOn;
                switchModel.On = CommonService.RwisOn;
            }
            else if (type != null && type.Equals("metar"))
            {
                var switchModel = (MapSettingsCheckVariableCellViewModel)item;
                CommonService.MetarOn = !CommonService.MetarOn;
                switchModel.On = CommonService.MetarOn;
            }
            else if (type != null && type.Equals("cameras"))
            {
                var switchModel = (MapSettingsSwitchCellViewModel)item;
                CommonService.CamerasOn = !CommonService.CamerasOn;
                switchModel.On = CommonService.CamerasOn;
            }
            else if (type != null && type.Equals("truck"))
            {
                var switchModel = (MapSettingsSwitchCellViewModel)item;
                CommonService.TrucksOn = !CommonService.TrucksOn;
                switchModel.On = CommonService.TrucksOn;
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// Restyles the three headers so only the chosen tab is dark and underlined, stores its
        /// section index and rebuilds the list. A value outside the three cases changes nothing.
        /// </summary>
        private void SelectTab(MapSettingsTab tab)
        {
            switch (tab)
            {
                case MapSettingsTab.Routes:
                    ObservationsColor = Constants.LightBlue;
                    ObservationsUnderlineVisible = false;

                    RoutesColor = Constants.Black;
                    RouteUnderlineVisible = true;

                    OverlaysColor = Constants.LightBlue;
                    OverlaysUnderlineVisible = false;

                    CurrentTopSection = 0;

                    GetItems();
                    break;
                case MapSettingsTab.Overlays:
                    ObservationsColor = Constants.LightBlue;
                    ObservationsUnderlineVisible = false;

                    RoutesColor = Constants.LightBlue;
                    RouteUnderlineVisible = false;

                    OverlaysColor = Constants.Black;
                    OverlaysUnderlineVisible = true;

                    CurrentTopSection = 1;

                    GetItems();
                    break;
                case MapSettingsTab.Observations:
                    ObservationsColor = Constants.Black;
                    ObservationsUnderlineVisible = true;

                    RoutesColor = Constants.LightBlue;
                    RouteUnderlineVisible = false;

                    OverlaysColor = Constants.LightBlue;
                    OverlaysUnderlineVisible = false;

                    CurrentTopSection = 2;

                    GetItems();
                    break;
            }
        }
    }
}
