// Stand-in for MvvmCross's Hidden binding on Android views: true hides the view, false shows it.
using Android.Views;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewHiddenTargetBinding : MvxViewVisibilityTargetBinding
    {
        public MvxViewHiddenTargetBinding(View view) : base(view)
        {
        }

        protected override void SetValueImpl(object target, object value)
        {
            base.SetValueImpl(target, !(value is bool hidden && hidden));
        }
    }
}
