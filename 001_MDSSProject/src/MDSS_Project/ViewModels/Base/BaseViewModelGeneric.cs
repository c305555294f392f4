using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;

namespace MDSS_Project
{
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        public TParameter Parameter;

        public BaseViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService)
            : base(logProvider, navigationService, aggregatedService)
        {}

        private void Init(string param)
        {

        }

        /// <summary>
        /// Prepare the data before sending it to this ViewModel
        /// </summary>
        /// <param name="parameter">TParameter parameter object</param>
        public virtual void Prepare(TParameter parameter)
        {
            Parameter = parameter;
        }
    }
}
