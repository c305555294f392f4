/*
 * A list row whose check mark is a string: the variable list sets it to "X" when chosen and to
 * null when cleared.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsCheckCellViewModel : MapSettingsBaseCellViewModel
	{
		private string _checked;

		public string Checked
		{
			get { return _checked; }
			set { _checked = value; RaisePropertyChanged(() => Checked); }
		}

        public MapSettingsCheckCellViewModel(string title, JObject data, string isChecked) : base(title, data)
        {
			Checked = isChecked;
        }
    }
}
