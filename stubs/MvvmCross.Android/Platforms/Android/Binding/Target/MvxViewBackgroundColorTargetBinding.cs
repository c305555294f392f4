// Stand-in for MvvmCross's BackgroundColor binding on Android views: the view model's colour becomes the view's background.
using System;
using Android.Views;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewBackgroundColorTargetBinding : MvxConvertingTargetBinding
    {
        public MvxViewBackgroundColorTargetBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(System.Drawing.Color);

        protected override void SetValueImpl(object target, object value)
        {
            var color = (System.Drawing.Color)value;
            ((View)target).SetBackgroundColor(global::Android.Graphics.Color.Argb(color.A, color.R, color.G, color.B));
        }
    }
}
