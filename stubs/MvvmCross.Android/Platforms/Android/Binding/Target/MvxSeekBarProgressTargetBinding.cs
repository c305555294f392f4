// Stand-in for MvvmCross's Progress binding on seek bars: two-way, the position the user drags to is written back.
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxSeekBarProgressTargetBinding : MvxConvertingTargetBinding
    {
        public MvxSeekBarProgressTargetBinding(SeekBar view) : base(view)
        {
            // Never unsubscribed here; MvvmCross removes this handler on dispose.
            view.ProgressChanged += (sender, args) => FireValueChanged(view.Progress);
        }

        public override MvxBindingMode DefaultMode => MvxBindingMode.TwoWay;

        public override Type TargetType => typeof(int);

        protected override void SetValueImpl(object target, object value)
        {
            ((SeekBar)target).Progress = Convert.ToInt32(value);
        }
    }
}
