/*
 * Holds a list row's title, raising a change notification on each set so a bound view updates,
 * plus the JSON record the row stands for.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsBaseCellViewModel : BaseCellViewModel
	{
		private string _title;

		public string Title
		{
			get { return _title; }
			set { _title = value; RaisePropertyChanged(() => Title); }
		}

		/// <summary>
		/// Set only by the constructor, so a row keeps the same record for its whole life.
		/// </summary>
		public JObject Data { get; private set; }

        public MapSettingsBaseCellViewModel(string title, JObject data)
        {
            Title = title;
			Data = data;
        }
    }
}
