// Stand-in for MvvmCross's navigation service: builds a view model through IoC, runs its life cycle, hands it to the presenter.
using System;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Navigation
{
    /// <summary>
    /// Declares no navigation events and no navigation that awaits a result. MvvmCross's navigation
    /// service also raises events such as BeforeNavigate and AfterNavigate, and has Navigate
    /// overloads that return a result from the closed view model.
    /// </summary>
    public interface IMvxNavigationService
    {
        Task Navigate<TViewModel>() where TViewModel : IMvxViewModel;
        Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>;
        Task Navigate(Type viewModelType);
        Task Navigate<TParameter>(Type viewModelType, TParameter param);
        Task<bool> Close(IMvxViewModel viewModel);
    }

    public class MvxNavigationService : IMvxNavigationService
    {
        public Task Navigate<TViewModel>() where TViewModel : IMvxViewModel
        {
            return Navigate(typeof(TViewModel));
        }

        public async Task Navigate<TViewModel, TParameter>(TParameter param) where TViewModel : IMvxViewModel<TParameter>
        {
            var viewModel = (TViewModel)Mvx.IoCProvider.IoCConstruct(typeof(TViewModel));
            viewModel.Prepare();
            viewModel.Prepare(param);
            await Show(viewModel);
        }

        public async Task Navigate(Type viewModelType)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Prepare();
            await Show(viewModel);
        }

        public async Task Navigate<TParameter>(Type viewModelType, TParameter param)
        {
            var viewModel = (IMvxViewModel)Mvx.IoCProvider.IoCConstruct(viewModelType);
            viewModel.Prepare();
            var parameterised = viewModelType.GetInterfaces().FirstOrDefault(i => i.IsGenericType
                && i.GetGenericTypeDefinition() == typeof(IMvxViewModel<>)
                && (param == null ? !i.GetGenericArguments()[0].IsValueType : i.GetGenericArguments()[0].IsInstanceOfType(param)));
            if (parameterised == null)
            {
                throw new InvalidOperationException(viewModelType.Name + " takes no parameter of type " + (param?.GetType().Name ?? "null"));
            }
            parameterised.GetMethod("Prepare").Invoke(viewModel, BindingFlags.DoNotWrapExceptions, null, new object[] { param }, null);
            await Show(viewModel);
        }

        public Task<bool> Close(IMvxViewModel viewModel)
        {
            return Mvx.Resolve<IMvxViewPresenter>().Close(viewModel);
        }

        private async Task Show(IMvxViewModel viewModel)
        {
            await viewModel.Initialize();
            await Mvx.Resolve<IMvxViewPresenter>().Show(viewModel);
        }
    }
}
