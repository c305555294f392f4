using Android.Content;
using Android.Util;
using Android.Views;
using Android.Widget;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// The loading indicator with its label, shown while Visible.
    /// </summary>
    public class LoadingView : TextView
    {
        public LoadingView(Context context, IAttributeSet attrs) : base(context, attrs)
        {
        }

        public bool Visible
        {
            get { return Visibility == ViewStates.Visible; }
            set { Visibility = value ? ViewStates.Visible : ViewStates.Gone; }
        }
    }
}
