/*
 * Builds the side menu as a list of cell view models and handles the header's close and logout
 * actions. Prepare adds the header, then a region picker for Meridian users, then Settings. In
 * main mode it adds Search, Make Report when allowed, and Help, followed by the operator-mode rows
 * that match the group configuration and the current AppMode. Most row actions navigate and then
 * publish a CloseMenuMessage. Mode and truck changes restart at InitializeViewModel. ListItems is
 * assigned only in Prepare, so later configuration changes appear only after Prepare runs again.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MDSS_Project.Tools.Resources;
using MvvmCross;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using System;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace MDSS_Project {
	public class MenuViewModel : BaseListViewModel {
		public IMvxCommand LogoutCommand { get; private set; }
		public IMvxCommand CloseMenuCommand { get; private set; }

		public MenuViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService) {
			LogoutCommand = new MvxAsyncCommand(LogoutAsync);
			CloseMenuCommand = new MvxCommand(CloseMenu);
		}

		/// <summary>
		/// This function will close the menu
		/// </summary>
		private void CloseMenu() {
			// The menu is closed by publishing a message through the Messenger, not by navigation.
			Messenger.Publish(new CloseMenuMessage(this));
		}

		/// <summary>
		/// This function will perform a logout and navigates to the login page
		/// </summary>
		private async Task LogoutAsync() {
			// If PerformLogout returns false, nothing happens and the menu stays open.
			if (AuthenticationService.PerformLogout()) {
				CloseMenu();
				await NavigationService.Navigate<InitializeViewModel>();
			}
		}


		/// <summary>
		/// Main point of action in this viewmodel.  It builds the menu cells that will be displayed
		/// to the user.
		/// </summary>
		public override void Prepare() {
			base.Prepare();
			//build the table data
			var mainList = new List<BaseCellViewModel>();
			//add the headder of the menu
			mainList.Add(new MenuHeaderCellViewModel(CloseMenuCommand, LogoutCommand));

			// The keys of RegionSelectConf become the action sheet labels, and each key's value is
			// the group id stored in MeridianGroup.
			if (AuthenticationService.IsMeridianUser()) {
				JObject regions = CommonService.RegionSelectConf;
				List<string> map = new List<string>();
				foreach (var x in regions) {
					map.Add(x.Key);
				}
				mainList.Add(new MenuItemCellViewModel(AppResources.RegionSelect, Constants.icon_check, typeof(GeneralSettingsViewModel), async (IViewModelDestination arg) => {
					string newRegion = await UserDialogs.ActionSheetAsync("Select Region", "Cancel", null, null, map.ToArray());
					// Choosing "Cancel" leaves every setting unchanged. The menu is closed in
					// either case.
					if(!newRegion.Equals("Cancel")) {
						// The order matters: the group is set and saved, route overlays are reset,
						// and only then is group-specific data reloaded under the new group.
						CommonService.MeridianGroup = (string)regions[newRegion];
						CommonService.SavePreferences();
						Mvx.Resolve<IMDSSharedRouteOverlayService>().Reset();

						await GetFromApi(async () => {
							await InitializationService.ResetGroupSpecificData();
						}, null, true);
					}
					CloseMenu(); }));
			}

			mainList.Add(new MenuItemCellViewModel(AppResources.Settings, Constants.icon_settings, typeof(GeneralSettingsViewModel), async (IViewModelDestination arg) => {
				// Navigation is started without being awaited, so CloseMenu runs right after it
				// begins.
				NavigationService.Navigate<GeneralSettingsViewModel>();
				CloseMenu(); }));

			if (CommonService.AppMode.Equals(CommonService.MainMode)) {
				mainList.Add(new MenuItemCellViewModel(AppResources.Search, Constants.icon_list_blue, typeof(SearchViewModel), async (IViewModelDestination arg) => {
					NavigationService.Navigate<SearchViewModel>();
					CloseMenu(); }));
				// The report row is shown when the key is absent or set to false, and hidden only
				// when it is true.
				if (!CommonService.GroupConf.ContainsKey("manual_reporting_disabled") || !(bool)CommonService.GroupConf["manual_reporting_disabled"]) {
					mainList.Add(new MenuItemCellViewModel(AppResources.Make_Report, Constants.icon_table_blue, typeof(ManualReportViewModel), async (IViewModelDestination arg) => {
						try {
							NavigationService.Navigate<ManualReportViewModel>();
							CloseMenu();
						} catch (Exception) {
							// ignored
						}
					}));
				}

				mainList.Add(new MenuItemCellViewModel(AppResources.Help, Constants.icon_help, typeof(HelpViewModel), async (IViewModelDestination arg) => {
					try {
						NavigationService.Navigate<HelpViewModel, JObject>(CommonService.HelpConf);
						CloseMenu();
					} catch (Exception) {
						// ignored
					}
				}));
			}
			// The null check comes before the bool cast. This row appears only in main mode, and
			// the two rows below appear only in operator mode.
			if (CommonService.GroupConf["operator_mode_enabled"] != null && (bool)CommonService.GroupConf["operator_mode_enabled"] && CommonService.AppMode.Equals(CommonService.MainMode)) {
				mainList.Add(new MenuItemCellViewModel(AppResources.SwitchToOperatorMode, Constants.icon_check, typeof(HelpViewModel), async (IViewModelDestination arg) => {
					try {
						CommonService.AppMode = CommonService.OperatorMode;
						CommonService.SavePreferences();
						await NavigationService.Navigate<InitializeViewModel>();
						CloseMenu();
					} catch (Exception) {
						// ignored
					}
				}));
			}
			if (CommonService.GroupConf["operator_mode_enabled"] != null && (bool)CommonService.GroupConf["operator_mode_enabled"] && CommonService.AppMode.Equals(CommonService.OperatorMode)) {
				mainList.Add(new MenuItemCellViewModel(AppResources.SwitchTruck, Constants.icon_no_content, typeof(HelpViewModel), async (IViewModelDestination arg) => {
					try {
						// Stops operator mode and clears both the truck and the vendor ident while
						// leaving AppMode as it is, then restarts at InitializeViewModel.
						CommonService.StopOperatorMode();
						CommonService.CurrentOperatorTruck = "";
						CommonService.CurrentOperatorTruckVendor = "";
						await NavigationService.Navigate<InitializeViewModel>();
						CloseMenu();
					} catch (Exception) {
						// ignored
					}
				}));

				mainList.Add(new MenuItemCellViewModel(AppResources.SwitchToMainMode, Constants.icon_no_content, typeof(HelpViewModel), async (IViewModelDestination arg) => {
					try {
						CommonService.StopOperatorMode();
						CommonService.AppMode = CommonService.MainMode;
						CommonService.SavePreferences();
						await NavigationService.Navigate<InitializeViewModel>();
						CloseMenu();
					} catch (Exception) {
						// ignored
					}
				}));
			}
			// The whole collection is replaced rather than changed item by item.
			ListItems = new MvxObservableCollection<BaseCellViewModel>(mainList);

		}

		private Task NavigateToTable(IViewModelDestination obj) {
			// The cast throws if the destination's ParameterValue is not a
			// TableViewModelParameter.
			return NavigationService.Navigate<TableViewModel, TableViewModelParameter>((TableViewModelParameter)obj.ParameterValue);
		}
	}
}
