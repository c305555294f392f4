/*
 * Hosts the main screen: ShowMenuCommand navigates to the menu view model, and Close removes this
 * view model through the navigation service.
 */
using System;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MDSS_Project
{
    public class MainViewModel : BaseViewModel
    {
        public IMvxAsyncCommand ShowMenuCommand { get; private set; }

        public MainViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            ShowMenuCommand = new MvxAsyncCommand(async () =>
            {
                await NavigationService.Navigate<MenuViewModel>();
            });
        }

        /// <summary>
        /// The returned close task is not awaited, so the method returns immediately.
        /// </summary>
        public void Close()
        {
            NavigationService.Close(this);
        }
    }

}
