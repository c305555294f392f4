#pragma warning disable 1591
//------------------------------------------------------------------------------
// Written by hand, as aapt would generate it from Resources/ in a Xamarin.Android build:
// one constant per resource.
//------------------------------------------------------------------------------

namespace MDSS_Project.Droid
{
    public partial class Resource
    {
        public partial class Attribute
        {
            public const int pillColor = 0x7F010000;
        }

        public partial class Drawable
        {
            public const int calBottomHalf = 0x7F020000;
            public const int calTopHalf = 0x7F020001;
            public const int camera = 0x7F020002;
            public const int ic_baseline_star_24px = 0x7F020003;
            public const int ic_baseline_star_border_24px = 0x7F020004;
            public const int ic_legend = 0x7F020005;
            public const int ic_settings = 0x7F020006;
            public const int navigationarrow = 0x7F020007;
            public const int snow = 0x7F020008;
            public const int sprite_vehicle = 0x7F020009;
            public const int stations_icon_radec = 0x7F02000A;
        }

        public partial class Font
        {
            public const int Akrobat_Regular = 0x7F030000;
        }

        public partial class Id
        {
            public const int Base = 0x7F040000;
            public const int actionLegend = 0x7F040001;
            public const int actionSettings = 0x7F040002;
            public const int action_star = 0x7F040003;
            public const int arbitraryButton = 0x7F040004;
            public const int caldays = 0x7F040005;
            public const int content_frame = 0x7F040006;
            public const int content_main = 0x7F040007;
            public const int favorite_action = 0x7F040008;
            public const int frameLayoutBottomCc = 0x7F040009;
            public const int img = 0x7F04000A;
            public const int mapView = 0x7F04000B;
            public const int nav_host_fragment = 0x7F04000C;
            public const int probability = 0x7F04000D;
            public const int probabilityamount = 0x7F04000E;
            public const int probabilitydescription = 0x7F04000F;
            public const int progress_dialog = 0x7F040010;
            public const int recyclerView = 0x7F040011;
            public const int reportWebView = 0x7F040012;
            public const int search = 0x7F040013;
            public const int search_settings = 0x7F040014;
            public const int searchview = 0x7F040015;
            public const int temp = 0x7F040016;
            public const int timeSlider = 0x7F040017;
            public const int winds = 0x7F040018;
            public const int table = 0x7F040019;
            public const int accept = 0x7F04001A;
            public const int airTemp = 0x7F04001B;
            public const int alertsTab = 0x7F04001C;
            public const int applicationText = 0x7F04001F;
            public const int back = 0x7F040020;
            public const int bottomText1 = 0x7F040021;
            public const int bottomText2 = 0x7F040022;
            public const int checkmark = 0x7F040023;
            public const int close = 0x7F040024;
            public const int conditionsTab = 0x7F040025;
            public const int data = 0x7F040026;
            public const int dataIcon = 0x7F040027;
            public const int date = 0x7F040028;
            public const int dateLabel = 0x7F040029;
            public const int decline = 0x7F04002A;
            public const int description = 0x7F04002B;
            public const int detailsTab = 0x7F04002C;
            public const int dewPoint = 0x7F04002D;
            public const int editableText = 0x7F04002E;
            public const int endOfShift = 0x7F04002F;
            public const int endTime = 0x7F040030;
            public const int environmentTab = 0x7F040031;
            public const int favoritesTab = 0x7F040033;
            public const int forecast = 0x7F040034;
            public const int forecastTab = 0x7F040035;
            public const int forgotPassword = 0x7F040036;
            public const int forward = 0x7F040037;
            public const int goToMaps = 0x7F040038;
            public const int humidity = 0x7F040039;
            public const int icon = 0x7F04003A;
            public const int iconDetails = 0x7F04003B;
            public const int ident = 0x7F04003C;
            public const int image = 0x7F04003D;
            public const int imagesTab = 0x7F04003E;
            public const int info = 0x7F04003F;
            public const int laneSwitch = 0x7F040040;
            public const int latitude = 0x7F040041;
            public const int leftIcon = 0x7F040042;
            public const int legendColor = 0x7F040043;
            public const int location = 0x7F040044;
            public const int locationDisabled = 0x7F040045;
            public const int logout = 0x7F040046;
            public const int longitude = 0x7F040047;
            public const int loopSettings = 0x7F040048;
            public const int mainMode = 0x7F040049;
            public const int maintenanceTab = 0x7F04004A;
            public const int makeReport = 0x7F04004B;
            public const int nearbyRoutes = 0x7F04004C;
            public const int nearbyTab = 0x7F04004D;
            public const int nextSegment = 0x7F04004E;
            public const int noData = 0x7F04004F;
            public const int nwsAlerts = 0x7F040050;
            public const int observationsTab = 0x7F040052;
            public const int on = 0x7F040053;
            public const int operatorMap = 0x7F040054;
            public const int operatorMode = 0x7F040055;
            public const int overlaysTab = 0x7F040057;
            public const int password = 0x7F040058;
            public const int play = 0x7F040059;
            public const int previousSegment = 0x7F04005A;
            public const int recentTab = 0x7F04005B;
            public const int refresher = 0x7F04005C;
            public const int reportingStatus = 0x7F04005D;
            public const int requestReport = 0x7F04005E;
            public const int reviewTab = 0x7F04005F;
            public const int rightIcon = 0x7F040060;
            public const int roadLabel = 0x7F040061;
            public const int roadNoneImage = 0x7F040062;
            public const int roadTimeLabel = 0x7F040063;
            public const int route = 0x7F040064;
            public const int routeName = 0x7F040065;
            public const int routesTab = 0x7F040066;
            public const int secondaryInfo = 0x7F040067;
            public const int segment = 0x7F040068;
            public const int segmentName = 0x7F040069;
            public const int segmentsTab = 0x7F04006A;
            public const int selectRoadCondition = 0x7F04006B;
            public const int selectWeatherCondition = 0x7F04006C;
            public const int sendEmail = 0x7F04006E;
            public const int showMenu = 0x7F04006F;
            public const int signIn = 0x7F040070;
            public const int siteName = 0x7F040071;
            public const int slider = 0x7F040072;
            public const int slot0 = 0x7F040073;
            public const int slot1 = 0x7F040074;
            public const int slot10 = 0x7F040075;
            public const int slot11 = 0x7F040076;
            public const int slot12 = 0x7F040077;
            public const int slot13 = 0x7F040078;
            public const int slot14 = 0x7F040079;
            public const int slot15 = 0x7F04007A;
            public const int slot16 = 0x7F04007B;
            public const int slot17 = 0x7F04007C;
            public const int slot18 = 0x7F04007D;
            public const int slot19 = 0x7F04007E;
            public const int slot2 = 0x7F04007F;
            public const int slot20 = 0x7F040080;
            public const int slot21 = 0x7F040081;
            public const int slot22 = 0x7F040082;
            public const int slot23 = 0x7F040083;
            public const int slot3 = 0x7F040084;
            public const int slot4 = 0x7F040085;
            public const int slot5 = 0x7F040086;
            public const int slot6 = 0x7F040087;
            public const int slot7 = 0x7F040088;
            public const int slot8 = 0x7F040089;
            public const int slot9 = 0x7F04008A;
            public const int startTime = 0x7F04008B;
            public const int stop = 0x7F04008C;
            public const int submit = 0x7F04008D;
            public const int surfaceTab = 0x7F04008E;
            public const int switchSensors = 0x7F04008F;
            public const int tenDay = 0x7F040090;
            public const int textBox1 = 0x7F040091;
            public const int textBox2 = 0x7F040092;
            public const int time = 0x7F040093;
            public const int timingTab = 0x7F040094;
            public const int title = 0x7F040095;
            public const int topText = 0x7F040096;
            public const int topText1 = 0x7F040097;
            public const int topText2 = 0x7F040098;
            public const int truckIcon = 0x7F040099;
            public const int truckLabel = 0x7F04009A;
            public const int userName = 0x7F04009B;
            public const int value = 0x7F04009C;
            public const int variable = 0x7F04009D;
            public const int visibility = 0x7F04009E;
            public const int weather = 0x7F04009F;
            public const int weatherIcon = 0x7F0400A0;
            public const int weatherLabel = 0x7F0400A1;
            public const int weatherNoneImage = 0x7F0400A2;
            public const int weatherTimeLabel = 0x7F0400A3;
        }

