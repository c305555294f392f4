/*
 * Cell view model that pairs a title with an on/off flag. Both setters raise a change notification
 * on every assignment, even when the value is the same.
 */
namespace MDSS_Project
{
    public class BasicTitleOnOffCellViewModel : BaseCellViewModel
    {
        private string _title;

        private bool _on;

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

        public bool On
        {
            get
            {
                return this._on;
            }
            set
            {
                this._on = value;
                RaisePropertyChanged(() => On);
            }
        }

        public BasicTitleOnOffCellViewModel(string title, bool on)
        {
            Title = title;
            On = on;
        }
    }
}
