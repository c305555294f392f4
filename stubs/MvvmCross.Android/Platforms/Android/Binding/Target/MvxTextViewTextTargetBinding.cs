// Stand-in for MvvmCross's Text binding on Android text views: shows the value; an EditText also writes what is typed back (two-way).
using System;
using Android.Widget;
using MvvmCross.Binding;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxTextViewTextTargetBinding : MvxConvertingTargetBinding
    {
        public MvxTextViewTextTargetBinding(TextView view) : base(view)
        {
            view.TextChanged += (sender, args) => FireValueChanged(args.Text);
        }

        public override MvxBindingMode DefaultMode => Target is EditText ? MvxBindingMode.TwoWay : MvxBindingMode.OneWay;

        public override Type TargetType => typeof(string);

        protected override void SetValueImpl(object target, object value)
        {
            ((TextView)target).Text = value?.ToString();
        }
    }
}
