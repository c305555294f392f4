/*
 * Offers the two app modes as commands. Each command stores the chosen mode string from
 * CommonService, saves preferences, then navigates to InitializeViewModel.
 */
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MDSS_Project
{
    public class AppModeViewModel : BaseViewModel
    {
        public IMvxCommand MainModeCommand { get; private set; }
        public IMvxCommand OperatorModeCommand { get; private set; }

        public AppModeViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregated) : base(logProvider, navigationService, aggregated)
        {
            // Both commands share ChooseModeAsync and differ only in the mode string, which the
            // lambda reads from CommonService when the command runs.
            MainModeCommand = new MvxAsyncCommand(() => ChooseModeAsync(CommonService.MainMode));
            OperatorModeCommand = new MvxAsyncCommand(() => ChooseModeAsync(CommonService.OperatorMode));
        }

        /// <summary>
        /// Keeps the chosen mode and lets the initialize screen route on it.
        /// </summary>
        private async Task ChooseModeAsync(string mode)
        {
            CommonService.AppMode = mode;
            // Saving comes before navigation, so the mode is already stored when
            // InitializeViewModel is shown.
            CommonService.SavePreferences();
            await NavigationService.Navigate<InitializeViewModel>();
        }
    }
}
