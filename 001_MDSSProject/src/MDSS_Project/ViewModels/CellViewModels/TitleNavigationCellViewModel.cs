/*
 * Presents a titled cell that names a destination view-model type and a parameter. Through
 * ShouldNavigate it always reports that it navigates.
 */
using System;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class TitleNavigationCellViewModel : BaseCellViewModel, IViewModelDestination
    {
        private string _title;

        public bool ShouldNavigate
        {
            get { return true; }
        }

		public Type ViewModelDestination { get; private set; }
		public object ParameterValue { get; private set; }

		public Func<IViewModelDestination, Task> NavigationAction { get; private set; }


        public string Title {
			get { return _title; }
			set {
				_title = value;
				RaisePropertyChanged(() => Title);
			}
		}

		/// <summary>
		/// Only the title, destination type and parameter are supplied here, and the destination
		/// values cannot change afterwards.
		/// </summary>
		public TitleNavigationCellViewModel(string title, Type destinationType, object parameterValue)
		{
			Title = title;

            ViewModelDestination = destinationType;
            ParameterValue = parameterValue;
		}
    }
}
