/*
 * Raster overlay: set up a named layer at an index, step between two timestamps, attach a map
 * view, and reset.
 */
namespace MDSS_Project
{
    public interface IMDSSSharedRasterOverlayService
    {
        void InitializeLayer(string layerName, int index);

        void Next(long nowTimestamp, long nextTimestamp);

        void AddMap(object mapView);

        void Reset();
    }
}