        public partial class Layout
        {
            public const int CalDayItem = 0x7F050000;
            public const int activity_appmode = 0x7F050001;
            public const int activity_initialize = 0x7F050002;
            public const int activity_login = 0x7F050003;
            public const int activity_main = 0x7F050004;
            public const int activity_resetpassword = 0x7F050005;
            public const int fragment_arbitrarypoint = 0x7F050006;
            public const int fragment_cal = 0x7F050007;
            public const int fragment_camera_info = 0x7F050008;
            public const int fragment_end_of_shift = 0x7F050009;
            public const int fragment_fullscreencamera = 0x7F05000A;
            public const int fragment_generalsettings = 0x7F05000B;
            public const int fragment_home = 0x7F05000C;
            public const int fragment_home_operator = 0x7F05000D;
            public const int fragment_manualReport = 0x7F05000E;
            public const int fragment_map_menu_sport = 0x7F05000F;
            public const int fragment_map_menu_time = 0x7F050010;
            public const int fragment_maplegend = 0x7F050011;
            public const int fragment_maps = 0x7F050012;
            public const int fragment_mapsettingsvariable = 0x7F050013;
            public const int fragment_metar_info = 0x7F050014;
            public const int fragment_nearby_route = 0x7F050015;
            public const int fragment_operator_map = 0x7F050016;
            public const int fragment_operator_truck_selection = 0x7F050017;
            public const int fragment_routeinfo = 0x7F050018;
            public const int fragment_rwisinfo = 0x7F050019;
            public const int fragment_search = 0x7F05001A;
            public const int fragment_searchsettings = 0x7F05001B;
            public const int fragment_truckinfo = 0x7F05001C;
            public const int menu_fragment = 0x7F05001D;
            public const int splash_screen = 0x7F05001E;
            public const int fragment_table = 0x7F05001F;
            public const int fragment_help = 0x7F050020;
            public const int item_alternating_info = 0x7F050021;
            public const int item_camera = 0x7F050022;
            public const int item_date_time = 0x7F050023;
            public const int item_home = 0x7F050024;
            public const int item_large_text = 0x7F050025;
            public const int item_legend = 0x7F050026;
            public const int item_legend_image = 0x7F050027;
            public const int item_map_settings_check = 0x7F050028;
            public const int item_map_settings_variable = 0x7F050029;
            public const int item_menu_header = 0x7F05002A;
            public const int item_menu_item = 0x7F05002B;
            public const int item_route_alert = 0x7F05002C;
            public const int item_route_maint = 0x7F05002D;
            public const int item_rwis_summary = 0x7F05002E;
            public const int item_section_header = 0x7F05002F;
            public const int item_segment = 0x7F050030;
            public const int item_title_switch = 0x7F050031;
            public const int item_title_value = 0x7F050032;
            public const int item_truck = 0x7F050033;
            public const int item_truck_application = 0x7F050034;
            public const int item_two_text_boxes = 0x7F050035;
        }

