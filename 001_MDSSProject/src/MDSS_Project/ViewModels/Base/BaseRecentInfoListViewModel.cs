/*
 * Records each opened screen as a recent item: after the base Initialize, both classes build an
 * MDSSRecentItem from the JObject parameter keyed by its recent_key and upsert it into the recent
 * store.
 */
using MvvmCross.Logging;
using MvvmCross.Navigation;
using Newtonsoft.Json.Linq;
using System.Threading.Tasks;

namespace MDSS_Project
{
    public class BaseRecentInfoListViewModel : BaseListViewModel<JObject>
    {
        public MDSSRecentItem RecentItem;

        public BaseRecentInfoListViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {
        }

        public override async Task Initialize()
        {
            await base.Initialize();

            // Keyed by recent_key, so a later upsert with the same key, such as the one
            // ArbitraryPointViewModel makes after adding a landmark, targets the same entry.
            MDSSRecentItem recentItem = new MDSSRecentItem((string)Parameter["recent_key"], this.Parameter);
            await this.RecentStore.UpsertAsync(recentItem);
        }
    }
    /// <summary>
    /// Same recent-item step for screens that aren't lists.
    /// </summary>
    public class BaseRecentInfoViewModel : BaseViewModel<JObject>
    {
        public MDSSRecentItem RecentItem;

        public BaseRecentInfoViewModel(IMvxLogProvider logProvider, IMvxNavigationService navigationService, IAggregatedService aggregatedService) : base(logProvider, navigationService, aggregatedService)
        {

        }

        public override async Task Initialize()
        {
            await base.Initialize();

            MDSSRecentItem recentItem = new MDSSRecentItem((string)Parameter["recent_key"], this.Parameter);
            await this.RecentStore.UpsertAsync(recentItem);
        }
    }
}
