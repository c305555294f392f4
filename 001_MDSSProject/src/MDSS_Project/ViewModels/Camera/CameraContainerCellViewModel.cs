/*
 * Holds the four display strings of one camera cell: title, description, time and image URL. Each
 * property raises a change notification when set. The constructor assigns through the properties
 * rather than the fields, so building the cell raises one notification per value. No value is
 * checked or converted, and null passes straight through.
 */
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
    public class CameraContainerCellViewModel : BaseCellViewModel
    {
        private string _title;

        private string _description;

        private string _time;

        private string _imageUrl;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                this._title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        public string Description
        {
            get
            {
                return this._description;
            }
            set
            {
                this._description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string Time
        {
            get
            {
                return this._time;
            }
            set
            {
                this._time = value;
                RaisePropertyChanged(() => Time);
            }
        }

        public string ImageUrl
        {
            get
            {
                return this._imageUrl;
            }
            set
            {
                this._imageUrl = value;
                RaisePropertyChanged(() => ImageUrl);
            }
        }

        /// <summary>
        /// Arguments are stored unchanged in parameter order. The image URL is kept as text, and
        /// nothing here loads it.
        /// </summary>
        public CameraContainerCellViewModel(string title, string description, string time, string imageUrl)
        {
            Title = title;
            Description = description;
            Time = time;
            ImageUrl = imageUrl;
        }

    }
}
