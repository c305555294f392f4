/*
 * Lists the three map settings tabs: routes, overlays and observations.
 */
namespace MDSS_Project
{
	public enum MapSettingsTab
	{
		Routes,
		Overlays,
		Observations
	}
}
