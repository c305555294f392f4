/*
 * Holds the display text and icon names for one home-screen cell, plus the navigation target type,
 * the parameter to pass and an async callback supplied by the caller. The view binds to the text
 * and icon properties, which raise change notifications. The destination values cannot change
 * after construction.
 */
using System;
using System.Threading.Tasks;
using MvvmCross.Commands;

namespace MDSS_Project
{
    public class HomeCellViewModel : BaseCellViewModel, IViewModelDestination
    {
        private string _title;


        /// <summary>
        /// Always true, so every cell of this kind reports that it navigates.
        /// </summary>
        public bool ShouldNavigate
        {
            get { return true; }
        }

        public Type ViewModelDestination { get; private set; }
        public object ParameterValue { get; private set; }

        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private string _leftIcon;
        public string LeftIcon
        {
            get { return _leftIcon; }
            set
            {
                _leftIcon = value;
                RaisePropertyChanged(() => LeftIcon);
            }
        }
        private string _rightIcon;
        public string RighIcon
        {
            get { return _rightIcon; }
            set
            {
                _rightIcon = value;
                RaisePropertyChanged(() => RighIcon);
            }
        }

        /// <summary>
        /// Async callback that takes an IViewModelDestination; the constructor sets it once.
        /// </summary>
        public Func<IViewModelDestination, Task> NavigationAction { get; private set; }


        /// <summary>
        /// Values are assigned through the properties rather than the fields, so a change
        /// notification fires for each text and icon value.
        /// </summary>
        public HomeCellViewModel(string title, string rightIcon, string leftIcon, Type destinationType, object parameterValue, Func<IViewModelDestination, Task> navigationAction)
        {
            Title = title;
            RighIcon = rightIcon;
            LeftIcon = leftIcon;

            ViewModelDestination = destinationType;
            NavigationAction = navigationAction;
            ParameterValue = parameterValue;
        }
    }
}
