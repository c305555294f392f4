using System.Linq;
using System.Threading.Tasks;
using MDSS_Project;
using Newtonsoft.Json.Linq;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace MDSS_Project.Tests
{
    public class StoreTests
    {
        private static async Task<RecentStore> EmptyRecentStore()
        {
            var store = new RecentStore();
            foreach (var item in await store.GetAllAsync())
            {
                await store.DeleteAsync(item.Id);
            }
            return store;
        }

        [Fact]
        public async Task UpsertReplacesByIdAndMovesItToTheNewestEnd()
        {
            var store = await EmptyRecentStore();
            await store.UpsertAsync(new MDSSRecentItem("route_1", new JObject { ["name"] = "old" }));
            await store.UpsertAsync(new MDSSRecentItem("rwis_2", new JObject { ["name"] = "station" }));
            await store.UpsertAsync(new MDSSRecentItem("route_1", new JObject { ["name"] = "new" }));

            var all = await new RecentStore().GetAllAsync();

            Assert.Equal(new[] { "rwis_2", "route_1" }, all.Select(i => i.Id));
            Assert.Equal("new", (string)all.Last().Entity["name"]);
        }

        [Fact]
        public async Task CacheLimitDropsTheOldest()
        {
            var store = await EmptyRecentStore();
            store.SetCacheLimit(2);
            foreach (var id in new[] { "a", "b", "c" })
            {
                await store.UpsertAsync(new MDSSRecentItem(id, new JObject()));
            }

            Assert.Equal(new[] { "b", "c" }, (await store.GetAllAsync()).Select(i => i.Id));
        }

        [Fact]
        public async Task FavoriteIsGoneAfterDeleteAndKeptByANewStore()
        {
            var store = new FavoritesStore();
            await store.UpsertAsync(new MDSSFavoritesItem("truck_7", new JObject { ["truck_id"] = "7" }));

            Assert.Equal("7", (string)(await new FavoritesStore().GetById("truck_7")).Entity["truck_id"]);
            Assert.Null(await new RecentStore().GetById("truck_7"));

            await store.DeleteAsync("truck_7");

            Assert.Null(await new FavoritesStore().GetById("truck_7"));
        }
    }
}
