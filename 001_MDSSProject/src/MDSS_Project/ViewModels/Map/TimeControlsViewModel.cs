/*
 * Shows the map's playback settings as a list and lets the user change them. The static option
 * tables pair a stored key with the title the user sees. GetItems reads the current keys from
 * CommonService, shows their titles and rebuilds the whole list. Selecting a playback cell opens
 * an action sheet of titles, maps the chosen title back to its key, stores the key and rebuilds
 * the list. Selecting a switch cell flips a boolean preference and updates that cell in place.
 * Changes stay in CommonService until the view disappears, when SavePreferences is called.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MDSS_Project
{
	/// <summary>
	/// One playback row. ItemSelectedAsync matches on Title to choose an option table, so Title
	/// must stay exactly "Loop", "Speed" or "Interval".
	/// </summary>
	public class TimeControlsCellViewModel : BaseCellViewModel
	{
		public TimeControlsCellViewModel(string title, string value)
		{
			Title = title;
			Value = value;
		}

		private string _title;
		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		private string _value;
		public string Value
		{
			get { return _value; }
			set
			{
				_value = value;
				RaisePropertyChanged(() => Value);
			}
		}
	}

	public class TimeControlsViewModel : BaseListViewModel
	{
		/// <summary>
		/// Each key holds two comma-separated numbers, and the title names the span they cover; for
		/// example "-21600,0" is shown as "6 Hour Historical". CommonService.MapLoop stores the
		/// key, and the user sees the title.
		/// </summary>
		public static List<Dictionary<string, string>> LoopOptions = new List<Dictionary<string, string>>
		{
			new Dictionary<string, string>() { { "key", "-86400,0" }, { "title", "24 Hour Historical" } },
			new Dictionary<string, string>() { { "key", "-21600,0" }, { "title", "6 Hour Historical" } },
			new Dictionary<string, string>() { { "key", "-7200,0" }, { "title", "2 Hour Historical" } },
			new Dictionary<string, string>() { { "key", "0,7200" }, { "title", "2 Hour Forecast" } },
			new Dictionary<string, string>() { { "key", "0,21600" }, { "title", "6 Hour Forecast" } },
			new Dictionary<string, string>() { { "key", "0,86400" }, { "title", "24 Hour Forecast" } }
		};

		public static List<Dictionary<string, string>> SpeedOptions = new List<Dictionary<string, string>>
		{
			new Dictionary<string, string>() { { "key", "500" }, { "title", "Slow" } },
			new Dictionary<string, string>() { { "key", "300" }, { "title", "Moderate" } },
			new Dictionary<string, string>() { { "key", "100" }, { "title", "Fast" } }
		};

		public static List<Dictionary<string, string>> IntervalOptions = new List<Dictionary<string, string>>
		{
			new Dictionary<string, string>() { { "key", "600" }, { "title", "10 Minute" } },
			new Dictionary<string, string>() { { "key", "3600" }, { "title", "1 Hour" } },
		};

		public override bool HandleSelection => true;

		public TimeControlsViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{
			this.CcloseCommand = new MvxCommand(() => NavigationService.Close(this));
		}

		public IMvxCommand CcloseCommand { get; private set; }

		public override void Prepare()
		{
			base.Prepare();
		}

		/// <summary>
		/// Nothing is loaded here. The list is built in ViewAppearing instead, so it shows the
		/// stored settings each time the view appears.
		/// </summary>
		public override Task Initialize()
		{
			return ReloadDataAsync();
		}

		protected override async Task ReloadDataAsync()
		{
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			GetItems();
		}

		public override void ViewDisappearing()
		{
			base.ViewDisappearing();

			// Selections and toggles only change CommonService in memory, and this is where they
			// are saved.
			CommonService.SavePreferences();
		}

		private void GetItems()
		{
			List<BaseCellViewModel> items = new List<BaseCellViewModel>();

			items.Add(new SectionHeaderCellViewModel("Playback Options"));
			// First throws if the stored key matches no option, so MapLoop, MapSpeed and
			// MapInterval must each hold one of the keys in the tables above.
			items.Add(new TimeControlsCellViewModel("Loop", LoopOptions.First(v => v["key"].Equals(CommonService.MapLoop))["title"]));
			items.Add(new TimeControlsCellViewModel("Speed", SpeedOptions.First(v => v["key"].Equals(CommonService.MapSpeed))["title"]));
			items.Add(new TimeControlsCellViewModel("Interval", IntervalOptions.First(v => v["key"].Equals(CommonService.MapInterval))["title"]));

			items.Add(new SectionHeaderCellViewModel("Other Options"));
			items.Add(new MapSettingsSwitchCellViewModel("Route Borders", null, CommonService.MapRouteBorder));

			ListItems = new MvvmCross.ViewModels.MvxObservableCollection<BaseCellViewModel>(items);
		}

		public async override Task ItemSelectedAsync(BaseCellViewModel cell)
		{
			// GetType is compared exactly, so a subclass of either cell type matches neither
			// branch and nothing happens.
			if (cell.GetType() == typeof(TimeControlsCellViewModel))
			{
				TimeControlsCellViewModel model = (TimeControlsCellViewModel)cell;

				List<Dictionary<string, string>> options = null;
				if (model.Title.Equals("Loop"))
				{
					options = LoopOptions;
				}
				else if (model.Title.Equals("Speed"))
				{
					options = SpeedOptions;
				}
				else if (model.Title.Equals("Interval"))
				{
					options = IntervalOptions;
				}

				if (options == null)
				{
					return;
				}

				List<string> items = new List<string>();
				foreach (Dictionary<string, string> item in options)
				{
					items.Add(item["title"]);
				}

				// The action sheet returns the tapped title or the cancel text. The title is then
				// mapped back to its key with First, so titles within one table must be distinct.
				string result = await UserDialogs.ActionSheetAsync(model.Title, "Cancel", null, null, items.ToArray());

				if (result != "Cancel")
				{
					string key = options.First(v => v["title"].Equals(result))["key"];

					if (model.Title.Equals("Loop"))
					{
						CommonService.MapLoop = key;
					}
					else if (model.Title.Equals("Speed"))
					{
						CommonService.MapSpeed = key;
					}
					else if (model.Title.Equals("Interval"))
					{
						CommonService.MapInterval = key;
					}

					// Rebuilding replaces every cell, so the tapped row shows the newly chosen
					// title.
					GetItems();
				}
			}
			else if (cell.GetType() == typeof(MapSettingsSwitchCellViewModel))
			{
				MapSettingsSwitchCellViewModel model = (MapSettingsSwitchCellViewModel)cell;

				if (model.Title.Equals("Rotation Enabled"))
				{
					CommonService.MapRotateEnabled = !CommonService.MapRotateEnabled;
					// After the toggle, On is set from the stored value, so the switch and the
					// preference stay in step without a rebuild.
					model.On = CommonService.MapRotateEnabled;
				}
				else if (model.Title.Equals("Tilt Enabled"))
				{
					CommonService.MapTiltEnabled = !CommonService.MapTiltEnabled;
					model.On = CommonService.MapTiltEnabled;
				}
				else if (model.Title.Equals("Route Borders"))
				{
					CommonService.MapRouteBorder = !CommonService.MapRouteBorder;
					model.On = CommonService.MapRouteBorder;
				}
			}
		}
	}
}
