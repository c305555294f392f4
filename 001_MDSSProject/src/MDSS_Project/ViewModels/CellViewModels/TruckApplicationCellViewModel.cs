/*
 * Holds the text and background color for one cell. Both raise change notifications, so a bound
 * view can restyle the cell when either value is replaced.
 */
namespace MDSS_Project
{
    public class TruckApplicationCellViewModel : BaseCellViewModel
    {
        private string _applicationText;

        public string ApplicationText
        {
            get { return _applicationText; }
            set
            {
                _applicationText = value;
                RaisePropertyChanged(() => ApplicationText);
            }
        }

        /// <summary>
        /// System.Drawing.Color is a value type, so before the constructor assigns it this field
        /// holds Color.Empty.
        /// </summary>
        private System.Drawing.Color _backgroundColor;

        public System.Drawing.Color BackgroundColor {
            get { return _backgroundColor; }
            set
            {
                _backgroundColor = value;
                RaisePropertyChanged(() => BackgroundColor);
            }
        }

        public TruckApplicationCellViewModel(string applicationText, System.Drawing.Color backgroundColor)
        {
            ApplicationText = applicationText;
            BackgroundColor = backgroundColor;
        }
    }
}
