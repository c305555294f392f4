/*
 * Full-screen view model for one camera image. The URL passed in navigation is stored in Parameter
 * by Prepare(string), then copied to ImageUrl during Initialize, which notifies the bound view.
 */
using System.Threading.Tasks;

using MvvmCross.Logging;
using MvvmCross.Navigation;

using Acr.UserDialogs;
using MvvmCross.Commands;
using MvvmCross.Plugin.Messenger;
using MDSS_Project.Models.Messages;
using MDSS_Project.Models;

using System.Net.Http;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class FullscreenCameraViewModel : BaseViewModel<string>
    {
        private string _imageUrl;

        public string ImageUrl
        {
            get
            {
                return this._imageUrl;
            }
            set
            {
                this._imageUrl = value;
                // Notification is raised on every assignment, even when the value is unchanged.
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        #region Constructor

        public FullscreenCameraViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {

        }

        #endregion Constructor

        public override void Prepare()
        {
            base.Prepare();

        }

        public override Task Initialize()
        {

            // MvvmCross calls Prepare(string) before Initialize, so Parameter already holds the
            // URL here.
            ImageUrl = Parameter;

            return base.Initialize();
        }
    }
}
