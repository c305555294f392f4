/*
 * Shared base for the app's view models. The constructor copies each service from one aggregated
 * service object into its own property, so subclasses reach every service without taking it as a
 * constructor argument. It also manages messenger subscriptions, wraps API calls with busy-state
 * handling and error dialogs, and closes views. Subscription tokens live in a static map keyed by
 * a tag string, shared by all view models and guarded by one static lock. Each instance records
 * its own tags, so UnsubscribeFromMessages disposes only entries under tags it created. GetFromApi
 * sends service failures through CreateAlertConfig to build the dialog the user sees.
 */
using Acr.UserDialogs;
using MvvmCross.Base;
using MvvmCross.Commands;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class BaseViewModel : MvxNavigationViewModel
    {
        #region Services

        /// <summary>
        /// Each service property is set once in the constructor from the aggregated service and has
        /// a private setter, so subclasses can read it but never replace it.
        /// </summary>
        protected IUserDialogs UserDialogs { get; private set; }

        protected IAuthenticationService AuthenticationService { get; private set; }

        protected IPreferencesService PreferencesService { get; private set; }

        protected IFavoriteService FavoriteService { get; private set; }

        protected IConnectionService ConnectionService { get; private set; }

        protected IInitializationService InitializationService { get; private set; }

        public IMvxMessenger Messenger { get; private set; }

        public IMvxLog Logger { get; private set; }

        public IIndexService IndexService { get; private set; }

        public IRouteViewService RouteViewService { get; private set; }

        public IMDSSSharedRasterOverlayService RasterOverlayService { get; private set; }

        public IMDSSharedRouteOverlayService RouteOverlayService { get; private set; }

        public IMDSSSharedRWISDataLayerService RWISDataLayerService { get; private set; }

        public IMDSSSharedMETARDataLayerService METARDataLayerService { get; private set; }

        public IMDSSSharedCamerasDataLayerService CamerasDataLayerService { get; private set; }

        public IMDSSSharedTrucksDataLayerService TrucksDataLayerService { get; private set; }

        public IMDSSMapLooperService MapLooperService { get; private set; }

        public ICommonService CommonService { get; private set; }

        public IRouteViewDataSourceService RouteViewDataSourceService { get; private set; }

        public ICyneDorDataSourceService CyneDorDataSourceService { get; private set; }

        public ICyneDorService CyneDorService { get; private set; }

        public IMETARDataSourceService METARDataSourceService { get; private set; }

        public IRWISDataSourceService RWISDataSourceService { get; private set; }

        public IRWISService RWISService { get; private set; }

        public IMETARService METARService { get; private set; }

        public ITruckService TruckService { get; private set; }

        public ICameraService CameraService { get; private set; }

        public RecentStore RecentStore { get; private set; }

        public FavoritesStore FavoritesStore { get; private set; }

        public ILocationService LocationService { get; private set; }

        /// <summary>
        /// The Close command is needed all over the place...
        /// </summary>
        public IMvxAsyncCommand CloseCommand { get; private set; }

        #endregion Services

        #region Protected Variables and Properties

        /// <summary>
        /// Used for storing the tags used by the subscriptions of this view model
        /// </summary>
        protected List<string> SubscriptionTags = new List<string>();

        #endregion Protected Variables and Properties

        #region Base ViewModel Variables and Properties

        /// <summary>
        /// ViewTitle stores the text as given and uppercases it on every read, so "Map" reads back
        /// as "MAP" and null stays null. Its setter raises the change even when the value is
        /// unchanged.
        /// </summary>
        private string _viewTitle;

        /// <summary>
        /// Determines the title of the screen that we are on.  This will be displayed in the header component of each page.
        /// </summary>
        public string ViewTitle { get { return _viewTitle?.ToUpper(); } set { _viewTitle = value; RaisePropertyChanged(() => ViewTitle); } }

        /// <summary>
        /// GetFromApi sets IsBusy to its showLoadingIndicator argument at the start. It clears
        /// IsBusy on any failure and, unless told otherwise, when the call finishes.
        /// </summary>
        private bool _isBusy;

        public bool IsBusy { get { return _isBusy; } set { _isBusy = value; RaisePropertyChanged(() => IsBusy); } }

        /// <summary>
        /// One lock for all instances, because the token map below is static and shared by every
        /// view model.
        /// </summary>
        private static readonly object _subsLocker = new object();

        /// <summary>
        /// Maps a subscription tag to the token that keeps that subscription alive; disposing the
        /// token ends the subscription. Because the map is static, two instances of the same view
        /// model type that produce the same tag share one entry, and the later subscription
        /// replaces the earlier one.
        /// </summary>
        private static readonly Dictionary<string, MvxSubscriptionToken> _registrationTokens = new Dictionary<string, MvxSubscriptionToken>();

        #endregion Base ViewModel Variables and Properties

        #region BaseViewModel Constructor

        /// <summary>
        /// Base ViewModel constructor used for the common services of each ViewModel
        /// </summary>
        /// <param name="logProvider">Log provider.</param>
        /// <param name="navigationService">Navigation service.</param>
        /// <param name="aggregatedService">Aggregated service.</param>
        public BaseViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService)
        {
            //Assign the common services
            UserDialogs = aggregatedService.UserDialogs;

            Logger = aggregatedService.Logger;

            Messenger = aggregatedService.Messenger;

            AuthenticationService = aggregatedService.AuthenticationService;

            PreferencesService = aggregatedService.PreferencesService;

            CommonService = aggregatedService.CommonService;

            IndexService = aggregatedService.IndexService;

            FavoriteService = aggregatedService.FavoriteService;

            RouteViewService = aggregatedService.RouteViewService;

            ConnectionService = aggregatedService.ConnectionService;

            RasterOverlayService = aggregatedService.RasterOverlayService;

            MapLooperService = aggregatedService.MapLooperService;

            RouteOverlayService = aggregatedService.RouteOverlayService;

            RouteViewDataSourceService = aggregatedService.RouteViewDataSourceService;

            CyneDorDataSourceService = aggregatedService.CyneDorDataSourceService;

            CyneDorService = aggregatedService.CyneDorService;

            METARDataSourceService = aggregatedService.METARDataSourceService;

            RWISDataSourceService = aggregatedService.RWISDataSourceService;

            InitializationService = aggregatedService.InitializationService;

            RWISService = aggregatedService.RWISService;

            METARService = aggregatedService.METARService;

            TruckService = aggregatedService.TruckService;

            CameraService = aggregatedService.CameraService;

            RWISDataLayerService = aggregatedService.RWISDataLayerService;

            METARDataLayerService = aggregatedService.METARDataLayerService;

            CamerasDataLayerService = aggregatedService.CamerasDataLayerService;

            TrucksDataLayerService = aggregatedService.TrucksDataLayerService;

            RecentStore = aggregatedService.RecentStore;

            FavoritesStore = aggregatedService.FavoritesStore;

            LocationService = aggregatedService.LocationService;
        }

        #endregion BaseViewModel Constructor

        #region Protected methods

        /// <summary>
        /// Subscribes for the given message type.  Stores the tag so that on viewDestroy, all messages can be unsubscribed.
        /// </summary>
        /// <typeparam name="TStoreMessage">The 1st type parameter.</typeparam>
        /// <param name="action">Action.</param>
        /// <param name="onMainThread">Whether the given action should take place on the FG thread after delivery.</param>
        /// <param name="isSingleSub">Whether the subscription is the only one of its kind.</param>
        protected void SubscribeForMessage<TStoreMessage>(Action<TStoreMessage> action, bool onMainThread = false, bool isSingleSub = false) where TStoreMessage : MvxMessage
        {
            // The whole method runs under the shared lock because it reads and rewrites the static
            // token map.
            lock (_subsLocker)
            {
                string subsTag;

                //when multiple subscriptions are required by one ViewModel
                if (isSingleSub)
                {
                    // A single-subscription tag is just the message type name, with no view model
                    // name. Any view model subscribing this way therefore replaces the existing
                    // single subscription for that message type, whichever view model made it.
                    subsTag = typeof(TStoreMessage).Name ?? "";
                }
                else if (this is IMultipleSubscribers)
                {
                    // View models that allow multiple subscribers get a new GUID suffix, so each
                    // call yields a new tag. Earlier subscriptions to the same message type stay
                    // in place, e.g. the tag is "X-M-" followed by a fresh GUID.
                    subsTag = $"{GetSubscriptionTag(typeof(TStoreMessage))}-{Guid.NewGuid()}";
                }
                //otherwise only one subscription is allowed
                else
                {
                    // The default tag joins the view model type name and the message type name
                    // (see GetSubscriptionTag). Subscribing again to the same message from the
                    // same view model type replaces the earlier subscription.
                    subsTag = GetSubscriptionTag(typeof(TStoreMessage));
                }

                // The tag list only grows and is not cleared on unsubscribe; this check keeps one
                // entry per tag.
                if (!SubscriptionTags.Contains(subsTag))
                {
                    SubscriptionTags.Add(subsTag);
                }

                //in case this subscription is a duplicate, remove the previous one first
                if (_registrationTokens.TryGetValue(subsTag, out MvxSubscriptionToken previousToken))
                {
                    // The earlier token is disposed before the new subscription is made, which
                    // keeps at most one live subscription per tag.
                    _registrationTokens.Remove(subsTag);
                    previousToken?.Dispose();
                }

                // With onMainThread the messenger runs the action on the UI thread; otherwise it
                // is delivered on the publishing thread.
                var token = onMainThread ?
                                Messenger.SubscribeOnMainThread(action)
                                :
                                Messenger.Subscribe(action);

                // The token is stored so that UnsubscribeFromMessages, or a later subscription
                // under the same tag, can dispose it.
                _registrationTokens[subsTag] = token;

                // Asks the messenger to drop dead subscriptions for this message type before the
                // map is checked.
                Messenger.RequestPurge(typeof(TStoreMessage));

                //dispose the registration tokens whose tag MvxMessenger has subscriptions for
                var tokensToDispose = _registrationTokens.Where(kv => Messenger.HasSubscriptionsForTag<TStoreMessage>(kv.Key));

                // Each map entry whose key the messenger reports, through HasSubscriptionsForTag,
                // as a tag for this message type has its token disposed and its entry removed.
                foreach (var kvToExpire in tokensToDispose)
                {
                    kvToExpire.Value?.Dispose();

                    _registrationTokens.Remove(kvToExpire.Key);
                }
            }
        }

        /// <summary>
        /// Unsubscribes the view model from all the messages it had subscribed for.
        /// </summary>
        protected void UnsubscribeFromMessages()
        {
            // Takes the same lock as SubscribeForMessage, since both touch the static map.
            lock (_subsLocker)
            {
                // Only tags this instance recorded are looked up. A tag with no entry left in the
                // map, for example one already replaced and removed, is skipped.
                foreach (string subsTag in SubscriptionTags)
                {
                    //remove and dispose the registration token of this subscription
                    if (_registrationTokens.TryGetValue(subsTag, out MvxSubscriptionToken previousToken))
                    {
                        _registrationTokens.Remove(subsTag);
                        previousToken?.Dispose();
                    }
                }
            }
        }

        #endregion Protected methods

        #region Private Methods

        /// <summary>
        /// Builds "ViewModelType-MessageType" from the runtime type names, so a subclass gets its
        /// own prefix, e.g. CalViewModel with a message type named M gives "CalViewModel-M".
        /// </summary>
        private string GetSubscriptionTag(Type messageType)
        {
            string viewModelName = GetType().Name;
            string messageName = messageType.Name;
            string tag = viewModelName + "-" + messageName;

            return tag;
        }

        #endregion Private Methods

        /// <summary>
        /// Used for obtaining data from any API and shows a retry dialog.
        /// </summary>
        /// <param name="action">Action required on the API</param>
        /// <param name="onTryAgain">What happens when you need to try again?</param>
        /// <param name="showLoadingIndicator">Show loading indicator?</param>
        /// <param name="memberName">Member name, or function, that required the getfromapi.</param>
        /// <param name="hideIndicatorOnFinish">Hide indicator on finish?</param>
        /// <returns>The from API.</returns>
        protected virtual async Task GetFromApi(Func<Task> action, Func<Task> onTryAgain = null, bool showLoadingIndicator = true, [CallerMemberName] string memberName = "", bool hideIndicatorOnFinish = true)
        {
            // IsBusy takes the value of showLoadingIndicator, so passing false also clears an
            // indicator left on by an earlier call.
            IsBusy = showLoadingIndicator;

            // A retry is offered only when a retry callback is supplied.
            var tryGain = onTryAgain != null;

            try
            {
                await action?.Invoke();
            }
            catch (ServiceAccessException e)
            {
                // Busy state is cleared before any dialog appears, so the indicator does not stay
                // up behind it.
                IsBusy = false;

                // The calling member name, filled in by CallerMemberName, is attached to the
                // exception data so the log shows where the call came from.
                e.Data["method"] = memberName;

                Logger.ErrorException("ServiceAccessException", e);

                // When the device is offline, a service error is only logged and no dialog is
                // shown.
                if (ConnectivityHelper.IsConnected)
                {
                    var config = CreateAlertConfig(e);

                    if (tryGain)
                    {
                        // The confirm dialog reuses the alert config's title and message, with
                        // "try again" and "cancel" buttons; cancel returns without further action.
                        var confirm = await UserDialogs.ConfirmAsync(config.Message, config.Title, "try again", "cancel");

                        if (!confirm)
                        {
                            return;
                        }

                        // The retry runs onTryAgain, not action, and is awaited before the finally
                        // block runs. With hideIndicatorOnFinish, IsBusy is therefore cleared
                        // after the retry finishes too.
                        await onTryAgain?.Invoke();
                        return;
                    }

                    // Without a retry callback, the user gets a plain alert with the OK button
                    // from CreateAlertConfig.
                    await UserDialogs.AlertAsync(config);
                }
            }
            catch (Exception e)
            {
                IsBusy = false;

                // Any other exception shows an alert without awaiting it, then is logged with the
                // member name.
                UserDialogs.Alert("unknown error " + e.Message, "Error", "OK");

                e.Data["method"] = memberName;
                Logger.ErrorException("Exception", e);
            }
            finally
            {
                // When hideIndicatorOnFinish is false, a successful call leaves IsBusy as it was
                // set at the start, so a caller can keep the indicator on across further work.
                if (hideIndicatorOnFinish)
                {
                    IsBusy = false;
                }
            }
        }

        /// <summary>
        /// Creates the alert configuration.
        /// </summary>
        /// <returns>The alert config.</returns>
        /// <param name="e">The 1st parameter.</param>
        protected virtual AlertConfig CreateAlertConfig(Exception e)
        {
            var alertConfig = new AlertConfig();

            // These defaults are only starting values: every branch below sets its own title, and
            // the network and timeout branches embed the exception message in parentheses.
            var message = "Server error, please try again later Error: (" + e.Message + ")";
            var title = "API Error";

            // Exception types are tested in this order: network, timeout, server, then anything
            // else. Only the first match sets the text, and every result gets an OK button.
            if (e is NetworkException)
            {
                message = "Network error, please try again later Error: (" + e.Message + ")";
                title = "Network Error";
            }
            else if (e is RequestTimeoutException)
            {
                message = "The server took too long to respond and the request timed out, please try again later Error: (" + e.Message + ")";
                title = "API Error";
            }
            else if (e is ServerException)
            {
                var se = e as ServerException;
                title = "Server Error";

                try
                {
                    // A server error shows the API's own response message when there is one,
                    // otherwise the exception message.
                    message = string.IsNullOrEmpty(se.ApiErrorResponseMessage) ? e.Message : se.ApiErrorResponseMessage;
                }
                catch (Exception innerEx)
                {
                    var m = innerEx.Message;
                }
            }
            else
            {
                // Any other exception type shows its raw message under the title "unknown error".
                title = "unknown error";
                message = e.Message;
            }

            alertConfig.Message = message;
            alertConfig.Title = title;
            alertConfig.OkText = "OK";

            return alertConfig;
        }

        /// <summary>
        /// Closes this view model through the navigation service; it is virtual so subclasses can
        /// change how closing works.
        /// </summary>
        protected virtual Task CloseAsync()
        {
            return NavigationService.Close(this);
        }

        /// <summary>
        /// The message is published only after the close completes, so subscribers receive it once
        /// this view model is closed.
        /// </summary>
        public async Task CloseAndPublishAsync(MvxMessage message)
        {
            await NavigationService.Close(this);

            Messenger.Publish(message);
        }
    }
}
