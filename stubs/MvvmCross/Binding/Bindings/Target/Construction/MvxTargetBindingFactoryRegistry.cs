// Stand-in for MvvmCross's target binding factory registry: keeps the custom bindings a setup registers.
using System;
using System.Collections.Generic;
using System.Linq;

namespace MvvmCross.Binding.Bindings.Target.Construction
{
    public interface IMvxTargetBindingFactoryRegistry
    {
        void RegisterCustomBindingFactory<TTarget>(string customName, Func<TTarget, IMvxTargetBinding> creator) where TTarget : class;
        IMvxTargetBinding CreateBinding(object target, string name);
    }

    public class MvxTargetBindingFactoryRegistry : IMvxTargetBindingFactoryRegistry
    {
        private readonly Dictionary<(Type, string), Func<object, IMvxTargetBinding>> _factories = new Dictionary<(Type, string), Func<object, IMvxTargetBinding>>();

        public void RegisterCustomBindingFactory<TTarget>(string customName, Func<TTarget, IMvxTargetBinding> creator) where TTarget : class
        {
            _factories[(typeof(TTarget), customName)] = target => creator((TTarget)target);
        }

        public IMvxTargetBinding CreateBinding(object target, string name)
        {
            // Any factory whose type accepts the target may win; MvvmCross prefers the one for the
            // target's most derived type.
            var factory = _factories.FirstOrDefault(f => f.Key.Item2 == name && f.Key.Item1.IsInstanceOfType(target)).Value;
            return factory?.Invoke(target);
        }
    }
}
