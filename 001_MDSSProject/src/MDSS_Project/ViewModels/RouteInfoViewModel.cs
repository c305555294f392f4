/*
 * Drives a route detail panel that flattens a route's segments into segment–tile pairs, lets the
 * user step through them, and fills one shared list with the content of four tabs for the chosen
 * pair. Initialize calls GetItems, which builds SegmentTiles and picks the starting index;
 * ChangeSegmentTile then loads that pair's data and re-applies the selected tab.
 * CurrentSegmentTile, SelectedTab, ColorData and AlertTimestamps are shared: the tab, slider and
 * navigation commands all read them, so they must be set before those commands run. The alerts tab
 * maps a slider position to a sorted timestamp. The maintenance tab builds rows whose accept and
 * decline actions post assessments to a web endpoint.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Threading.Tasks;

using MvvmCross.Commands;
using MvvmCross.ViewModels;
using MvvmCross.Plugin.Messenger;
using MvvmCross.Plugin.Location;
using MvvmCross.Logging;
using MvvmCross.Navigation;

using Acr.UserDialogs;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;

namespace MDSS_Project
{
	public class RouteInfoViewModel : BaseRecentInfoListViewModel
	{
		public IMvxCommand FavoriteCommand { get; private set; }

		public IMvxCommand AlertsSelectedCommand { get; private set; }
		public IMvxCommand ConditionsSelectedCommand { get; private set; }
		public IMvxCommand MaintainenceSelectedCommand { get; private set; }
		public IMvxCommand ForecastSelectedCommand { get; private set; }
		public IMvxAsyncCommand TableSelectedCommand { get; private set; }
		public IMvxAsyncCommand TenDaySelectedCommand { get; private set; }
		public IMvxAsyncCommand MakeReportSelectedCommand { get; private set; }

		public IMvxCommand PreviousSegment { get; private set; }
		public IMvxCommand NextSegment { get; private set; }

		/// <summary>
		/// Flat list of objects, each holding "segment_metadata" and "tile_metadata"; a segment
		/// with three tiles adds three entries, all pointing at the same segment object.
		/// </summary>
		private JArray SegmentTiles;
		/// <summary>
		/// Keys of ColorData in sorted order; a slider index selects one of them, and that index
		/// also picks the numbered properties on the alert cells.
		/// </summary>
		private List<string> AlertTimestamps;
		/// <summary>
		/// Per-timestamp alert colours and texts for the loaded segment tile, replaced on each tile
		/// change before the tab is redrawn.
		/// </summary>
		private JObject ColorData;

		/// <summary>
		/// Stays false until SelectAlerts has built the cells and timestamps, so slider changes
		/// made earlier are ignored rather than reaching cells that don't exist yet.
		/// </summary>
		private bool DataLoaded = false;

		private SectionHeaderCellViewModel TimeCell;

		private RouteAlertCellViewModel WeatherCell;
		private RouteAlertCellViewModel RoadsCell;
		private RouteAlertCellViewModel MaintenanceCell;
		private RouteAlertCellViewModel BlowingSnowCell;

		/// <summary>
		/// Awaits the toggle before raising the event, so listeners that call IsFavorite see the
		/// new state.
		/// </summary>
		private async Task AlterFavorite ()
		{
			await FavoriteService.ToggleFavorite ("route", (string)Parameter ["route_ident"]);
			FavoriteAltered ();
		}

		/// <summary>
		/// Keyed by the route from the navigation parameter, not by the currently shown segment.
		/// </summary>
		public bool IsFavorite ()
		{
			return FavoriteService.IsFavorite ("route", (string)Parameter ["route_ident"]);
		}

		public event FavoriteAlteredEvent FavoriteAlteredItem;
		protected virtual void FavoriteAltered ()
		{
			FavoriteAlteredItem?.Invoke (this, EventArgs.Empty);
		}

		public event TableScrollEvent TableScrollItem;

		public delegate void FavoriteAlteredEvent (object sender, EventArgs args);
		public delegate void TableScrollEvent (object sender, EventArgs args);
		public delegate void RemoveMakeReportEvent (object sender, EventArgs args);

		protected virtual void TableScroll ()
		{
			TableScrollItem?.Invoke (this, EventArgs.Empty);
		}

		public event RemoveMakeReportEvent RemoveMakeReportItem;
		protected virtual void RemoveMakeReport ()
		{
			RemoveMakeReportItem?.Invoke (this, EventArgs.Empty);
		}

		private string _routeName;
		public string RouteName {
			get => _routeName;
			set {
				_routeName = value;
				RaisePropertyChanged (() => RouteName);
			}
		}

		private string _segmentName;
		public string SegmentName {
			get => _segmentName;
			set {
				_segmentName = value;
				RaisePropertyChanged (() => SegmentName);
			}
		}

		private string _date;
		public string Date {
			get => _date;
			set {
				_date = value;
				RaisePropertyChanged (() => Date);
			}
		}
		private string _time;
		public string Time {
			get => _time;
			set {
				_time = value;
				RaisePropertyChanged (() => Time);
			}
		}

		/// <summary>
		/// Set to true by GetItems when the route has fewer than two segment–tile pairs, since
		/// stepping would only wrap back to the same pair.
		/// </summary>
		private bool _segmentTileSwitchDisabled = false;
		public bool SegmentTileSwitchDisabled {
			get => _segmentTileSwitchDisabled;
			set {
				_segmentTileSwitchDisabled = value;
				RaisePropertyChanged (() => SegmentTileSwitchDisabled);
			}
		}

		private Color alertsColor;
		public Color AlertsColor {
			get => alertsColor;
			set {
				alertsColor = value;
				RaisePropertyChanged (() => AlertsColor);
			}
		}
		private bool _alertsUnderlineVisible = false;
		public bool AlertsUnderlineVisible {
			get => _alertsUnderlineVisible;
			set {
				_alertsUnderlineVisible = value;
				RaisePropertyChanged (() => AlertsUnderlineVisible);
			}
		}

		private Color _conditionsColor;
		public Color ConditionsColor {
			get => _conditionsColor;
			set {
				_conditionsColor = value;
				RaisePropertyChanged (() => ConditionsColor);
			}
		}
		private bool _conditionsUnderlineVisible = false;
		public bool ConditionsUnderlineVisible {
			get => _conditionsUnderlineVisible;
			set {
				_conditionsUnderlineVisible = value;
				RaisePropertyChanged (() => ConditionsUnderlineVisible);
			}
		}

		private Color _maintColor;
		public Color MaintColor {
			get => _maintColor;
			set {
				_maintColor = value;
				RaisePropertyChanged (() => MaintColor);
			}
		}
		private bool _mainUnderlineVisible = false;
		public bool MaintUnderlineVisible {
			get => _mainUnderlineVisible;
			set {
				_mainUnderlineVisible = value;
				RaisePropertyChanged (() => MaintUnderlineVisible);
			}
		}

		private Color _forecastColor;
		public Color ForecastColor {
			get => _forecastColor;
			set {
				_forecastColor = value;
				RaisePropertyChanged (() => ForecastColor);
			}
		}
		private bool _forecastUnderlineVisible = false;
		public bool ForecastUnderlineVisible {
			get => _forecastUnderlineVisible;
			set {
				_forecastUnderlineVisible = value;
				RaisePropertyChanged (() => ForecastUnderlineVisible);
			}
		}

		/// <summary>
		/// Kept across tile changes so ChangeSegmentTile reopens the same tab after new data
		/// arrives.
		/// </summary>
		RouteTab SelectedTab = RouteTab.Alerts;

		/// <summary>
		/// Index into SegmentTiles; -1 means not yet chosen, which GetItems uses to take only the
		/// first tile that matches the requested segment.
		/// </summary>
		int CurrentSegmentTile = -1;
		/// <summary>
		/// Slider position currently highlighted; -1 means no earlier highlight to clear.
		/// </summary>
		int CurrentSelectedIndex = -1;

		private float _sliderValue;
		/// <summary>
		/// Setting the slider also selects an alert; the float is floored, so 3.7 selects index 3.
		/// </summary>
		public float SliderValue {
			get => _sliderValue;
			set {
				_sliderValue = value;
				SelectAlertAtIndex ((int)Math.Floor (_sliderValue));
				RaisePropertyChanged (() => SliderValue);
			}
		}

		private bool _sliderHidden = false;
		public bool SliderHidden {
			get => _sliderHidden;
			set {
				_sliderHidden = value;
				RaisePropertyChanged (() => SliderHidden);
			}
		}

		private bool _makeReportVisible = false;
		public bool MakeReportVisible {
			get => _makeReportVisible;
			set {
				_makeReportVisible = value;
				RaisePropertyChanged (() => MakeReportVisible);
			}
		}

		private string CurrentSegmentIdent;

		/// <summary>
		/// Display name and data key for each atmospheric row, in display order; SelectConditions
		/// reads the weather data under each key.
		/// </summary>
		private static List<Dictionary<string, string>> ConditionsAtmosListing = new List<Dictionary<string, string>> {
			new Dictionary<string, string>(){{"name", "Air Temperature"}, {"key", "air_temp"}},
			new Dictionary<string, string>(){{"name", "Dew Point"}, {"key", "dew_point"}},
			new Dictionary<string, string>(){{"name", "Relative Humidity"}, {"key", "relative_humidity"}},
			new Dictionary<string, string>(){{"name", "Visibility"}, {"key", "visibility"}},
			new Dictionary<string, string>(){{"name", "Winds"}, {"key", "wind_speed"}},
			new Dictionary<string, string>(){{"name", "Wind Chill"}, {"key", "wind_chill"}},
			new Dictionary<string, string>(){{"name", "Visibility"}, {"key", "visibility"}},
			new Dictionary<string, string>(){{"name", "Visibility Obstruction"}, {"key", "visibility_obstruction"}},
			new Dictionary<string, string>(){{"name", "Precip Type"}, {"key", "precip_type"}},
			new Dictionary<string, string>(){{"name", "Rainfall Rate"}, {"key", "liquid_rate"}},
			new Dictionary<string, string>(){{"name", "Snowfall Rate"}, {"key", "snow_rate"}},
			new Dictionary<string, string>(){{"name", "Ice Rate"}, {"key", "ice_rate"}},
			new Dictionary<string, string>(){{"name", "Cloud Cover"}, {"key", "cloud_cover_description"}},
			new Dictionary<string, string>(){{"name", "Short Wave Radiation"}, {"key", "short_wave_radiation"}},
			new Dictionary<string, string>(){{"name", "Long Wave Radiation"}, {"key", "long_wave_radiation"}}
		};

		/// <summary>
		/// Pavement rows, read through the road scalar data with the treatment "none".
		/// </summary>
		private static List<Dictionary<string, string>> ConditionsPavementListing = new List<Dictionary<string, string>> {
			new Dictionary<string, string>(){{"name", "Pavement Temperature"}, {"key", "pavement_temp"}},
			new Dictionary<string, string>(){{"name", "Pavement Conditions"}, {"key", "pavement_conditions"}},
			new Dictionary<string, string>(){{"name", "Percent Ice"}, {"key", "percent_ice"}},
			new Dictionary<string, string>(){{"name", "Frost Probability"}, {"key", "frost_probability"}},
			new Dictionary<string, string>(){{"name", "Mobility Index"}, {"key", "mobility_index"}},
			new Dictionary<string, string>(){{"name", "Friction Index"}, {"key", "friction_index"}},
			new Dictionary<string, string>(){{"name", "Mass Index"}, {"key", "mass_index"}},
			new Dictionary<string, string>(){{"name", "Freeze Point"}, {"key", "freeze_point"}},
			new Dictionary<string, string>(){{"name", "Melt Point"}, {"key", "melt_point"}},
			new Dictionary<string, string>(){{"name", "Potential Evaporation"}, {"key", "potential_evaporation"}},
			new Dictionary<string, string>(){{"name", "Liquid Depth"}, {"key", "liquid_depth"}},
			new Dictionary<string, string>(){{"name", "Snow Depth"}, {"key", "snow_depth"}},
			new Dictionary<string, string>(){{"name", "Compacted Snow Depth"}, {"key", "compacted_snow_depth"}},
			new Dictionary<string, string>(){{"name", "Ice Depth"}, {"key", "ice_depth"}},
			new Dictionary<string, string>(){{"name", "Unbonded Ice Depth"}, {"key", "unbonded_ice_depth"}},
			new Dictionary<string, string>(){{"name", "Frost Depth"}, {"key", "frost_depth"}}
		};

		private static List<JObject> maintenanceFulls;
		/// <summary>
		/// Row index the view should scroll to after the maintenance tab is built; it is set before
		/// TableScrollItem fires so handlers can read it.
		/// </summary>
		public int TableScrollCell = -1;

		/// <summary>
		/// Maps the label chosen in the accept dialog to the code sent; the dialog's labels must
		/// match these keys exactly or the lookup throws.
		/// </summary>
		private Dictionary<string, string> AcceptReasons = new Dictionary<string, string> {
			{"Recommendation appropriate", "rec_appropriate"},
			{"Recommendation appropriate but different material used", "rec_appropriate_diff_mat"},
			{"Recommendation generally appropriate but treatments variable", "rec_appropriate_treatments_variable"}
		};

		/// <summary>
		/// Same mapping for decline reasons; each dialog label must match a key here.
		/// </summary>
		private Dictionary<string, string> DeclineReasons = new Dictionary<string, string> {
			{"Recommendation rate was too light", "rec_inappropriate_rate_too_light"},
			{"Recommendation rate was too heavy", "rec_inappropriate_rate_too_heavy"},
			{"Required treatment highly variable, single rate not reasonable", "rec_inappropriate_rate_variable"},
			{"Incorrect material", "rec_inappropriate_incorrect_material"},
			{"Recommendation present but not needed", "rec_inappropriate_unnecessary"},
			{"Recommendation inappropriate for blowing snow situation", "rec_inappropriate_blowing_snow"}
		};

		public RouteInfoViewModel (IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base (logProvider, navigationService, aggregatedService)
		{
			// Read once at construction; the tracking calls in the commands read its "email"
			// entry.
			var webmdssAuthMeridianCookie = aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian (null);
			PreviousSegment = new MvxCommand (() => PSegment ());
			NextSegment = new MvxCommand (() => NSegment ());
			// Opens the table view for the segment ident and tile number of the currently shown
			// pair; if either value can't be read as a string, nothing happens.
			TableSelectedCommand = new MvxAsyncCommand (async () => {
				JObject segmentTile = (JObject)SegmentTiles [CurrentSegmentTile];
				JObject segment = (JObject)segmentTile ["segment_metadata"];
				JObject tile = (JObject)segmentTile ["tile_metadata"];
				string segment_ident;
				string tile_number;
				try {
					segment_ident = ((string)segment ["segment_ident"]);
					tile_number = ((string)tile["number"]);
				} catch (Exception e) {
					return;
				}

				if (CommonService.iOSCanTrack) {
					Segment.Analytics.Client.Track ((string)webmdssAuthMeridianCookie ["email"],
									   "Mobile - Opened Route Table",
						new Segment.Model.Properties () {
							{ "routeIdent", Parameter["route_ident"]},
							{ "segmentIdent", Parameter["segment_ident"]}
						}
					);
				}

				NavigationService.Navigate<TableViewModel, TableViewModelParameter> (new TableViewModelParameter (TableViewType.RouteView, segment_ident, tile_number));
			});
			TenDaySelectedCommand = new MvxAsyncCommand (async () => {
				// Asks first, so the cancel choice still runs the segment lookup below but then
				// matches neither branch and navigates nowhere.
				string result = await UserDialogs.ActionSheetAsync ("Select View", "Cancel", null, null, "Calendar", "Table");

				JObject segmentTile = (JObject)SegmentTiles [CurrentSegmentTile];
				JObject segment = (JObject)segmentTile ["segment_metadata"];
				string segment_ident;
				try {
					segment_ident = ((string)segment ["segment_ident"]);
				} catch (Exception e) {
					return;
				}

				// The first two values are joined with a comma, e.g. 44.9 and -93.2 become
				// "44.9,-93.2", and passed as the table view's location.
				float[] coordinates = RouteViewService.CentralLatLonForSegment (segment_ident);
				string central_coordinates = coordinates [0] + "," + coordinates [1];
				if (result.Equals ("Table")) {
					if (CommonService.iOSCanTrack) {
						Segment.Analytics.Client.Track ((string)webmdssAuthMeridianCookie ["email"],
										   "Mobile - Opened Route 10-day Table",
							new Segment.Model.Properties () {
								{ "routeIdent", Parameter["route_ident"]},
								{ "segmentIdent", Parameter["segment_ident"]}
							}
						);
					}
					NavigationService.Navigate<TableViewModel, TableViewModelParameter> (new TableViewModelParameter (TableViewType.CyneDor, central_coordinates, "0"));
				} else if (result.Equals ("Calendar")) {
					if (CommonService.iOSCanTrack) {
						Segment.Analytics.Client.Track ((string)webmdssAuthMeridianCookie ["email"],
										   "Mobile - Opened Route 10-day Calendar",
							new Segment.Model.Properties () {
								{ "routeIdent", Parameter["route_ident"]},
								{ "segmentIdent", Parameter["segment_ident"]}
							}
						);
					}
					NavigationService.Navigate<CalViewModel, TableViewModelParameter> (new TableViewModelParameter (TableViewType.CyneDor, central_coordinates, "0"));
				}
			});
			// Passes the whole segment metadata object of the current pair to the report view; the
			// string read only checks that segment_ident can be cast.
			MakeReportSelectedCommand = new MvxAsyncCommand (async () => {
				if (CommonService.iOSCanTrack) {
					Segment.Analytics.Client.Track ((string)webmdssAuthMeridianCookie ["email"],
									   "Mobile - Opened Route Make Report",
						new Segment.Model.Properties () {
							{ "routeIdent", Parameter["route_ident"]},
							{ "segmentIdent", Parameter["segment_ident"]}
						}
					);
				}

				JObject segmentTile = (JObject)SegmentTiles [CurrentSegmentTile];
				JObject segment = (JObject)segmentTile ["segment_metadata"];

				try {
					string segment_ident = ((string)segment ["segment_ident"]);
				} catch (Exception e) {
					return;
				}

				NavigationService.Navigate<ManualReportViewModel, JObject> (segment);
			});
			AlertsSelectedCommand = new MvxCommand (() => SelectTab (RouteTab.Alerts));
			ConditionsSelectedCommand = new MvxCommand (() => SelectTab (RouteTab.Conditions));
			MaintainenceSelectedCommand = new MvxCommand (() => SelectTab (RouteTab.Maintainence));
			ForecastSelectedCommand = new MvxCommand (() => SelectTab (RouteTab.Forecast));

			// The lambda is async void inside a plain command, so the command returns before the
			// toggle finishes.
			FavoriteCommand = new MvxCommand (async () => await AlterFavorite ());
		}

		public override void Prepare ()
        {
			base.Prepare ();
		}

		/// <summary>
		/// Order matters: the report button is settled first, then GetItems loads data, so the view
		/// has the report state before content arrives.
		/// </summary>
		public override async Task Initialize ()
		{
			await base.Initialize ();
			string email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian ("email");
			if (CommonService.iOSCanTrack) {
				Segment.Analytics.Client.Track(email,
								   "Mobile - Opened Route Info Panel",
					new Segment.Model.Properties () {
						{ "selectedHomeTab", CommonService.CurrentSelectedHomeTab.ToString() },
						{ "routeIdent", Parameter["route_ident"]},
						{ "segmentIdent", Parameter["segment_ident"]}
					}
				);
			}

			// Visible by default; hidden only when the group configuration has the flag and it is
			// true. A missing key leaves it visible.
			MakeReportVisible = true;
			if (CommonService.GroupConf.ContainsKey ("manual_reporting_disabled") && (bool)CommonService.GroupConf ["manual_reporting_disabled"]) {
				MakeReportVisible = false;
				RemoveMakeReport ();
			}

			GetItems ();
		}

		/// <summary>
		/// Steps back with wrap-around; with five pairs, index 0 goes to 4.
		/// </summary>
		private void PSegment ()
		{
			CurrentSegmentTile--;
			if (CurrentSegmentTile < 0) {
				CurrentSegmentTile = SegmentTiles.Count - 1;
			}
			ChangeSegmentTile ();
		}

		/// <summary>
		/// Steps forward with wrap-around; with five pairs, index 4 goes to 0.
		/// </summary>
		private void NSegment ()
		{
			CurrentSegmentTile++;
			if (CurrentSegmentTile == SegmentTiles.Count) {
				CurrentSegmentTile = 0;
			}
			ChangeSegmentTile ();
		}

		/// <summary>
		/// Builds the flat pair list and chooses the starting pair, then loads it; RouteName joins
		/// name and description, with a missing part giving an empty string.
		/// </summary>
		private void GetItems ()
		{
			var route_meta = RouteViewService.GetRouteViewMetadataForRoute ((string)Parameter ["route_ident"]);
			var temp = RouteViewService.GetSegmentsForRoute ((string)Parameter ["route_ident"]);
			RouteName = route_meta ["route_name"]?.ToString () + ": " + route_meta ["route_description"]?.ToString ();

			JArray segment_tiles = new JArray ();
			int i = 0;
			// i counts tiles, not segments, so a match stores the flat index of that segment's
			// first tile: segments A (2 tiles) and B (3 tiles) give A0, A1, B0, B1, B2, and
			// requesting B sets index 2.
			foreach (JObject segment in temp) {
				if (CurrentSegmentTile == -1 && ((string)segment ["segment_ident"]).Equals ((string)Parameter ["segment_ident"])) {
					CurrentSegmentTile = i;
				}
				foreach (JObject tile in (JArray)segment ["tiles"]) {
					JObject temp_obj = new JObject ();
					temp_obj ["segment_metadata"] = segment;
					temp_obj ["tile_metadata"] = tile;
					segment_tiles.Add (temp_obj);
					i = i + 1;
				}
			}
			SegmentTiles = segment_tiles;

			if (SegmentTiles.Count < 2) {
				SegmentTileSwitchDisabled = true;
			}

			ChangeSegmentTile ();
		}

		/// <summary>
		/// Updates the title at once from metadata, then loads data for the pair through GetFromApi
		/// and redraws the selected tab from it.
		/// </summary>
		private void ChangeSegmentTile ()
		{
			JObject segment_tile = (JObject)SegmentTiles [CurrentSegmentTile];
			JObject segment = (JObject)segment_tile ["segment_metadata"];
			JObject tile = (JObject)segment_tile ["tile_metadata"];
			// E.g. "I-94: Eastbound, Tile 2"; any missing field becomes an empty string.
			SegmentName = segment ["segment_name"]?.ToString () + ": " + segment ["segment_description"]?.ToString () + ", " + tile ["name"]?.ToString ();
			GetFromApi (async () => {
				string segment_ident, tile_number;
				try {
					segment_ident = ((string)segment ["segment_ident"]);
					tile_number = ((string)tile ["number"]);
				} catch (Exception exception) {
					return;
				}
				// Stored for the assessment payloads built on the maintenance tab.
				CurrentSegmentIdent = segment_ident;
				await RouteViewDataSourceService.LoadRouteViewData (segment_ident, tile_number);
				ColorData = RouteViewDataSourceService.GetColorData ();
				// Reapplies the current tab so switching pairs keeps the user on the same tab with
				// fresh data.
				SelectTab (SelectedTab);
			});
		}

		/// <summary>
		/// Sets the header colours so exactly one tab is black and underlined and the others are
		/// light blue, then rebuilds the list for that tab. Only the alerts tab shows the slider.
		/// </summary>
		private Task SelectTab (RouteTab tab)
		{
			SelectedTab = tab;
			switch (SelectedTab) {
			case RouteTab.Alerts:
				AlertsColor = Constants.Black;
				AlertsUnderlineVisible = true;
				ConditionsColor = Constants.LightBlue;
				ConditionsUnderlineVisible = false;
				ForecastColor = Constants.LightBlue;
				ForecastUnderlineVisible = false;
				MaintColor = Constants.LightBlue;
				MaintUnderlineVisible = false;
				SliderHidden = false;

				SelectAlerts ();
				break;
			case RouteTab.Conditions:
				AlertsColor = Constants.LightBlue;
				AlertsUnderlineVisible = false;
				ConditionsColor = Constants.Black;
				ConditionsUnderlineVisible = true;
				ForecastColor = Constants.LightBlue;
				ForecastUnderlineVisible = false;
				MaintColor = Constants.LightBlue;
				MaintUnderlineVisible = false;
				SliderHidden = true;

				SelectConditions ();
				break;
			case RouteTab.Forecast:
				AlertsColor = Constants.LightBlue;
				AlertsUnderlineVisible = false;
				ConditionsColor = Constants.LightBlue;
				ConditionsUnderlineVisible = false;
				ForecastColor = Constants.Black;
				ForecastUnderlineVisible = true;
				MaintColor = Constants.LightBlue;
				MaintUnderlineVisible = false;
				SliderHidden = true;

				SelectForecast ();
				break;
			case RouteTab.Maintainence:
				AlertsColor = Constants.LightBlue;
				AlertsUnderlineVisible = false;
				ConditionsColor = Constants.LightBlue;
				ConditionsUnderlineVisible = false;
				ForecastColor = Constants.LightBlue;
				ForecastUnderlineVisible = false;
				MaintColor = Constants.Black;
				MaintUnderlineVisible = true;
				SliderHidden = true;

				SelectMaint ();
				break;
			}
			return Task.CompletedTask;
		}

		/// <summary>
		/// Rebuilds the four alert cells for the loaded data, colours one numbered slot per
		/// timestamp, then highlights slot 0.
		/// </summary>
		private void SelectAlerts ()
		{
			List<IMvxCommand> commands = new List<IMvxCommand> ();
			// One command per slot, 0 to 23; the cells share this list, and tapping slot n sets
			// SliderValue to n.
			for (int i = 0; i < 24; i++) {
				// Copies the loop variable so each lambda captures its own value; capturing i
				// directly would make every command see the final value 24.
				int ii = i;
				commands.Add (new MvxCommand (() => SliderValue = ii));
			}

			WeatherCell = new RouteAlertCellViewModel ("Weather", "---", commands);
			RoadsCell = new RouteAlertCellViewModel ("Roads", "---", commands);
			MaintenanceCell = new RouteAlertCellViewModel ("Maintenance", "---", commands);
			BlowingSnowCell = new RouteAlertCellViewModel ("Blowing Snow", "---", commands);

			// The list shows Blowing Snow before Maintenance, unlike the order the cells are
			// created in.
			ListItems = new MvxObservableCollection<BaseCellViewModel> {
				WeatherCell, RoadsCell, BlowingSnowCell, MaintenanceCell
			};

			AlertTimestamps = new List<string> ();
			foreach(KeyValuePair<string, JToken> ts in ColorData)
            {
				AlertTimestamps.Add(ts.Key);
			}

			// Sorted as text, which matches numeric order only while all keys have the same number
			// of digits.
			AlertTimestamps.Sort ();

			int i_a = 0;
			foreach (string alertTime in AlertTimestamps) {
				JToken alert_data = ColorData [alertTime];

				// Slot numbers come from sort order: the third timestamp sets Color2 on each cell.
				// GetProperty returns null for a name the cell type lacks, and SetValue then
				// throws, so the timestamp count must stay within the cell's numbered properties.
				typeof (RouteAlertCellViewModel).GetProperty ("Color" + i_a).SetValue (WeatherCell, Color.FromArgb ((int)alert_data ["weather"] ["r"], (int)alert_data ["weather"] ["g"], (int)alert_data ["weather"] ["b"]));
				typeof (RouteAlertCellViewModel).GetProperty ("Color" + i_a).SetValue (RoadsCell, Color.FromArgb ((int)alert_data ["roads"] ["r"], (int)alert_data ["roads"] ["g"], (int)alert_data ["roads"] ["b"]));
				typeof (RouteAlertCellViewModel).GetProperty ("Color" + i_a).SetValue (BlowingSnowCell, Color.FromArgb ((int)alert_data ["blowing_snow"] ["r"], (int)alert_data ["blowing_snow"] ["g"], (int)alert_data ["blowing_snow"] ["b"]));
				typeof (RouteAlertCellViewModel).GetProperty ("Color" + i_a).SetValue (MaintenanceCell, Color.FromArgb ((int)alert_data ["maintenance"] ["r"], (int)alert_data ["maintenance"] ["g"], (int)alert_data ["maintenance"] ["b"]));

				i_a++;
			}

			// Must be set before the calls below, or SelectAlertAtIndex would return without doing
			// anything.
			DataLoaded = true;
			SelectAlertAtIndex (0);
			// Also runs SelectAlertAtIndex(0) through the setter and raises the change, so the
			// bound slider moves to the start.
			SliderValue = 0;
		}

		/// <summary>
		/// Moves the highlight to one slot on all four cells and shows that timestamp's texts and
		/// date; the index must be below AlertTimestamps.Count.
		/// </summary>
		private void SelectAlertAtIndex (int index)
		{
			if (!DataLoaded) { return; }

			int previousSelectedIndex = CurrentSelectedIndex;
			CurrentSelectedIndex = index;
			// Clears the old slot's border to 0 before drawing the new one at 2; with previous 5
			// and new 7, slot 5 loses its border and slot 7 gains it.
			if(previousSelectedIndex != -1) {
				typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + previousSelectedIndex).SetValue (WeatherCell, 0f);
				typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + previousSelectedIndex).SetValue (RoadsCell, 0f);
				typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + previousSelectedIndex).SetValue (BlowingSnowCell, 0f);
				typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + previousSelectedIndex).SetValue (MaintenanceCell, 0f);

				typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + previousSelectedIndex).SetValue (WeatherCell, Color.Black);
				typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + previousSelectedIndex).SetValue (RoadsCell, Color.Black);
				typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + previousSelectedIndex).SetValue (BlowingSnowCell, Color.Black);
				typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + previousSelectedIndex).SetValue (MaintenanceCell, Color.Black);
			}

			typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + CurrentSelectedIndex).SetValue (WeatherCell, 2f);
			typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + CurrentSelectedIndex).SetValue (RoadsCell, 2f);
			typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + CurrentSelectedIndex).SetValue (BlowingSnowCell, 2f);
			typeof (RouteAlertCellViewModel).GetProperty ("BWidth" + CurrentSelectedIndex).SetValue (MaintenanceCell, 2f);

			typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + CurrentSelectedIndex).SetValue (WeatherCell, Color.Black);
			typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + CurrentSelectedIndex).SetValue (RoadsCell, Color.Black);
			typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + CurrentSelectedIndex).SetValue (BlowingSnowCell, Color.Black);
			typeof (RouteAlertCellViewModel).GetProperty ("BGColor" + CurrentSelectedIndex).SetValue (MaintenanceCell, Color.Black);

			// Texts come from the same timestamp that picked the slot, so colours and texts stay
			// aligned.
			JObject data = (JObject)ColorData [AlertTimestamps [CurrentSelectedIndex]];

			WeatherCell.Variable = (string)data ["weather"] ["text"];
			RoadsCell.Variable = (string)data ["roads"] ["text"];
			BlowingSnowCell.Variable = (string)data ["blowing_snow"] ["text"];
			MaintenanceCell.Variable = (string)data ["maintenance"] ["text"];

			// Timestamp keys are numeric strings and are parsed here for display.
			Date = DateUtil.TimestampToLongFormatString (long.Parse (AlertTimestamps [CurrentSelectedIndex]));
		}

		/// <summary>
		/// Builds two sections, atmospheric then pavement, each as label and value rows for the
		/// data service's current timestamp.
		/// </summary>
		private void SelectConditions ()
		{
			Date = DateUtil.TimestampToLongFormatString (RouteViewDataSourceService.CurrentTimestamp);
			List<BaseCellViewModel> baseCellViewModels = new List<BaseCellViewModel> ();
			baseCellViewModels.Add (new SectionHeaderCellViewModel ("Atmospheric"));
			int i = 0;
			foreach (Dictionary<string, string> s in ConditionsAtmosListing) {
				string value = RouteViewDataSourceService.GetWeatherData (RouteViewDataSourceService.CurrentTimestamp.ToString (), s ["key"], "value");
				string unit = RouteViewDataSourceService.GetWeatherData (RouteViewDataSourceService.CurrentTimestamp.ToString (), s ["key"], "units");
				// Replaces "deg" in unit strings with a degree sign, e.g. "degF" becomes "ºF"; a
				// null unit is left as is and prints as empty.
				if (unit != null) {
					unit = unit.Replace ("deg", "º");
				}

				// The wind row joins cardinal direction, speed and, when present, gust: "NW", "12"
				// and gust "20" give "NW 12 G 20"; a gust of "---" leaves "NW 12".
				if (s ["name"].Equals ("Winds")) {
					string compassBearing = RouteViewDataSourceService.GetWeatherData (RouteViewDataSourceService.CurrentTimestamp.ToString (), "wind_direction_cardinal", "value");
					string windGust = RouteViewDataSourceService.GetWeatherData (RouteViewDataSourceService.CurrentTimestamp.ToString (), "wind_gust", "value");
					string combined = compassBearing + " " + value;
					if (!windGust.Equals ("---")) {
						combined = combined + " G " + windGust;
					}
					value = combined;
				}

				// Shading alternates: rows 0, 2, 4 are dark gray and rows 1, 3, 5 light gray.
				baseCellViewModels.Add (new AlternatingInfoCellViewModel (s ["name"], value + " " + unit, null, i++ % 2 == 0 ? Constants.CellDarkGray : Constants.CellLightGray));
			}
			// Reset so the pavement section also starts with a dark row.
			i = 0;
			baseCellViewModels.Add (new SectionHeaderCellViewModel ("Pavement"));
			foreach (Dictionary<string, string> s in ConditionsPavementListing) {
				string value = RouteViewDataSourceService.GetRoadScalarData ("none", RouteViewDataSourceService.CurrentTimestamp.ToString (), s ["key"], "value");
				string unit = RouteViewDataSourceService.GetRoadScalarData ("none", RouteViewDataSourceService.CurrentTimestamp.ToString (), s ["key"], "units");
				if (unit != null) {
					unit = unit.Replace ("deg", "º");
				}
				baseCellViewModels.Add (new AlternatingInfoCellViewModel (s ["name"], value + " " + unit, null, i++ % 2 == 0 ? Constants.CellDarkGray : Constants.CellLightGray));
			}
			ListItems = new MvxObservableCollection<BaseCellViewModel> (baseCellViewModels);
		}

		/// <summary>
		/// Collects one entry per data row that has a tooltip into five parallel lists, reverses
		/// them together, then builds one cell per entry with optional accept and decline commands.
		/// </summary>
		private void SelectMaint ()
		{
			Date = DateUtil.TimestampToLongFormatString (RouteViewDataSourceService.CurrentTimestamp);

			List<BaseCellViewModel> baseCellViewModels = new List<BaseCellViewModel> ();

			// Entries use the priority treatment for tooltip, colour, scalar data and full object
			// alike.
			int num_rows = RouteViewDataSourceService.NumberOfRows ();
			string prio_treatment = RouteViewDataSourceService.GetPriorityTreatment ();
			List<string> maintStrings = new List<string> ();
			List<int[]> colors_maint = new List<int[]> ();
			List<string> statuses = new List<string> ();
			List<double> maintenanceTimes = new List<double> ();
			List<JObject> maintenanceFulls = new List<JObject> ();
			for (int i = 0; i < num_rows; i++) {
				string st = RouteViewDataSourceService.TooltipForCell (0, i, prio_treatment);
				// Rows without a tooltip are skipped in all five lists, so the lists stay the same
				// length.
				if (st == null) {
					continue;
				}

				maintStrings.Add (st);
				colors_maint.Add (RouteViewDataSourceService.ColorForCell (0, i, prio_treatment));

				string m_a_i = RouteViewDataSourceService.GetRoadScalarData (prio_treatment, RouteViewDataSourceService.DataTimestamps [i], "maintenance_action_icon_name", "value");
				string practice_nature = RouteViewDataSourceService.GetRoadScalarData (prio_treatment, RouteViewDataSourceService.DataTimestamps [i], "practice_nature", "value");

				try {
					long start_time = long.Parse (RouteViewDataSourceService.GetStartOrEndTime (prio_treatment, RouteViewDataSourceService.DataTimestamps [i], "start_time", "value"));
					long end_time = long.Parse (RouteViewDataSourceService.GetStartOrEndTime (prio_treatment, RouteViewDataSourceService.DataTimestamps [i], "end_time", "value"));
					// Midpoint of the action window: start 1000 and end 4600 give 1000 + 1800 =
					// 2800.
					double time = Math.Round (start_time + Math.Round ((float)0.5 * (end_time - start_time)));
					maintenanceTimes.Add (time);
				} catch (Exception e) {
					// -1 keeps the list aligned with the others when a time can't be parsed.
					maintenanceTimes.Add (-1);
				}

				// "Completed" when the icon name mentions "performed" or "imposed"; otherwise
				// "Recommendation" if a practice nature exists; else "---".
				string status = "---";
				if (m_a_i.Contains ("performed") || m_a_i.Contains ("imposed")) {
					status = Completed;
				} else if (practice_nature != null) {
					status = Recommendation;
				}
				statuses.Add (status);
				maintenanceFulls.Add (RouteViewDataSourceService.GetJObjectForTimestamp (prio_treatment, RouteViewDataSourceService.DataTimestamps [i]));
			}

			// All five lists are reversed the same way so index i still refers to one entry in
			// each.
			maintStrings.Reverse ();
			colors_maint.Reverse ();
			statuses.Reverse ();
			maintenanceTimes.Reverse ();
			maintenanceFulls.Reverse ();

			int scrollCell = -1;

			// Each cell gets its own idx, so the local functions below capture the entry they were
			// built for.
			for (int i = 0; i < maintStrings.Count; i++) {
				// Scroll target is one row before the first non-recommendation: statuses Rec, Rec,
				// Completed give 1; if row 0 is not a recommendation, the target is 0.
				if (!statuses[i].Equals(Recommendation) && scrollCell < 0) {
					scrollCell = i == 0 ? 0 : i - 1;
				}

				int idx = i;
				Color c = Color.FromArgb (colors_maint [idx] [0], colors_maint [idx] [1], colors_maint [idx] [2]);
				string status = statuses [idx];
				long currentTimestamp = IndexService.GetIndexCurrentTimestamp ();
				// Assessable only in operator mode, for recommendations whose midpoint is earlier
				// than the current index timestamp or less than 43200 after it.
				bool canAssess = CommonService.AppMode.Equals (CommonService.OperatorMode) && status.Equals (Recommendation) && maintenanceTimes [idx] - currentTimestamp < 43200d;
				// Accepts the entry: optionally picks an alternate, asks for a reason, builds the
				// payload, confirms, then submits; cancelling any dialog ends without sending.
				async Task accept()
                {
					JObject maintenanceFull = maintenanceFulls [idx];
					// Count of alternates; the description and rate arrays hold the main practice
					// at position 0 and alternates after it.
					int num_alt = (int)maintenanceFull ["number_of_alt_practices"] [0] ["value"];
					bool chosenAlt = false;
					int altIdx = -1;
					if(num_alt > 0)
                    {
						JArray descriptions = (JArray)maintenanceFull? ["maintenance_action_description"];
						JArray rates = (JArray)maintenanceFull? ["maintenance_action_rate"];
						List<string> items = new List<string> ();
						for(int j = 0; j < descriptions.Count; j++)
                        {
							// Each choice reads "description @ rate", with the rate "-9999 na"
							// shown as "N/A".
							items.Add (descriptions [j] ["value"]?.ToString () + " @ " + ((string)rates [j] ["value"]).Replace ("-9999 na", "N/A"));
						}
						string altResult = await UserDialogs.ActionSheetAsync("Which Recommendation?", "Cancel", null, null, items.ToArray ());
						if(altResult.Equals("Cancel")) { return; }
						// Choosing the first item keeps the main practice; choosing item 2 sends
						// alt_index 1. IndexOf returns the first match, so identical labels
						// resolve to the earliest one.
						int altResultIndex = items.IndexOf (altResult);
						if(altResultIndex > 0)
                        {
							chosenAlt = true;
							altIdx = altResultIndex - 1;
						}
                    }
					// These labels must match the AcceptReasons keys, which convert the choice
					// into the code sent.
					string result = await UserDialogs.ActionSheetAsync("Accept Reason", "Cancel", null, null, "Recommendation appropriate", "Recommendation appropriate but different material used", "Recommendation generally appropriate but treatments variable");
					if (result.Equals("Cancel")) { return; }
					JObject toSend = new JObject();
					toSend["segment"] = this.CurrentSegmentIdent;
					toSend["segmentDescription"] = this.SegmentName;
					toSend["truck"] = this.CommonService.CurrentOperatorTruck;
					toSend["accept"] = 1;
					toSend["submit_timestamp"] = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds ();
					toSend["accept_reason"] = this.AcceptReasons[result];
					if(chosenAlt)
                    {
						toSend["is_alt"] = true;
						toSend["alt_index"] = altIdx;
                    }
					JObject recommendation = new JObject();
					// The midpoint computed above, cast to a whole number.
					recommendation["time"] = (long)maintenanceTimes[idx];
					recommendation["start_time"] = (long)maintenanceFull["start_time"][0]["value"];
					recommendation["end_time"] = (long)maintenanceFull["end_time"][0]["value"];
					recommendation["number_of_materials"] = "N/A";
					recommendation["practice_name"] = maintenanceFull?["maintenance_action_description"]?[0]?["value"]?.ToString () + " @ " + maintenanceFull?["maintenance_action_rate"]?[0]?["value"]?.ToString () + " / ln mi";
					recommendation["practice_nature"] = "";
					recommendation["practice_form"] = "";
					recommendation["practice_rate"] = "";
					recommendation["plow_position"] = maintenanceFull?["plow_position"]?[0]?["value"];
					recommendation["number_of_notes"] = maintenanceFull?["number_of_notes"]?[0]?["value"];
					recommendation["number_of_alt_practices"] = num_alt;
					recommendation["number_of_reports"] = "N/A";
					// Alternate names come from array positions 1 to num_alt, skipping the main
					// practice at 0.
					if(num_alt > 0)
                    {
						recommendation["alt_practice_name"] = new JArray();
						recommendation["alt_practice_nature"] = new JArray();
						recommendation["alt_practice_form"] = new JArray();
						recommendation["alt_practice_rate"] = new JArray();
						for(int j = 0; j < num_alt; j++)
                        {
							((JArray)recommendation["alt_practice_name"]).Add(maintenanceFull?["maintenance_action_description"]?[j + 1]?["value"]?.ToString () + " @ " +
																			  maintenanceFull?["maintenance_action_rate"]?[j + 1]?["value"]?.ToString () + " / ln mi");
							((JArray)recommendation["alt_practice_nature"]).Add("");
							((JArray)recommendation["alt_practice_form"]).Add("");
							((JArray)recommendation["alt_practice_rate"]).Add("");
                        }
                    }
					toSend["recommendation"] = recommendation;
					bool confirmed = await UserDialogs.ConfirmAsync ("Submit Assessment?", null, "Submit", "Cancel");
					if (!confirmed) { return; }
					// The payload is serialized to JSON and URL-escaped into the query string,
					// beside the submit time.
					string reqStr = "submit_timestamp=" + toSend["submit_timestamp"]?.ToString () + "&eval=" + Uri.EscapeDataString (JsonConvert.SerializeObject(toSend));
					string responseStr = await ConnectionService.GetNoCache("https://api.weather-service.example/submit_eval_pg.pl?" + reqStr);
					// Success requires a non-empty response whose "success" field is true; a
					// missing field counts as failure.
					if (string.IsNullOrEmpty (responseStr) || (bool?)JObject.Parse (responseStr) ["success"] != true) {
						await UserDialogs.AlertAsync ("Could not submit assessment at this time. If this issue persists, please contact support@vendor.example");
						return;
					}
					await UserDialogs.ConfirmAsync("Assessment Submitted", null, "Ok");
                };
				// Declines the entry: asks for one reason, builds the same recommendation payload
				// as accept but without alternate choice, confirms, then submits.
				async Task decline()
				{
					string result = await UserDialogs.ActionSheetAsync("Decline Reason", "Cancel", null, null, "Recommendation rate was too light", "Recommendation rate was too heavy", "Required treatment highly variable, single rate not reasonable", "Incorrect material", "Recommendation present but not needed", "Recommendation inappropriate for blowing snow situation");
					if (result.Equals("Cancel")) { return; }
					JObject toSend = new JObject();
					toSend["segment"] = this.CurrentSegmentIdent;
					toSend["segmentDescription"] = this.SegmentName;
					toSend["truck"] = this.CommonService.CurrentOperatorTruck;
					toSend["decline"] = 1;
					toSend["submit_timestamp"] = ((DateTimeOffset)DateTime.UtcNow).ToUnixTimeSeconds ();
					// Sent as an array with a single code taken from DeclineReasons.
					toSend["decline_reasons"] = new JArray { this.DeclineReasons[result] };
					JObject recommendation = new JObject();
					JObject maintenanceFull = maintenanceFulls [idx];
					recommendation["time"] = (long)maintenanceTimes[idx];
					recommendation["start_time"] = (long)maintenanceFull["start_time"][0]["value"];
					recommendation["end_time"] = (long)maintenanceFull["end_time"][0]["value"];
					recommendation["number_of_materials"] = "N/A";
					recommendation["practice_name"] = maintenanceFull?["maintenance_action_description"]?[0]?["value"]?.ToString () + " @ " + maintenanceFull?["maintenance_action_rate"]?[0]?["value"]?.ToString () + " / ln mi";
					recommendation["practice_nature"] = "";
					recommendation["practice_form"] = "";
					recommendation["practice_rate"] = "";
					recommendation["plow_position"] = maintenanceFull?["plow_position"]?[0]?["value"];
					recommendation["number_of_notes"] = maintenanceFull?["number_of_notes"]?[0]?["value"];
					int num_alt = (int)maintenanceFull["number_of_alt_practices"][0]["value"];
					recommendation["number_of_alt_practices"] = num_alt;
					recommendation["number_of_reports"] = "N/A";
					if(num_alt > 0)
					{
						recommendation["alt_practice_name"] = new JArray();
						recommendation["alt_practice_nature"] = new JArray();
						recommendation["alt_practice_form"] = new JArray();
						recommendation["alt_practice_rate"] = new JArray();
						for(int j = 0; j < num_alt; j++)
						{
							((JArray)recommendation["alt_practice_name"]).Add(maintenanceFull?["maintenance_action_description"]?[j + 1]?["value"]?.ToString () + " @ " +
																			  maintenanceFull?["maintenance_action_rate"]?[j + 1]?["value"]?.ToString () + " / ln mi");
							((JArray)recommendation["alt_practice_nature"]).Add("");
							((JArray)recommendation["alt_practice_form"]).Add("");
							((JArray)recommendation["alt_practice_rate"]).Add("");
						}
					}
					toSend["recommendation"] = recommendation;
					bool confirmed = await UserDialogs.ConfirmAsync ("Submit Assessment?", null, "Submit", "Cancel");
					if (!confirmed) { return; }
					string reqStr = "submit_timestamp=" + toSend["submit_timestamp"]?.ToString () + "&eval=" + Uri.EscapeDataString (JsonConvert.SerializeObject(toSend));
					string responseStr = await ConnectionService.GetNoCache("https://api.weather-service.example/submit_eval_pg.pl?" + reqStr);
					if (string.IsNullOrEmpty (responseStr) || (bool?)JObject.Parse (responseStr) ["success"] != true) {
						await UserDialogs.AlertAsync ("Could not submit assessment at this time. If this issue persists, please contact support@vendor.example");
						return;
					}
					await UserDialogs.ConfirmAsync("Assessment Submitted", null, "Ok");
				};
				// Cells that can't be assessed get null commands.
				baseCellViewModels.Add (new RouteMaintCellViewModel (status, maintStrings [idx], null, c, i == maintStrings.Count - 1, i == 0, 
																		canAssess ? new MvxAsyncCommand (async () => await accept ()) : null, 
															    		canAssess ? new MvxAsyncCommand (async () => await decline ()) : null));
				// If every entry is a recommendation, the target falls to the last row.
				if(i == maintStrings.Count - 1 && scrollCell == -1)
                {
					scrollCell = i;
                }
			}

			// Set before TableScroll fires so handlers read the new value.
			TableScrollCell = scrollCell;

			// With no entries a header message is shown instead and no scroll event fires.
			if (baseCellViewModels.Count > 0) {
				ListItems = new MvxObservableCollection<BaseCellViewModel> (baseCellViewModels);
				if (scrollCell != -1) {
					TableScroll ();
				}
			} else {
				baseCellViewModels.Add (new SectionHeaderCellViewModel ("No Maintenance To Display"));
				ListItems = new MvxObservableCollection<BaseCellViewModel> (baseCellViewModels);
			}
		}

		/// <summary>
		/// Status labels compared with Equals when building maintenance rows and deciding which can
		/// be assessed.
		/// </summary>
		public static string Recommendation = "Recommendation";
		public static string Completed = "Completed";

		/// <summary>
		/// Clears the list; the forecast tab shows no rows.
		/// </summary>
		private void SelectForecast ()
		{
			ListItems = new MvxObservableCollection<BaseCellViewModel> ();
		}
	}
}
