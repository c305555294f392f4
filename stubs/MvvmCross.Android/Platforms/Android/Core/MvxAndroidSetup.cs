// Stand-in for MvvmCross's Android setups: the core setup with the Android presenter, which also reports the top activity.
using Android.Views;
using MvvmCross.Binding.Bindings.Target.Construction;
using MvvmCross.Core;
using MvvmCross.Platforms.Android.Binding.Target;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Core
{
    public abstract class MvxAndroidSetup : MvxSetup
    {
        protected override IMvxViewPresenter CreateViewPresenter()
        {
            var presenter = new MvxAndroidViewPresenter(GetType().Assembly);
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(presenter);
            return presenter;
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            registry.RegisterCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityTargetBinding(view));
        }
    }

    public abstract class MvxAppCompatSetup<TApplication> : MvxAndroidSetup where TApplication : class, IMvxApplication, new()
    {
        protected override IMvxApplication CreateApp()
        {
            return new TApplication();
        }
    }
}
