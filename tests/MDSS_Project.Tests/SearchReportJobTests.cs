using System;
using System.Linq;
using Acr.UserDialogs;
using Android.Widget;
using MDSS_Project.Droid;
using MvvmCross;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// Search, the manual report and the assessment of a maintenance recommendation, as a user does them.
    /// </summary>
    public class SearchReportJobTests
    {
        [Fact]
        public void SearchNeedsEveryWordKeepsTheChosenCategoriesAndOpensTheResult()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                RunMenuItem("Search");
                var search = AppDriver.Fragment<SearchFragment>();
                var query = search.View.FindViewById<SearchView>(Resource.Id.searchview);

                query.SetQuery("snelling I-94", false);
                Assert.Equal(new[] { "segment_I94-GAR-01", "segment_I94-GAR-02", "rwis_rwis-site-0101" },
                    search.ViewModel.ListItems.Cast<SegmentListingCellViewModel>().Select(cell => cell.SegmentIdent));
                query.SetQuery("snelling I-35W", false);
                Assert.Equal("No Matches Found", Assert.IsType<SectionHeaderCellViewModel>(Assert.Single(search.ViewModel.ListItems)).Title);

                search.ViewModel.IncludesCommand.Execute();
                var settings = AppDriver.Fragment<SearchSettingsFragment>().ViewModel;
                settings.ItemSelectedCommand.Execute(settings.ListItems[0]);
                query.SetQuery("snelling I-94", false);
                Assert.Equal("rwis_rwis-site-0101", ((SegmentListingCellViewModel)Assert.Single(search.ViewModel.ListItems)).SegmentIdent);
                settings.ItemSelectedCommand.Execute(settings.ListItems[0]);
                query.SetQuery("snelling I-94", false);

                search.ViewModel.ItemSelectedCommand.Execute(search.ViewModel.ListItems[1]);
                var route = AppDriver.Fragment<RouteInfoFragment>().ViewModel;
                Assert.StartsWith("Segment 2: Snelling Ave", route.SegmentName);
                route.MakeReportSelectedCommand.Execute();
                var report = AppDriver.Fragment<ManualReportFragment>().ViewModel;
                AppDriver.WaitFor(() => report.ListItems?.Count > 1);
                Assert.Equal("I94-GAR-02", ((SegmentListingCellViewModel)report.ListItems[1]).SegmentIdent);
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void ManualReportIsCheckedAtReviewThenSubmittedAndClosed()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            try
            {
                RunMenuItem("Make Report");
                var fragment = AppDriver.Fragment<ManualReportFragment>();
                var report = fragment.ViewModel;
                AppDriver.WaitFor(() => report.ListItems?.Count > 2);

                report.ReviewSelectedCommand.Execute();
                Assert.True(AppDriver.Shown("You must choose at least one segment"));
                Assert.True(report.SegmentsUnderlineVisible);
                fragment.View.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("hwy 62 i-494", false);
                Assert.Equal(3, report.ListItems.Count);
                Tap(report, 2);
                report.ReviewSelectedCommand.Execute();
                Assert.True(AppDriver.Shown("You must choose to report at least one condition"));
                Assert.True(report.EnvironmentUnderlineVisible);

                Tap(report, 0);
                Tap(report, 1, "Icy");
                Tap(report, 2);
                Tap(report, 3, "Light Snow");
                report.MaintenanceSelectedCommand.Execute();
                Tap(report, 0);
                Tap(report, 2, "Down");
                Tap(report, 4);
                Tap(report, 5, "Prewet");
                Tap(report, 6, "Salt / Sand Mix");
                Tap(report, 7, "200");
                Tap(report, 9, "by percentage");
                ((TwoEditableTextBoxCellViewModel)report.ListItems[10]).TextBoxText1 = "25";
                Tap(report, 11, "Calcium Chloride");
                Tap(report, 12, "10");
                report.TimingSelectedCommand.Execute();
                Tap(report, 0);
                string time = UserDialogs.Shown.Last().Split(" | ")[6];
                Tap(report, 0, time);
                report.ReviewSelectedCommand.Execute();
                Assert.Contains(report.ListItems, cell => (cell as AlternatingInfoCellViewModel)?.Info == "Icy");

                UserDialogs.Answers.Enqueue("Submit Report");
                report.SubmitCommand.Execute();
                AppDriver.WaitFor(() => AppDriver.Shown("Report Submitted Successfully"));
                AppDriver.WaitFor(() => !AppDriver.Top<MainActivity>().Fragments.Contains(fragment));
                var sent = AppDriver.Server.ManualReports.Last();
                Assert.Equal(new[] { "I35W-GAR-02", time, "ICE", "LSNOW", "1", "PREWET", "NACL", "50", "150", "CACL2", "10" },
                    new[] { "route0", "timestamp_user", "road", "weather", "truck_plow", "truck_chemform", "truck_chemtype", "truck_chemrate", "truck_gritrate", "truck_chem_prewet_type", "truck_chem_prewet_rate" }.Select(key => key == "timestamp_user" ? DateUtil.TimestampToTableHeaderString((long)sent[key]) : (string)sent[key]));
            }
            finally
            {
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void OperatorAcceptsAndDeclinesRecommendationsAndTheServerReceivesTheAssessments()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            var common = Mvx.Resolve<ICommonService>();
            try
            {
                RunMenuItem("Switch to Operator Mode");
                var trucks = AppDriver.Top<OperatorTruckSelectionActivity>().ViewModel;
                UserDialogs.Answers.Enqueue("Yes");
                trucks.ItemSelectedCommand.ExecuteAsync(trucks.ListItems[0]).Wait();
                AppDriver.Fragment<HomeOperatorFragment>().ViewModel.NearbyRoutesCommand.Execute();
                var nearby = AppDriver.Fragment<NearbyRouteFragment>().ViewModel;
                AppDriver.WaitFor(() => nearby.ListItems?.Count > 0);
                nearby.ItemSelectedCommand.Execute(nearby.ListItems.Cast<SegmentListingCellViewModel>().First(cell => cell.Route.StartsWith("I-94")));
                var route = AppDriver.Fragment<RouteInfoFragment>().ViewModel;
                AppDriver.WaitFor(() => route.ListItems?.Count > 0);
                route.MaintainenceSelectedCommand.Execute();
                AppDriver.WaitFor(() => route.ListItems?.OfType<RouteMaintCellViewModel>().Any() == true);
                var rows = route.ListItems.OfType<RouteMaintCellViewModel>().ToList();
                Assert.Null(rows.First(row => row.Title == RouteInfoViewModel.Completed).AcceptCommand);

                Assess(rows.First(row => row.Info.Contains("8 gal/ton")).AcceptCommand, "Apply salt brine @ 45 gal", "Recommendation appropriate", "Submit");
                Assess(rows.First(row => row.Info.Contains("blowing")).DeclineCommand, "Recommendation rate was too heavy", "Submit");

                Assert.True(AppDriver.Shown("Assessment Submitted"));
                var sent = AppDriver.Server.Evaluations.TakeLast(2).Select(evaluation => evaluation["eval"]).ToList();
                Assert.Equal(new[] { "1", "rec_appropriate", "True", "1", common.CurrentOperatorTruck },
                    new[] { "accept", "accept_reason", "is_alt", "alt_index", "truck" }.Select(key => (string)sent[0][key]));
                Assert.Equal("rec_inappropriate_rate_too_heavy", (string)sent[1]["decline_reasons"][0]);
                Assert.StartsWith("I94-GAR", (string)sent[1]["segment"]);
            }
            finally
            {
                common.StopOperatorMode();
                common.AppMode = "";
                common.SavePreferences();
                AppDriver.LogOut();
            }
        }

        private static void Assess(MvvmCross.Commands.IMvxCommand command, params string[] answers)
        {
            foreach (var answer in answers)
            {
                UserDialogs.Answers.Enqueue(answer);
            }
            ((MvvmCross.Commands.IMvxAsyncCommand)command).ExecuteAsync().Wait();
        }

        private static void Tap(ManualReportViewModel list, int row, string answer = null)
        {
            if (answer != null)
            {
                UserDialogs.Answers.Enqueue(answer);
            }
            list.ItemSelectedCommand.ExecuteAsync(list.ListItems[row]).Wait();
        }

        private static void RunMenuItem(string title)
        {
            AppDriver.Top<MainActivity>().ViewModel.ShowMenuCommand.Execute();
            var item = AppDriver.Fragment<MenuFragment>().ViewModel.ListItems.OfType<MenuItemCellViewModel>().Single(cell => cell.Title == title);
            item.NavigationAction(item);
        }
    }
}
