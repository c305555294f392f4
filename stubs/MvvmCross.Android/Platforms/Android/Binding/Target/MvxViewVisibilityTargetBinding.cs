// Stand-in for MvvmCross's Visibility target binding on Android views: a bool shows (true) or hides (false) the view.
using System;
using Android.Views;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewVisibilityTargetBinding : MvxConvertingTargetBinding
    {
        public MvxViewVisibilityTargetBinding(View view) : base(view)
        {
        }

        public override Type TargetType => typeof(ViewStates);

        protected override void SetValueImpl(object target, object value)
        {
            ((View)target).Visibility = value is bool visible ? (visible ? ViewStates.Visible : ViewStates.Gone) : (ViewStates)value;
        }
    }
}
