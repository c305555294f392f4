// Stand-in for MvvmCross's MvxObservableCollection: an ObservableCollection the view models fill and replace.
using System.Collections.Generic;
using System.Collections.ObjectModel;

namespace MvvmCross.ViewModels
{
    public class MvxObservableCollection<T> : ObservableCollection<T>
    {
        public MvxObservableCollection()
        {
        }

        public MvxObservableCollection(IEnumerable<T> items) : base(items)
        {
        }
    }
}
