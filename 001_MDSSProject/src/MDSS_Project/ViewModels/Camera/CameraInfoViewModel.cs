/*
 * Shows the camera images for a site passed in as a JObject parameter. Prepare subscribes to
 * image-download messages. Initialize reloads the data and then, if tracking is allowed, sends an
 * analytics event. A reload collects the device guids, fetches the latest camera data as of now,
 * and has GetItems build one cell per camera-type device. Each cell's URL comes from the
 * camera_location setting plus an S3 key, and its time text comes from the shared
 * UrlTimestampLookup. Download messages update both that lookup and the matching cells. Tapping a
 * cell opens the image full screen, and the favorite command toggles the favorite and raises
 * FavoriteAlteredItem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.ViewModels;

using MvvmCross.Logging;
using MvvmCross.Navigation;

using Acr.UserDialogs;
using MvvmCross.Plugin.Messenger;
using MDSS_Project.Models.Messages;
using MDSS_Project.Models;

using System.Net.Http;
using Newtonsoft.Json.Linq;
using Segment;
using Segment.Model;

namespace MDSS_Project
{
    public class CameraInfoViewModel : BaseRecentInfoListViewModel
    {

        /// <summary>
        /// Guids of every entry in Parameter["devices"], including non-camera ones. The array is
        /// rebuilt on each reload and sent to the camera service.
        /// </summary>
        private JArray DeviceGuids;
        /// <summary>
        /// Latest camera response keyed by device guid. GetItems reads it, so it must be assigned
        /// before GetItems runs.
        /// </summary>
        private JObject data;
        /// <summary>
        /// Unix seconds taken at reload time and used as the start time of the latest-only query.
        /// </summary>
        private long LatestStartTime;

        #region Properties

        public IMvxCommand FavoriteCommand { get; private set; }

        public override bool HandleSelection
        {
            get
            {
                return true;
            }
        }

        #endregion

        #region Constructor
        public CameraInfoViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {

            FavoriteCommand = new MvxCommand(async () =>
            {
                await AlterFavorite();
            });
        }

        #endregion

        #region Methods

        private async Task AlterFavorite()
        {
            // The toggle is keyed by type "camera" and the parameter's guid. The event is raised
            // only after the awaited toggle returns.
            await FavoriteService.ToggleFavorite("camera", (string)Parameter["guid"]);
            FavoriteAltered();
        }

        public bool IsFavorite()
        {
            return FavoriteService.IsFavorite("camera", (string)Parameter["guid"]);
        }

        public delegate void FavoriteAlteredEvent(Object sender, EventArgs args);

        public event FavoriteAlteredEvent FavoriteAlteredItem;
        protected virtual void FavoriteAltered()
        {
            FavoriteAlteredItem?.Invoke(this, EventArgs.Empty);
        }

        #endregion

        #region ViewModel lifecycle

        public override void Prepare()
        {
            base.Prepare();
            // The subscription is made before Initialize loads the list, so downloads that finish
            // later can still update the cell times.
            SubscribeForMessage<CameraImageDownloadedMessage>(OnCameraImageDownloaded);
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // The list is loaded first, so the analytics event is sent only after the API call
            // completes.
            await ReloadDataAsync();

            // The email cookie identifies the user in the Track call. The event is sent only when
            // CommonService.iOSCanTrack is true.
            var email = (string)AuthenticationService.GetCookieWebmdssAuthMeridian("email");
            if (CommonService.iOSCanTrack)
            {
                Properties e = new Properties();
                e.Add("selectedHomeTab", CommonService.CurrentSelectedHomeTab.ToString());
                e.Add("ident", Parameter["ident"]);
                Analytics.Client.Track(email, "Mobile - Opened Camera Info Panel", e);
            }
        }
        #endregion

        #region Internals

        protected override async Task ReloadDataAsync()
        {

            //get the camera device guids
            var devices = (JArray)Parameter["devices"];
            // A fresh array is used on each reload, so guids from an earlier load are not sent
            // again.
            DeviceGuids = new JArray();
            foreach (JObject device in devices)
            {
                DeviceGuids.Add(device["guid"]);
            }

            LatestStartTime = DateTimeOffset.Now.ToUnixTimeSeconds();

            // GetItems runs inside the GetFromApi callback, only after the awaited fetch has
            // assigned data.
            await GetFromApi(async () =>
            {
                data = await CameraService.GetCameraLatestOnly(LatestStartTime, DeviceGuids);
                
                GetItems();
            }, memberName: "");
        }

        private void GetItems()
        {
            List<BaseCellViewModel> items = new List<BaseCellViewModel>();

            var id = (string)Parameter["id"];

            // Non-camera devices are skipped here, even though their guids were included in the
            // request.
            foreach (JObject device in (JArray)Parameter["devices"])
            {
                var isCamera = ((string)device["sensor_type"]).Equals("camera");
                if (isCamera)
                {
                    var guid = (string)device["guid"];
                    // This stays null when data has no entry for the guid, which gives a URL
                    // ending in a bare slash. Otherwise the s3_key of only the first entry for
                    // that guid is used.
                    string s3key = null;
                    //try the particular list of camera images
                    if (data.ContainsKey(guid))
                    {
                        s3key = (string)data[guid][0]["data"]["properties"]["s3_key"];
                    }

                    // For a location L and a key K, the URL is "L/K". A null setting value gives a
                    // URL that starts with the slash.
                    var url = CommonService.AllSettings["camera_location"]?.ToString() + "/" + s3key;

                    // The time text stays empty until UrlTimestampLookup holds a timestamp for
                    // this exact URL string.
                    items.Add(new CameraContainerCellViewModel(
                    (string)device["ident"],
                    (string)device["blob"]["description"],
                    ((CameraService.UrlTimestampLookup.ContainsKey(url)) ?
                    DateUtil.TimestampToLongFormatString(CameraService.UrlTimestampLookup[url]) : ""),
                    url
                    ));
                }
            }

            // A new collection replaces the old one on every reload.
            ListItems = new MvxObservableCollection<BaseCellViewModel>(items);

        }

        public override Task ItemSelectedAsync(BaseCellViewModel item)
        {
            // The cast holds because GetItems adds only CameraContainerCellViewModel cells.
            // Navigation is started without awaiting, and then the base handling runs.
            NavigationService.Navigate<FullscreenCameraViewModel, string>(((CameraContainerCellViewModel)item).ImageUrl);
            
            return base.ItemSelectedAsync(item);
        }

        private void OnCameraImageDownloaded(CameraImageDownloadedMessage obj)
        {
            // The URL match ignores case. Messages without LastModified change nothing. The lookup
            // is written under the message's URL so that the next GetItems can find the time
            // there.
            foreach (var item in ListItems.OfType<CameraContainerCellViewModel>().Where(arg => arg.ImageUrl.ToLower().Equals(obj.Url.ToLower())))
            {
                if (obj.LastModified.HasValue)
                {
                    CameraService.UrlTimestampLookup[obj.Url] = obj.LastModified.Value.ToUnixTimeSeconds();
                    item.Time = DateUtil.TimestampToLongFormatString(obj.LastModified.Value.ToUnixTimeSeconds());
                }
            }
        }

        #endregion

    }
}
