// Stand-in for MvvmCross's MvxRecyclerView: a list view holding its items and the command run when a row is tapped (nothing is drawn).
using System.Collections;
using System.Linq;
using Android.Content;
using Android.Util;
using Android.Views;
using MvvmCross.Commands;

namespace MvvmCross.Droid.Support.V7.RecyclerView
{
    public class MvxRecyclerView : ViewGroup
    {
        public MvxRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public IEnumerable ItemsSource { get; set; }

        public IMvxCommand ItemClick { get; set; }

        public int ScrollPosition { get; private set; }

        public void ScrollToPosition(int position)
        {
            ScrollPosition = position;
        }

        public void PerformItemClick(int position)
        {
            var item = ItemsSource.Cast<object>().ElementAt(position);
            if (ItemClick != null && ItemClick.CanExecute(item))
            {
                ItemClick.Execute(item);
            }
        }
    }
}
