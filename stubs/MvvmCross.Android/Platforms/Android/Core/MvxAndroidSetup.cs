// Stand-in for MvvmCross's Android setups: the core setup with the Android presenter, which also reports the top activity.
using Android.Views;
using Android.Widget;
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
            // Here the presenter reports the top activity; in MvvmCross the activity lifetime
            // monitor does.
            Mvx.IoCProvider.RegisterSingleton<IMvxAndroidCurrentTopActivity>(presenter);
            return presenter;
        }

        protected override void FillTargetFactories(IMvxTargetBindingFactoryRegistry registry)
        {
            // Only these target bindings exist here; MvvmCross's Android setup registers many
            // more.
            registry.RegisterCustomBindingFactory<View>("Visibility", view => new MvxViewVisibilityTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Visible", view => new MvxViewVisibilityTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Hidden", view => new MvxViewHiddenTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("Click", view => new MvxViewClickTargetBinding(view));
            registry.RegisterCustomBindingFactory<View>("BackgroundColor", view => new MvxViewBackgroundColorTargetBinding(view));
            registry.RegisterCustomBindingFactory<TextView>("Text", view => new MvxTextViewTextTargetBinding(view));
            registry.RegisterCustomBindingFactory<CompoundButton>("Checked", view => new MvxCompoundButtonCheckedTargetBinding(view));
            registry.RegisterCustomBindingFactory<SeekBar>("Progress", view => new MvxSeekBarProgressTargetBinding(view));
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
