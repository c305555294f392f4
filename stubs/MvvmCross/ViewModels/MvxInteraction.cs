// Stand-in for MvvmCross's interactions: a view model raises a request that its view listens to.
using System;

namespace MvvmCross.ViewModels
{
    public interface IMvxInteraction<T>
    {
        event EventHandler<T> Requested;
    }

    public class MvxInteraction<T> : IMvxInteraction<T>
    {
        public event EventHandler<T> Requested;

        public void Raise(T request)
        {
            Requested?.Invoke(this, request);
        }
    }
}
