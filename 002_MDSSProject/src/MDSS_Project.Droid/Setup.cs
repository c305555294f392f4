/*
 * Adds Android's side to the container after the core registrations. Once the base has run,
 * InitializeLastChance lazily registers the map data-layer services and the Mapbox configuration
 * under the interfaces the core resolves. FillTargetFactories adds a custom binding target so
 * layouts can bind an ImageView by mipmap name.
 */
using Android.Widget;
using MvvmCross;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Platforms.Android.Core;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Registers the Android services the core resolves: the map layers, the Mapbox configuration and the mipmap binding.
    /// </summary>
    public class Setup : MvxAppCompatSetup<App>
    {
        protected override void InitializeLastChance()
        {
            base.InitializeLastChance();
            var ioc = Mvx.IoCProvider;
            // Registering lazily defers building each layer until its first resolve, so these
            // services can themselves depend on core services.
            ioc.LazyConstructAndRegisterSingleton<IMDSSSharedRasterOverlayService, MDSSSharedRasterOverlayService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSharedRouteOverlayService, MDSSharedRouteOverlayService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSSharedRWISDataLayerService, RWISDataLayerService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSSharedMETARDataLayerService, METARDataLayerService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSSharedCamerasDataLayerService, CamerasDataLayerService>();
            ioc.LazyConstructAndRegisterSingleton<IMDSSSharedTrucksDataLayerService, TrucksDataLayerService>();
            ioc.LazyConstructAndRegisterSingleton<IMapBoxConfigService, MapBoxConfigService>();
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            base.FillTargetFactories(registry);
            // Layouts bind "MipMapName" on an ImageView. Each bound ImageView gets its own
            // MvxImageViewMipMapNameTargetBinding.
            registry.RegisterCustomBindingFactory<ImageView>("MipMapName", view => new MvxImageViewMipMapNameTargetBinding(view));
        }
    }
}
