/*
 * Lists the group's trucks for operator mode and starts or resumes operator mode with the chosen
 * truck. Initialize builds the cells once. It keeps the full list in TruckCells and a map from
 * group-assigned ident to vendor-assigned ident in TruckLookup. Filter narrows ListItems from
 * TruckCells by a case-insensitive substring. Confirming a truck stores both idents in
 * CommonService, saves preferences and opens HomeOperatorViewModel.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MDSS_Project.Tools.Resources;
using MvvmCross.ViewModels;
using MvvmCross.Commands;
using Newtonsoft.Json.Linq;
using MvvmCross.Navigation;

namespace MDSS_Project {
	public class OperatorTruckSelectionViewModel : BaseListViewModel {
		string SearchText;
		string Yes = "Yes";
		private List<BaseCellViewModel> TruckCells;
		private Dictionary<string, string> TruckLookup;

		public override bool HandleSelection => true;

		public OperatorTruckSelectionViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService) {
		}

		public override void Prepare() {
			base.Prepare();
		}

		public override Task Initialize() {
			CreateTruckList();
			return base.Initialize();
		}

		public override void ViewAppearing() {
			base.ViewAppearing();
		}

		/// <summary>
		/// In main mode this screen closes itself. If a stored truck is still in the group lookup,
		/// the user is offered the chance to resume with it. Any answer other than Yes leaves the
		/// list showing.
		/// </summary>
		public async override void ViewAppeared() {
			if (CommonService.AppMode.Equals(CommonService.MainMode)) {
				await NavigationService.Close(this);
			} else if (!CommonService.CurrentOperatorTruck.Equals("") && TruckService.GroupAssignedIdentLookup.ContainsKey(CommonService.CurrentOperatorTruck)) {
				string resumeResponse = await UserDialogs.ActionSheetAsync("Resume Operator Mode with " + CommonService.CurrentOperatorTruck + "?", "Choose Different Truck", null, null, Yes);

				if (resumeResponse.Equals(Yes)) {
					await NavigationService.Navigate<HomeOperatorViewModel>();
				}
			}
			base.ViewAppeared();
		}

		private void CreateTruckList() {
			TruckLookup = new Dictionary<string, string>();
			JArray sortedTrucks = TruckService.GetSortedTrucksByGroupAssignedIdent((string)CommonService.GroupConf["mdcavl_group"]);
			var mainList = new List<BaseCellViewModel>();
			foreach (JToken truck in sortedTrucks) {
				var truckCellVM = new TruckDefaultCellViewModel((string)truck["group_assigned_ident"]);
				mainList.Add(truckCellVM);
				// Dictionary.Add throws if two trucks share a group_assigned_ident.
				TruckLookup.Add((string)truck["group_assigned_ident"], (string)truck["vendor_assigned_ident"]);
			}
			TruckCells = new List<BaseCellViewModel>(mainList);
			ListItems = new MvxObservableCollection<BaseCellViewModel>(mainList);
		}

		public async override Task ItemSelectedAsync(BaseCellViewModel item) {
			var x = item as TruckDefaultCellViewModel;
			if (x!=null) {
				string beginResponse = await UserDialogs.ActionSheetAsync("Begin Operator Mode with " + x.Title + "?", "Cancel", null, null, Yes);
				if (beginResponse.Equals(Yes)) {
					CommonService.CurrentOperatorTruck = x.Title;
					// The cell Title is the group_assigned_ident used as the TruckLookup key in
					// CreateTruckList.
					CommonService.CurrentOperatorTruckVendor = TruckLookup[x.Title];
					CommonService.SavePreferences();


					await NavigationService.Navigate<HomeOperatorViewModel>();
				}
			}
		}

		public void Filter(string searchText = null) {
			// A null or empty search matches every cell. Otherwise "ab" keeps a truck titled
			// "Cab-12", because both sides are lowercased.
			SearchText = (searchText ?? "").ToLower();
			var cells = TruckCells;
			var visableCells = new List<BaseCellViewModel>();

			foreach (var cell in cells) {
				var xx = cell as TruckDefaultCellViewModel;
				if (xx != null) {
					if (xx.Title.ToLower().Contains(SearchText)) {
						visableCells.Add(xx);
					}
				}
			}

			ListItems = new MvxObservableCollection<BaseCellViewModel>(visableCells);
		}
	}

}
