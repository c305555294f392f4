// Stand-in for MvvmCross's MvxNavigationViewModel: a view model that holds its navigation service and log.
using MvvmCross.Logging;
using MvvmCross.Navigation;

namespace MvvmCross.ViewModels
{
    public abstract class MvxNavigationViewModel : MvxViewModel
    {
        protected MvxNavigationViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService)
        {
            NavigationService = navigationService;
            Log = logProvider.GetLogFor(GetType().Name);
        }

        protected virtual IMvxNavigationService NavigationService { get; }

        protected virtual IMvxLog Log { get; }
    }
}
