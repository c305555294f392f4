/*
 * Favorites kept as a JSON array, fetched asynchronously, then checked or toggled by type and id.
 */
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public interface IFavoriteService
    {
        JArray Favorites { get; }
        Task<bool> FetchFavorites();
        Task<bool> ToggleFavorite(string type, string id);
        bool IsFavorite(string type, string id);
    }
}
