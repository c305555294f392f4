/*
 * Lists the route segments near the device's location as selectable cells, and opens
 * RouteInfoViewModel with a segment's stored properties when one is picked. The location is read
 * once, at construction. CreateSegments fills both the cell list and a name-to-properties lookup.
 * Filter copies the cells into ListItems each time the view appears, and ItemSelectedAsync reads
 * the lookup back.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class NearbyRouteViewModel : BaseListViewModel
    {
        /// <summary>
        /// Maps "segment_" plus segment_ident to that segment's "properties" object.
        /// </summary>
        Dictionary<string, JObject> Lookup;
        List<SegmentListingCellViewModel> SegmentCellsList;

        public override bool HandleSelection => true;

        public NearbyRouteViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            Lookup = new Dictionary<string, JObject>();
            CreateSegments();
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
            Filter();
        }

        public void Filter()
        {
            List<BaseCellViewModel> BaseCellsList = new List<BaseCellViewModel>();
            BaseCellsList = BaseCellsList.Concat(SegmentCellsList).ToList();
            ListItems = new MvxObservableCollection<BaseCellViewModel>(BaseCellsList);
        }

        private void CreateSegments()
        {
            // Queried only from the constructor, so the list reflects where the device was when
            // this screen was built.
            var RouteJSON = RouteViewService.GetNearby(LocationService.CurrentLocation.Coordinates.Latitude,
                                                     LocationService.CurrentLocation.Coordinates.Longitude, 10);
            SegmentCellsList = new List<SegmentListingCellViewModel>();
            foreach(JObject seg in RouteJSON)
            {
                // Missing fields become empty text through ?. and string concatenation; a repeated
                // segment_ident would make Lookup.Add throw.
                var Name = "segment_" + seg["segment_ident"]?.ToString();
                var Segcell = new SegmentListingCellViewModel(seg["route_name"]?.ToString() + ": " + seg["route_description"]?.ToString(), seg["segment_name"]?.ToString() + ": " + seg["segment_description"]?.ToString(), Name, Constants.CellLightGray, Constants.icon_routes, ItemListing.Segment);
                Lookup.Add(Name, (JObject)seg["properties"]);
                SegmentCellsList.Add(Segcell);
            }
        }

        public override Task ItemSelectedAsync(BaseCellViewModel item)
        {
            if(item is SegmentListingCellViewModel Segment)
            {
                // The lookup succeeds only when SegmentIdent holds the name the cell was built
                // with; any other value makes the indexer throw.
                JObject Prop = Lookup[Segment.SegmentIdent];
                NavigationService.Navigate<RouteInfoViewModel, JObject>(Prop);
            }
            return base.ItemSelectedAsync(item);
        }

    }
}
