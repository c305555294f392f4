/*
 * Backs a daily forecast calendar for one place. On initialize it parses two comma-separated
 * numbers from the navigation parameter, has the data source service load forecast data for them,
 * then sets DataReady and raises CalendarReadyItem. The getters read one period at a time from
 * that loaded data. An even period means the "day" half and an odd one the "night" half of the
 * date the service maps the period to. They turn raw values and units into display strings and
 * assume loading has finished.
 */
using System;
using System.Threading.Tasks;

using MvvmCross.Logging;
using MvvmCross.Navigation;

using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MDSS_Project.Models.Messages;
using MDSS_Project.Models;

using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class CalViewModel : BaseViewModel<TableViewModelParameter>
	{
        /// <summary>
        /// Set only after LoadData completes; stays false if loading throws.
        /// </summary>
        public bool DataReady = false;

        public CalViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{

		}

        public override async Task Initialize()
        {
            await base.Initialize();

            // Loading is started without awaiting, so Initialize returns before the data is ready;
            // CalendarReadyItem tells listeners when it is.
            LoadCalendarData();
        }

        private async Task LoadCalendarData()
        {

            await GetFromApi(async () =>
            {
                

                // SegmentIdent must hold two comma-separated numbers, e.g. "44.9,-93.2" gives
                // 44.9f and -93.2f. Parsing follows the current culture, and a malformed value
                // throws into GetFromApi's error handling.
                string[] latlng = Parameter.SegmentIdent.Split(',');
                await CyneDorDataSourceService.LoadData(float.Parse(latlng[0]), float.Parse(latlng[1]));
                DataReady = true;
               
                // Raised only after a successful load and still inside the API wrapper, so an
                // exception from a listener is also caught there.
                CalendarReady();

            });

        }

        public delegate void CalendarReadyEvent(Object sender, EventArgs args);

        /// <summary>
        /// Listeners can call the getters below once this event fires.
        /// </summary>
        public event CalendarReadyEvent CalendarReadyItem;
        protected virtual void CalendarReady()
        {
            CalendarReadyItem?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Even periods read air_temp_max from the day half, odd ones air_temp_min from the night
        /// half. The value, " º" and the unit are joined, e.g. "34" and "F" give "34 ºF".
        /// </summary>
        public string GetAirTemp(int period)
        {
            return CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period %  2 == 0 ? "day" : "night",
            (period % 2 == 0) ? "air_temp_max" : "air_temp_min",
            "value") + " º" +
            CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            (period % 2 == 0) ? "air_temp_max" : "air_temp_min",
            "unit");
        }

        public string GetIconName(int period)
        {
            var icon = CyneDorDataSourceService.GetIcon(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "precipitation_descriptor",
            "icon");
            // The precipitation icon is preferred; when the service returns null for it, the cloud
            // cover icon is used.
            if(icon == null)
            {
                icon = CyneDorDataSourceService.GetIcon(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
                                        "cloud_cover_descriptor",
                                        "icon");
            }
            // Keeps the file name between the last '/' and the last '.', e.g. "icons/day/rain.png"
            // becomes "rain". The path must contain a '.' after its last '/'.
            icon = icon.Substring(icon.LastIndexOf('/') + 1, icon.LastIndexOf('.') - (icon.LastIndexOf('/') + 1));
            return icon;
        }
        public string GetProbabilityText(int period)
        {
            var strVal = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "precip_prob",
            "value");
            // Rounds to the nearest multiple of 5, e.g. 37 becomes 35 and 38 becomes 40. An exact
            // half step such as 12.5 gives a quotient of 2.5, which rounds to the even 2, giving
            // 10.
            float val = float.Parse(strVal);
            val = (float)Math.Round(val / 5f) * 5;
            return val.ToString() + " " + CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "precip_prob",
            "unit");
        }
        public string GetProbabilityDescriptionText(int period)
        {
            // Uses the same choice as GetIconName, precipitation first and cloud cover as
            // fallback, but returns the descriptor text instead of the icon path.
            bool precip = true;
            if(CyneDorDataSourceService.GetIcon(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "precipitation_descriptor",
            "icon") == null)
            {
                precip = false;
            }
            return CyneDorDataSourceService.GetIcon(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            (precip) ? "precipitation_descriptor" : "cloud_cover_descriptor",
            "text");
        }
        public string GetWinds(int period)
        {
            var dir = CyneDorDataSourceService.GetIcon(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "wind_direction_descriptor",
            "text");
            // Removes hyphens, then shortens the compass words, e.g. "North-West" becomes
            // "NorthWest" and then "NW".
            dir = dir.Replace("-","").Replace("North", "N").Replace("north", "N").Replace("South", "S").Replace("south", "S").Replace("East", "E").Replace("east", "E").Replace("West", "W").Replace("west", "W");
            var speedval = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "wind_speed_max",
            "value");
            var speedunit = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "wind_speed_max",
            "unit");
            var gustval = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
            "wind_gust_max",
            "value");
            // A gust of "n/a" is dropped, leaving two spaces before the unit. Otherwise it is
            // prefixed with " G ", so speed 15 with gust 25 gives "NW @ 15 G 25 " followed by the
            // unit.
            if(gustval.Equals("n/a"))
            {
                gustval = " ";
            }
            else
            {
                gustval = " G " + gustval;
            }
            return dir + " @ " + speedval + gustval +" " + speedunit;
           
        }
        public string GetPrecip(int period)
        {
            bool snow = true;
            
            var snowStrVal = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
                                            "snow_acc_period",
                                            "value");
            var unit = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
                                            "snow_acc_period",
                                            "unit");
            // Snow accumulation is checked first. Only when it is zero or less does the method
            // switch to liquid precipitation, taking that value's unit as well.
            float val = float.Parse(snowStrVal);
            if(val <= 0)
            {
                snow = false;
                var strVal = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
                                                "precip_acc_period",
                                                "value");
                unit = CyneDorDataSourceService.GetDailyVariable(CyneDorDataSourceService.GetDate(period), period % 2 == 0 ? "day" : "night",
                                                "precip_acc_period",
                                                "unit");
                val = float.Parse(strVal);
            }
            // Returns null when neither snow nor precipitation is above zero. For example, snow
            // "0" and precip "0.3" give "Total Precip: 0.3 " followed by the precipitation unit.
            if(val > 0)
            {
                return (snow ? "Total Snow: " : "Total Precip: ") + val.ToString() + " " + unit;
            }

            return null;
        }

    }
}
