/*
 * A row with a boolean on/off state, set by the constructor, that raises a change notification so
 * a bound switch follows it.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsSwitchCellViewModel : MapSettingsBaseCellViewModel
	{
		private bool _on;

		public bool On
		{
			get { return _on; }
			set { _on = value; RaisePropertyChanged(() => On); }
		}

        public MapSettingsSwitchCellViewModel(string title, JObject data, bool on) : base(title, data)
		{
			On = on;
        }
    }
}
