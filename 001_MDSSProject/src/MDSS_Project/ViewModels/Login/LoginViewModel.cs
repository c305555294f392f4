/*
 * Backs the sign-in screen by holding the entered credentials, along with a border colour and
 * validity flag for each field, all of which the view binds to. Commands cover sign-in, forgot
 * password and focus changes on each field. Focus changes recolour borders and clear a field's
 * error. Sign-in validates both fields, calls the authentication service through GetFromApi, and
 * then either closes this screen or shows an error alert.
 */
using System;
using System.Drawing;
using System.Threading.Tasks;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MDSS_Project
{
    public class LoginViewModel : BaseViewModel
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

        private string _password;
        public string Password
        {
            get { return _password; }
            set
            {
                _password = value;
                RaisePropertyChanged(() => Password);
            }
        }

        /// <summary>
        /// Border colours move between Constants.BorderGray, BorderBlue while the field is being
        /// edited, and ErrorRed after a failed validation.
        /// </summary>
        private Color _usernameBorderColor;
        public Color UsernameBorderColor
        {
            get { return _usernameBorderColor; }
            set
            {
                _usernameBorderColor = value;
                RaisePropertyChanged(() => UsernameBorderColor);
            }
        }

        private Color _passwordBorderColor;
        public Color PasswordBorderColor
        {
            get { return _passwordBorderColor; }
            set
            {
                _passwordBorderColor = value;
                RaisePropertyChanged(() => PasswordBorderColor);
            }
        }

        public IMvxCommand SignInCommand { get; private set; }
        public IMvxCommand ForgotPasswordCommand { get; private set; }
        /// <summary>
        /// The four editing commands all route to EditingChanged with fixed flags: ended/started
        /// first, then username/password.
        /// </summary>
        public IMvxCommand UsernameEditingEndedCommand { get; private set; }
        public IMvxCommand UsernameEditingStartedCommand { get; private set; }
        public IMvxCommand PasswordEditingEndedCommand { get; private set; }
        public IMvxCommand PasswordEditingStartedCommand { get; private set; }

        /// <summary>
        /// The validity flags are set false only by IsValid, and go back to true when editing of
        /// that field starts.
        /// </summary>
        private bool _usernameIsValid;
        public bool UsernameIsValid
        {
            get { return _usernameIsValid; }
            set
            {
                _usernameIsValid = value;
                RaisePropertyChanged(() => UsernameIsValid);
            }
        }

        private bool _passwordIsValid;
        public bool PasswordIsValid
        {
            get { return _passwordIsValid; }
            set
            {
                _passwordIsValid = value;
                RaisePropertyChanged(() => PasswordIsValid);
            }
        }

        /// <summary>
        /// Both fields start grey and valid, so no error shows before the first sign-in attempt.
        /// </summary>
        public LoginViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
            SignInCommand = new MvxAsyncCommand(DoSignInAsync);
            ForgotPasswordCommand = new MvxAsyncCommand(ForgotPasswordAsync);

            UsernameEditingEndedCommand = new MvxCommand(() => EditingChanged(true, true));

            UsernameEditingStartedCommand = new MvxCommand(() => EditingChanged(false, true));

            PasswordEditingEndedCommand = new MvxCommand(() => EditingChanged(true, false));

            PasswordEditingStartedCommand = new MvxCommand(() => EditingChanged(false, false));

            UsernameBorderColor = Constants.BorderGray;
            PasswordBorderColor = Constants.BorderGray;

            PasswordIsValid = true;
            UsernameIsValid = true;
        }

        /// <summary>
        /// The two flags pick one of four cases. Starting an edit turns the field blue and clears
        /// its error, while ending an edit returns it to grey but leaves the validity flag
        /// unchanged.
        /// </summary>
        private void EditingChanged(bool editingEnded, bool isUsername)
        {
            if (editingEnded && isUsername)
            {
                UsernameBorderColor = Constants.BorderGray;
            }

            if (editingEnded && !isUsername)
            {
                PasswordBorderColor = Constants.BorderGray;
            }

            if (!editingEnded && isUsername)
            {
                UsernameBorderColor = Constants.BorderBlue;
                UsernameIsValid = true;
            }

            if (!editingEnded && !isUsername)
            {
                PasswordBorderColor = Constants.BorderBlue;
                PasswordIsValid = true;
            }
        }

        private async Task ForgotPasswordAsync()
        {
            await NavigationService.Navigate<ResetPasswordViewModel>();
        }

        /// <summary>
        /// success stays false when validation fails, so an empty field also produces the "check
        /// your username and password" alert alongside its red border.
        /// </summary>
        private async Task DoSignInAsync()
        {
            var success = false;
            await GetFromApi(async () =>
            {
                if (IsValid())
                {
                    success = await AuthenticationService.PerformLogin(UserName, Password);
                }

            });
            if (success)
            {
                // On success this screen closes itself instead of navigating to another view
                // model.
                await NavigationService.Close(this);

            }
            else
            {
                await UserDialogs.AlertAsync("Please check your username and password", "Login Error");
            }
        }

        /// <summary>
        /// Returns at the first empty field, checking the username first. With both fields empty,
        /// only the username turns red, and the password is flagged on the next attempt.
        /// </summary>
        private bool IsValid()
        {
            if (string.IsNullOrEmpty(UserName))
            {
                UsernameBorderColor = Constants.ErrorRed;
                UsernameIsValid = false;
                return false;
            }
            if (string.IsNullOrEmpty(Password))
            {
                PasswordBorderColor = Constants.ErrorRed;
                PasswordIsValid = false;
                return false;
            }

            return true;
        }
    }
}
