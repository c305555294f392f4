// Stand-in for MvvmCross's MvxMainThreadDispatchingObject: there is one thread of control here, so actions run inline.
using System;

namespace MvvmCross.Base
{
    public abstract class MvxMainThreadDispatchingObject
    {
        protected void InvokeOnMainThread(Action action, bool maskExceptions = true)
        {
            if (!maskExceptions)
            {
                action();
                return;
            }
            try
            {
                action();
            }
            catch (Exception e)
            {
                Console.WriteLine("[Error] InvokeOnMainThread: " + e.GetType().Name + ": " + e.Message);
            }
        }
    }
}
