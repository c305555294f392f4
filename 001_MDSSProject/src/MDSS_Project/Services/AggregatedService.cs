/*
 * Declares one interface that gathers many application services into a single dependency, and
 * implements it as a set of getters over the MvvmCross IoC container. A view model can take this
 * one object instead of dozens of constructor parameters, and it reads only the services it uses.
 * Nothing is resolved when the object is built. Each property resolves its service at the moment
 * it is read, so a missing registration shows up only on that read, not at startup. No instance is
 * cached here, so whether two reads return the same object depends entirely on how each type was
 * registered.
 */
using MvvmCross;
using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
namespace MDSS_Project
{
    /// <summary>
    /// Mostly service interfaces, but RecentStore and FavoritesStore are concrete types, so their
    /// registrations must be keyed by the class itself.
    /// </summary>
    public interface IAggregatedService
    {
        IUserDialogs UserDialogs { get; }

        IMvxLog Logger { get; }

        IMvxMessenger Messenger { get; }

        IAuthenticationService AuthenticationService { get; }

        IPreferencesService PreferencesService { get; }

        ICommonService CommonService { get; }

        IFavoriteService FavoriteService { get; }

        IIndexService IndexService { get; }

        IRouteViewService RouteViewService { get; }

        IConnectionService ConnectionService { get; }

        IMDSSharedRouteOverlayService RouteOverlayService { get; }

        IMDSSSharedRWISDataLayerService RWISDataLayerService { get; }

        IMDSSSharedMETARDataLayerService METARDataLayerService { get; }

        IMDSSSharedCamerasDataLayerService CamerasDataLayerService { get; }

        IMDSSSharedTrucksDataLayerService TrucksDataLayerService { get; }

        IMDSSSharedRasterOverlayService RasterOverlayService { get; }

        IMDSSMapLooperService MapLooperService { get; }

        IRouteViewDataSourceService RouteViewDataSourceService { get; }
        
        ICyneDorDataSourceService CyneDorDataSourceService { get; }

        ICyneDorService CyneDorService { get; }

        IMETARDataSourceService METARDataSourceService { get; }

        IRWISDataSourceService RWISDataSourceService { get; }

        IInitializationService InitializationService { get; }

        IRWISService RWISService { get; }

        IMETARService METARService { get; }

        ITruckService TruckService { get; }

        ICameraService CameraService { get; }

        RecentStore RecentStore { get; }

        FavoritesStore FavoritesStore { get; }

        ILocationService LocationService { get; }
    }
}

namespace MDSS_Project
{
    /// <summary>
    /// Hands every view model the singletons registered in the IoC container.
    /// </summary>
    public class AggregatedService : IAggregatedService
    {
        /// <summary>
        /// Every getter calls Mvx.Resolve again on each access, so reads inside loops repeat the
        /// container lookup.
        /// </summary>
        public IUserDialogs UserDialogs => Mvx.Resolve<IUserDialogs>();
        /// <summary>
        /// Asks the log provider for a logger named "MDSS" on every read, rather than keeping one
        /// logger instance.
        /// </summary>
        public IMvxLog Logger => Mvx.Resolve<IMvxLogProvider>().GetLogFor("MDSS");
        public IMvxMessenger Messenger => Mvx.Resolve<IMvxMessenger>();
        public IAuthenticationService AuthenticationService => Mvx.Resolve<IAuthenticationService>();
        public IPreferencesService PreferencesService => Mvx.Resolve<IPreferencesService>();
        public ICommonService CommonService => Mvx.Resolve<ICommonService>();
        public IFavoriteService FavoriteService => Mvx.Resolve<IFavoriteService>();
        public IIndexService IndexService => Mvx.Resolve<IIndexService>();
        public IRouteViewService RouteViewService => Mvx.Resolve<IRouteViewService>();
        public IConnectionService ConnectionService => Mvx.Resolve<IConnectionService>();
        public IMDSSharedRouteOverlayService RouteOverlayService => Mvx.Resolve<IMDSSharedRouteOverlayService>();
        public IMDSSSharedRWISDataLayerService RWISDataLayerService => Mvx.Resolve<IMDSSSharedRWISDataLayerService>();
        public IMDSSSharedMETARDataLayerService METARDataLayerService => Mvx.Resolve<IMDSSSharedMETARDataLayerService>();
        public IMDSSSharedCamerasDataLayerService CamerasDataLayerService => Mvx.Resolve<IMDSSSharedCamerasDataLayerService>();
        public IMDSSSharedTrucksDataLayerService TrucksDataLayerService => Mvx.Resolve<IMDSSSharedTrucksDataLayerService>();
        public IMDSSSharedRasterOverlayService RasterOverlayService => Mvx.Resolve<IMDSSSharedRasterOverlayService>();
        public IMDSSMapLooperService MapLooperService => Mvx.Resolve<IMDSSMapLooperService>();
        public IRouteViewDataSourceService RouteViewDataSourceService => Mvx.Resolve<IRouteViewDataSourceService>();
        public ICyneDorDataSourceService CyneDorDataSourceService => Mvx.Resolve<ICyneDorDataSourceService>();
        public ICyneDorService CyneDorService => Mvx.Resolve<ICyneDorService>();
        public IMETARDataSourceService METARDataSourceService => Mvx.Resolve<IMETARDataSourceService>();
        public IRWISDataSourceService RWISDataSourceService => Mvx.Resolve<IRWISDataSourceService>();
        public IInitializationService InitializationService => Mvx.Resolve<IInitializationService>();
        public IRWISService RWISService => Mvx.Resolve<IRWISService>();
        public IMETARService METARService => Mvx.Resolve<IMETARService>();
        public ITruckService TruckService => Mvx.Resolve<ITruckService>();
        public ICameraService CameraService => Mvx.Resolve<ICameraService>();
        /// <summary>
        /// Resolved by concrete class rather than by interface, matching how the interface declares
        /// it.
        /// </summary>
        public RecentStore RecentStore => Mvx.Resolve<RecentStore>();
        public FavoritesStore FavoritesStore => Mvx.Resolve<FavoritesStore>();
        public ILocationService LocationService => Mvx.Resolve<ILocationService>();
    }
}
