/*
 * Shows current weather conditions for a chosen latitude and longitude. Initialize reads the
 * coordinates from the JSON parameter and asks the data source service to load current conditions.
 * It then fills the title, the icon and one info row per lookup entry, and records the point as a
 * recent item. The favorite command toggles the point in the favorites store and raises
 * FavoriteAlteredItem. The forecast command lets the user pick a calendar or table view for the
 * same coordinates; Coord is only set in Initialize, so that command relies on Initialize having
 * run first.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Acr.UserDialogs;

using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class ArbitraryPointViewModel : BaseRecentInfoListViewModel
    {
        /// <summary>
        /// Ordered list of rows to show; each entry pairs the label shown in the cell with the key
        /// looked up in the current-conditions JSON. The order here sets both the display order and
        /// the alternating cell colors, and the wind_speed entry is formatted specially in
        /// Initialize.
        /// </summary>
        static List<Dictionary<string, string>> ArbitraryLookup = new List<Dictionary<string, string>> {
            new Dictionary<string, string> {
                { "title", "Air Temperature"},
                { "variable", "air_temp"}
            },
            new Dictionary<string, string> {
                { "title", "Dew Point"},
                { "variable", "dew_point"}
            },
            new Dictionary<string, string> {
                { "title", "Relative Humidity"},
                { "variable", "relative_humidity"}
            },
            new Dictionary<string, string> {
                { "title", "Winds"},
                { "variable", "wind_speed"}
            },
            new Dictionary<string, string> {
                { "title", "Visibility"},
                { "variable", "visibility"}
            },
            new Dictionary<string, string> {
                { "title", "Last Hour Observed Rain"},
                { "variable", "liquid_acc_last_hour"}
            },
            new Dictionary<string, string> {
                { "title", "Last Hour Observed Sleet"},
                { "variable", "ice_acc_last_hour"}
            },
            new Dictionary<string, string> {
                { "title", "Last Hour Observed Snow"},
                { "variable", "snow_acc_last_hour"}
            },
            new Dictionary<string, string> {
                { "title", "Station Pressure"},
                { "variable", "station_pressure"}
            },
            new Dictionary<string, string> {
                { "title", "MSL Pressure"},
                { "variable", "msl_pressure"}
            },
            new Dictionary<string, string> {
                { "title", "Short Wave Radiation"},
                { "variable", "short_wave_radiation"}
            },
            new Dictionary<string, string> {
                { "title", "Long Wave Radiation"},
                { "variable", "long_wave_radiation"}
            },
        };

        private double _latitude;
        private double _longitude;
        private string _location;
        private string _icon;
        private string _iconDetails;

        public IMvxCommand FavoriteCommand { get; private set; }
        public IMvxCommand ShowForecastCommand { get; private set; }

        /// <summary>
        /// Coordinates as "latitude,longitude" text, built in Initialize and passed unchanged to
        /// both forecast views.
        /// </summary>
        private string Coord;

        /// <summary>
        /// Toggles favorite state for this point, keyed by the parameter's recent_key. It removes
        /// the entry if one exists, otherwise it stores the whole parameter object under that key.
        /// The event is raised after either branch so listeners can refresh.
        /// </summary>
        private async Task AlterFavorite()
        {
            if (await this.IsFavorite())
            {
                await this.FavoritesStore.DeleteAsync((string)this.Parameter["recent_key"]);
            }
            else
            {
                MDSSFavoritesItem favorite = new MDSSFavoritesItem((string)this.Parameter["recent_key"], this.Parameter);
                await this.FavoritesStore.UpsertAsync(favorite);
            }

            FavoriteAltered();
        }

        /// <summary>
        /// True when the favorites store returns an item for this point's recent_key.
        /// </summary>
        public async Task<bool> IsFavorite()
        {
            return ((await this.FavoritesStore.GetById((string)this.Parameter["recent_key"])) != null);
        }

        public delegate void FavoriteAlteredEvent(object sender, EventArgs args);
        public event FavoriteAlteredEvent FavoriteAlteredItem;
        /// <summary>
        /// Raises FavoriteAlteredItem with empty args; with no subscribers it does nothing.
        /// </summary>
        protected virtual void FavoriteAltered()
        {
            FavoriteAlteredItem?.Invoke(this, EventArgs.Empty);
        }

        public double Latitude
        {
            get { return this._latitude; }
            set
            {
                _latitude = value;
                RaisePropertyChanged(() => Latitude);
            }
        }
        public double Longitude
        {
            get { return this._longitude; }
            set
            {
                _longitude = value;
                RaisePropertyChanged(() => Longitude);
            }
        }
        public string Location
        {
            get { return this._location; }
            set
            {
                _location = value;
                RaisePropertyChanged(() => Location);
            }
        }
        public string Icon
        {
            get { return this._icon; }
            set
            {
                _icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }
        public string IconDetails
        {
            get { return this._iconDetails; }
            set
            {
                _iconDetails = value;
                RaisePropertyChanged(() => IconDetails);
            }
        }

        /// <summary>
        /// Tracks the screen visit with the signed-in email only when tracking is allowed, and
        /// wires both commands; no data is loaded here.
        /// </summary>
        public ArbitraryPointViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
			string email = (string)aggregatedService.AuthenticationService.GetCookieWebmdssAuthMeridian("email");
            if (this.CommonService.iOSCanTrack) { Segment.Analytics.Client.Track(email, "Mobile - Selected Arbitrary Point"); }

            ShowForecastCommand = new MvxAsyncCommand(async () =>
            {
                // Any answer other than "Table" or "Calendar" leaves the user on this screen.
                string viewSelected = await UserDialogs.ActionSheetAsync("Select View", "Cancel", null, null, new string[] { "Calendar", "Table" });
                if (viewSelected.Equals("Table"))
                {
                    // Both forecast views get the same parameter: the CyneDor view type plus the
                    // Coord string.
                    this.NavigationService.Navigate<TableViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0"));
                }
                else if (viewSelected.Equals("Calendar"))
                {
                    this.NavigationService.Navigate<CalViewModel, TableViewModelParameter>(new TableViewModelParameter(TableViewType.CyneDor, Coord, "0"));
                }
            });

            FavoriteCommand = new MvxCommand(async () =>
            {
                await this.AlterFavorite();
            });
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Coord is built from the raw JSON values with a comma between them; Latitude and
            // Longitude then hold the same values as doubles for binding.
            Coord = this.Parameter["latitude"]?.ToString() + "," + this.Parameter["longitude"]?.ToString();
            Latitude = (double)this.Parameter["latitude"];
            Longitude = (double)this.Parameter["longitude"];

            // CyneDor Any point call to get current conditions
            await this.GetFromApi(async () =>
            {
                // The same coordinates are passed here as float.
                await this.CyneDorDataSourceService.LoadCurrentConditions((float)this.Parameter["latitude"], (float)this.Parameter["longitude"]);

                //Display Title with closest location
                Location = this.CyneDorDataSourceService.GetLandmark();
                // The landmark is written into the parameter before the upsert below, so the
                // recent entry stored by the base Initialize is upserted again, this time also
                // carrying the landmark name.
                Parameter["landmark"] = this.CyneDorDataSourceService.GetLandmark();
                MDSSRecentItem recentItem = new MDSSRecentItem((string)this.Parameter["recent_key"], this.Parameter);
                await this.RecentStore.UpsertAsync(recentItem);

                // Prefers the precipitation icon and text; only when no precipitation icon path
                // comes back does it fall back to the cloud cover icon and text.
                string curIconPath = this.CyneDorDataSourceService.GetIconCurrent("precipitation_descriptor", "icon");
				string curIconPathText = this.CyneDorDataSourceService.GetIconCurrent("precipitation_descriptor", "text");
                if (curIconPath == null)
                {
                    curIconPath = this.CyneDorDataSourceService.GetIconCurrent("cloud_cover_descriptor", "icon");
					curIconPathText = this.CyneDorDataSourceService.GetIconCurrent("cloud_cover_descriptor", "text");
                }
                // Keeps the file name between the last slash and the last dot. For example, with
                // "img/rain.png" the slash is at 3, so the start is 4; the dot is at 8, so the
                // length is 8 - 4 = 4, giving "rain".
                Icon = curIconPath.Substring(curIconPath.LastIndexOf("/") + 1, curIconPath.LastIndexOf(".") - (curIconPath.LastIndexOf("/") + 1));
                IconDetails = curIconPathText;

                List<BaseCellViewModel> resp = new List<BaseCellViewModel>();

                JObject data = this.CyneDorDataSourceService.DataCurrent;
                // Row index used only to alternate colors: even rows are dark gray, odd rows light
                // gray. It counts every row, including the n/a ones, because it is incremented
                // after the try/catch.
                int e = 0;
                foreach (Dictionary<string, string> dict in ArbitraryLookup)
                {
                    try
                    {
                        if (dict["variable"].Equals("wind_speed"))
                        {
                            // The wind row reads "cardinal speed[ G gust] unit", e.g. "NNW 12 G 20
                            // mph".
                            string windSpeed = ((string)data[dict["variable"]]["value"]);
                            string windUnits = ((string)data[dict["variable"]]["unit"]);
                            string windGust = "";
                            // A missing wind_gust entry makes the indexer chain throw; the
                            // exception is swallowed so the row simply has no gust part.
                            try
                            {
                                windGust = " G " + ((string)data["wind_gust"]["value"]);
                            }
                            catch (Exception) { }
							string cardinal = ((string)data["descriptors"]["wind_direction_descriptor"]["text"]);
							// Shortens direction text to letters. "North-Northwest" loses its dash
							// to become "NorthNorthwest"; each "North" then becomes "N", giving
							// "NNwest"; finally "west" becomes "W", giving "NNW".
							cardinal = cardinal.Replace("-", "").Replace("North", "N").Replace("north", "N")
								.Replace("South", "S").Replace("south", "S").Replace("East", "E")
								.Replace("east", "E").Replace("West", "W").Replace("west", "W");
                            resp.Add(new AlternatingInfoCellViewModel(dict["title"], 
                                                                      cardinal + " " + windSpeed + windGust + " " + windUnits, 
                                                                      null,
                                                                      e % 2 == 0 ? Constants.CellDarkGray : Constants.CellLightGray));
                        }
                        else
                        {
                            // Other rows show "value unit". If the variable key is absent,
                            // indexing the null token throws and the catch below shows "n/a".
                            resp.Add(new AlternatingInfoCellViewModel(dict["title"], 
                                                                      data[dict["variable"]]["value"]?.ToString() + " " + 
                                                                      data[dict["variable"]]["unit"]?.ToString(), 
                                                                      null,
                                                                      e % 2 == 0 ? Constants.CellDarkGray : Constants.CellLightGray));
                        }
                    }
                    catch (Exception)
                    {
                        // A failure in either branch still yields a row with the same title and
                        // color slot, so the list has one row per lookup entry.
                        resp.Add(new AlternatingInfoCellViewModel(dict["title"], 
                                                                  "n/a",
                                                                  null,
                                                                  e % 2 == 0 ? Constants.CellDarkGray : Constants.CellLightGray));
                    }
                    ++e;
                }

                // Assigning a new collection also recomputes IsEmpty in the base setter.
                this.ListItems = new MvxObservableCollection<BaseCellViewModel>(resp);
            });
        }
    }
}
