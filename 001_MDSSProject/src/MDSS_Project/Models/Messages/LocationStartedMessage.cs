using MvvmCross.Plugin.Messenger;

namespace MDSS_Project
{
    /// <summary>
    /// Published by the location service once it has a location.
    /// </summary>
    public class LocationStartedMessage : MvxMessage
    {
        public LocationStartedMessage(object sender) : base(sender)
        {
        }
    }
}
