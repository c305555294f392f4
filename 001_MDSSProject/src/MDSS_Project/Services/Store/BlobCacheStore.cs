/*
 * Stores entities in Akavache's LocalMachine cache under the key prefix plus the entity Id, so the
 * two subclass stores never clash. Reads list every key, keep those with this store's prefix and
 * load them one by one. UpsertAsync stamps the time, writes the entity, reloads the whole set and
 * deletes the oldest entries beyond the limit.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Linq;
using System.Threading.Tasks;
using Akavache;

namespace MDSS_Project
{
    /// <summary>
    /// Keeps entities in Akavache's local machine cache under "StoreName:id", oldest first, at most CacheLimit of them.
    /// </summary>
    public abstract class BlobCacheStore<TEntity> : IStore<TEntity, string> where TEntity : class, ICachedEntity<string>
    {
        private int cacheLimit = int.MaxValue;

        /// <summary>
        /// The prefix comes from the runtime subclass name, for example "RecentStore:". Renaming a
        /// subclass therefore leaves its stored entries unreachable.
        /// </summary>
        private string Prefix => GetType().Name + ":";

        public async Task<List<TEntity>> GetAllAsync()
        {
            var keys = await BlobCache.LocalMachine.GetAllKeys();
            var entities = new List<TEntity>();
            foreach (var key in keys.Where(k => k.StartsWith(Prefix, StringComparison.Ordinal)))
            {
                entities.Add(await BlobCache.LocalMachine.GetObject<TEntity>(key));
            }
            // Oldest first, because UpsertAsync trims from the front of this list.
            return entities.OrderBy(e => e.DateLastCached).ToList();
        }

        public async Task<TEntity> GetById(string id)
        {
            var keys = await BlobCache.LocalMachine.GetAllKeys();
            // The key is checked first so that an absent id yields null instead of the cache's
            // missing-key error.
            return keys.Contains(Prefix + id) ? await BlobCache.LocalMachine.GetObject<TEntity>(Prefix + id) : null;
        }

        public async Task DeleteAsync(string id)
        {
            await BlobCache.LocalMachine.InvalidateObject<TEntity>(Prefix + id);
        }

        public async Task UpsertAsync(TEntity entity)
        {
            // Upserting an existing id restamps it, which moves it to the newest end and keeps it
            // from being trimmed.
            entity.DateLastCached = DateTime.UtcNow;
            await BlobCache.LocalMachine.InsertObject(Prefix + entity.Id, entity);
            var all = await GetAllAsync();
            // With a limit of 10 and 12 entries, Take(2) deletes the two oldest. When the count is
            // within the limit, the count passed to Take is zero or negative and nothing is
            // deleted. This holds for the default int.MaxValue too, and the subtraction cannot
            // overflow.
            foreach (var oldest in all.Take(all.Count - cacheLimit))
            {
                await DeleteAsync(oldest.Id);
            }
        }

        public void SetCacheLimit(int limit)
        {
            cacheLimit = limit;
        }
    }

    public class RecentStore : BlobCacheStore<MDSSRecentItem>
    {
    }

    public class FavoritesStore : BlobCacheStore<MDSSFavoritesItem>
    {
    }
}
