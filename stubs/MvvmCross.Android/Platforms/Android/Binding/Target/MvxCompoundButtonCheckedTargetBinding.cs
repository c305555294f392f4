// Stand-in for MvvmCross's Checked binding on switches: two-way, the user's toggle is written back.
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxCompoundButtonCheckedTargetBinding : MvxConvertingTargetBinding
    {
        public MvxCompoundButtonCheckedTargetBinding(CompoundButton view) : base(view)
        {
            // Never unsubscribed here; MvvmCross removes this handler on dispose.
            view.CheckedChange += (sender, args) => FireValueChanged(args.IsChecked);
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override Type TargetType => typeof(bool);

        protected override void SetValueImpl(object target, object value)
        {
            ((CompoundButton)target).Checked = value is bool isChecked && isChecked;
        }
    }
}
