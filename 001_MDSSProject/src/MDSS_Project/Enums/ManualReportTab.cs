/*
 * Lists the five manual report tabs, in order from Segments to Review.
 */
namespace MDSS_Project
{
    public enum ManualReportTab
    {
        Segments,
        Environment,
        Maintenance,
        Timing,
        Review
	}
}
