/*
 * Navigation target: view model type, parameter, navigate flag, and an async action taking a
 * destination.
 */
using System;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IViewModelDestination{

        bool ShouldNavigate{ get; }

        Type ViewModelDestination { get; }

        object ParameterValue { get; }

        Func<IViewModelDestination, Task> NavigationAction { get; }
    }
}
