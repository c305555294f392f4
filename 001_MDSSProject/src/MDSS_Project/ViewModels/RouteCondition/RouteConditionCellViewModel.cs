/*
 * Cell view model that adds nothing beyond BaseCellViewModel and an empty constructor.
 */
using MvvmCross.Commands;
using MvvmCross.ViewModels;

namespace MDSS_Project
{
    public class RouteConditionCellViewModel : BaseCellViewModel
    {
        public RouteConditionCellViewModel()
        {

        }
    }
}
