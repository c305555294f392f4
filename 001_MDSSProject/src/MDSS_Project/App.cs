/*
 * Fills MvvmCross's IoC container with the core services and then picks the first screen. Each
 * service is registered lazily as a singleton, so it is built on its first resolve, and only then
 * are its constructor's dependencies resolved. That lets a core service depend on a platform
 * service that Setup registers later, in InitializeLastChance. The dialogs object is the one
 * exception, going in as an instance that already exists.
 */
using Acr.UserDialogs;
using MvvmCross;
using MvvmCross.IoC;
using MvvmCross.ViewModels;
using MDSS_Project.Services;

namespace MDSS_Project
{
    /// <summary>
    /// The app: registers the core services and starts on the initialize screen.
    /// The map data layers and the Mapbox configuration are the platform's, registered by its setup.
    /// </summary>
    public class App : MvxApplication
    {
        public override void Initialize()
        {
            var ioc = Mvx.IoCProvider;
            ioc.LazyConstructAndRegisterSingleton<ICommonService, CommonService>();
            ioc.LazyConstructAndRegisterSingleton<IConnectionService, ConnectionService>();
            ioc.LazyConstructAndRegisterSingleton<IPreferencesService, PreferencesService>();
            ioc.LazyConstructAndRegisterSingleton<IRemotePreferencesService, RemotePreferencesService>();
            ioc.LazyConstructAndRegisterSingleton<IFavoriteService, FavoriteService>();
            ioc.LazyConstructAndRegisterSingleton<IIndexService, IndexService>();
            ioc.LazyConstructAndRegisterSingleton<IRouteViewService, RouteViewService>();
            ioc.LazyConstructAndRegisterSingleton<IRouteViewDataSourceService, RouteViewDataSourceService>();
            ioc.LazyConstructAndRegisterSingleton<ICyneDorService, CyneDorService>();
            ioc.LazyConstructAndRegisterSingleton<ICyneDorDataSourceService, CyneDorDataSourceService>();
            ioc.LazyConstructAndRegisterSingleton<IMETARService, METARService>();
            ioc.LazyConstructAndRegisterSingleton<IMETARDataSourceService, METARDataSourceService>();
            ioc.LazyConstructAndRegisterSingleton<IRWISService, RWISService>();
            ioc.LazyConstructAndRegisterSingleton<IRWISDataSourceService, RWISDataSourceService>();
            ioc.LazyConstructAndRegisterSingleton<ITruckService, TruckService>();
            ioc.LazyConstructAndRegisterSingleton<ICameraService, CameraService>();
            ioc.LazyConstructAndRegisterSingleton<IInitializationService, InitializationService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSMapLooperService, MDSSMapLooperService>();
            ioc.LazyConstructAndRegisterSingleton<ILocationService, LocationService>();
            ioc.LazyConstructAndRegisterSingleton<IAuthenticationService, AuthenticationService>();
            ioc.LazyConstructAndRegisterSingleton<IAggregatedService, AggregatedService>();
            // The two stores are registered under their own classes, with no interface, so callers
            // resolve them by class. They share one local cache and keep apart only through their
            // class-name key prefixes.
            ioc.LazyConstructAndRegisterSingleton<RecentStore, RecentStore>();
            ioc.LazyConstructAndRegisterSingleton<FavoritesStore, FavoritesStore>();
            // RegisterSingleton takes the object as given, so every resolve of IUserDialogs
            // returns this same UserDialogs.Instance.
            ioc.RegisterSingleton<IUserDialogs>(UserDialogs.Instance);

            // SplashScreen resolves IMvxAppStart and starts it, which is what opens
            // InitializeViewModel.
            RegisterAppStart<InitializeViewModel>();
        }
    }
}
