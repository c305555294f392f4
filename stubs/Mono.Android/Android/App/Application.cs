// Stand-in for Android's Application and the manifest attributes; Launch plays the device starting the app's launcher screen.
using System;
using System.Linq;
using System.Reflection;
using Android.Content.PM;
using Android.Content.Res;
using Android.Runtime;

namespace Android.App
{
    public class Application : Android.Content.Context
    {
        private static Application current;

        public Application()
        {
        }

        public Application(IntPtr javaReference, JniHandleOwnership transfer)
        {
        }

        /// <summary>
        /// This is null until Launch has run, while in a running Xamarin app this context is set
        /// before any app code.
        /// </summary>
        public static Android.Content.Context Context => current;

        public virtual void OnCreate()
        {
        }

        public static TApplication Launch<TApplication>()
            where TApplication : Application
        {
            ActivityStack.Reset();
            Type type = typeof(TApplication);
            ResourceTable.Application = type.Assembly;
            ConstructorInfo plain = Activation.Constructor(type, Type.EmptyTypes);
            var application = (TApplication)(plain != null
                ? Activation.Create(plain)
                : Activation.Create(Activation.Constructor(type, typeof(IntPtr), typeof(JniHandleOwnership))
                    ?? throw new MissingMethodException(type + " needs a () or (IntPtr, JniHandleOwnership) constructor"), IntPtr.Zero, JniHandleOwnership.DoNotTransfer));
            current = application;
            application.OnCreate();
            // Only the first MainLauncher activity found is started, while a device shows each
            // such activity in its launcher.
            Type launcher = ResourceTable.TypesOf(type.Assembly).FirstOrDefault(t => !t.IsAbstract
                && typeof(Activity).IsAssignableFrom(t)
                && t.GetCustomAttribute<ActivityAttribute>()?.MainLauncher == true)
                ?? throw new InvalidOperationException("No [Activity(MainLauncher = true)] activity in " + type.Assembly.GetName().Name);
            ActivityStack.Start(launcher, null);
            return application;
        }
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ApplicationAttribute : Attribute
    {
    }

    [AttributeUsage(AttributeTargets.Class, Inherited = false)]
    public sealed class ActivityAttribute : Attribute
    {
        public string Label { get; set; }

        public string Theme { get; set; }

        public string Name { get; set; }

        public LaunchMode LaunchMode { get; set; }

        public bool MainLauncher { get; set; }

        public bool NoHistory { get; set; }
    }
}
