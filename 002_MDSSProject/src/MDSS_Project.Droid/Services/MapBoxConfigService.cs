using Com.Mapbox.Mapboxsdk;

namespace MDSS_Project.Droid
{
    /// <summary>
    /// Gives Mapbox its access token, which the map views need before they load a style.
    /// </summary>
    public class MapBoxConfigService : IMapBoxConfigService
    {
        public void Init()
        {
            var context = AndroidGlobals.ApplicationContext;
            Mapbox.GetInstance(context, context.GetString(Resource.String.mapbox_access_token));
        }
    }
}
