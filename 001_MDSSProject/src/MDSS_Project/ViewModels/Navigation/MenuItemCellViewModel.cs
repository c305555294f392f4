/*
 * Describes one navigation menu row: a bindable title and icon, plus the view model type to open,
 * an optional parameter and an optional custom navigation action. ShouldNavigate is always true,
 * and the destination, parameter and action are fixed by the constructor because their setters are
 * private.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class MenuItemCellViewModel : BaseCellViewModel, IViewModelDestination
    {
        private string _title;
        public string Title
        {
            get =>  _title;
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _icon;
        public string Icon
        {
            get => _icon;
            set
            {
                _icon = value;
                RaisePropertyChanged(() => Icon);
            }
        }

        public bool ShouldNavigate => true;

        public Type ViewModelDestination { get; private set; }

        public object ParameterValue { get; private set; }

        public Func<IViewModelDestination, Task> NavigationAction { get; private set; }

        /// <summary>
        /// Both parameter and navigationAction default to null when left out.
        /// </summary>
        public MenuItemCellViewModel(string title, string icon, Type destination, Func<IViewModelDestination, Task> navigationAction = null, object parameter = null)
        {
            Title = title;
            Icon = icon;
            ViewModelDestination = destination;
            ParameterValue = parameter;
            NavigationAction = navigationAction;
        }
    }
}
