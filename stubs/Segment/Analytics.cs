// Stand-in for the Segment analytics client (Analytics.Xamarin): the events are sent nowhere and nothing is kept.
using System.Collections.Generic;

namespace Segment
{
    public static class Analytics
    {
        public static Client Client { get; } = new Client();

        public static void Initialize(string writeKey)
        {
        }
    }

    public class Client
    {
        public void Track(string userId, string eventName, Model.Properties properties = null)
        {
        }
    }
}

namespace Segment.Model
{
    public class Properties : Dictionary<string, object>
    {
    }
}
