/*
 * Builds a searchable list of routes, METAR and RWIS stations, cameras and trucks, plus a settings
 * screen that chooses which of these kinds are included. SearchViewModel's constructor reads each
 * data service once. It turns every feature into a listing cell, keeps the cells in one list per
 * kind, and records each feature's JSON properties in Lookup under a prefixed key. Filter copies
 * the lists for the kinds enabled in CommonService, keeps only cells whose SearchKey contains
 * every search term, and publishes the result. Filter runs again each time the view appears, so
 * toggles changed in SearchSettingsViewModel apply on return. Selecting a cell fetches its
 * properties from Lookup and opens the matching info screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class SearchSettingsViewModel : BaseListViewModel
	{
		/// <summary>
		/// These cells are kept as fields so ItemSelectedAsync can tell which row was tapped by
		/// reference rather than by title.
		/// </summary>
		BasicTitleOnOffCellViewModel SegmentCell, METARCell, RWISCell, CameraCell, TruckCell;

		public SearchSettingsViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{
		}

		public override bool HandleSelection => true;

		public override void Prepare()
		{
			base.Prepare();
		}

		public override System.Threading.Tasks.Task Initialize()
		{
			GetItems();

			return base.Initialize();
		}

		private void GetItems()
		{
			List<BaseCellViewModel> items = new List<BaseCellViewModel>();

			// All five cells are created on each call, but the truck cell is listed only when the
			// agency has trucks.
			SegmentCell = new BasicTitleOnOffCellViewModel("Forecast Sites / Routes", CommonService.SearchRoutesOn);
			METARCell = new BasicTitleOnOffCellViewModel("FAA / NWS",      CommonService.SearchMETAROn);
			RWISCell = new BasicTitleOnOffCellViewModel("RWIS",                 CommonService.SearchRWISOn);
			CameraCell = new BasicTitleOnOffCellViewModel("Cameras",                CommonService.SearchCamerasOn);
			TruckCell = new BasicTitleOnOffCellViewModel("Trucks",                CommonService.SearchTrucksOn);
			items.Add(SegmentCell);

			items.Add(METARCell);

			items.Add(RWISCell);

			items.Add(CameraCell);

			if (CommonService.AgencyHasTrucks())
			{
				items.Add(TruckCell);
			}

			ListItems = new MvvmCross.ViewModels.MvxObservableCollection<BaseCellViewModel>(items);
		}

		public override System.Threading.Tasks.Task ItemSelectedAsync(BaseCellViewModel item)
		{
			// Each branch flips the stored flag and copies it back to the cell. Only one branch
			// can match, because the five cells are distinct objects.
			if (item is BasicTitleOnOffCellViewModel searchCell)
			{
				if (searchCell == SegmentCell)
				{
					CommonService.SearchRoutesOn = !CommonService.SearchRoutesOn;
					searchCell.On = CommonService.SearchRoutesOn;
				}

				if (searchCell == METARCell)
				{
					CommonService.SearchMETAROn = !CommonService.SearchMETAROn;
					searchCell.On = CommonService.SearchMETAROn;
				}

				if (searchCell == RWISCell)
				{
					CommonService.SearchRWISOn = !CommonService.SearchRWISOn;
					searchCell.On = CommonService.SearchRWISOn;
				}

				if (searchCell == CameraCell)
				{
					CommonService.SearchCamerasOn = !CommonService.SearchCamerasOn;
					searchCell.On = CommonService.SearchCamerasOn;
				}

				if (searchCell == TruckCell)
				{
					CommonService.SearchTrucksOn = !CommonService.SearchTrucksOn;
					searchCell.On = CommonService.SearchTrucksOn;
				}
			}

			return base.ItemSelectedAsync(item);
		}
	}

	public class SearchViewModel : BaseListViewModel
	{
		/// <summary>
		/// Maps each listing key, such as "rwis_" plus a guid, to the JSON properties passed to the
		/// info screen. Dictionary.Add throws on a repeated key, so keys must be unique across all
		/// kinds.
		/// </summary>
		Dictionary<String, JObject> Lookup;

		List<SegmentListingCellViewModel> SegmentCellsList;

		List<SegmentListingCellViewModel> METARCellsList;

		List<SegmentListingCellViewModel> RWISCellsList;

		List<SegmentListingCellViewModel> CameraCellsList;

		List<SegmentListingCellViewModel> TruckCellsList;

		/// <summary>
		/// Kept so that ViewAppeared can reapply the last filter when the user comes back from
		/// another screen.
		/// </summary>
		string SearchText;

		public override bool HandleSelection => true;

		public IMvxCommand IncludesCommand { get; private set; }
		private void IncludesTapped()
		{
			NavigationService.Navigate<SearchSettingsViewModel>();
		}

		public SearchViewModel(
			IMvxLogProvider logProvider,
			IMvxNavigationService navigationService,
			IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
		{
			IncludesCommand = new MvxCommand(IncludesTapped);

			this.Lookup = new Dictionary<string, JObject>();

			// The per-kind lists are built only here. Filter only reads them, so later changes in
			// the services do not appear until a new SearchViewModel is created.
			CreateSegments();

			CreateMETAR();

			CreateRWIS();

			CreateCamera();

			CreateTrucks();
		}

		public override void Prepare()
		{
			base.Prepare();
		}

		public override System.Threading.Tasks.Task Initialize()
		{
			return base.Initialize();
		}

		public override void ViewAppearing()
		{
			base.ViewAppearing();
			CommonService.CurrentSelectedHomeTab = HomeTab.None;
		}

		public override void ViewAppeared()
		{
			base.ViewAppeared();
			Filter(SearchText);
		}

		/// <summary>
		/// A null searchText shows every enabled item. An empty string does too, because splitting
		/// it gives one empty term and every string contains the empty string.
		/// </summary>
		public void Filter(string searchText = null)
		{
			SearchText = searchText;

			List<BaseCellViewModel> items = new List<BaseCellViewModel>();

			// MAKE SURE THAT AT LEAST ONE LISTING TYPE IS TURNED ON
			if (!CommonService.SearchRoutesOn &&
				!CommonService.SearchMETAROn &&
				!CommonService.SearchRWISOn &&
				!CommonService.SearchCamerasOn &&
				(!CommonService.AgencyHasTrucks() || !CommonService.SearchTrucksOn)
			)
			{
				// Reached when every kind is off. Trucks count as off when the agency has none,
				// since SearchSettingsViewModel then hides their toggle.
				items.Add(new SectionHeaderCellViewModel("Current Filters Exclude all Items"));
				ListItems = new MvvmCross.ViewModels.MvxObservableCollection<BaseCellViewModel>(items);
				return;
			}

			// The order here fixes the order of the results: routes, then METAR, RWIS, cameras and
			// trucks. A disabled kind becomes null and is skipped. A list left null when
			// CreateRWIS catches an exception before assigning it is skipped the same way.
			var bucketLists = new List<List<SegmentListingCellViewModel>> {
				CommonService.SearchRoutesOn ? SegmentCellsList : null,
				CommonService.SearchMETAROn ? METARCellsList : null,
				CommonService.SearchRWISOn ? RWISCellsList : null,
				CommonService.SearchCamerasOn ? CameraCellsList : null,
				CommonService.SearchTrucksOn ? TruckCellsList : null
			};
			foreach (List<SegmentListingCellViewModel> list in bucketLists)
			{
				if (list == null)
				{
					continue; // Skip if it's off
				}

				// Be nice to not modify these going in here
				List<SegmentListingCellViewModel> currentList 
					= new List<SegmentListingCellViewModel>(list);

				if (searchText != null)
				{
					List<SegmentListingCellViewModel> rejectList 
						= new List<SegmentListingCellViewModel>();
					// Go ahead and split out the search string so we can 
					// check if *all* those strings exist somewhere in the 
					// search key string for each cell
					string[] searchTerms = searchText.Split(' ');
					// Example: "I-35 North" becomes the terms "i-35" and "north", and a cell is
					// kept only if its SearchKey contains both. Two spaces in a row add an empty
					// term, which matches every cell.
					for (int i = 0; i < searchTerms.Length; i++)
					{
						// We only match against the search key anyway so
						// there's no sense in having multiple searches that are
						// only different in case
						searchTerms[i] = searchTerms[i].ToLower();
					}
					foreach (SegmentListingCellViewModel cell in currentList)
					{
						bool goodCell = true;
						foreach (string searchTerm in searchTerms) {
							// Contains is ordinal and case-sensitive, so a lowercased term only
							// matches lowercase text in SearchKey.
							if (!cell.SearchKey.Contains(searchTerm)) {
								goodCell = false;
								break;
							}
						}
						if (!goodCell) {
							// If it doesn't meet the filter criteria then 
							// remove it. We don't do it here because it breaks
							// the iteration
							rejectList.Add(cell);
						}
					}
					foreach (SegmentListingCellViewModel cell in rejectList) {
						// We just want to filter out all the cells that
						// were rejected
						currentList.Remove(cell);
					}
				}
				items = items.Concat(currentList).ToList<BaseCellViewModel>();
			}

			// This separates "no matches" from the all-kinds-off message above.
			if (items.Count == 0)
			{
				items.Add(new SectionHeaderCellViewModel("No Matches Found"));
			}

			ListItems = new MvvmCross.ViewModels.MvxObservableCollection<BaseCellViewModel>(items);
		}

		private void CreateSegments()
		{
			JArray segments = RouteViewService.GetRouteViewMetadataForGroup(AuthenticationService.GetMDSSGroup());

			SegmentCellsList = new List<SegmentListingCellViewModel>();

			foreach (JObject segment in segments)
			{
				// The same key goes into Lookup and onto the cell. ItemSelectedAsync looks the
				// properties up again through the cell's SegmentIdent.
				string key = "segment_" + segment["segment_ident"];

				SegmentListingCellViewModel cellViewModel = new SegmentListingCellViewModel(
					segment["route_name"]?.ToString() + ": " + segment["route_description"]?.ToString(),
					segment["segment_name"]?.ToString() + ": " + segment["segment_description"]?.ToString(),
					key,
					Constants.CellLightGray,
					Constants.icon_routes,
					ItemListing.Segment
				);

				Lookup.Add(key, (JObject)segment["properties"]);

				SegmentCellsList.Add(cellViewModel);
			}

			// Orders rows by the route text followed by the segment text, compared as one joined
			// string.
			SegmentCellsList.Sort((x, y) => (x.Route + x.Segment).CompareTo(y.Route + y.Segment));
		}

		private void CreateMETAR()
		{
			JArray metars = METARService.Features;

			METARCellsList = new List<SegmentListingCellViewModel>();

			foreach (JObject metar in metars)
			{
				// The ?. only guards ToString. A missing guid gives the bare key "metar_", and a
				// second such feature makes Lookup.Add throw.
				string key = "metar_" + metar["properties"]["guid"]?.ToString();

				SegmentListingCellViewModel cellViewModel = new SegmentListingCellViewModel(
					(string)metar["properties"]["ident"],
					metar["properties"]["blob"]["name"]?.ToString() + " " + metar["properties"]["blob"]["state"]?.ToString(),
					key,
					Constants.CellLightGray,
					Constants.icon_faa_nws,
					ItemListing.METAR
				);

				Lookup.Add(key, (JObject)metar["properties"]);

				METARCellsList.Add(cellViewModel);
			}

			METARCellsList.Sort((arg1, arg2) => arg1.Segment.CompareTo(arg2.Segment));
		}

		private void CreateRWIS()
		{
			// Any exception inside this block is swallowed. If reading Features fails,
			// RWISCellsList stays null. If a later station fails, the list keeps the cells added
			// so far, unsorted.
			try 
			{
				JArray stations = RWISService.Features;

				RWISCellsList = new List<SegmentListingCellViewModel>();

				foreach (JObject station in stations)
				{
					string key = "rwis_" + station["properties"]["guid"]?.ToString();

					SegmentListingCellViewModel cellViewModel = new SegmentListingCellViewModel(
						(string)station["properties"]["blob"]["ident"],
						"(" + (string)station["properties"]["ident"] + ") " + (string)station["properties"]["blob"]["name"],
						key,
						Constants.CellLightGray,
						Constants.icon_rwis,
						ItemListing.RWIS
					);

					Lookup.Add(key, (JObject)station["properties"]);

					RWISCellsList.Add(cellViewModel);
				}

				// Null Segment values sort first. Two nulls compare equal, a null comes before any
				// text, and non-null values use ordinary string order; for example null, "A", "B".
				RWISCellsList.Sort((arg1, arg2) => (arg1.Segment != null || arg2.Segment != null) ? (arg1.Segment != null ? (arg2.Segment != null ? arg1.Segment.CompareTo(arg2.Segment) : 1) : -1) : 0);
			} catch (Exception) {}
		}

		private void CreateCamera()
		{
			JArray cameras = CameraService.Features;

			CameraCellsList = new List<SegmentListingCellViewModel>();

			foreach (JObject camera in cameras)
			{
				string key = "camera_" + camera["properties"]["guid"]?.ToString();

				SegmentListingCellViewModel cellViewModel = new SegmentListingCellViewModel(
					(string)camera["properties"]["ident"],
					(string)camera["properties"]["blob"]["name"] + " " + (string)camera["properties"]["blob"]["description"],
					key,
					Constants.CellLightGray,
					Constants.icon_camera,
					ItemListing.Camera
				);

				Lookup.Add(key, (JObject)camera["properties"]);

				CameraCellsList.Add(cellViewModel);
			}

			CameraCellsList.Sort((arg1, arg2) => arg1.Segment.CompareTo(arg2.Segment));
		}

		private void CreateTrucks()
		{
			TruckCellsList = new List<SegmentListingCellViewModel>();

			if (CommonService.AgencyHasTrucks())
			{
				// Iterates the truck listings for the agency's mdcavl_group. Each value is cast to
				// JObject, so it must be a JSON object.
				foreach (KeyValuePair<string, JToken> kvp in TruckService.Listings[((string)CommonService.GroupConf["mdcavl_group"])])
				{
					string key = "truck_" + kvp.Key;
					JObject properties = (JObject)kvp.Value;

					// These fields are written into the listing's own JSON object, not a copy, so
					// anything else holding TruckService.Listings sees them.
					properties["recent_key"] = key;
					properties["mode"] = "truck";
					properties["mdss"] = "1";
					properties["truck_id"] = properties["id"];

					// This returns from CreateTrucks on the first listing. TruckCellsList then
					// stays empty and unsorted, though that first listing already carries the
					// fields written above.
					if (CommonService.HomeScreenTrucks == null)
					{
						// Nothing to match the trucks against yet, so stop here.
						return;
					}

					// The gray icon with a camera is chosen when CameraService has mobile metadata
					// for the truck's group_assigned_ident. If a matching home-screen truck is
					// found below, its own icon replaces this one.
					string icon = CameraService.MobileMetadata.ContainsKey((string)properties["group_assigned_ident"]) ? Constants.icon_truck_gray_camera : Constants.icon_truck_gray;

					string truckId = (string)properties["truck_id"];

					// Only the first home-screen truck with the same truck_id is used; the loop
					// below takes it and breaks.
					IEnumerable<JToken> firstElement =
						CommonService.HomeScreenTrucks.Where(arg => ((string)arg["properties"]["truck_id"]).Equals(truckId));
					JObject item = null;
					foreach (JToken el in firstElement)
					{
						item = (JObject)el;
						break;
					}

					if (item != null)
					{
						// This is true if we already have the data and
						// therefore don't need to go get it
						properties["reload_data"] = null;
						// From here, properties refers to the home-screen truck's object. The
						// fields written above stay on the listing's object, and the cell and
						// Lookup use the home-screen one.
						properties = (JObject)item["properties"];

						icon = TruckService.GetIconNameForProperties(properties);
					} else {
						// Set only on trucks with no home-screen match, and those entries go into
						// Lookup carrying this flag.
						properties["reload_data"] = "true";
					}

					SegmentListingCellViewModel cellViewModel = new SegmentListingCellViewModel(
						"",
						(string)properties["group_assigned_ident"],
						key,
						Constants.CellLightGray,
						icon,
						ItemListing.Truck
					);

					Lookup.Add(key, properties);

					TruckCellsList.Add(cellViewModel);
				}

				TruckCellsList.Sort((arg1, arg2) => arg1.Segment.CompareTo(arg2.Segment));
			}
		}

		public override System.Threading.Tasks.Task ItemSelectedAsync(BaseCellViewModel item)
		{
			if (item is SegmentListingCellViewModel styledItem)
			{
				// The indexer throws KeyNotFoundException if the cell's SegmentIdent was never
				// added to Lookup.
				JObject itemInfo = Lookup[(styledItem.SegmentIdent)];

				// Each kind opens its own info view model with the stored JSON object as
				// parameter. Navigation is not awaited, so the base call below runs at once.
				switch (styledItem.Item) {
				case ItemListing.Segment:
					NavigationService.Navigate<RouteInfoViewModel, JObject>(itemInfo);
					break;
				case ItemListing.METAR:
					NavigationService.Navigate<METARInfoViewModel, JObject>(itemInfo);
					break;
				case ItemListing.RWIS:
					NavigationService.Navigate<RWISInfoViewModel, JObject>(itemInfo);
					break;
				case ItemListing.Camera:
					NavigationService.Navigate<CameraInfoViewModel, JObject>(itemInfo);
					break;
				case ItemListing.Truck:
					NavigationService.Navigate<TruckInfoViewModel, JObject>(itemInfo);
					break;
				}
			}

			return base.ItemSelectedAsync(item);
		}
	}
}
