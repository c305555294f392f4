/*
 * Abstract base for view models that give a result back when they close. It exposes the completion
 * source that the caller's navigation awaits, and it cancels that source if the view is torn down
 * while the result is still pending.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using MvvmCross.ViewModels;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public abstract class BaseViewmodelResult<TResult> : BaseViewModel, IMvxViewModelResult<TResult>
    {
        public BaseViewmodelResult(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService)
            : base(logProvider, navigationService, aggregatedService)
        {
        }

        #region Public Properties

        public TaskCompletionSource<object> CloseCompletionSource { get; set; }

        #endregion Public Properties

        public override void ViewDestroy(bool viewFinishing = true)
        {
            // The close task is cancelled only when the view is finishing and the task is still
            // pending, so the caller is not left waiting for it. A view destroyed without
            // finishing leaves the task open.
            if (viewFinishing && CloseCompletionSource != null && !CloseCompletionSource.Task.IsCompleted && !CloseCompletionSource.Task.IsFaulted)
            {
                CloseCompletionSource?.TrySetCanceled();
            }

            base.ViewDestroy(viewFinishing);
        }
    }
}
