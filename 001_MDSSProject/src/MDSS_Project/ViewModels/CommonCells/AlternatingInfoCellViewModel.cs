/*
 * Cell view model that holds a title, two info strings, a background colour and optional raw JSON.
 * Each text and colour property raises a change notification whenever it is set.
 */
using Newtonsoft.Json.Linq;
using System.Drawing;

namespace MDSS_Project
{
    public class AlternatingInfoCellViewModel : BaseCellViewModel
    {
        private string _title;

        private string _info;

        private string _secondaryInfo;

        private Color _backgroundColor;

        /// <summary>
        /// Optional raw JSON for the row, null when not passed. It is a public field, so changing
        /// it raises no notification.
        /// </summary>
        public JObject Data;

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

        public string Info
        {
            get
            {
                return this._info;
            }
            set
            {
                this._info = value;
                RaisePropertyChanged(() => Info);
            }
        }

        public string SecondaryInfo
        {
            get
            {
                return this._secondaryInfo;
            }
            set
            {
                this._secondaryInfo = value;
                RaisePropertyChanged(() => SecondaryInfo);
            }
        }

        public Color BackgroundColor
        {
            get
            {
                return this._backgroundColor;
            }
            set
            {
                this._backgroundColor = value;
                RaisePropertyChanged(() => BackgroundColor);
            }
        }

        /// <summary>
        /// Values are assigned through the setters, so each one raises a change notification while
        /// the cell is being built.
        /// </summary>
        public AlternatingInfoCellViewModel(string title, string info, string secondaryInfo, Color backgroundColor, JObject data=null)
        {
            Title = title;
            Info = info;
            BackgroundColor = backgroundColor;
            SecondaryInfo = secondaryInfo;
            Data = data;
        }
    }

}
