/*
 * Declares a single Init call for map configuration setup.
 */
namespace MDSS_Project
{
    public interface IMapBoxConfigService
    {
        void Init();
    }
}
