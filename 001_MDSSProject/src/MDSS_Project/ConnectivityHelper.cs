/*
 * Exposes a connectivity flag that reports true on every read, plus messenger and logger
 * properties that resolve from the MvvmCross container again on each access.
 */
using MvvmCross;
using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

namespace MDSS_Project
{
    public class ConnectivityHelper
    {
        public static bool IsConnected
        {
            get => true;
        }

        static IMvxMessenger _messenger => Mvx.Resolve<IMvxMessenger>();
        static IMvxLog _logger => Mvx.Resolve<IMvxLog>();

        public static void Initialize()
        {
            bool _ = IsConnected;
        }

        static void ConnectivityChanged(object sender, object e)
        {

        }
    }
}
