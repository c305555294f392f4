// Stand-in for MvvmCross's static Mvx entry point: the current IoC container and Resolve<T>().
using MvvmCross.IoC;

namespace MvvmCross
{
    public static class Mvx
    {
        /// <summary>
        /// Settable here; MvvmCross's is read-only.
        /// </summary>
        public static IMvxIoCProvider IoCProvider { get; set; }

        public static T Resolve<T>() where T : class
        {
            return IoCProvider.Resolve<T>();
        }
    }
}
