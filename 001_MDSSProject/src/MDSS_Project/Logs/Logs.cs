/*
 * Holds one shared logger named MDSS_Logs; an IMvxLogProvider must be registered before the class
 * is first touched.
 */
using MvvmCross;
using MvvmCross.Logging;

namespace MDSS_Project
{
    public static class Logs
    {
        public static IMvxLog Instance { get; } = Mvx.Resolve<IMvxLogProvider>().GetLogFor("MDSS_Logs");
    }
}
