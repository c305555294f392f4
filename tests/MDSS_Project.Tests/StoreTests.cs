/*
 * Checks that RecentStore replaces an item by id and keeps items ordered from oldest to newest.
 * The assembly attribute below makes every test in the assembly run one at a time. The other test
 * classes need this because they share the container, environment variables, culture and cookies.
 */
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
        /// <summary>
        /// Deletes each item a new store instance can see, so the order assertion sees only this
        /// test's items.
        /// </summary>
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
            // Reusing the id route_1 replaces its entity and moves it to the newest end, leaving
            // one route_1, after rwis_2.
            await store.UpsertAsync(new MDSSRecentItem("route_1", new JObject { ["name"] = "new" }));

            var all = await store.GetAllAsync();

            Assert.Equal(new[] { "rwis_2", "route_1" }, all.Select(i => i.Id));
            Assert.Equal("new", (string)all.Last().Entity["name"]);
        }
    }
}
