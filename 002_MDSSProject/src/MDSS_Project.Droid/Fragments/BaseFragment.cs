/*
 * Subclasses supply only a layout id. OnCreateView runs the MvvmCross base first and then inflates
 * that layout through the binding context, so the layout's bindings attach to this fragment's view
 * model.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Platforms.Android.Binding.BindingContext;
using MvvmCross.Platforms.Android.Views.Fragments;
using MvvmCross.ViewModels;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// A fragment showing its layout, bound to its view model.
    /// </summary>
    public abstract class BaseFragment<TViewModel> : MvxFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected abstract int FragmentId { get; }

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            base.OnCreateView(inflater, container, savedInstanceState);
            // Passing a null parent means the view is not attached to the container; the fragment
            // manager adds it.
            return this.BindingInflate(inflater, FragmentId, null);
        }
    }
}
