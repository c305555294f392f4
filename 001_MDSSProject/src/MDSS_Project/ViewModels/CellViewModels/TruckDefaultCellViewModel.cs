/*
 * Holds a title and an optional data string for one truck detail cell, and raises a
 * property-change notification on each set so a bound view refreshes.
 */
namespace MDSS_Project
{
	public class TruckDefaultCellViewModel : BaseCellViewModel
	{
		public TruckDefaultCellViewModel(string title, string data = null)
		{
			Title = title;
			Data = data;
		}

		private string _title;
		public string Title
		{
			get { return _title; }
			set
			{
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		private string _data;
		public string Data
		{
			get { return _data; }
			set
			{
				_data = value;
				RaisePropertyChanged(() => Data);
			}
		}
	}
}
