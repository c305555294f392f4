// Stand-in for MvvmCross's MvxFragment: a fragment bound to its view model, which it drives through the view life cycle.
using System;
using Android.App;
using Android.OS;
using MvvmCross.Binding.BindingContext;
using MvvmCross.ViewModels;

namespace MvvmCross.Platforms.Android.Views.Fragments
{
    public class MvxFragment<TViewModel> : Fragment, IMvxBindingContextOwner, IMvxAndroidView where TViewModel : class, IMvxViewModel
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

        public override void OnCreate(Bundle savedInstanceState)
        {
            base.OnCreate(savedInstanceState);
            // Writes the fragment's type name to the console on each create, a line MvvmCross's
            // MvxFragment does not write.
            Console.WriteLine("[screen] " + GetType().Name);
            ViewModel?.ViewCreated();
        }

        public override void OnResume()
        {
            ViewModel?.ViewAppearing();
            base.OnResume();
            ViewModel?.ViewAppeared();
        }

        public override void OnPause()
        {
            ViewModel?.ViewDisappearing();
            base.OnPause();
        }

        public override void OnStop()
        {
            base.OnStop();
            ViewModel?.ViewDisappeared();
        }

        public override void OnDestroy()
        {
            base.OnDestroy();
            ViewModel?.ViewDestroy();
        }
    }
}
