// Stand-in for MvvmCross's MvxActivity: an activity bound to its view model, which it drives through the view life cycle.
using System;
using Android.App;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.Platforms.Android.Presenters;
using MvvmCross.ViewModels;
using MvvmCross.Views;

namespace MvvmCross.Platforms.Android.Views
{
    internal interface IMvxAndroidView
    {
        IMvxViewModel ViewModel { get; set; }
    }

    public class MvxActivity<TViewModel> : Activity, IMvxBindingContextOwner, IMvxAndroidView where TViewModel : class, IMvxViewModel
    {
        private TViewModel _viewModel;

        public IMvxBindingContext BindingContext { get; set; } = new MvxBindingContext();

        public TViewModel ViewModel
        {
            get
            {
                return _viewModel;
            }
            set
            {
                _viewModel = value;
                if (BindingContext != null)
                {
                    BindingContext.DataContext = value;
                }
            }
        }

        IMvxViewModel IMvxAndroidView.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (TViewModel)value;
        }

        protected override void OnCreate(Bundle savedInstanceState)
        {
            if (ViewModel == null)
            {
                LoadViewModel();
            }
            base.OnCreate(savedInstanceState);
            // Writes the activity's type name to the console on each create, which MvvmCross's
            // MvxActivity does not do.
            Console.WriteLine("[screen] " + GetType().Name);
            ViewModel?.ViewCreated();
        }

        protected override void OnResume()
        {
            ViewModel?.ViewAppearing();
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        protected override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        protected override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        protected override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy(IsFinishing);
        }

        public override void OnBackPressed()
        {
            if (!(Mvx.IoCProvider?.CanResolve<IMvxViewPresenter>() == true && Mvx.Resolve<IMvxViewPresenter>() is MvxAndroidViewPresenter presenter && presenter.PopBackStack(this)))
            {
                base.OnBackPressed();
            }
        }

        /// <summary>
        /// Reads nothing from the activity's Intent, where MvvmCross loads the view model from the
        /// request carried in the Intent. If the app has not started, this starts it with this
        /// activity marked as Launching, so Show gives the first view model to this activity.
        /// Otherwise the view model is built through IoC and Initialize is waited on.
        /// </summary>
        private void LoadViewModel()
        {
            var presenter = Mvx.Resolve<IMvxViewPresenter>() as MvxAndroidViewPresenter;
            if (Mvx.IoCProvider.CanResolve<IMvxAppStart>() && !Mvx.Resolve<IMvxAppStart>().IsStarted && presenter != null)
            {
                presenter.Launching = this;
                try
                {
                    Mvx.Resolve<IMvxAppStart>().Start();
                }
                finally
                {
                    presenter.Launching = null;
                }
            }
            if (ViewModel == null)
            {
                var viewModel = Mvx.IoCProvider.IoCConstruct<TViewModel>();
                viewModel.Prepare();
                viewModel.Initialize().GetAwaiter().GetResult();
                ViewModel = viewModel;
            }
        }
    }
}
