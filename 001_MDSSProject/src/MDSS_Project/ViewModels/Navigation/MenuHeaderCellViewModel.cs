/*
 * Holds the close-menu and logout commands it is given, for the navigation menu's header row to
 * bind to.
 */
using MvvmCross.Commands;

namespace MDSS_Project
{
    public class MenuHeaderCellViewModel: BaseCellViewModel
    {
        public IMvxCommand CloseMenuCommand { get; private set; }
        public IMvxCommand LogoutCommand { get; private set; }

        public MenuHeaderCellViewModel(IMvxCommand closeMenuCommand, IMvxCommand logoutCommand)
        {
            CloseMenuCommand = closeMenuCommand;
            LogoutCommand = logoutCommand;
        }
    }
}
