/*
 * A row that shows only a title and its record, with no state beyond the base cell.
 */
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
	public class MapSettingsHeaderCellViewModel : MapSettingsBaseCellViewModel
	{
		public MapSettingsHeaderCellViewModel(string title, JObject data) : base(title, data)
		{
		}
	}
}
