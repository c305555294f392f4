/*
 * Shows the latest reading for one METAR station and offers commands to favorite it, open its data
 * table, or open a 10-day forecast as a calendar or a table. Each time the view appears, it takes
 * a "lat,lon"-style Coord string and a device guid from the navigation Parameter. It then asks
 * METARService for readings from the current Unix time for that one guid and passes the result to
 * GetItems, which fills the bound display properties. Coord and DeviceGuid are set only there, so
 * the table and forecast commands depend on the view having appeared first. Analytics events are
 * sent only when CommonService.iOSCanTrack is true.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Commands;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;
using Segment;
using Segment.Model;

namespace MDSS_Project {
	public class METARInfoViewModel : BaseRecentInfoViewModel {
		/// <summary>
		/// Signature of FavoriteAlteredItem, which views can subscribe to so they refresh the
		/// favorite state after a toggle.
		/// </summary>
		public delegate void FavoriteAlteredEvent (object sender, EventArgs args);

		private string _siteName;
		private string _date;
		private string _time;
		private string _dataIcon;
		private string _weatherIcon;
		private string _weather;
		private bool _hasNwsAlerts;
		private string _airTemp;
		private string _dewPoint;
		private string _humidity;
		private string _visibility;
		private string _winds;

		/// <summary>
		/// Built in ViewAppearing from the second coordinate, a comma, then the first. For example,
		/// [-93.2, 44.9] gives "44.9,-93.2". It stays null until then, which makes
		/// ShowForecastCommand return without doing anything.
		/// </summary>
		private string Coord;
		/// <summary>
		/// Guid of the first entry in Parameter["devices"]. It is used both as the request key and
		/// as the key that GetItems looks up in the response.
		/// </summary>
		private string DeviceGuid;

		public IMvxCommand FavoriteCommand { get; private set; }
		public IMvxCommand ShowTableCommand { get; private set; }
		public IMvxCommand ShowForecastCommand { get; private set; }
		public IMvxCommand ShowNwsAlertsCommand { get; private set; }

		/// <summary>
		/// Toggles the favorite under kind "metar" and the station's guid, then raises
		/// FavoriteAlteredItem so listeners can re-query IsFavorite.
		/// </summary>
		private async Task AlterFavorite () {
			await FavoriteService.ToggleFavorite("metar", (string)this.Parameter["guid"]);
			FavoriteAltered();
		}

		/// <summary>
		/// Uses the same "metar" kind and guid key as AlterFavorite, so its answer follows each
		/// toggle.
		/// </summary>
		public bool IsFavorite () {
			return FavoriteService.IsFavorite("metar", (string)this.Parameter["guid"]);
		}

		public event FavoriteAlteredEvent FavoriteAlteredItem;
		protected virtual void FavoriteAltered () {
			FavoriteAlteredItem?.Invoke (this, EventArgs.Empty);
		}

		public string SiteName {
			get => _siteName;
			set { _siteName = value; RaisePropertyChanged(() => SiteName);}
		}

		public string Date {
			get => _date;
			set { _date = value; RaisePropertyChanged(() => Date);}
		}

		public string Time {
			get => _time;
			set { _time = value; RaisePropertyChanged(() => Time);}
		}

		public string DataIcon {
			get => _dataIcon;
			set { _dataIcon = value; RaisePropertyChanged(() => DataIcon);}
		}

		public string WeatherIcon {
			get => _weatherIcon;
			set { _weatherIcon = value; RaisePropertyChanged(() => WeatherIcon);}
		}

		public string Weather {
			get => _weather;
			set { _weather = value; RaisePropertyChanged(() => Weather);}
		}

		public bool HasNwsAlerts {
			get => _hasNwsAlerts;
			set { _hasNwsAlerts = value; RaisePropertyChanged(() => HasNwsAlerts);}
		}

		public string AirTemp {
			get => _airTemp;
			set { _airTemp = value; RaisePropertyChanged(() => AirTemp);}
		}

		public string DewPoint {
			get => _dewPoint;
			set { _dewPoint = value; RaisePropertyChanged(() => DewPoint);}
		}

		public string Humidity {
			get => _humidity;
			set { _humidity = value; RaisePropertyChanged(() => Humidity);}
		}

		public string Visibility {
			get => _visibility;
			set { _visibility = value; RaisePropertyChanged(() => Visibility);}
		}

		public string Winds {
			get => _winds;
			set { _winds = value; RaisePropertyChanged(() => Winds);}
		}

		public METARInfoViewModel (IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService) {
			// The email is read once here and captured by the command lambdas below as the
			// analytics user id.
			string email = (string)aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian("email");
			ShowTableCommand = new MvxAsyncCommand(async () => {
				// Navigation is started without being awaited. The table is opened as type Metar
				// for the station's site_id and gets only this one device guid.
				NavigationService.Navigate<TableViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.Metar, (string)this.Parameter["site_id"], "0", new JArray(DeviceGuid), null));
				if(CommonService.iOSCanTrack){
					Analytics.Client.Track(email, "Mobile - Opened METAR Table", new Properties() { { "ident", (string)this.Parameter["ident"] } });
				}
			});

			ShowForecastCommand = new MvxAsyncCommand(async () => {
				if (Coord == null) {
					return;
				} else {
					// Only "Table" and "Calendar" navigate. Any other result, including the cancel
					// choice, falls through to the final else and returns.
					string res = await UserDialogs.ActionSheetAsync("Select View", "Cancel", null, null, "Calendar", "Table");

					if(res.Equals("Table")) {
						if(CommonService.iOSCanTrack){
							Analytics.Client.Track(email, "Mobile - Opened METAR 10-day Table", new Properties() { { "ident", (string)this.Parameter["ident"] } });
						}
						// Both forecast views use the CyneDor table type with Coord rather than
						// the site id.
						NavigationService.Navigate<TableViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0"));
					} else if(res.Equals("Calendar")) {
						if(CommonService.iOSCanTrack){
							Analytics.Client.Track(email, "Mobile - Opened METAR 10-day Calendar", new Properties() { { "ident", (string)this.Parameter["ident"] } });
						}
						NavigationService.Navigate<CalViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0"));
					} else {
						return;
					}
				}
			});

			FavoriteCommand = new MvxCommand(async () => {
				await AlterFavorite();
			});
		}

		public override void Prepare () {
			base.Prepare();
		}
		/// <summary>
		/// Logs the panel opening together with the current home tab and the station ident, after
		/// base initialization has completed.
		/// </summary>
		public override async Task Initialize () {
            await base.Initialize();
			string email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");
			if(CommonService.iOSCanTrack){
				Analytics.Client.Track(email, "Mobile - Opened METAR Info Panel", new Properties() {
					{ "selectedHomeTab", CommonService.CurrentSelectedHomeTab.ToString() },
					{ "ident", (string)this.Parameter["ident"] }
				});
			}
		}

		/// <summary>
		/// Runs on every appearance, so the reading is fetched again each time. latestStartTime is
		/// taken before the request and is the time passed with it.
		/// </summary>
		public override async void ViewAppearing() {
			base.ViewAppearing();
			long latestStartTime = DateTimeOffset.Now.ToUnixTimeSeconds();
			JArray coordinates = (JArray)this.Parameter["coordinates"];
			Coord = coordinates[1] + "," + coordinates[0];
			DeviceGuid = Parameter["devices"][0]["guid"].ToString();

			await GetFromApi(async () => {
				JArray guids = new JArray() { DeviceGuid };
				JObject results = await METARService.GetMETARLatestOnly(latestStartTime, guids);
				GetItems(results);
			}, null, true);
		}

		/// <summary>
		/// Expects the response to map the device guid to an array and reads only its first
		/// element, using the timestamp and data.properties from it. SiteName is built from the
		/// ident, name and state even when there is no data.
		/// </summary>
		private void GetItems(JObject reading){
			SiteName = Parameter["ident"] + " " + Parameter["blob"]["name"] + " " + Parameter["blob"]["state"];
			string timeStamp = null;
			JObject metar_properties = null;

			JToken deviceData = reading[DeviceGuid];
			if(deviceData == null) {
				// ShowNoData changes only Weather. Other fields keep whatever values they already
				// had.
				ShowNoData();
				return;
			}
			deviceData = deviceData[0];
			timeStamp = (string)deviceData["timestamp"];
			metar_properties = (JObject)deviceData["data"]["properties"];
			if (metar_properties == null || timeStamp == null) {
		    	ShowNoData();
			    return;
			}

		    // The timestamp arrives as a string and is parsed to a long before being formatted.
		    Time = DateUtil.TimestampToLongFormatString(long.Parse(timeStamp));

		    // Each numeric field is parsed separately, so a missing or non-numeric value shows
		    // "---" only for that field. For example, "72.6" becomes "73 ºF". Math.Round rounds
		    // halves to even, so "72.5" becomes "72".
		    try{
			    double dvalue = double.Parse((string)metar_properties["air_temperature"]);
			    dvalue = Math.Round(dvalue, 0);
			    AirTemp = dvalue.ToString() + " \u00BAF";
		    } catch(Exception) {
			    AirTemp = "---";
		    }

		    try{
			    double dvalue = double.Parse((string)metar_properties["dewpoint_temperature"]);
			    dvalue = Math.Round(dvalue, 0);
			    DewPoint = dvalue.ToString() + " \u00BAF";
		    } catch(Exception) {
			    DewPoint = "---";
		    }

		    try{
			    double dvalue = double.Parse((string)metar_properties["relative_humidity"]);
			    dvalue = Math.Round(dvalue, 0);
			    Humidity = dvalue.ToString() + " %";
		    } catch(Exception) {
			    Humidity = "---";
		    }

		    try{
			    double dvalue = double.Parse((string)metar_properties["visibility"]);
			    dvalue = Math.Round(dvalue, 0);
			    Visibility = dvalue.ToString() + " miles";
		    } catch(Exception) {
			    Visibility = "---";
		    }

		    // Direction defaults to "UNK" and speed to "---". Speed and gust each carry a leading
		    // space, so direction "NW", speed 12.4 and gust 20.6 give "NW  12 G  21 mph". Without
		    // a gust the result is "NW  12 mph".
		    try{
			    string directionCardinal = "UNK";
				string speed = "---";
				string gust = null;
				try {
					directionCardinal = (string)metar_properties["wind_direction_cardinal"];
				} catch(Exception) {}
				try {
					double dvalue = double.Parse((string)metar_properties["wind_speed_mph"]);
					dvalue = Math.Round(dvalue, 0);
					speed = " " + dvalue.ToString();
				} catch(Exception) {}
				try {
					double dvalue = double.Parse((string)metar_properties["wind_gust_mph"]);
					dvalue = Math.Round(dvalue, 0);
					gust = " " + dvalue.ToString();
				} catch(Exception) {}
				Winds = directionCardinal + " " + speed;
				if (gust != null) {
					Winds += " G "  + gust;
				}
				Winds += " mph";
		    } catch(Exception) {
		    }

			// The weather code is lowercased and looked up in IconLookup. If any step of that
			// fails, the cloud-cover abbreviation is used instead. If both fail, Weather and
			// WeatherIcon keep their previous values.
			try {
		    try {
				string weather = ((string)metar_properties["weather"]).ToLower();
				Weather = (string)CommonService.IconLookup[weather]["description"];
				WeatherIcon = (string)CommonService.IconLookup[weather]["icon_name"];
			} catch (Exception) {
				string cloudCover = ((string)metar_properties["cloud_cover_abbr"]).ToLower();
				Weather = (string)CommonService.IconLookup[cloudCover]["description"];
				WeatherIcon = (string)CommonService.IconLookup[cloudCover]["icon_name"];
			}
			} catch (Exception) {
		    }
		}

		private void ShowNoData () {
			Weather = "No data reported in the last 3 hours";
		}
	}
}
