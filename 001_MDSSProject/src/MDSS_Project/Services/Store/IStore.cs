/*
 * Generic asynchronous store contract for cached entities keyed by TKey, with upsert,
 * delete-by-key and a cache limit.
 */
using System.Collections.Generic;
using System.Reactive.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
	public interface IStore<TEntity, TKey> where TEntity : ICachedEntity<TKey>
	{
		Task<List<TEntity>> GetAllAsync();
		Task DeleteAsync(TKey entity);
		Task UpsertAsync(TEntity entity);
		void SetCacheLimit(int limit);
	}
}
