// Stand-in for MvvmCross's IoC container: singletons, lazy singletons, types and constructor injection.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace MvvmCross.IoC
{
    public interface IMvxIoCProvider
    {
        void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class;
        void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class;
        void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface;
        T Resolve<T>() where T : class;
        object Resolve(Type type);
        bool CanResolve<T>() where T : class;
        T IoCConstruct<T>() where T : class;
        object IoCConstruct(Type type);
    }

    public class MvxIoCProvider : IMvxIoCProvider
    {
        private readonly Dictionary<Type, Func<object>> _factories = new Dictionary<Type, Func<object>>();

        public static IMvxIoCProvider Initialize()
        {
            Mvx.IoCProvider = new MvxIoCProvider();
            return Mvx.IoCProvider;
        }

        public void RegisterSingleton<TInterface>(TInterface theObject) where TInterface : class
        {
            Register(typeof(TInterface), () => theObject);
        }

        public void RegisterSingleton<TInterface>(Func<TInterface> theConstructor) where TInterface : class
        {
            var lazy = new Lazy<TInterface>(theConstructor, true);
            Register(typeof(TInterface), () => lazy.Value);
        }

        public void LazyConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(() => IoCConstruct<TType>());
        }

        public void ConstructAndRegisterSingleton<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            RegisterSingleton<TInterface>(IoCConstruct<TType>());
        }

        public void RegisterType<TInterface, TType>() where TInterface : class where TType : class, TInterface
        {
            Register(typeof(TInterface), () => IoCConstruct(typeof(TType)));
        }

        public T Resolve<T>() where T : class
        {
            return (T)Resolve(typeof(T));
        }

        /// <summary>
        /// For a type with no registration, this stub builds any concrete class through
        /// IoCConstruct. MvvmCross's Resolve throws for types that were never registered.
        /// </summary>
        public object Resolve(Type type)
        {
            Func<object> factory;
            lock (_factories)
            {
                _factories.TryGetValue(type, out factory);
            }
            if (factory != null)
            {
                return factory();
            }
            if (type.IsClass && !type.IsAbstract)
            {
                return IoCConstruct(type);
            }
            throw new InvalidOperationException("MvxIoCProvider: nothing is registered for " + type.FullName);
        }

        public bool CanResolve<T>() where T : class
        {
            return CanResolve(typeof(T), new HashSet<Type>());
        }

        public T IoCConstruct<T>() where T : class
        {
            return (T)IoCConstruct(typeof(T));
        }

        public object IoCConstruct(Type type)
        {
            var constructor = type.GetConstructors()
                .OrderByDescending(c => c.GetParameters().Length)
                .FirstOrDefault(c => c.GetParameters().All(p => CanResolve(p.ParameterType, new HashSet<Type> { type })));
            if (constructor == null)
            {
                throw new InvalidOperationException("MvxIoCProvider: no constructor of " + type.FullName + " can be satisfied");
            }
            var arguments = constructor.GetParameters().Select(p => Resolve(p.ParameterType)).ToArray();
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                // A failing constructor surfaces here as an InvalidOperationException that wraps
                // the inner exception. MvvmCross throws its own MvxIoCResolveException.
                throw new InvalidOperationException("MvxIoCProvider: constructing " + type.FullName + " failed: " + e.InnerException.Message, e.InnerException);
            }
        }

        private void Register(Type type, Func<object> factory)
        {
            lock (_factories)
            {
                _factories[type] = factory;
            }
        }

        /// <summary>
        /// This also returns true for unregistered classes whose constructor parameters can all be
        /// resolved. MvvmCross's CanResolve looks only at registrations.
        /// </summary>
        private bool CanResolve(Type type, HashSet<Type> visiting)
        {
            lock (_factories)
            {
                if (_factories.ContainsKey(type))
                {
                    return true;
                }
            }
            if (!type.IsClass || type.IsAbstract || type == typeof(string) || type.IsArray || !visiting.Add(type))
            {
                return false;
            }
            var result = type.GetConstructors().Any(c => c.GetParameters().All(p => CanResolve(p.ParameterType, visiting)));
            visiting.Remove(type);
            return result;
        }
    }
}
