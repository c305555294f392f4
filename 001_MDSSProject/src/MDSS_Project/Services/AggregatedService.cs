using Acr.UserDialogs;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;
namespace MDSS_Project
{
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
