/*
 * Holds shared UI constants: opaque RGB colors exposed as static getter properties, and string
 * keys for icons and legends kept as plain public static fields. The colors are built anew on each
 * read. The strings are ordinary assignable fields rather than const or readonly, so any code
 * holding the class can replace a value at run time.
 */
using System;

using System.Drawing;

namespace MDSS_Project
{
    public class Constants
    {
        /// <summary>
        /// FromArgb with three arguments sets alpha to 255, so every color here is fully opaque;
        /// LightBlue is red 13, green 160, blue 228. Color is a value type, so each get hands the
        /// caller an independent copy that cannot alter the constant.
        /// </summary>
        public static Color LightBlue
        {
            get { return Color.FromArgb(13, 160, 228); }
        }

        public static Color Black
        {
            get { return Color.FromArgb(46, 49, 53); }
        }

        public static Color BorderGray
        {
            get { return Color.FromArgb(208, 210, 211); }
        }

        /// <summary>
        /// Every channel of BorderBlue (80, 194, 247) is higher than the matching LightBlue channel
        /// (13, 160, 228), so it renders as a lighter shade of that blue.
        /// </summary>
        public static Color BorderBlue
        {
            get { return Color.FromArgb(80,194,247); }
        }

        public static Color ErrorRed
        {
            get { return Color.FromArgb(222, 17, 25); }
        }

        /// <summary>
        /// Both cell grays use equal red, green and blue channels, so they are neutral; at 244,
        /// CellLightGray sits closer to white than CellDarkGray at 222.
        /// </summary>
        public static Color CellLightGray
        {
            get { return Color.FromArgb(244, 244, 244); }
        }

        public static Color CellDarkGray
        {
            get { return Color.FromArgb(222, 222, 222); }
        }

        public static Color CellLightGreen
        {
            get { return Color.FromArgb(200, 255, 200); }
        }

        /// <summary>
        /// Each icon key's value matches its field name exactly, so searching for either the
        /// identifier or the literal finds the same asset references.
        /// </summary>
        public static String icon_home = "icon_home";
        public static String icon_map = "icon_map";
        public static String icon_routes = "icon_routes";
        public static String icon_camera = "icon_camera";
        public static String icon_camera_big = "icon_camera_big";
        public static String icon_text_forecast = "icon_text_forecast";
        public static String icon_faa_nws = "icon_faa_nws";
        public static String icon_rwis = "icon_rwis";
        public static String icon_metalerts = "icon_metalerts";
        public static String icon_reports = "icon_reports";
        public static String icon_help = "icon_help";
        public static String icon_settings = "icon_settings";
        public static String icon_info = "icon_info";

        /// <summary>
        /// This group adds state and color variants, several in blue/gray pairs such as
        /// icon_calendar_blue and icon_calendar_gray; each member of a pair is a separate field and
        /// changing one leaves its partner untouched.
        /// </summary>
        public static String icon_calendar_blue = "icon_calendar_blue";
        public static String icon_calendar_gray = "icon_calendar_gray";
        public static String icon_check = "icon_check";
        public static String icon_close_black = "icon_close_black";
        public static String icon_close_gray = "icon_close_gray";
        public static String icon_connection_error = "icon_connection_error";
        public static String icon_detailed_storm_report = "icon_detailed_storm_report";
        public static String icon_edit = "icon_edit";
        public static String icon_end_of_shift_report = "icon_end_of_shift_report";
        public static String icon_error = "icon_error";
        public static String icon_expand = "icon_expand";
        public static String icon_favorites = "icon_favorites";
        public static String icon_filter = "icon_filter";
        public static String icon_forecast_blue = "icon_forecast_blue";
        public static String icon_forecast_gray = "icon_forecast_gray";
        public static String icon_play = "icon_play";
        public static String icon_info_blue = "icon_info_blue";
        public static String icon_info_green = "icon_info_green";
        public static String icon_info_red = "icon_info_red";
        public static String icon_info_yellow = "icon_info_yellow";
        public static String icon_legend = "icon_legend";
        public static String icon_list_blue = "icon_list_blue";
        public static String icon_list_gray = "icon_list_gray";
        public static String icon_location = "icon_location";
        public static String icon_make_report_gray = "icon_make_report_gray";
        public static String icon_no_content = "icon_no_content";
        public static String icon_quiz = "icon_quiz";
        public static String icon_recent = "icon_recent";
        public static String icon_make_report_blue = "icon_make_report_blue";
        public static String icon_settings_blue = "icon_settings_blue";
        public static String icon_star_empty = "icon_star_empty";
        public static String icon_star_yellow = "icon_star_yellow";
        public static String icon_table_blue = "icon_table_blue";
        public static String icon_table_gray = "icon_table_gray";
        public static String icon_truck_blue = "icon_truck_blue";
        /// <summary>
        /// The eight truck keys combine three two-way flags in a fixed order: camera or nocamera,
        /// then stopped or notstopped, then reporting or notreporting, giving 2 × 2 × 2 = 8
        /// strings. Any key built from flags must keep that order; for example, camera, stopped and
        /// reporting spell icon_truck_camera_stopped_reporting.
        /// </summary>
        public static String icon_truck_camera_notstopped_notreporting = "icon_truck_camera_notstopped_notreporting";
        public static String icon_truck_camera_notstopped_reporting = "icon_truck_camera_notstopped_reporting";
        public static String icon_truck_camera_stopped_notreporting = "icon_truck_camera_stopped_notreporting";
        public static String icon_truck_camera_stopped_reporting = "icon_truck_camera_stopped_reporting";
        public static String icon_truck_nocamera_notstopped_notreporting = "icon_truck_nocamera_notstopped_notreporting";
        public static String icon_truck_nocamera_notstopped_reporting = "icon_truck_nocamera_notstopped_reporting";
        public static String icon_truck_nocamera_stopped_notreporting = "icon_truck_nocamera_stopped_notreporting";
        public static String icon_truck_nocamera_stopped_reporting = "icon_truck_nocamera_stopped_reporting";
        public static String icon_truck_gray = "icon_truck_gray";
        public static String icon_truck_gray_camera = "icon_truck_gray_camera";
        public static String icon_truck = "icon_truck";
        public static String icon_map_location = "icon_map_location";

        /// <summary>
        /// Legend keys use a legend_ prefix instead of icon_, keeping them apart from the icon keys
        /// above.
        /// </summary>
        public static String legend_radar = "legend_radar";
        public static String legend_watervapor = "legend_watervapor";
        public static String legend_truck = "legend_truck";

        /// <summary>
        /// Unlike the keys above, this value is a readable phrase with spaces, not its own field
        /// name.
        /// </summary>
        public static String MetarTable = "Opened METAR Table";
    }
}
