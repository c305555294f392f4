// Stand-in for the Xamarin.Android runtime glue: Java registration names, JNI handle ownership, reflective construction.
using System;
using System.Reflection;
using System.Runtime.ExceptionServices;

namespace Android.Runtime
{
    /// <summary>
    /// RegisterAttribute discards its name here, while Xamarin.Android's keeps it in its Name
    /// property.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class | AttributeTargets.Interface | AttributeTargets.Method)]
    public sealed class RegisterAttribute : Attribute
    {
        public RegisterAttribute(string name)
        {
        }
    }

    public enum JniHandleOwnership
    {
        DoNotTransfer = 0,
        TransferLocalRef = 1,
        TransferGlobalRef = 2
    }

    internal static class Activation
    {
        internal static object Create(ConstructorInfo constructor, params object[] arguments)
        {
            try
            {
                return constructor.Invoke(arguments);
            }
            catch (TargetInvocationException e) when (e.InnerException != null)
            {
                ExceptionDispatchInfo.Capture(e.InnerException).Throw();
                throw;
            }
        }

        internal static ConstructorInfo Constructor(Type type, params Type[] parameters)
        {
            return type.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, parameters, null);
        }
    }
}
