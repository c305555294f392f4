/*
 * Cell view model that holds only a section title.
 */
namespace MDSS_Project
{
    public class SectionHeaderCellViewModel : BaseCellViewModel
    {

        private string _title;

        public string Title
        {
            get
            {
                return this._title;
            }
            set
            {
                
                // SetProperty notifies only when the value actually changes, unlike the sibling
                // cells' setters.
                SetProperty(ref _title, value, "Title");
            }
        }

        public SectionHeaderCellViewModel(string title)
        {
            Title = title;
        }
    }
}
