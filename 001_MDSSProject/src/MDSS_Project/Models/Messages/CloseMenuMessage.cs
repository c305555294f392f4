using MvvmCross.Plugin.Messenger;

namespace MDSS_Project
{
    /// <summary>
    /// Asks the view that shows the menu to close it.
    /// </summary>
    public class CloseMenuMessage : MvxMessage
    {
        public CloseMenuMessage(object sender) : base(sender)
        {
        }
    }
}
