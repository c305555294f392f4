// Stand-in for MvvmCross's target bindings: an object that writes a bound value into a view, and tells of values the user enters there.
using System;

namespace MvvmCross.Binding.Bindings.Target
{
    public interface IMvxTargetBinding
    {
        event EventHandler<MvxTargetChangedEventArgs> ValueChanged;
        MvxBindingMode DefaultMode { get; }
        Type TargetType { get; }
        void SetValue(object value);
    }

    public class MvxTargetChangedEventArgs : EventArgs
    {
        public MvxTargetChangedEventArgs(object value)
        {
            Value = value;
        }

        public object Value { get; }
    }

    public abstract class MvxConvertingTargetBinding : IMvxTargetBinding
    {
        /// <summary>
        /// The target is held by a strong reference, and SetValue hands the value straight to
        /// SetValueImpl. MvvmCross holds it weakly and skips setting a target that has been
        /// collected.
        /// </summary>
        protected MvxConvertingTargetBinding(object target)
        {
            Target = target;
        }

        public event EventHandler<MvxTargetChangedEventArgs> ValueChanged;

        protected object Target { get; }

        public virtual MvxBindingMode DefaultMode => MvxBindingMode.OneWay;

        public abstract Type TargetType { get; }

        public void SetValue(object value)
        {
            SetValueImpl(Target, value);
        }

        protected abstract void SetValueImpl(object target, object value);

        protected void FireValueChanged(object newValue)
        {
            ValueChanged?.Invoke(this, new MvxTargetChangedEventArgs(newValue));
        }
    }
}
