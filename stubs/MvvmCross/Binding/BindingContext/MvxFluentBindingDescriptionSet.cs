// Stand-in for MvvmCross's fluent bindings (CreateBindingSet().Bind(view).For(...).To(...), Apply()): one way, view model to view; and the property binding behind every binding (two-way where its view target is).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq.Expressions;
using System.ComponentModel;
using System.Reflection;
using MvvmCross.Binding.Bindings.Target;
using MvvmCross.Binding.Bindings.Target.Construction;

namespace MvvmCross.Binding.BindingContext
{
    public static class MvxBindingContextOwnerExtensions
    {
        public static MvxFluentBindingDescriptionSet<TOwner, TSource> CreateBindingSet<TOwner, TSource>(this TOwner owner) where TOwner : class, IMvxBindingContextOwner
        {
            return new MvxFluentBindingDescriptionSet<TOwner, TSource>(owner);
        }
    }

    public class MvxFluentBindingDescriptionSet<TOwner, TSource> where TOwner : class, IMvxBindingContextOwner
    {
        private readonly TOwner _owner;
        private readonly List<Func<MvxPropertyBinding>> _descriptions = new List<Func<MvxPropertyBinding>>();

        public MvxFluentBindingDescriptionSet(TOwner owner)
        {
            _owner = owner;
        }

        public MvxFluentBindingDescription<TChild, TSource> Bind<TChild>(TChild target) where TChild : class
        {
            var description = new MvxFluentBindingDescription<TChild, TSource>(target);
            _descriptions.Add(description.CreateBinding);
            return description;
        }

        public void Apply()
        {
            var context = _owner.BindingContext ?? throw new InvalidOperationException(typeof(TOwner).Name + " has no BindingContext");
            foreach (var create in _descriptions)
            {
                var binding = create();
                if (context is MvxBindingContext own)
                {
                    own.Add(binding);
                }
                else
                {
                    // A binding context of another type gets the binding attached to its current
                    // DataContext only once, so a later DataContext change never reaches it.
                    // MvvmCross re-sources the bindings of a context whenever its DataContext
                    // changes.
                    binding.Attach(context.DataContext);
                }
            }
            _descriptions.Clear();
        }
    }

    public class MvxFluentBindingDescription<TTarget, TSource> where TTarget : class
    {
        private readonly TTarget _target;
        private PropertyInfo _targetProperty;
        private string _sourceName;
        private Func<TSource, object> _read;

        public MvxFluentBindingDescription(TTarget target)
        {
            _target = target;
        }

        public MvxFluentBindingDescription<TTarget, TSource> For(Expression<Func<TTarget, object>> targetProperty)
        {
            _targetProperty = (PropertyInfo)MemberOf(targetProperty, false);
            return this;
        }

        public MvxFluentBindingDescription<TTarget, TSource> To(Expression<Func<TSource, object>> sourceProperty)
        {
            // For a path such as vm => vm.A.B, only changes to A on the view model are observed,
            // and the whole lambda is re-run to read B. MvvmCross observes each step of the path,
            // so a change to B alone also updates the view.
            _sourceName = MemberOf(sourceProperty, true).Name;
            _read = sourceProperty.Compile();
            return this;
        }

        internal MvxPropertyBinding CreateBinding()
        {
            if (_targetProperty == null || _read == null)
            {
                throw new InvalidOperationException("A binding needs both For(...) and To(...)");
            }
            var registry = Mvx.IoCProvider != null && Mvx.IoCProvider.CanResolve<IMvxTargetBindingFactoryRegistry>() ? Mvx.Resolve<IMvxTargetBindingFactoryRegistry>() : null;
            var custom = registry?.CreateBinding(_target, _targetProperty.Name);
            Action<object> write = custom != null ? custom.SetValue : value => _targetProperty.SetValue(_target, MvxPropertyBinding.ConvertTo(_targetProperty.PropertyType, value));
            // A registered custom target is used only to write values, never passed as the target
            // argument, so its ValueChanged is not heard and a fluent binding stays one way.
            // MvvmCross takes the mode from the target's DefaultMode.
            return new MvxPropertyBinding(_sourceName, source => _read((TSource)source), write);
        }

        private static MemberInfo MemberOf(LambdaExpression expression, bool topLevel)
        {
            var body = expression.Body is UnaryExpression unary ? unary.Operand : expression.Body;
            while (topLevel && body is MemberExpression member && member.Expression is MemberExpression parent)
            {
                body = parent;
            }
            return (body as MemberExpression)?.Member ?? throw new ArgumentException("Binding expression must name a property: " + expression);
        }
    }

    internal class MvxPropertyBinding
    {
        private readonly string _sourceName;
        private readonly Func<object, object> _read;
        private readonly Action<object> _write;
        private INotifyPropertyChanged _observed;
        private object _source;
        private bool _updatingTarget;

        public MvxPropertyBinding(string sourceName, Func<object, object> read, Action<object> write, IMvxTargetBinding target = null)
        {
            _sourceName = sourceName;
            _read = read;
            _write = write;
            if (target?.DefaultMode == MvxBindingMode.TwoWay)
            {
                target.ValueChanged += OnTargetValueChanged;
            }
        }

        internal static object ConvertTo(Type type, object value)
        {
            if (value == null || type.IsInstanceOfType(value))
            {
                return value;
            }
            return type == typeof(string) ? value.ToString() : Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
        }

        // Two-way: what the user enters in the view is written to the view model.
        private void OnTargetValueChanged(object sender, MvxTargetChangedEventArgs e)
        {
            var property = _source?.GetType().GetProperty(_sourceName);
            if (_updatingTarget || property == null)
            {
                return;
            }
            try
            {
                property.SetValue(_source, ConvertTo(property.PropertyType, e.Value));
            }
            catch (Exception exception)
            {
                MvxBindingLog.Warning("setting {0} from its view failed: {1}: {2}", _sourceName, exception.GetType().Name, exception.InnerException?.Message ?? exception.Message);
            }
        }

        public void Attach(object source)
        {
            if (_observed != null)
            {
                _observed.PropertyChanged -= OnPropertyChanged;
            }
            _source = source;
            _observed = source as INotifyPropertyChanged;
            if (_observed != null)
            {
                _observed.PropertyChanged += OnPropertyChanged;
            }
            if (source != null)
            {
                Update();
            }
        }

        private void OnPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            if (string.IsNullOrEmpty(e.PropertyName) || e.PropertyName == _sourceName)
            {
                Update();
            }
        }

        private void Update()
        {
            object value;
            try
            {
                value = _read(_source);
            }
            catch (MissingMemberException)
            {
                MvxBindingLog.Warning("Unable to bind: source property {0} not found on {1}", _sourceName, _source.GetType().Name);
                return;
            }
            catch (Exception e)
            {
                MvxBindingLog.Warning("reading {0} failed, target left as it is: {1}: {2}", _sourceName, e.GetType().Name, e.Message);
                return;
            }
            _updatingTarget = true;
            try
            {
                _write(value);
            }
            catch (Exception e)
            {
                MvxBindingLog.Warning("setting the target of {0} failed: {1}: {2}", _sourceName, e.GetType().Name, e.InnerException?.Message ?? e.Message);
            }
            finally
            {
                _updatingTarget = false;
            }
        }
    }
}
