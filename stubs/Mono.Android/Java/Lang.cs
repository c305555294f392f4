// Stand-in for the Java runtime classes (java.lang) that the Android binding exposes to C#.
using System.Globalization;

namespace Java.Lang
{
    public class Object : System.IDisposable
    {
        public Object()
        {
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Does nothing here; Xamarin's Java.Lang.Object releases its Java peer.
        /// </summary>
        protected virtual void Dispose(bool disposing)
        {
        }
    }

    public abstract class Number : Object
    {
    }

    public sealed class Float : Number
    {
        private readonly float value;

        public Float(float value)
        {
            this.value = value;
        }

        public static explicit operator Float(float value)
        {
            return new Float(value);
        }

        public override string ToString()
        {
            // 1f gives "1" here, where Java's Float.toString gives "1.0".
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public sealed class Integer : Number
    {
        private readonly int value;

        public Integer(int value)
        {
            this.value = value;
        }

        public override string ToString()
        {
            return value.ToString(CultureInfo.InvariantCulture);
        }
    }

    public static class Thread
    {
        public static void Sleep(long millis)
        {
            System.Threading.Thread.Sleep((int)millis);
        }
    }

    public class Exception : System.Exception
    {
    }
}
