using System.Linq;
using Acr.UserDialogs;
using Android.App;
using Com.Mapbox.Mapboxsdk.Maps;
using MDSS_Project.Droid;
using MvvmCross;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Password reset, the app mode, the menu and what it opens: settings, help and the region.
    /// </summary>
    public class MenuJobTests
    {
        private const string MeridianUser = "meridian@garsavik.example";

        [Fact]
        public void ResetPasswordSendsTheRequestAndClosesBackToLogin()
        {
            AppDriver.Launch();
            var login = AppDriver.Top<LoginActivity>().ViewModel;

            login.ForgotPasswordCommand.Execute();
            var reset = AppDriver.Top<ResetPasswordActivity>().ViewModel;
            reset.UserName = AppDriver.User;
            reset.SendEmailCommand.Execute();

            Assert.Same(login, AppDriver.Top<LoginActivity>().ViewModel);
            Assert.True(AppDriver.Shown("Email Sent"));
            Assert.Contains(AppDriver.Server.ResetRequests, request => (string)request["username"] == AppDriver.User && (bool)request["known_user"]);

            login.ForgotPasswordCommand.Execute();
            AppDriver.Top<ResetPasswordActivity>().ViewModel.BackCommand.Execute();
            Assert.Same(login, AppDriver.Top<LoginActivity>().ViewModel);
        }

        [Fact]
        public void AppModeChosenOnFirstUseIsKeptAcrossARestart()
        {
            AppDriver.Launch();
            ForgetKeptChoices("demo-garsavik");
            try
            {
                AppDriver.LogIn();
                AppDriver.Top<AppModeActivity>().ViewModel.OperatorModeCommand.Execute();
                AppDriver.Top<OperatorTruckSelectionActivity>();
                AppDriver.LogOut();

                AppDriver.Launch();
                AppDriver.LogIn();
                AppDriver.Top<OperatorTruckSelectionActivity>();
                Assert.DoesNotContain(ActivityStack.Activities, activity => activity is AppModeActivity);
            }
            finally
            {
                AppDriver.LogOut();
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void MenuItemsOpenTheirScreensAndCloseTheMenu()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Settings");
                AppDriver.Fragment<GeneralSettingsFragment>();
                Choose("Search");
                AppDriver.Fragment<SearchFragment>();
                Choose("Make Report");
                AppDriver.Fragment<ManualReportFragment>();
                Choose("Help");
                Assert.Equal(3, AppDriver.Fragment<HelpFragment>().ViewModel.ListItems.Count);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void MenuSwitchesBetweenMainAndOperatorMode()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Switch to Operator Mode");
                SelectTruck("PLOW-101");
                AppDriver.Fragment<HomeOperatorFragment>();

                Choose("Switch Truck");
                SelectTruck("PLOW-102");
                AppDriver.WaitFor(() => AppDriver.Fragment<HomeOperatorFragment>().ViewModel.CommonService.CurrentOperatorTruck == "PLOW-102");

                Choose("Switch to Main Mode");
                AppDriver.WaitFor(() => ActivityStack.Top is MainActivity main && main.Fragments.Any(f => f is HomeFragment) && !main.Fragments.Any(f => f is HomeOperatorFragment));
                AppDriver.LogOut();
                AppDriver.Launch();
                AppDriver.LogIn();
                AppDriver.Fragment<HomeFragment>();
            }
            finally
            {
                AppDriver.LogOut();
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void RegionSelectReloadsTheChosenGroupAndCancelChangesNothing()
        {
            AppDriver.Launch();
            AppDriver.LogIn(MeridianUser);
            try
            {
                AppDriver.Top<AppModeActivity>().ViewModel.MainModeCommand.Execute();
                var common = AppDriver.Fragment<HomeFragment>().ViewModel.CommonService;

                Choose("Region Select");
                Assert.True(AppDriver.Shown("Select Region"));
                Assert.Equal("garsavik-mdss", common.MeridianGroup);
                Assert.NotEmpty(Mvx.Resolve<IRouteViewService>().GetRouteViewMetadataForGroup("garsavik-mdss"));

                UserDialogs.Answers.Enqueue("Garsavik County (Outstate)");
                Choose("Region Select");
                Assert.Equal("garsavik-outstate", Mvx.Resolve<IAuthenticationService>().GetMDSSGroup());
                Assert.Contains("garsavik-outstate", Mvx.Resolve<IPreferencesService>().GetPreference("meridian-staff", "main_prefs"));
                Assert.Equal(new[] { "I94-OUT-01", "I94-OUT-02" }, Mvx.Resolve<IRouteViewService>().GetRouteViewMetadataForGroup("garsavik-outstate").Select(segment => (string)segment["segment_ident"]));
                AppDriver.Top<MainActivity>().ViewModel.ShowMenuCommand.Execute();
                Assert.DoesNotContain(AppDriver.Fragment<MenuFragment>().ViewModel.ListItems.OfType<MenuItemCellViewModel>(), item => item.Title == "Make Report" || item.Title == "Switch to Operator Mode");
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void MapStyleChosenInSettingsIsKeptAndLoadsOnTheNextMap()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Settings");
                var settings = AppDriver.Fragment<GeneralSettingsFragment>().ViewModel;
                var before = settings.CommonService.MapStyle;
                settings.ItemSelectedCommand.Execute(settings.ListItems.OfType<TimeControlsCellViewModel>().Single());
                Assert.Equal(before, settings.CommonService.MapStyle);
                UserDialogs.Answers.Enqueue("Light");
                settings.ItemSelectedCommand.Execute(settings.ListItems.OfType<TimeControlsCellViewModel>().Single());
                Assert.Equal("light", settings.CommonService.MapStyle);
                AppDriver.Top<MainActivity>().OnBackPressed();
                AppDriver.LogOut();

                AppDriver.Launch();
                var map = AppDriver.LogInToHome().View.FindViewById<MapView>(Resource.Id.mapView).Map;
                AppDriver.WaitFor(() => map.Style != null);
                Assert.Equal("mapbox://styles/mapbox/light-v10", map.Style.Uri);
            }
            finally
            {
                AppDriver.LogOut();
                ForgetKeptChoices("demo-garsavik");
            }
        }

        [Fact]
        public void HelpOpensSubpagesAndUrls()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                Choose("Help");
                var help = AppDriver.Fragment<HelpFragment>();
                help.ViewModel.ItemSelectedCommand.Execute(help.ViewModel.ListItems[1]);
                AppDriver.WaitFor(() => AppDriver.Fragment<HelpFragment>() != help);
                var training = AppDriver.Fragment<HelpFragment>().ViewModel;
                training.ItemSelectedCommand.Execute(training.ListItems[1]);

                Assert.Equal("https://www.demo.weatherportal.example/help/operator_mode.html", ActivityStack.StartedIntents.Last().Data.ToString());
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        private static void Choose(string title)
        {
            AppDriver.WaitFor(() => ActivityStack.Top is MainActivity);
            var main = (MainActivity)ActivityStack.Top;
            main.ViewModel.ShowMenuCommand.Execute();
            var menu = AppDriver.Fragment<MenuFragment>().ViewModel;
            menu.ItemSelectedCommand.Execute(menu.ListItems.OfType<MenuItemCellViewModel>().Single(item => item.Title == title));
            AppDriver.WaitFor(() => !main.Fragments.OfType<MenuFragment>().Any());
        }

        private static void SelectTruck(string truck)
        {
            var selection = AppDriver.Top<OperatorTruckSelectionActivity>().ViewModel;
            UserDialogs.Answers.Enqueue("Yes");
            selection.ItemSelectedCommand.Execute(selection.ListItems.OfType<TruckDefaultCellViewModel>().Single(cell => cell.Title == truck));
        }

        private static void ForgetKeptChoices(string userId)
        {
            Mvx.Resolve<IPreferencesService>().DeletePreference(userId, "main_prefs");
        }
    }
}
