namespace MDSS_Project
{
    /// <summary>
    /// A map position: latitude, longitude and zoom.
    /// </summary>
    public class Coordinate
    {
        public double Lat { get; set; }
        public double Lon { get; set; }
        public double Zoom { get; set; }

        public Coordinate(double lat, double lon, double zoom)
        {
            Lat = lat;
            Lon = lon;
            Zoom = zoom;
        }
    }
}
