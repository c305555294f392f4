// Stand-in for MvvmCross's binding context: the view model a view binds to, and the bindings made against it.
using System;
using System.Collections.Generic;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace MvvmCross.Binding.BindingContext
{
    /// <summary>
    /// IMvxBindingContext lacks the DataContextChanged event MvvmCross declares; setting
    /// DataContext here only re-attaches each binding.
    /// </summary>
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

        // Binds target.targetProperty to the view model's sourceProperty by name, as a layout's MvxBind attribute asks.
        public void Bind(object target, string targetProperty, string sourceProperty)
        {
            var registry = Mvx.IoCProvider != null && Mvx.IoCProvider.CanResolve<IMvxTargetBindingFactoryRegistry>() ? Mvx.Resolve<IMvxTargetBindingFactoryRegistry>() : null;
            var custom = registry?.CreateBinding(target, targetProperty);
            var property = target.GetType().GetProperty(targetProperty);
            if (custom == null && property == null)
            {
                MvxBindingLog.Warning("Unable to bind: target property {0} not found on {1}", targetProperty, target.GetType().Name);
                return;
            }
            // The source is read by one property name, so a dotted path throws
            // MissingMemberException; MvvmCross resolves property paths.
            Add(new MvxPropertyBinding(sourceProperty, source => (source.GetType().GetProperty(sourceProperty) ?? throw new MissingMemberException(source.GetType().Name, sourceProperty)).GetValue(source),
                custom != null ? custom.SetValue : value => property.SetValue(target, MvxPropertyBinding.ConvertTo(property.PropertyType, value)), custom));
        }

        internal void Add(MvxPropertyBinding binding)
        {
            _bindings.Add(binding);
            binding.Attach(_dataContext);
        }
    }
}
