/*
 * Bindable legend cell showing the image named by ImageName, which is set at construction and
 * notifies bindings when changed.
 */
namespace MDSS_Project
{
    public class MapLegendImageCellViewModel : BaseCellViewModel
    {

        private string _imageName;
        public string ImageName
        {
            get { return _imageName; }
            set
            {
                _imageName = value;
                RaisePropertyChanged(() => ImageName);
            }
        }

        public MapLegendImageCellViewModel(string imageName)
        {
            ImageName = imageName;
        }
    }
}
