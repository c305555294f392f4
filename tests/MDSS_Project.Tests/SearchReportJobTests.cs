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
                var search = OpenFromMenu<SearchFragment>("Search");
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

        private static T OpenFromMenu<T>(string title) where T : Android.App.Fragment
        {
            AppDriver.Top<MainActivity>().ViewModel.ShowMenuCommand.Execute();
            var item = AppDriver.Fragment<MenuFragment>().ViewModel.ListItems.OfType<MenuItemCellViewModel>().Single(cell => cell.Title == title);
            item.NavigationAction(item);
            return AppDriver.Fragment<T>();
        }
    }
}
