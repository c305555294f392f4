/*
 * Backs the password-reset screen. SendEmailCommand asks the authentication service to email the
 * entered username, shows a confirmation and closes the screen, while BackCommand just closes it.
 */
using System;
using MvvmCross;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MDSS_Project
{
    public class ResetPasswordViewModel : BaseViewModel
    {

        private string _userName;
        public string UserName
        {
            get { return _userName; }
            set
            {
                _userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        public IMvxCommand SendEmailCommand { get; private set; }
        public IMvxCommand BackCommand { get; private set; }


        /// <summary>
        /// The alert and close wait for SendPasswordEmail to finish. Because this is async void
        /// wrapped in MvxCommand, the command itself returns before then.
        /// </summary>
        private async void SendEmail()
        {
            await Mvx.Resolve<IAuthenticationService>().SendPasswordEmail(UserName);
            await UserDialogs.AlertAsync("Email Sent");
            await NavigationService.Close(this);
        }

        private async void Back()
        {
            NavigationService.Close(this);
        }
        public ResetPasswordViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregated) : base(logProvider, navigationService, aggregated)
        {

            SendEmailCommand = new MvxCommand(SendEmail);
            BackCommand = new MvxCommand(Back);
        }
    }
}
