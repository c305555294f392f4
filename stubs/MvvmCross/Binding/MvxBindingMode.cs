// Stand-in for MvvmCross's binding mode and binding log.
using System;

namespace MvvmCross.Binding
{
    public enum MvxBindingMode
    {
        Default,
        TwoWay,
        OneWay,
        OneTime,
        OneWayToSource
    }

    public static class MvxBindingLog
    {
        public static void Warning(string message, params object[] args)
        {
            var text = message;
            try
            {
                text = string.Format(message, args);
            }
            catch (FormatException)
            {
            }
            // Prints to the console and drops format errors; MvvmCross sends binding warnings to
            // its logging system.
            Console.WriteLine("[Warn] Binding: " + text);
        }
    }
}
