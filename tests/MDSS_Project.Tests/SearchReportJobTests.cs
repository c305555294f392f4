/*
 * Covers search, the manual report form and the operator's assessment of maintenance
 * recommendations, each reached through the menu with RunMenuItem. Results are checked against row
 * texts and against the reports and evaluations the test server received. Tap and Assess queue
 * dialog answers before clicking, since a dialog takes the next answer from the queue. Tap also
 * waits for its row to exist, because the lists fill after their screen opens. RunMenuItem does
 * not wait for the menu to close, unlike Choose in MenuJobTests, so each step after it looks up
 * the fragment it opened.
 */
using System;
using System.Linq;
using Acr.UserDialogs;
using Android.Views;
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
                var main = RunMenuItem("Search");
                var search = AppDriver.Fragment<SearchFragment>();
                search.View.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("snelling I-94", false);
                // Every word must match: snelling plus I-94 keeps two segments and one site row,
                // while snelling I-35W matches nothing and leaves a single No Matches Found row.
                Assert.Equal(new[] { "Segment 1: Downtown Minneapolis to Snelling Ave", "Segment 2: Snelling Ave to Downtown St. Paul", "(MN-RW-101) I-94 @ Snelling Ave" },
                    AppDriver.Rows(search.View).Select(row => AppDriver.Text(row, Resource.Id.segment)));
                search.View.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("snelling I-35W", false);
                Assert.Equal("No Matches Found", AppDriver.Text(Assert.Single(AppDriver.Rows(search.View)), Resource.Id.title));

                // Search settings open from the options menu; tapping Forecast Sites / Routes
                // changes which kinds match, so only the MN-RW-101 row is left for the same query.
                main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.search_settings));
                AppDriver.TapRow(AppDriver.Fragment<SearchSettingsFragment>().View, "Forecast Sites / Routes");
                main.OnBackPressed();
                search.View.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("snelling I-94", false);
                Assert.Equal("(MN-RW-101) I-94 @ Snelling Ave", AppDriver.Text(Assert.Single(AppDriver.Rows(search.View)), Resource.Id.segment));
                // A second tap on the same setting brings back the full three-row result that the
                // click below relies on.
                main.OnMenuItemSelected(0, main.OptionsMenu.FindItem(Resource.Id.search_settings));
                AppDriver.TapRow(AppDriver.Fragment<SearchSettingsFragment>().View, "Forecast Sites / Routes");
                main.OnBackPressed();
                search.View.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("snelling I-94", false);

                // Row 1 is Segment 2; its route screen's Make Report opens a manual report that
                // lists that segment in row 1.
                AppDriver.Rows(search.View)[1].PerformClick();
                var route = AppDriver.Fragment<RouteInfoFragment>().View;
                Assert.StartsWith("Segment 2: Snelling Ave", AppDriver.Text(route, Resource.Id.segmentName));
                AppDriver.Click(route, Resource.Id.makeReport);
                var report = AppDriver.Fragment<ManualReportFragment>().View;
                AppDriver.WaitFor(() => AppDriver.Rows(report).Count > 1);
                Assert.Equal("Segment 2: Snelling Ave to Downtown St. Paul", AppDriver.Text(AppDriver.Rows(report)[1], Resource.Id.segment));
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
                var report = fragment.View;
                // More than two rows means the segment list is filled before Review is tried.
                AppDriver.WaitFor(() => AppDriver.Rows(report).Count > 2);

                // Review with no segment chosen must warn and underline the segments tab; the
                // filter then leaves three rows, and tapping row 2 picks a segment.
                AppDriver.Click(report, Resource.Id.reviewTab);
                Assert.True(AppDriver.Shown("You must choose at least one segment"));
                Assert.True(fragment.ViewModel.SegmentsUnderlineVisible);
                report.FindViewById<SearchView>(Resource.Id.searchview).SetQuery("hwy 62 i-494", false);
                Assert.Equal(3, AppDriver.Rows(report).Count);
                Tap(report, 2);
                AppDriver.Click(report, Resource.Id.reviewTab);
                Assert.True(AppDriver.Shown("You must choose to report at least one condition"));
                Assert.True(fragment.ViewModel.EnvironmentUnderlineVisible);

                // Row indexes address the form's rows on the current tab; a string argument is the
                // answer queued for the dialog that row opens.
                Tap(report, 0);
                Tap(report, 1, "Icy");
                Tap(report, 2);
                Tap(report, 3, "Light Snow");
                AppDriver.Click(report, Resource.Id.maintenanceTab);
                Tap(report, 0);
                Tap(report, 2, "Down");
                Tap(report, 4);
                Tap(report, 5, "Prewet");
                Tap(report, 6, "Salt / Sand Mix");
                Tap(report, 7, "200");
                Tap(report, 9, "by percentage");
                // Row 10 is a text box that is typed into directly, not a dialog.
                AppDriver.Rows(report)[10].FindViewById<EditText>(Resource.Id.textBox1).Text = "25";
                Tap(report, 11, "Calcium Chloride");
                Tap(report, 12, "10");
                AppDriver.Click(report, Resource.Id.timingTab);
                // The first timing tap has no answer and only shows the offered times; the seventh
                // " | " part is picked and later compared with the sent timestamp.
                Tap(report, 0);
                string time = UserDialogs.Shown.Last().Split(" | ")[6];
                Tap(report, 0, time);
                AppDriver.Click(report, Resource.Id.reviewTab);
                Assert.Contains(AppDriver.Rows(report), row => AppDriver.Text(row, Resource.Id.info) == "Icy");

                // Submit Report answers the confirmation; success must show with no assessment
                // prompt, and the form fragment must leave MainActivity.
                UserDialogs.Answers.Enqueue("Submit Report");
                AppDriver.Click(report, Resource.Id.submit);
                AppDriver.WaitFor(() => AppDriver.Shown("Report Submitted Successfully"));
                Assert.False(AppDriver.Shown("Submit Assessment?"));
                AppDriver.WaitFor(() => !AppDriver.Top<MainActivity>().Fragments.Contains(fragment));
                var sent = AppDriver.Server.ManualReports.Last();
                // Values are compared field by field, with timestamp_user turned back into the
                // picked time text by DateUtil; the rate of 200 split by 25 percent is expected as
                // 50 chemical and 150 grit.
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
            // Resolved outside the try so the finally block can stop operator mode with it.
            var common = Mvx.Resolve<ICommonService>();
            try
            {
                RunMenuItem("Switch to Operator Mode");
                var selection = AppDriver.Top<OperatorTruckSelectionActivity>();
                AppDriver.WaitFor(() => selection.FindViewById<View>(Resource.Id.recyclerView) != null);
                UserDialogs.Answers.Enqueue("Yes");
                AppDriver.TapRow(selection.FindViewById<View>(Resource.Id.recyclerView), "PLOW-101");
                AppDriver.WaitFor(() => common.OperatorModeIsRunning);
                AppDriver.Click(AppDriver.Fragment<HomeOperatorFragment>().View, Resource.Id.nearbyRoutes);
                var nearby = AppDriver.Fragment<NearbyRouteFragment>().View;
                AppDriver.WaitFor(() => AppDriver.Rows(nearby).Count > 0);
                AppDriver.Rows(nearby).First(row => AppDriver.Text(row, Resource.Id.route).StartsWith("I-94")).PerformClick();
                var route = AppDriver.Fragment<RouteInfoFragment>().View;
                AppDriver.WaitFor(() => AppDriver.Rows(route).Count > 0);
                AppDriver.Click(route, Resource.Id.maintenanceTab);
                // The completed row appears once the maintenance tab loads, and it must not show
                // an Accept button.
                AppDriver.WaitFor(() => AppDriver.Rows(route).Any(row => AppDriver.Text(row, Resource.Id.title) == RouteInfoViewModel.Completed));
                Assert.Equal(ViewStates.Gone, AppDriver.Rows(route).First(row => AppDriver.Text(row, Resource.Id.title) == RouteInfoViewModel.Completed).FindViewById<View>(Resource.Id.accept).Visibility);

                // Answers are listed in the order the dialogs after each button ask for them, and
                // the decline path asks for fewer.
                Assess(route, "8 gal/ton", Resource.Id.accept, "Apply salt brine @ 45 gal", "Recommendation appropriate", "Submit", "Ok");
                Assess(route, "blowing", Resource.Id.decline, "Recommendation rate was too heavy", "Submit", "Ok");

                Assert.True(AppDriver.Shown("Assessment Submitted"));
                var sent = AppDriver.Server.Evaluations.TakeLast(2).Select(evaluation => evaluation["eval"]).ToList();
                // The accepted alternative is sent with index 1, its reason code and the current
                // truck; the decline carries its reason code and a segment starting I94-GAR.
                Assert.Equal(new[] { "1", "rec_appropriate", "True", "1", common.CurrentOperatorTruck },
                    new[] { "accept", "accept_reason", "is_alt", "alt_index", "truck" }.Select(key => (string)sent[0][key]));
                Assert.Equal("rec_inappropriate_rate_too_heavy", (string)sent[1]["decline_reasons"][0]);
                Assert.StartsWith("I94-GAR", (string)sent[1]["segment"]);

                // With the server unreachable, the same accept must end in the could-not-submit
                // message, and the count of success messages taken before must not grow.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", "http://127.0.0.1:9");
                int submitted = UserDialogs.Shown.Count(shown => shown.Contains("Assessment Submitted"));
                Assess(route, "8 gal/ton", Resource.Id.accept, "Apply salt brine @ 45 gal", "Recommendation appropriate", "Submit");
                AppDriver.WaitFor(() => AppDriver.Shown("Could not submit assessment at this time"));
                Assert.Equal(submitted, UserDialogs.Shown.Count(shown => shown.Contains("Assessment Submitted")));
            }
            finally
            {
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                common.StopOperatorMode();
                // Clears AppMode to empty here, where OperatorJobTests saves main mode, before
                // saving and logging out.
                common.AppMode = "";
                common.SavePreferences();
                AppDriver.LogOut();
            }
        }

        /// <summary>
        /// Taps Accept or Decline on the recommendation's row and waits until the dialogs that follow have taken the answers.
        /// </summary>
        private static void Assess(View list, string recommendation, int button, params string[] answers)
        {
            foreach (var answer in answers)
            {
                UserDialogs.Answers.Enqueue(answer);
            }
            // The row is found by its info text containing the recommendation; ?. skips rows that
            // have no info text.
            AppDriver.Click(AppDriver.Rows(list).First(row => AppDriver.Text(row, Resource.Id.info)?.Contains(recommendation) == true), button);
            // An empty queue means every dialog has taken its answer, so no leftover answer can
            // reach a dialog in the next step.
            AppDriver.WaitFor(() => UserDialogs.Answers.IsEmpty);
        }

        private static void Tap(View list, int row, string answer = null)
        {
            if (answer != null)
            {
                UserDialogs.Answers.Enqueue(answer);
            }
            // Waits until the list is long enough for the index, because rows fill after the tab
            // opens.
            AppDriver.WaitFor(() => AppDriver.Rows(list).Count > row);
            AppDriver.Rows(list)[row].PerformClick();
        }

        /// <summary>
        /// Opens the menu with its button and taps the item; returns the main screen.
        /// </summary>
        private static MainActivity RunMenuItem(string title)
        {
            var main = AppDriver.Top<MainActivity>();
            main.FindViewById<Button>(Resource.Id.showMenu).PerformClick();
            AppDriver.TapRow(AppDriver.Fragment<MenuFragment>().View, title);
            return main;
        }
    }
}
