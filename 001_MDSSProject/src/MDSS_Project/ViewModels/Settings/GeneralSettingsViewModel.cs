/*
 * Shows the general settings list with a single map-style row and lets the user change it through
 * an action sheet. GetItems looks up the title of CommonService.MapStyle in MapStyleOptions for
 * display. ItemSelectedAsync lists all titles, maps the picked title back to its key, stores it
 * and rebuilds the list. The choice is persisted when the view disappears.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Segment;
using Segment.Model;

namespace MDSS_Project
{
    public class GeneralSettingsViewModel : BaseListViewModel
    {
        /// <summary>
        /// Pairs each stored key with its display title. Lookups run both ways, so keys and titles
        /// must each stay unique. Example: Satellite / Streets is shown for key satellite-streets,
        /// and picking it stores that key.
        /// </summary>
        public static List<Dictionary<string, string>> MapStyleOptions = new List<Dictionary<string, string>>()
        {
            new Dictionary<string, string>()
            {
                { "key", "dark" },
                { "title", "Dark" },
            },
            new Dictionary<string, string>()
            {
                { "key", "light" },
                { "title", "Light" },
            },
            new Dictionary<string, string>()
            {
                { "key", "streets" },
                { "title", "Streets" },
            },
            new Dictionary<string, string>()
            {
                { "key", "outdoors" },
                { "title", "Outdoors" },
            },
            new Dictionary<string, string>()
            {
                { "key", "satellite" },
                { "title", "Satellite" },
            },
            new Dictionary<string, string>()
            {
                { "key", "satellite-streets" },
                { "title", "Satellite / Streets" },
            },
        };

        public override bool HandleSelection { get => true; }

        public GeneralSettingsViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
        }

        public override void Prepare()
        {
            base.Prepare();
        }

        public override Task Initialize()
        {
            return ReloadDataAsync();
        }

        public override void ViewAppearing()
        {
            base.ViewAppearing();
            GetItems();
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
            CommonService.SavePreferences();
        }

        /// <summary>
        /// CommonService.MapStyle must equal one of the keys, because First throws when no option
        /// matches.
        /// </summary>
        private void GetItems()
        {
            var data = new List<BaseCellViewModel>();

            data.Add(new SectionHeaderCellViewModel("General Options"));

            var selectedMapStyle = MapStyleOptions.First((v) => v["key"].Equals(CommonService.MapStyle))["title"];
            data.Add(new TimeControlsCellViewModel("Map Style", selectedMapStyle));

            ListItems = new MvxObservableCollection<BaseCellViewModel>(data);
        }

        public override async Task ItemSelectedAsync(BaseCellViewModel cell)
        {
            // This is an exact type comparison, so subclasses of TimeControlsCellViewModel are
            // ignored. The row's title selects the option list, and a title with no list ends the
            // tap.
            if (cell.GetType() == typeof(TimeControlsCellViewModel))
            {
                var model = (TimeControlsCellViewModel)cell;

                List<Dictionary<string, string>> options = null;
                if (model.Title.Equals("Map Style"))
                {
                    options = MapStyleOptions;
                }

                if (options == null)
                {
                    return;
                }

                List<string> titles = new List<string>();

                foreach (var s in options)
                {
                    titles.Add(s["title"]);
                }

                // The sheet returns the chosen title, or Cancel when dismissed. That string is
                // then matched back to a key.
                string result = await UserDialogs.ActionSheetAsync(model.Title, "Cancel", null, null, titles.ToArray());

                if (result != "Cancel")
                {
                    var key = options.First((v) => v["title"].Equals(result))["key"];

                    if (model.Title.Equals("Map Style"))
                    {
                        CommonService.MapStyle = key;
                    }


                    // Rebuild so that the row shows the new title.
                    GetItems();
                }
            }
        }
    }
}
