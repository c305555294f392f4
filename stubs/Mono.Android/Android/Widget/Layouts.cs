// Stand-in for Android's layout containers: LinearLayout, RelativeLayout and FrameLayout with their layout params.
using Android.Content;
using Android.Views;

namespace Android.Widget
{
    public enum Orientation
    {
        Horizontal = 0,
        Vertical = 1
    }

    public class LinearLayout : ViewGroup
    {
        public LinearLayout(Context context)
            : base(context)
        {
        }

        public Orientation Orientation { get; set; }

        internal override ViewGroup.LayoutParams CreateLayoutParams()
        {
            // Android's LinearLayout uses MATCH_PARENT width for vertical orientation; here it is
            // always wrap content.
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent, 0f);
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height, float weight)
                : base(width, height)
            {
                Weight = weight;
            }

            public float Weight { get; set; }
        }
    }

    public class RelativeLayout : ViewGroup
    {
        public RelativeLayout(Context context)
            : base(context)
        {
        }

        internal override ViewGroup.LayoutParams CreateLayoutParams()
        {
            return new LayoutParams(LayoutParams.WrapContent, LayoutParams.WrapContent);
        }

        public new class LayoutParams : ViewGroup.MarginLayoutParams
        {
            public LayoutParams(int width, int height)
                : base(width, height)
            {
            }
        }
    }

    /// <summary>
    /// Children get MarginLayoutParams here; Android's FrameLayout defaults to its own LayoutParams
    /// with MATCH_PARENT.
    /// </summary>
    public class FrameLayout : ViewGroup
    {
        public FrameLayout(Context context)
            : base(context)
        {
        }
    }
}
