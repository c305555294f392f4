using Android.Content;
using Android.Util;
using MvvmCross.Droid.Support.V7.RecyclerView;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// A vertical list, with dividers between its rows when asked.
    /// </summary>
    public class VerticalRecyclerView : MvxRecyclerView
    {
        public VerticalRecyclerView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool ShouldAddDividerDecoration { get; set; }
    }
}
