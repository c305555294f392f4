/*
 * Lets an operator pick a time window and fetch an end-of-shift report for the current truck, then
 * turns the returned JSON into an HTML string for display. The constructor presets the window to
 * run from eight hours before the start of the current hour up to the moment of loading. The two
 * selection methods let the user change either end from a 25-hour list built by GetTimes.
 * RequestReport checks the window, calls the truck service, orders the route keys with
 * GetSortedRouteIdsByTime, builds a summary table plus a detail section per route, stores the
 * result in EosReportText and notifies the optional listener.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using System.Collections.Generic;
using Acr.UserDialogs;
using Newtonsoft.Json;
using MvvmCross.Plugin.Location;
using Newtonsoft.Json.Linq;
using System.ComponentModel;

namespace MDSS_Project
{
	public class EndOfShiftViewModel : BaseViewModel
	{
		/// <summary>
		/// Optional callback told when EosReportText has been set, whether to a report or to the
		/// nothing-to-report text; null means no one is notified.
		/// </summary>
		private IEndOfShiftInterface EosListener = null;

		public void SetEosListener(IEndOfShiftInterface listener)
        {
			this.EosListener = listener;
        }

		public IMvxCommand ChangeStartHourCommand { get; private set; }
		public IMvxCommand ChangeEndHourCommand { get; private set; }
		public IMvxCommand RequestReportCommand { get; private set; }

		/// <summary>
		/// Label for the end time that stands for PageLoadedUnix, not for the clock at the moment
		/// of the request.
		/// </summary>
		private static readonly string Now = "Now";

		private string _startTimeText = "Select";
		public string StartTimeText
		{
			get { return _startTimeText; }
			set
			{
				_startTimeText = value;
				RaisePropertyChanged(() => StartTimeText);
			}
		}

		private string _endTimeText = "Select";
		public string EndTimeText
		{
			get { return _endTimeText; }
			set
			{
				_endTimeText = value;
				RaisePropertyChanged(() => EndTimeText);
			}
		}

		private string _eosReportText = "Select";
		public string EosReportText
		{
			get { return _eosReportText; }
			set
			{
				_eosReportText = value;
				RaisePropertyChanged(() => EosReportText);
			}
		}

		private static readonly string NothingToReport = "Nothing To Report.";

		/// <summary>
		/// Unix seconds captured once in the constructor; every hour list and the "Now" choice are
		/// measured from it, so the choices do not shift while the view stays open.
		/// </summary>
		private long PageLoadedUnix = -1;

		/// <summary>
		/// A value of -1 marks a time as unset; RequestReport checks for it before calling the
		/// service.
		/// </summary>
		private long ReportStartTime = -1;
		private long ReportEndTime = -1;

		public EndOfShiftViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{
			this.PageLoadedUnix = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
			this.ReportEndTime = PageLoadedUnix;
			this.EndTimeText = Now;
			// Rounds the load time down to a whole hour; e.g. 1000000 % 3600 = 2800, giving
			// 997200, and the default start becomes 997200 - 28800 (8 hours) = 968400.
			long endOfCurrentHour = PageLoadedUnix - (PageLoadedUnix % 3600);
			this.ReportStartTime = endOfCurrentHour - 28800;
			this.StartTimeText = DateUtil.GetQuickDayHourString(ReportStartTime);
			// The lambdas call async void methods without awaiting them, so each command's task
			// completes as soon as the dialog is started.
			ChangeStartHourCommand = new MvxAsyncCommand(async () => { this.SelectStartHour(); });
			ChangeEndHourCommand = new MvxAsyncCommand(async () => { this.SelectEndHour(); });
			RequestReportCommand = new MvxAsyncCommand(async () => { this.RequestReport(); });
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override Task Initialize()
		{
			return base.Initialize();
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
		}

		/// <summary>
		/// Builds 25 label/timestamp pairs, one per whole hour, newest first: from the rounded load
		/// hour back through 24 hours, e.g. 997200, 993600, down to 910800.
		/// </summary>
		private List<Tuple<string, long>> GetTimes()
		{
			List<Tuple<string, long>> items = new List<Tuple<string, long>>();
			long endOfCurrentHour = PageLoadedUnix - (PageLoadedUnix % 3600);
			for (long i = 0; i < 25; i++)
			{
				long hourStart = endOfCurrentHour - i * 3600;
				string dayHourString = DateUtil.GetQuickDayHourString(hourStart);
				items.Add(new Tuple<string, long>(dayHourString, hourStart));
			}
			return items;
		}

		private async void SelectStartHour()
		{
			var items = GetTimes();
			List<string> itemsS = new List<string>();
			foreach (var item in items)
			{
				itemsS.Add(item.Item1);
			}
			string[] choices = itemsS.ToArray();
			// The choices are labels only, so the chosen label is mapped back to its timestamp by
			// searching the list below.
			var rhString = await UserDialogs.ActionSheetAsync("Report Start Time", "Cancel", null, null, choices);
			if (rhString.Equals("Cancel"))
			{
				return;
			}
			// The first matching label wins, which is the most recent hour if two hours ever
			// format to the same label.
			foreach (var item in items)
			{
				if (rhString.Equals(item.Item1))
				{
					this.ReportStartTime = item.Item2;
					break;
				}
			}
			this.StartTimeText = rhString;
		}

		private async void SelectEndHour()
		{
			var items = GetTimes();
			List<string> itemsS = new List<string>();
			foreach (var item in items)
			{
				itemsS.Add(item.Item1);
			}
			// "Now" is placed at the top of the end-time choices, so the end can also be the load
			// moment itself rather than a whole hour.
			itemsS.Insert(0, Now);
			string[] choices = itemsS.ToArray();
			var eString = await UserDialogs.ActionSheetAsync("Report End Time", "Cancel", null, null, choices);
			if (eString.Equals("Cancel"))
			{
				return;
			}
			if (eString.Equals("Now"))
            {
				ReportEndTime = PageLoadedUnix;
            }
			else
            {
				foreach (var item in items)
				{
					if (eString.Equals(item.Item1))
					{
						this.ReportEndTime = item.Item2;
						break;
					}
				}
            }
			this.EndTimeText = eString;
		}

		private async void RequestReport()
		{
			// The order of checks gives the most specific message first; the last check rejects an
			// empty or reversed window, e.g. a start and end that both pick the same hour.
			if (ReportStartTime == -1 && ReportEndTime == -1)
			{
				await UserDialogs.AlertAsync("Please Specify Report Start and End Time.");
				return;
			} else if (ReportStartTime == -1)
            {
				await UserDialogs.AlertAsync("Please Specify Report Start Time.");
				return;
			} else if (ReportEndTime == -1)
            {
				await UserDialogs.AlertAsync("Please Specify Report End Time.");
				return;
			}
			else if (ReportStartTime >= ReportEndTime)
			{
				await UserDialogs.AlertAsync("Report End Time must be after Report Start Time.");
				return;
			}

			await base.GetFromApi(async () => {
				var response = await this.TruckService.GetEndOfShift(ReportStartTime, ReportEndTime, (string)CommonService.GroupConf["region"], CommonService.CurrentOperatorTruck);
				// The response is keyed by truck; a missing entry casts to null and is shown as
				// the nothing-to-report text.
				var truckReport = ((JObject)response[CommonService.CurrentOperatorTruck]);

				if (truckReport == null)
				{
					EosReportText = NothingToReport;
					if (EosListener != null)
					{
						EosListener.EndOfShiftLoaded();
					}
					return;
				}

				// Both the table and the detail sections use this order: "overall" first, routes
				// by total miles, "other" last.
				List<string> routesSortedById = GetSortedRouteIdsByTime(truckReport);

				string html = "<div style=\"text-align: center\">Requested Timeframe</div>";
				html += "<div style=\"text-align:center; margin-bottom: 16px; \">" + truckReport["overall"]["Query Start Time"]?.ToString() + " to " + truckReport["overall"]["Query End Time"]?.ToString() + "</div>";

				html += "<table style=\"border-collapse: collapse;\">";
					html += "  <tr>";
					html += "    <th>";
					html += "      Route";
					html += "    </th>";
					html += "    <th>";
					html += "      Miles";
					html += "    </th>";
					html += "    <th>";
					html += "      Hours";
					html += "    </th>";
					html += "    <th>";
					html += "      Materials";
					html += "    </th>";
					html += "  </tr>";
				       foreach (string item in routesSortedById)
				       {
					html += "<tr >";
					string val;
					// "overall" and "other" are reserved keys shown as All and Other; any other
					// key is looked up as a route id, and a failed lookup shows Unknown.
					if (item.Equals("overall"))
					{
						val = "All";
					} else if (item.Equals("other"))
                    {
						val = "Other";
                    } else
                    {
						try
						{
							JObject routeViewData = this.RouteViewService.GetRouteViewMetadataForRoute(item);
							val = routeViewData["route_name"]?.ToString() + ": " + routeViewData["route_description"]?.ToString();
						} catch (Exception)
                        {
							val = "Unknown";
						}
					}
					html += "  <td style=\"border-top:2px solid gray;\">";
					html += "    " + val;
					html += "  </td>";

					html += "  <td style=\"border-top:2px solid gray;\">";
					// Rounds to two decimals, e.g. 12.3456 becomes 1234.56, rounds to 1235 and is
					// shown as 12.35.
					html += Math.Round((float)truckReport[item]["Miles Driven"] * 100) / 100;
					html += "  </td>";

					html += "  <td style=\"border-top:2px solid gray;\">";
					html += Math.Round((float)truckReport[item]["Hours Driven"] * 100) / 100;
					html += "  </td>";

					html += "  <td style=\"border-top:2px solid gray;\">";
					JObject truckReportItemPractices = ((JObject)truckReport[item]["practices"]);
					// Each practice shows its value before its name, one per line; an empty
					// practices object shows None.
					if (truckReportItemPractices.Count > 0)
					{
						foreach (KeyValuePair<string, JToken> kv in truckReportItemPractices)
						{
							html += kv.Value?.ToString() + " " + kv.Key + "<br/>";
						}
					} else
                    {
						html += "None";
                    }
					
					html += "  </td>";

					html += "</tr>";
				}
				html += "</table>";
				// A second pass over the same keys adds a detailed section per route, repeating
				// the label logic above; these figures are printed as returned, without rounding.
				foreach (string item in routesSortedById)
				{
					html += "<div style=\"margin-top:32px; border-top: 4px solid gray; \">";
					string val;
					if (item.Equals("overall"))
					{
						val = "All";
					}
					else if (item.Equals("other"))
					{
						val = "Other";
					}
					else
					{
						try
						{
							JObject routeViewData = this.RouteViewService.GetRouteViewMetadataForRoute(item);
							val = routeViewData["route_name"]?.ToString() + ": " + routeViewData["route_description"]?.ToString();
						}
						catch (Exception)
						{
							val = "Unknown";
						}
					}
					html += "  <div style=\"text-align: center\">";
					html += "    " + val;
					html += "  </div>";

					html += "  <div style=\"text-align: center\">";
					html += "Time Span of Reports";
					html += "  </div>";
					html += "  <div style=\"text-align: center; margin-bottom: 24px;\">";
					html += truckReport[item]["Earliest Report Time"]?.ToString() + " to " + truckReport[item]["Latest Report Time"]?.ToString();
					html += "  </div>";

					html += "  <div>";
					html += "    Miles / Hours";
					html += "    <ul>";
					html += "    <li>";
					// "--&gt;" is the HTML entity for the arrow character pair, so it shows as
					// "-->" in the rendered text.
					html += "Driven --&gt; " + truckReport[item]["Miles Driven"]?.ToString() + " / " + truckReport[item]["Hours Driven"]?.ToString();
					html += "    </li>";
					html += "    <li>";
					html += "Plowed --&gt; " + truckReport[item]["Miles Plowed"]?.ToString() + " / " + truckReport[item]["Hours Plowed"]?.ToString();
					html += "    </li>";
					html += "    <li>";
					html += "Applied --&gt; " + truckReport[item]["Miles Applied"]?.ToString() + " / " + truckReport[item]["Hours Applied"]?.ToString();
					html += "    </li>";
					html += "    </ul>";
					html += "    Material Usage";
					html += "    <ul>";
					JObject truckReportItemPractices = ((JObject)truckReport[item]["practices"]);
					if (truckReportItemPractices.Count > 0)
					{
						foreach (KeyValuePair<string, JToken> kv in truckReportItemPractices)
						{
							html += "<li>";
							html += "\"" + kv.Key + "\" --&gt; " + kv.Value?.ToString();
							html += "</li>";
						}
					} else
                    {
						html += "<li>";
						html += "None";
						html += "</li>";
					}
					html += "    </ul>";
					html += "    Component Material Usage";
					html += "    <ul>";
					// Component materials come from the "materials" object and use the same None
					// rule as the practices list above.
					JObject truckReportItemMaterials = ((JObject)truckReport[item]["materials"]);
					if (truckReportItemMaterials.Count > 0)
					{
						foreach (KeyValuePair<string, JToken> kv in truckReportItemMaterials)
						{
							html += "<li>";
							html += "\"" + kv.Key + "\" --&gt; " + kv.Value?.ToString();
							html += "</li>";
						}
					}
					else
					{
						html += "<li>";
						html += "None";
						html += "</li>";
					}
					html += "    </ul>";
					html += "  </div>";
					html += "</div>";
				}

				// The listener is called only after EosReportText holds the finished HTML, so it
				// can read the complete report.
				EosReportText = html;
				if (EosListener != null)
				{
					EosListener.EndOfShiftLoaded();
				}
			}, null, true, "RequestReport", true);
		}

		/// <summary>
		/// Sorts the keys of the truck report so "overall" comes first, "other" comes last, and
		/// route ids fall between them in descending order of driven plus applied plus plowed
		/// miles, each total rounded to two decimals. For example, totals of 10.5 for A and 3.2 for
		/// B give overall, A, B, other.
		/// </summary>
		private List<string> GetSortedRouteIdsByTime(JObject data)
		{
			List<string> vals = new List<string>();
			foreach (KeyValuePair<string, JToken> entry in data)
			{
				vals.Add(entry.Key);
			}
			vals.Sort(delegate (string a, string b)
			{
				if (a.Equals("overall") && b.Equals("other"))
				{
					return -1;
				}
				if (a.Equals("overall") && b.Equals("other"))
				{
					return 1;
				}
				// These checks run before any miles are read, so the reserved keys never need mile
				// fields for sorting.
				if (a.Equals("other"))
				{
					return 1;
				}
				if (b.Equals("other"))
				{
					return -1;
				}
				if (a.Equals("overall"))
				{
					return -1;
				}
				if (b.Equals("overall"))
				{
					return 1;
				}
				JObject aObj = (JObject)data[a];
				JObject bObj = (JObject)data[b];
				double aVal = Math.Round(((float)aObj["Miles Driven"] + (float)aObj["Miles Applied"] + (float)aObj["Miles Plowed"]) * 100) / 100;
				double bVal = Math.Round(((float)bObj["Miles Driven"] + (float)bObj["Miles Applied"] + (float)bObj["Miles Plowed"]) * 100) / 100;
				if (aVal > bVal)
				{
					return -1;
				}
				else if (bVal > aVal)
				{
					return 1;
				}
				else
				{
					// Equal totals return 0, and List.Sort is not stable, so routes with tied
					// mileage have no fixed order.
					return 0;
				}
			});
			return vals;
		}
	}
}
