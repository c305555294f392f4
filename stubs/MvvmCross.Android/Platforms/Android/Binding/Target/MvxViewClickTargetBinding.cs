// Stand-in for MvvmCross's Click binding on Android views: a click runs the bound command when it can execute.
using System;
using System.Windows.Input;
using Android.Views;
using MvvmCross.Binding.Bindings.Target;

namespace MvvmCross.Platforms.Android.Binding.Target
{
    public class MvxViewClickTargetBinding : MvxConvertingTargetBinding
    {
        private ICommand _command;

        public MvxViewClickTargetBinding(View view) : base(view)
        {
            view.Click += (sender, args) =>
            {
                if (_command != null && _command.CanExecute(null))
                {
                    _command.Execute(null);
                }
            };
        }

        public override Type TargetType => typeof(ICommand);

        protected override void SetValueImpl(object target, object value)
        {
            _command = value as ICommand;
        }
    }
}
