/*
 * Extends the binding fragment by finding the list in the inflated layout and, where asked,
 * turning on row dividers. Subclasses opt in to dividers by overriding ShowDividers.
 */
using Android.OS;
using Android.Views;
using MvvmCross.Droid.Support.V7.RecyclerView;
using MvvmCross.ViewModels;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// A fragment whose layout lists its view model's cells in the recycler view recyclerView.
    /// </summary>
    public abstract class BaseRecyclerViewFragment<TViewModel> : BaseFragment<TViewModel> where TViewModel : class, IMvxViewModel
    {
        protected MvxRecyclerView RecyclerView { get; private set; }

        protected virtual bool ShowDividers => false;

        public override View OnCreateView(LayoutInflater inflater, ViewGroup container, Bundle savedInstanceState)
        {
            var view = base.OnCreateView(inflater, container, savedInstanceState);
            // If the layout has no view with the id recyclerView, RecyclerView stays null.
            RecyclerView = view.FindViewById<MvxRecyclerView>(Resource.Id.recyclerView);
            // Dividers are turned on only when the view is a VerticalRecyclerView and the subclass
            // returns true from ShowDividers. A plain MvxRecyclerView ignores the setting.
            if (RecyclerView is VerticalRecyclerView vertical && ShowDividers)
            {
                vertical.ShouldAddDividerDecoration = true;
            }
            return view;
        }
    }
}
