/*
 * Backs the operator home screen. The operator picks a road condition and a weather condition from
 * the lists in CommonService.ManualReportingConf. The chosen key goes into CommonService, and the
 * screen shows each choice with its label, colour and time. A background loop started in the
 * constructor wakes every 5 seconds to refresh the upload status text and to clear conditions
 * older than ConditionTTL. ViewAppeared restarts that loop if ViewDestroy cancelled it, then stops
 * operator mode and restarts it only after a 2-second check that location works.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Akavache;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public class HomeOperatorViewModel
        : BaseViewModel
    {

        public IMvxCommand SelectRoadCondition { get; private set; }
        public IMvxCommand SelectWeatherCondition { get; private set; }
        public IMvxCommand NearbyRoutesCommand { get; private set; }
        public IMvxCommand EndOfShiftCommand { get; private set; }
        public IMvxCommand OperatorMapCommand { get; private set; }
        /// <summary>
        /// Shown as the first action-sheet option and as the label after a condition is cleared;
        /// the sheet's result is compared against it, so no configured condition text may equal it
        /// or "Cancel".
        /// </summary>
        private readonly string NoReport = "No Report";
        /// <summary>
        /// Key written to CommonService when no road or weather condition is being reported.
        /// </summary>
        private readonly string None = "NONE";
        /// <summary>
        /// Lifetime of a chosen condition in seconds (7200 s is two hours);
        /// DoVoidOutReportingConditions clears a condition once it is older than this.
        /// </summary>
        private readonly long ConditionTTL = 7200;

        private string _truckLabel;

        public string TruckLabel
        {
            get { return _truckLabel; }
            set { _truckLabel = value; RaisePropertyChanged(() => TruckLabel); }
        }

        private string _roadLabel = "Not Reporting";
        public string RoadLabel
        {
            get { return _roadLabel; }
            set { _roadLabel = value; RaisePropertyChanged(() => RoadLabel); }
        }

        /// <summary>
        /// Unix seconds when the road condition was chosen, or -1 when none is active; the expiry
        /// check only considers values above zero.
        /// </summary>
        private long RoadTime = -1;

        private string _roadTimeLabel = "---";
        public string RoadTimeLabel
        {
            get { return _roadTimeLabel; }
            set { _roadTimeLabel = value; RaisePropertyChanged(() => RoadTimeLabel); }
        }

        /// <summary>
        /// Configured key of the current road condition, copied into
        /// CommonService.OperatorModeRoadCondition on every change.
        /// </summary>
        string RoadCondition = "NONE";

        private bool _roadNoneImageHidden;
        public bool RoadNoneImageHidden
        {
            get { return _roadNoneImageHidden; }
            set { _roadNoneImageHidden = value; RaisePropertyChanged(() => RoadNoneImageHidden); }
        }

        private string _weatherLabel = "Not Reporting";
        public string WeatherLabel
        {
            get { return _weatherLabel; }
            set { _weatherLabel = value; RaisePropertyChanged(() => WeatherLabel); }
        }

        /// <summary>
        /// Same role as RoadTime, for the weather condition.
        /// </summary>
        private long WeatherTime = -1;

        private string _weatherTimeLabel = "---";
        public string WeatherTimeLabel
        {
            get { return _weatherTimeLabel; }
            set { _weatherTimeLabel = value; RaisePropertyChanged(() => WeatherTimeLabel); }
        }

        string WeatherCondition = "NONE";

        private bool _weatherNoneImageHidden;
        public bool WeatherNoneImageHidden
        {
            get { return _weatherNoneImageHidden; }
            set { _weatherNoneImageHidden = value; RaisePropertyChanged(() => WeatherNoneImageHidden); }
        }

        private Color _roadColor = Color.FromArgb(192, 192, 192);
        public Color RoadColor
        {
            get { return _roadColor; }
            set { _roadColor = value; RaisePropertyChanged(() => RoadColor); }
        }

        private Color _weatherColor = Color.FromArgb(192, 192, 192);
        public Color WeatherColor
        {
            get { return _weatherColor; }
            set { _weatherColor = value; RaisePropertyChanged(() => WeatherColor); }
        }

        private string _operatorModeActionText = "Start Reporting";
        public string OperatorModeActionText
        {
            get { return _operatorModeActionText; }
            set { _operatorModeActionText = value; RaisePropertyChanged(() => OperatorModeActionText); }
        }

        private bool _reportingEnabled = true;
        public bool ReportingEnabled
        {
            get { return _reportingEnabled; }
            set { _reportingEnabled = value; RaisePropertyChanged(() => ReportingEnabled); }
        }

        private string _reportingStatus = "";
        public string ReportingStatus
        {
            get { return _reportingStatus; }
            set { _reportingStatus = value; RaisePropertyChanged(() => ReportingStatus); }
        }

        private Color _reportingStatusColor = Color.FromArgb(192, 192, 192);
        public Color ReportingStatusColor
        {
            get { return _reportingStatusColor; }
            set { _reportingStatusColor = value; RaisePropertyChanged(() => ReportingStatusColor); }
        }

        private string _locationDisabledLabel = "";
        public string LocationDisabledLabel
        {
            get { return _locationDisabledLabel; }
            set { _locationDisabledLabel = value; RaisePropertyChanged(() => LocationDisabledLabel); }
        }

        private Color _locationDisabledColor = Color.FromArgb(00, 00, 00, 00);
        public Color LocationDisabledColor
        {
            get { return _locationDisabledColor; }
            set { _locationDisabledColor = value; RaisePropertyChanged(() => LocationDisabledColor); }
        }

        /// <summary>
        /// Prepended to CommonService.CurrentOperatorTruck to build TruckLabel in ViewAppeared.
        /// </summary>
        private string TruckPrefix = "Truck #: ";

        Task UploadTask;
        Task UpdateLabelTask;
        /// <summary>
        /// Cancelled by ViewDestroy to stop the update loop; a cancelled source cannot be reset, so
        /// ViewAppeared replaces it before restarting the loop.
        /// </summary>
        System.Threading.CancellationTokenSource UpdateCancellation = new System.Threading.CancellationTokenSource();

        //Page Lifecycle:
        //Prepare is called by the navigation framework - whenever someone attempts to construct a viewmodel, then it calls prepare
        //Initialize is called after construction - once - and is called right before navigation is complete. This is an async call
        //ViewAppearing is called when the view is about to be made visible
        //ViewAppeared is called when the view is visible
        //ViewDisappearing is called when the view is no longer visible
        //ViewDestroy(view) is called to clean up memory when the view for the ViewModel is being removed

        public HomeOperatorViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService)
            : base(logProvider, navigationService, aggregatedService)
        {
            // Builds the sheet from the "text" of each configured road condition with NoReport at
            // index 0, so config entries A and B give the options NoReport, A, B.
            this.SelectRoadCondition = new MvxAsyncCommand(async () =>
            {
                var ProtoPreComp = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]);
                var Precompact = ProtoPreComp.Select((JToken p) => { return (string)p["text"]; });
                var Compact = Precompact.ToList();
                Compact.Insert(0, NoReport);
                var Options = Compact.ToArray();
                var Result = await UserDialogs.ActionSheetAsync("Road Conditions", "Cancel", null, null, Options);
                // Cancel leaves the current condition and its timestamp as they were.
                if (!Result.Equals("Cancel"))
                {
                    // Resets the same fields that expiry resets; RoadTime of -1 keeps the expiry
                    // check from firing for road.
                    if (Result.Equals(NoReport))
                    {
                        RoadLabel = NoReport;
                        RoadCondition = None;
                        CommonService.OperatorModeRoadCondition = RoadCondition;
                        RoadTime = -1;
                        RoadTimeLabel = "";
                        RoadNoneImageHidden = false;
                        RoadColor = Color.FromArgb(192, 192, 192);
                    }
                    else
                    {
                        // The chosen text is matched back to its config entry to get the key and
                        // the r, g, b colour; if two entries share a text, the first one wins.
                        var CondKeyCompact = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]).Where((JToken p) => { return ((string)p["text"]).Equals(Result); }).Select((JToken p) => { return (string)p["key"]; });
                        var ColorJObjectCompact = ((JArray)CommonService.ManualReportingConf["reportable_road_conditions"]).Where((JToken p) => { return ((string)p["text"]).Equals(Result); }).Select((JToken p) => { return (JObject)p["color"]; }).ToArray()[0];
                        RoadLabel = Result;
                        RoadCondition = CondKeyCompact.ToArray()[0];
                        CommonService.OperatorModeRoadCondition = RoadCondition;
                        // Starts the TTL clock for this condition; picking the same condition
                        // again restarts it.
                        RoadTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        RoadTimeLabel = "Last Update: \n" + DateUtil.TimestampToLongFormatString(RoadTime);
                        RoadNoneImageHidden = true;
                        RoadColor = Color.FromArgb((int)ColorJObjectCompact["r"], (int)ColorJObjectCompact["g"], (int)ColorJObjectCompact["b"]);
                    }
                }
            });
            // Mirrors SelectRoadCondition over the weather list and the weather fields.
            this.SelectWeatherCondition = new MvxAsyncCommand(async () =>
            {
                var ProtoPreComp = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]);
                var Precompact = ProtoPreComp.Select((JToken p) => { return (string)p["text"]; });
                var Compact = Precompact.ToList();
                Compact.Insert(0, NoReport);
                var Options = Compact.ToArray();
                var Result = await UserDialogs.ActionSheetAsync("Reportable Conditions", "Cancel", null, null, Options);
                if (!Result.Equals("Cancel"))
                {
                    if (Result.Equals(NoReport))
                    {
                        WeatherLabel = NoReport;
                        WeatherCondition = None;
                        CommonService.OperatorModeWeatherCondition = WeatherCondition;
                        WeatherTime = -1;
                        WeatherTimeLabel = "";
                        WeatherNoneImageHidden = false;
                        WeatherColor = Color.FromArgb(192, 192, 192);
                    }
                    else
                    {
                        var CondKeyCompact = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]).Where((JToken p) => { return ((string)p["text"]).Equals(Result); }).Select((JToken p) => { return (string)p["key"]; });
                        var ColorJObjectCompact = ((JArray)CommonService.ManualReportingConf["reportable_weather_conditions"]).Where((JToken p) => { return ((string)p["text"]).Equals(Result); }).Select((JToken p) => { return (JObject)p["color"]; }).ToArray()[0];
                        WeatherLabel = Result;
                        WeatherCondition = CondKeyCompact.ToArray()[0];
                        CommonService.OperatorModeWeatherCondition = WeatherCondition;
                        WeatherTime = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
                        WeatherTimeLabel = "Last Update: \n" + DateUtil.TimestampToLongFormatString(WeatherTime);
                        WeatherNoneImageHidden = true;
                        WeatherColor = Color.FromArgb((int)ColorJObjectCompact["r"], (int)ColorJObjectCompact["g"], (int)ColorJObjectCompact["b"]);
                    }
                }
            });
            this.NearbyRoutesCommand = new MvxAsyncCommand(async () =>
            {
                ShowNearbyRoutes();
            });
            this.EndOfShiftCommand = new MvxAsyncCommand(async () =>
            {
                DoEndOfShift();
            });
            this.OperatorMapCommand = new MvxAsyncCommand(async () =>
            {
                DoOperatorMap();
            });

            // Starts the periodic update loop as soon as the view model exists, before any view
            // appears.
            DoUpdateOperator();
        }

        public void DoUpdateOperator()
        {
            // Each pass runs on the thread pool, waits 5 seconds, updates status and expiry, then
            // calls this method again to schedule the next pass, so a single chain runs until the
            // token is cancelled; cancellation makes Task.Delay throw, which ends the chain before
            // the updates run.
            UpdateLabelTask = Task.Run(async () =>
            { //networking CANNOT be done on the main thread!
                await Task.Delay(5000, UpdateCancellation.Token);
                DoUpdateOperatorText();
                DoVoidOutReportingConditions();
                DoUpdateOperator();
            });
        }

        public void DoUpdateOperatorText()
        {
            // Reads the outcome and time of the last upload from CommonService; both branches
            // format LastReported the same way.
            if (CommonService.LastReportWasSuccess)
            {
                ReportingStatusColor = Color.FromArgb(55, 192, 88);
                ReportingStatus = "Last Report Uploaded @ " + DateUtil.TimestampToLongFormatString(CommonService.LastReported) + ".";
            }
            else
            {
                ReportingStatusColor = Color.FromArgb(200, 00, 00);
                ReportingStatus = "Last Report Upload Failed @ " + DateUtil.TimestampToLongFormatString(CommonService.LastReported) + ". Attempting Again Momentarily.";
            }
        }

        /// <summary>
        /// Clears the road or weather condition once its age passes ConditionTTL. Because of the
        /// else-if, at most one is cleared per pass, so if both are stale the weather condition
        /// clears on the following 5-second pass.
        /// </summary>
        public void DoVoidOutReportingConditions()
        {
            long Now = DateTimeOffset.UtcNow.ToUnixTimeSeconds();
            // Example: RoadTime 1000 and Now 8201 give 7201 > 7200, so the road condition resets
            // to NoReport.
            if (RoadTime > 0 && Now - RoadTime > ConditionTTL)
            {
                RoadLabel = NoReport;
                RoadCondition = None;
                CommonService.OperatorModeRoadCondition = RoadCondition;
                RoadTime = -1;
                RoadTimeLabel = "";
                RoadNoneImageHidden = false;
                RoadColor = Color.FromArgb(192, 192, 192);
            }
            else if (WeatherTime > 0 && Now - WeatherTime > ConditionTTL)
            {
                WeatherLabel = NoReport;
                WeatherCondition = None;
                CommonService.OperatorModeWeatherCondition = WeatherCondition;
                WeatherTime = -1;
                WeatherTimeLabel = "";
                WeatherNoneImageHidden = false;
                WeatherColor = Color.FromArgb(192, 192, 192);
            }
        }
        
        /// <summary>
        /// Run by NearbyRoutesCommand; DoEndOfShift and DoOperatorMap serve EndOfShiftCommand and
        /// OperatorMapCommand the same way.
        /// </summary>
        public async void ShowNearbyRoutes()
        {
            await NavigationService.Navigate<NearbyRouteViewModel>();
        }

        public async void DoEndOfShift()
        {
            await NavigationService.Navigate<EndOfShiftViewModel>();
        }

        public async void DoOperatorMap()
        {
            await NavigationService.Navigate<OperatorMapViewModel>();
        }

        public async override Task Initialize()
        {
            await base.Initialize();
        }

        public override void ViewAppeared()
        {
            base.ViewAppeared();
            // The token is only cancelled in ViewDestroy, so returning after that needs a fresh
            // source and loop; otherwise the constructor's loop is still running.
            if (UpdateCancellation.IsCancellationRequested)
            {
                UpdateCancellation = new System.Threading.CancellationTokenSource();
                DoUpdateOperator();
            }
            TruckLabel = TruckPrefix + CommonService.CurrentOperatorTruck;
            LocationDisabledLabel = "";
            LocationDisabledColor = Color.FromArgb(00, 00, 00, 00);
            // Operator mode is stopped on every appearance and only restarted after the location
            // check below passes.
            CommonService.StopOperatorMode();
            // The check runs off the main thread after a 2-second sleep; when location is not
            // working it shows a warning and leaves operator mode stopped.
            UpdateLabelTask = Task.Run(async () =>
            { //networking CANNOT be done on the main thread!
                System.Threading.Thread.Sleep(2000);
                if (!CommonService.LocationWorking)
                {
                    LocationDisabledLabel = "Location Not Enabled! Not Reporting.";
                    LocationDisabledColor = Color.FromArgb(200, 00, 00);
                }
                else
                {
                    CommonService.StartOperatorMode();
                }
            });
        }

        public override void ViewDisappearing()
        {
            base.ViewDisappearing();
        }

        public override void ViewDestroy(bool viewFinishing = true)
        {
            base.ViewDestroy(viewFinishing);
            // Only a finishing view cancels the loop; a view destroyed without finishing leaves it
            // running.
            if (viewFinishing)
            {
                UpdateCancellation.Cancel();
            }
        }
    }
}
