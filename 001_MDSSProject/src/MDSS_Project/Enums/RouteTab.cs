/*
 * Lists the route tabs, with None at value zero as the default.
 */
namespace MDSS_Project
{
    public enum RouteTab
    {
        None,
        Alerts,
        Conditions,
        Maintainence,
        Forecast
	}
}
