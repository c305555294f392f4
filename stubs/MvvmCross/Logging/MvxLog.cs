// Stand-in for MvvmCross's logging (IMvxLogProvider, IMvxLog and its extensions): every entry goes to the console.
using System;

namespace MvvmCross.Logging
{
    public interface IMvxLogProvider
    {
        IMvxLog GetLogFor(string name);
        IMvxLog GetLogFor<T>();
    }

    public interface IMvxLog
    {
        /// <summary>
        /// The level here is a string, the message is plain text and nothing is returned. In
        /// MvvmCross, IMvxLog.Log takes an MvxLogLevel and a Func&lt;string&gt; and returns a bool.
        /// </summary>
        void Log(string level, string message, Exception exception, object[] args);
    }

    public static class MvxLogExtensions
    {
        public static void ErrorException(this IMvxLog log, string message, Exception exception)
        {
            log.Log("Error", message, exception, Array.Empty<object>());
        }

        public static void Error(this IMvxLog log, string message, params object[] args)
        {
            log.Log("Error", message, null, args);
        }

        public static void Warn(this IMvxLog log, string message, params object[] args)
        {
            log.Log("Warn", message, null, args);
        }

        public static void Info(this IMvxLog log, string message, params object[] args)
        {
            log.Log("Info", message, null, args);
        }

        public static void Trace(this IMvxLog log, string message, params object[] args)
        {
            log.Log("Trace", message, null, args);
        }
    }

    public class MvxConsoleLogProvider : IMvxLogProvider
    {
        public IMvxLog GetLogFor(string name)
        {
            return new MvxConsoleLog(name);
        }

        public IMvxLog GetLogFor<T>()
        {
            return new MvxConsoleLog(typeof(T).Name);
        }
    }

    public class MvxConsoleLog : IMvxLog
    {
        private readonly string _name;

        public MvxConsoleLog(string name)
        {
            _name = name;
        }

        public void Log(string level, string message, Exception exception, object[] args)
        {
            var text = message;
            if (args != null && args.Length > 0)
            {
                try
                {
                    text = string.Format(message, args);
                }
                catch (FormatException)
                {
                }
                if (text == message)
                {
                    text = message + " " + string.Join(" ", args);
                }
            }
            if (exception != null)
            {
                text = text + " " + exception.GetType().Name + ": " + exception.Message;
            }
            Console.WriteLine("[" + level + "] " + _name + ": " + text);
        }
    }
}
