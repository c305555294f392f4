/*
 * Defines one shared holder of app-wide state. It covers where each configuration lives, the
 * parsed configurations themselves, the user's map, layer and search preferences, and
 * operator-mode reporting state. Read-only members hand out values that callers cannot replace
 * through this contract. Settable members are written by callers such as AppModeViewModel, which
 * assigns AppMode and then calls SavePreferences.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface ICommonService
    {
        bool LocationWorking { get; set; }
        String VersionString { get; set; }
        bool CacheOn { get; }
        String EnvString { get; }
        String MachineString { get; }
        /// <summary>
        /// The retry count is read-only here, so callers can read it but not change it through this
        /// contract.
        /// </summary>
        int GlobalRequestRetryCount { get; }
        bool AreInitialDownloadsCompleted { get; set; }
        String GroupSettingsLocation { get; }
        String RouteColorsLocation { get; }
        String CyneDorHourlyTableConfLocation { get; }
        String LegendsLocation { get; }
        String IconLookupLocation { get; }
        String RegionsConfLocation { get; }
        String ManualReportingConfLocation { get; }
        String HelpConfLocation { get; }
        String RegionSelectLocation { get; }
        String RouteTableConfLocation { get; }
        String METARTableConfLocation { get; }
        String RWISTableConfLocation { get; }
        String MainMenuSettingsLocation { get; }
        String MapSettingsLocation { get; }
        JArray MainMenuSettings { get; set; }
        String CurrentOverlayName { get; set; }
        String ImageType { get; }
        HomeTab CurrentSelectedHomeTab { get; set; }
        /// <summary>
        /// Takes a format URL plus a list of arguments and gives back a single URL string.
        /// </summary>
        String GetURLWithEnv(String formatUrl, List<string> args);
        List<String> GetMapSettingsHeaders();
        /// <summary>
        /// The menu lookups take a top-level section index and, for rows, a section index within
        /// it; each returns a list of strings. Describing a row takes one call per attribute
        /// (titles, ids, types, subtypes, modes) with the same two indices.
        /// </summary>
        List<String> GetSectionTitles(int topSection);
        List<String> GetRowTitles(int topSection, int section);
        List<String> GetRowIds(int topSection, int section);
        List<String> GetRowTypes(int topSection, int section);
        List<String> GetRowSubtypes(int topSection, int section);
        List<String> GetRowModes(int topSection, int section);
        JObject GroupConf { get; set; }
        /// <summary>
        /// Returns nothing for the given group name; GroupConf is the settable group configuration
        /// on the same contract.
        /// </summary>
        void BuildGroupConf(String group);
        bool AgencyHasTrucks();
        JArray FlattenTopSection(int topSection);
        JObject AllSettings { get; set; }
        JObject RouteColorLookup { get; set; }
        JObject RouteTableConf { get; set; }
        JObject METARTableConf { get; set; }
        JObject RWISTableConf { get; set; }
        JObject RegionConf { get; set; }
        JObject ManualReportingConf { get; set; }
        JObject HelpConf { get; set; }
        JObject RegionSelectConf { get; set; }
        JObject CyneDorHourlyTableConf { get; set; }
        JArray HomeScreenTrucks { get; set; }
        JArray MapSettings { get; set; }
        void SavePreferences();
        void LoadPreferences();
        Boolean RouteWorst { get; set; }
        String RoutesType { get; set; }
        String RoutesVar { get; set; }
        Boolean RwisOn { get; set; }
        String RwisVariable { get; set; }
        String RwisType { get; set; }
        String RwisSurfaceType { get; set; }
        Boolean MetarOn { get; set; }
        String MetarVariable { get; set; }
        Boolean TrucksOn { get; set; }
        Boolean CamerasOn { get; set; }
        /// <summary>
        /// CyneDorLat and CyneDorLon are floats, while the map position, zoom, loop, speed and
        /// interval are strings. Any numeric use of those map values needs a conversion first.
        /// </summary>
        float CyneDorLat { get; set; }
        float CyneDorLon { get; set; }
        JObject Legends { get; set; }
        JObject IconLookup { get; set; }
        String MapLoop { get; set; }
        String MapSpeed { get; set; }
        String MapInterval { get; set; }
        String MapLat { get; set; }
        String MapLon { get; set; }
        String MapZoom { get; set; }
        bool MapRotateEnabled { get; set; }
        bool MapTiltEnabled { get; set; }
        String MapStyle { get; set; }
        bool MapRouteBorder { get; set; }
        Boolean SearchRoutesOn { get; set; }
        Boolean SearchMETAROn { get; set; }
        Boolean SearchRWISOn { get; set; }
        Boolean SearchCamerasOn { get; set; }
        Boolean SearchTrucksOn { get; set; }
        String MeridianGroup { get; set; }
        bool iOSCanTrack { get; set; }
        /// <summary>
        /// AppMode is settable, while OperatorMode and MainMode are read-only; AppModeViewModel
        /// copies one of those two strings into AppMode.
        /// </summary>
        String AppMode { get; set; }
        string OperatorMode { get; }
        string MainMode { get; }
        string CurrentOperatorTruck { get; set; }
        string CurrentOperatorTruckVendor { get; set; }
        /// <summary>
        /// Both calls return nothing; the running state is exposed separately as the settable
        /// OperatorModeIsRunning flag, next to the settable road and weather condition strings.
        /// </summary>
        void StartOperatorMode();
        void StopOperatorMode();
        string OperatorModeRoadCondition { get; set; }
        string OperatorModeWeatherCondition { get; set; }
        bool OperatorModeIsRunning { get; set; }
        /// <summary>
        /// The reporting times are settable longs, and LastReportWasSuccess records whether the
        /// latest report succeeded.
        /// </summary>
        long ReportingStarted { get; set; }
        long ReportingWillEnd { get; set; }
        long LastReported { get; set; }
        bool LastReportWasSuccess { get; set; }
    }
}
