// Stand-in for MvvmCross's target bindings: an object that writes a bound value into a view.
using System;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding
    {
        MvxBindingMode DefaultMode { get; }
        Type TargetType { get; }
        void SetValue(object value);
    }

    public abstract class MvxConvertingTargetBinding : IMvxTargetBinding
    {
        protected MvxConvertingTargetBinding(object target)
        {
            Target = target;
        }

        protected object Target { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public abstract Type TargetType { get; }

        public void SetValue(object value)
        {
            SetValueImpl(Target, value);
        }

        protected abstract void SetValueImpl(object target, object value);
    }
}
