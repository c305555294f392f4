/*
 * Shows a help menu built from the JSON object passed as the view model parameter and responds to
 * taps on its rows. Each entry in its items array whose action is url or subpage becomes a row
 * carrying that entry. Tapping a url row records analytics and raises UrlOpenItem with UrlToOpen
 * set. Tapping a subpage row opens another HelpViewModel on the nested object, so menus nest as
 * deep as the JSON does.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;
using Segment;
using Segment.Model;

namespace MDSS_Project
{
	public class HelpViewModel : BaseListViewModel<JObject>
	{
		public delegate void UrlOpenEvent(object sender, EventArgs args);
		public event UrlOpenEvent UrlOpenItem;

		/// <summary>
		/// Read by UrlOpenItem handlers. It holds the last url raised and starts empty.
		/// </summary>
		public string UrlToOpen = "";

        private static readonly string TRAINING_MATERIALS = "Training Materials";

        public override bool HandleSelection { get => true; }

		public HelpViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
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
            this.CommonService.SavePreferences();
		}

        protected virtual void UrlOpenAltered()
        {
            UrlOpenItem?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Entries with any other action get no row. The two kept actions build identical rows and
        /// differ only when tapped.
        /// </summary>
        private void GetItems()
        {
            var items = (JArray)Parameter["items"];

            var data = new System.Collections.Generic.List<BaseCellViewModel>();

            foreach (var item in items)
            {
                var title = (string)item["title"];
                var action = (string)item["action"];

                if (action.Equals("subpage"))
                {
                    data.Add(new AlternatingInfoCellViewModel(title, null, null, Constants.CellLightGray, (JObject)item));
                }
                else if (action.Equals("url"))
                {
                    data.Add(new AlternatingInfoCellViewModel(title, null, null, Constants.CellLightGray, (JObject)item));
                }
            }

            ListItems = new MvxObservableCollection<BaseCellViewModel>(data);
        }

        public override async Task ItemSelectedAsync(BaseCellViewModel cell)
        {
            if (cell.GetType() == typeof(AlternatingInfoCellViewModel))
            {
                var model = (AlternatingInfoCellViewModel)cell;

                if (((string)model.Data["action"]).Equals("url"))
                {
                    var email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");

                    if (CommonService.iOSCanTrack)
                    {
                        Analytics.Client.Track(email, "Mobile - Selected Training Material", new Properties()
                        {
                            { "title", (string)model.Data["title"] },
                            { "url", (string)model.Data["url"] },
                        });
                    }
                    
                    // UrlToOpen must be set before the event is raised, because handlers receive
                    // only empty EventArgs and read the url from this view model.
                    var url = (string)model.Data["url"];
                    UrlToOpen = url;
                    UrlOpenAltered();
                }
                else if (((string)model.Data["action"]).Equals("subpage"))
                {
                    // The nested object is passed as the parameter of a new HelpViewModel, which
                    // reads the same items layout from it.
                    var subpage = (JObject)model.Data["subpage"];

                    await NavigationService.Navigate<HelpViewModel, JObject>(subpage);
                }
            }
        }
    }
}
