// Stand-in for MvvmCross's MvxImageView: an image view showing the picture at its ImageUrl (kept; nothing is downloaded or drawn).
using Android.Content;
using Android.Util;
using Android.Widget;

namespace MvvmCross.Platforms.Android.Binding.Views
{
    public class MvxImageView : ImageView
    {
        public MvxImageView(Context context, IAttributeSet attrs) : base(context)
        {
        }

        public string ImageUrl { get; set; }
    }
}
