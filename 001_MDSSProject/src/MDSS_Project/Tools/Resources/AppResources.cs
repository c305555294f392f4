/*
 * Fixed English menu labels. Each property returns the same literal every time, with no lookup by
 * culture.
 */
namespace MDSS_Project.Tools.Resources
{
    /// <summary>
    /// The menu's texts.
    /// </summary>
    public static class AppResources
    {
        public static string RegionSelect => "Region Select";
        public static string Settings => "Settings";
        public static string Search => "Search";
        public static string Make_Report => "Make Report";
        public static string Help => "Help";
        public static string SwitchToOperatorMode => "Switch to Operator Mode";
        public static string SwitchTruck => "Switch Truck";
        public static string SwitchToMainMode => "Switch to Main Mode";
    }
}