        public partial class Menu
        {
            public const int animation_toolbar = 0x7F060000;
            public const int fav_share_report = 0x7F060001;
            public const int map_tabbar_menu = 0x7F060002;
            public const int search_current = 0x7F060003;
        }

        public partial class Mipmap
        {
            public const int ic_dims_white_24dp = 0x7F070000;
            public const int ic_favorite_border_white_24dp = 0x7F070001;
            public const int ic_favorite_white_24dp = 0x7F070002;
            public const int icon_calendar_blue = 0x7F070003;
            public const int icon_calendar_gray = 0x7F070004;
            public const int icon_camera = 0x7F070005;
            public const int icon_camera_big = 0x7F070006;
            public const int icon_check = 0x7F070007;
            public const int icon_close_black = 0x7F070008;
            public const int icon_close_gray = 0x7F070009;
            public const int icon_connection_error = 0x7F07000A;
            public const int icon_detailed_storm_report = 0x7F07000B;
            public const int icon_edit = 0x7F07000C;
            public const int icon_end_of_shift_report = 0x7F07000D;
            public const int icon_error = 0x7F07000E;
            public const int icon_expand = 0x7F07000F;
            public const int icon_faa_nws = 0x7F070010;
            public const int icon_favorites = 0x7F070011;
            public const int icon_filter = 0x7F070012;
            public const int icon_forecast_blue = 0x7F070013;
            public const int icon_forecast_gray = 0x7F070014;
            public const int icon_help = 0x7F070015;
            public const int icon_home = 0x7F070016;
            public const int icon_info = 0x7F070017;
            public const int icon_info_blue = 0x7F070018;
            public const int icon_info_green = 0x7F070019;
            public const int icon_info_red = 0x7F07001A;
            public const int icon_info_yellow = 0x7F07001B;
            public const int icon_legend = 0x7F07001C;
            public const int icon_list_blue = 0x7F07001D;
            public const int icon_list_gray = 0x7F07001E;
            public const int icon_location = 0x7F07001F;
            public const int icon_make_report_blue = 0x7F070020;
            public const int icon_make_report_gray = 0x7F070021;
            public const int icon_map = 0x7F070022;
            public const int icon_map_location = 0x7F070023;
            public const int icon_metalerts = 0x7F070024;
            public const int icon_no_content = 0x7F070025;
            public const int icon_play = 0x7F070026;
            public const int icon_quiz = 0x7F070027;
            public const int icon_recent = 0x7F070028;
            public const int icon_reports = 0x7F070029;
            public const int icon_routes = 0x7F07002A;
            public const int icon_rwis = 0x7F07002B;
            public const int icon_settings = 0x7F07002C;
            public const int icon_settings_blue = 0x7F07002D;
            public const int icon_star_empty = 0x7F07002E;
            public const int icon_star_yellow = 0x7F07002F;
            public const int icon_table_blue = 0x7F070030;
            public const int icon_table_gray = 0x7F070031;
            public const int icon_text_forecast = 0x7F070032;
            public const int icon_truck = 0x7F070033;
            public const int icon_truck_blue = 0x7F070034;
            public const int icon_truck_camera_notstopped_notreporting = 0x7F070035;
            public const int icon_truck_camera_notstopped_reporting = 0x7F070036;
            public const int icon_truck_camera_stopped_notreporting = 0x7F070037;
            public const int icon_truck_camera_stopped_reporting = 0x7F070038;
            public const int icon_truck_gray = 0x7F070039;
            public const int icon_truck_gray_camera = 0x7F07003A;
            public const int icon_truck_nocamera_notstopped_notreporting = 0x7F07003B;
            public const int icon_truck_nocamera_notstopped_reporting = 0x7F07003C;
            public const int icon_truck_nocamera_stopped_notreporting = 0x7F07003D;
            public const int icon_truck_nocamera_stopped_reporting = 0x7F07003E;
            public const int legend_radar = 0x7F07003F;
            public const int legend_truck = 0x7F070040;
            public const int legend_watervapor = 0x7F070041;
            public const int wx_clear = 0x7F070042;
            public const int wx_cloudy = 0x7F070043;
            public const int wx_fog = 0x7F070044;
            public const int wx_freezing_rain = 0x7F070045;
            public const int wx_rain = 0x7F070046;
            public const int wx_snow = 0x7F070047;
        }

        public partial class String
        {
            public const int app_name = 0x7F080000;
            public const int mapbox_access_token = 0x7F080001;
        }

        public partial class Style
        {
            public const int MyTheme = 0x7F090000;
        }

        public partial class Styleable
        {
            public static int[] PillView = new int[] { 0x7F010000 };
            public const int PillView_pillColor = 0;
        }
    }
}
