using System;
using Android.Content;
using Android.Runtime;
using Android.Util;
using Android.Views;
using Color = Android.Graphics.Color;

namespace MDSS_Project.Droid
{
    public class PillView : View
    {
        /// <summary>
        /// Inflation constructor; attrs supplies the PillView styleable values.
        /// </summary>
        public PillView(Context context, IAttributeSet attrs)
            : base(context, attrs)
        {
            var typedArray = context.Theme.ObtainStyledAttributes(attrs, Resource.Styleable.PillView, 0, 0);

            var color = typedArray.GetColor(0, 2131034185);
        }

        /// <summary>
        /// The runtime needs this when wrapping an existing Java instance, so keep it even if
        /// nothing calls it.
        /// </summary>
        protected PillView(IntPtr javaReference, JniHandleOwnership transfer)
            : base(javaReference, transfer)
        {
        }
    }

}
