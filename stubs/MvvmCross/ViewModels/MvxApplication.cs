// Stand-in for MvvmCross's application and app start: Initialize registers services, Start navigates to the first view model.
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public interface IMvxApplication
    {
        void Initialize();
    }

    public interface IMvxAppStart
    {
        bool IsStarted { get; }
        void Start(object hint = null);
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize()
        {
        }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
        {
            Mvx.IoCProvider.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
        }
    }

    public class MvxAppStart<TViewModel> : IMvxAppStart where TViewModel : IMvxViewModel
    {
        public bool IsStarted { get; private set; }

        /// <summary>
        /// Every call navigates again. MvvmCross's app start ignores calls after the first.
        /// </summary>
        public void Start(object hint = null)
        {
            IsStarted = true;
            Mvx.Resolve<IMvxNavigationService>().Navigate<TViewModel>().GetAwaiter().GetResult();
        }
    }
}
