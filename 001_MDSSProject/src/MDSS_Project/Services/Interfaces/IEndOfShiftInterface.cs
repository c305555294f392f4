/*
 * Callback contract invoked when end-of-shift data has loaded, passing no data.
 */
namespace MDSS_Project
{
    public interface IEndOfShiftInterface
    {
        void EndOfShiftLoaded();
    }
}
