/*
 * Holds the date, time and icon strings of one date-time cell. Each setter raises a change
 * notification for its property, and the constructor sets all three through those setters, so
 * values, null included, are stored as given with one notification each.
 */
namespace MDSS_Project
{
    public class DateTimeCellViewModel : BaseCellViewModel
    {
        private string _date;

        private string _time;

        private string _icon;

        public string Date
        {
            get
            {
                return this._date;
            }
            set
            {
                this._date = value;
                RaisePropertyChanged(() => Date);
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

        public string Icon
        {
            get
            {
                return this._icon;
            }
            set
            {
                this._icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        public DateTimeCellViewModel(string date, string time, string icon)
        {
            Date = date;
            Time = time;
            Icon = icon;
        }
    }
}
