// Stand-in for MvvmCross's ImageView drawable binding: a bound resource id becomes the ImageView's image.
using System;
using Android.Widget;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxImageViewDrawableTargetBinding : MvxConvertingTargetBinding
    {
        public MvxImageViewDrawableTargetBinding(ImageView imageView) : base(imageView)
        {
        }

        public override Type TargetType => typeof(int);

        protected override void SetValueImpl(object target, object value)
        {
            ((ImageView)target).SetImageResource((int)value);
        }
    }
}
