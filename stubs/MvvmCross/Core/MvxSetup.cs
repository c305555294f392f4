// Stand-in for MvvmCross's setup: builds a fresh IoC container with the framework services, then creates and initializes the app.
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.IoC;
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.Plugin.Location;
using MvvmCross.Plugin.Messenger;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Core
{
    public abstract class MvxSetup
    {
        /// <summary>
        /// Every service here is a fixed type registered into a new container. MvvmCross instead
        /// builds the container, logging and presenter through overridable setup methods and
        /// registers more framework services.
        /// </summary>
        public void InitializePrimary()
        {
            var ioc = MvxIoCProvider.Initialize();
            var logProvider = new MvxConsoleLogProvider();
            ioc.RegisterSingleton<IMvxLogProvider>(logProvider);
            ioc.RegisterSingleton<IMvxLog>(logProvider.GetLogFor("Mvx"));
            ioc.RegisterSingleton<IMvxMessenger>(new MvxMessengerHub());
            ioc.RegisterSingleton<IMvxNavigationService>(new MvxNavigationService());
            ioc.RegisterSingleton<IMvxLocationWatcher>(new MvxLocationWatcher());
            var registry = new MvxTargetBindingFactoryRegistry();
            ioc.RegisterSingleton<IMvxTargetBindingFactoryRegistry>(registry);
            FillTargetFactories(registry);
            ioc.RegisterSingleton<IMvxViewPresenter>(CreateViewPresenter());
        }

        public void InitializeSecondary()
        {
            var app = CreateApp();
            Mvx.IoCProvider.RegisterSingleton<IMvxApplication>(app);
            app.Initialize();
            InitializeLastChance();
        }

        protected abstract IMvxApplication CreateApp();

        protected abstract IMvxViewPresenter CreateViewPresenter();

        protected virtual void InitializeLastChance()
        {
        }

        protected virtual void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
        }
    }

    public abstract class MvxSetup<TApplication> : MvxSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return new TApplication();
        }
    }
}
