/*
 * Lists the two truck info tabs, with Details at value zero.
 */
namespace MDSS_Project
{
    public enum TruckInfoTab
    {
        Details,
        Images
	}
}
