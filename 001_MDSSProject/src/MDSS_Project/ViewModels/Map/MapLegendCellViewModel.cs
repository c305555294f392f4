/*
 * Bindable cell for one map legend row that pairs a title with a colour swatch. Both values are
 * set from the constructor and raise change notifications whenever they are replaced.
 */
using System.Drawing;

namespace MDSS_Project
{
    public class MapLegendCellViewModel : BaseCellViewModel
    {

        private string _title;
        public string Title
        {
            get { return _title; }
            set
            {
                _title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        private Color _legendColor;
        public Color LegendColor
        {
            get { return _legendColor; }
            set
            {
                _legendColor = value;
                RaisePropertyChanged(() => LegendColor);
            }
        }

        /// <summary>
        /// Assigning through the properties also raises PropertyChanged during construction.
        /// </summary>
        public MapLegendCellViewModel(string title, Color legendColor)
        {
            Title = title;
            LegendColor = legendColor;
        }
    }
}
