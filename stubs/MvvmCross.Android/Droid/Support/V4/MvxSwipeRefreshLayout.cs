// Stand-in for MvvmCross's MvxSwipeRefreshLayout: a pull-to-refresh layout whose pull shows the spinner and runs RefreshCommand.
using System.Windows.Input;
using Android.Content;
using Android.Util;
using Android.Views;

namespace MvvmCross.Droid.Support.V4
{
    /// <summary>
    /// Derives from ViewGroup here, not from SwipeRefreshLayout as in MvvmCross.
    /// </summary>
    public class MvxSwipeRefreshLayout : ViewGroup
    {
        public MvxSwipeRefreshLayout(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Refreshing { get; set; }

        public ICommand RefreshCommand { get; set; }

        // The user's pull down on the layout: the spinner shows and the command runs, as the layout's refresh listener does.
        public void Pull()
        {
            Refreshing = true;
            if (RefreshCommand != null && RefreshCommand.CanExecute(null))
            {
                RefreshCommand.Execute(null);
            }
        }
    }
}
