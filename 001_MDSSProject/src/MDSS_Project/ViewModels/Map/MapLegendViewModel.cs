using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    /// <summary>
    /// Builds the legend list from the current overlay, then the route variable, then the truck
    /// layer, in that order.
    /// </summary>
    public class MapLegendViewModel : BaseListViewModel
    {
        public IMvxCommand CcloseCommand { get; private set; }

        public MapLegendViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {

            CcloseCommand = new MvxCommand(() =>
            {
                NavigationService.Close(this);
            });
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return ReloadDataAsync();
        }

        protected override async Task ReloadDataAsync()
        {
            
        }

        /// <summary>
        /// The list is rebuilt every time the view appears, so map setting changes made while it
        /// was hidden are picked up.
        /// </summary>
        public override void ViewAppearing()
        {
            base.ViewAppearing();
            GetItems();
        }

        private void GetItems()
        {
            var items = new List<BaseCellViewModel>();

            try
            {
                if (CommonService.CurrentOverlayName != null)
                {
                    // Legends["lookup"] maps a layer name to an object whose "legend" names a
                    // colour list in Legends and whose "title" heads the section.
                    var legendInfo = (JObject)CommonService.Legends["lookup"][CommonService.CurrentOverlayName];
                    var legendName = (string)legendInfo["legend"];
                    items.Add(new MapSettingsHeaderCellViewModel((string)legendInfo["title"], null));

                    // These two legends are shown as fixed images. Any other name is read as an
                    // array of entries with a title and r, g, b in 0–255. For example, r=255, g=0,
                    // b=0 gives opaque red.
                    if (legendName.Equals("radar_with_forecast"))
                    {
                        items.Add(new MapLegendImageCellViewModel(Constants.legend_radar));
                    }
                    else if (legendName.Equals("watervapor_satellite"))
                    {
                        items.Add(new MapLegendImageCellViewModel(Constants.legend_watervapor));
                    }
                    else
                    {
                        foreach (JObject simple in (JArray)CommonService.Legends[legendName])
                        {
                            items.Add(new MapLegendCellViewModel((string)simple["title"],
                                System.Drawing.Color.FromArgb((int)simple["r"], (int)simple["g"], (int)simple["b"])));
                        }
                    }
                }
            }
            catch (Exception)
            {
                // Do nothing
            }

            // Each section has its own try block, so a failed lookup drops only that section's
            // remaining rows. Rows already added, such as its header, stay.
            try
            {
                if (CommonService.RoutesVar != null)
                {
                    var legendInfo = (JObject)CommonService.Legends["lookup"][CommonService.RoutesVar];
                    var routeLegend = (string)legendInfo["legend"];
                    
                    items.Add(new MapSettingsHeaderCellViewModel((string)legendInfo["title"], null));

                    foreach (JObject simple in (JArray)CommonService.Legends[routeLegend])
                    {
                        items.Add(new MapLegendCellViewModel((string)simple["title"],
                            System.Drawing.Color.FromArgb((int)simple["r"], (int)simple["g"], (int)simple["b"])));
                    }
                }

            }
            catch (Exception)
            {
                // Do nothing
            }

            try
            {
                if(CommonService.TrucksOn)
                {
                    items.Add(new MapSettingsHeaderCellViewModel("Trucks", null));
                    items.Add(new MapLegendImageCellViewModel(Constants.legend_truck));
                }
            }
            catch (Exception)
            {
                // Do nothing
            }
            // The collection is replaced in a single assignment, so the bound list is updated once
            // per appearance.
            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);
        }
    }
}
