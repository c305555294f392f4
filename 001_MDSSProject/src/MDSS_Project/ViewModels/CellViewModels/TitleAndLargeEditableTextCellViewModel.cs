/*
 * Holds a heading and a larger editable text body for one cell. Each setter raises a change
 * notification, so a bound view follows edits.
 */
namespace MDSS_Project
{
    public class TitleAndLargeEditableTextCellViewModel : BaseCellViewModel
    {
	    private string _topText;

        public string TopText
        {
            get { return _topText; }
            set
            {
                _topText = value;
                RaisePropertyChanged(() => TopText);
            }
        }

        private string _editableText;

        public string EditableText
        {
            get { return _editableText; }
            set
            {
                _editableText = value;
                RaisePropertyChanged(() => EditableText);
            }
        }

        /// <summary>
        /// Both values go through the setters, so notifications fire even during construction.
        /// </summary>
        public TitleAndLargeEditableTextCellViewModel(string topText, string editableText)
        {
            TopText = topText;
            EditableText = editableText;
        }
    }
}
