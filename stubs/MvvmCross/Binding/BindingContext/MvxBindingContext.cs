// Stand-in for MvvmCross's binding context: the view model a view binds to, and the bindings made against it.
using System.Collections.Generic;

namespace MvvmCross.Binding.BindingContext
{
    public interface IMvxBindingContext
    {
        object DataContext { get; set; }
    }

    public interface IMvxBindingContextOwner
    {
        IMvxBindingContext BindingContext { get; set; }
    }

    public class MvxBindingContext : IMvxBindingContext
    {
        private readonly List<MvxPropertyBinding> _bindings = new List<MvxPropertyBinding>();
        private object _dataContext;

        public object DataContext
        {
            get
            {
                return _dataContext;
            }
            set
            {
                _dataContext = value;
                foreach (var binding in _bindings)
                {
                    binding.Attach(value);
                }
            }
        }

        internal void Add(MvxPropertyBinding binding)
        {
            _bindings.Add(binding);
            binding.Attach(_dataContext);
        }
    }
}
