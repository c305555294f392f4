/*
 * Shared abstract base that makes each list cell view model an MvvmCross view model implementing
 * ICellViewModel.
 */
using MvvmCross.ViewModels;

namespace MDSS_Project
{
    public abstract class BaseCellViewModel : MvxViewModel, ICellViewModel
    {

        #region Constructors

        public BaseCellViewModel()
        { }

        #endregion Constructors
    }
}
