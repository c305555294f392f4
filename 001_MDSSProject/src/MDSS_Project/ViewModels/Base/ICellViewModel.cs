/*
 * Two marker interfaces with no members, plus an observable list type for cell view models.
 */
namespace MDSS_Project
{
    public interface ICellViewModel
    {
    }

    public interface IMultipleSubscribers
    {
    }

    public class CellGrouping : System.Collections.ObjectModel.ObservableCollection<BaseCellViewModel>
    {
    }
}
