/*
 * Keeps a local copy of the user's favorites, a JSON array of {type, id} objects stored as one
 * remote preference. FetchFavorites and ToggleFavorite refresh that copy from the remote service.
 * IsFavorite reads only the copy, so it reflects the last fetch or toggle.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class FavoriteService : IFavoriteService
    {
        private static readonly string PrefName = "webmdss.user.favorites";
        public JArray Favorites { get; private set; } = new JArray();

        private readonly IRemotePreferencesService _remotePreferencesService;

        public FavoriteService(IRemotePreferencesService remotePreferencesService)
        {
            _remotePreferencesService = remotePreferencesService;
        }

        public async Task<bool> FetchFavorites()
        {
            // The cast throws if the stored preference is a token other than an array; a null
            // result keeps the previous Favorites.
            JArray favs = (JArray)await _remotePreferencesService.GetRemotePreferenceAsync(PrefName);
            if(favs != null)
            {
                Favorites = favs;
            }
            return true;
        }

        public async Task<bool> ToggleFavorite(string type, string id)
        {
            // Reads the stored list afresh instead of using Favorites, so the toggle applies to
            // the current remote state.
            JArray favs = (JArray)await _remotePreferencesService.GetRemotePreferenceAsync(PrefName);
            if(favs == null)
            {
                favs = new JArray();
            }

            int index = -1;
            for(int i = 0; i < favs.Count; i++)
            {
                JObject fav = (JObject)favs[i];

                // An entry lacking "type" or "id" casts to null and makes Equals throw.
                if(((string)fav["type"]).Equals(type) && ((string)fav["id"]).Equals(id))
                {
                    index = i;
                    break;
                }
            }

            if(index > -1)
            {
                favs.RemoveAt(index);
            } else
            {
                favs.Add(new JObject() { { "type", type }, {"id", id } });
            }

            string serializedFavs = JsonConvert.SerializeObject(favs);

            JToken result = await _remotePreferencesService.SetRemotePreferenceAsync(PrefName, serializedFavs);
            // Favorites becomes whatever the set call returns, not the local favs.
            Favorites = (JArray)result;

            return true;
        }

        public bool IsFavorite(string type, string id)
        {
            // Any negative value means no match was found.
            int index = -10;
            for (int i = 0; i < Favorites.Count; i++)
            {
                JObject fav = (JObject)Favorites[i];

                if (((string)fav["type"]).Equals(type) && ((string)fav["id"]).Equals(id))
                {
                    index = i;
                    break;
                }
            }

            if(index > -1)
            {
                return true;
            } else
            {
                return false;
            }
        }
    }
}
