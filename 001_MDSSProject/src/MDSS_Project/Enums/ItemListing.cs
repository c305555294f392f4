/*
 * Enumerates six map item kinds, from road segments to mobile RWIS units.
 */
namespace MDSS_Project
{
	public enum ItemListing
	{
		Segment,
		RWIS,
		METAR, 
		Camera,
		Truck,
		MobileRWIS
	}
}
