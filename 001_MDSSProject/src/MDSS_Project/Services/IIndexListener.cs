/*
 * Callback contract for objects told that an index changed, with no payload.
 */
namespace MDSS_Project
{
    public interface IIndexListener
    {
        void IndexChanged();
    }
}
