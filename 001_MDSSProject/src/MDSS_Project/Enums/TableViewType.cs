/*
 * Table view kinds, backed by int values 0 through 3.
 */
namespace MDSS_Project
{
    public enum TableViewType : int
    {
        RouteView,
		Metar,
        Rwis,
        CyneDor
    }
}
