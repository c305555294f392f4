/*
 * Checks the core services the screens use, mostly resolved from the MvvmCross container after
 * AppDriver has launched the app and logged in, plus an index service and a map looper built
 * directly. Tests that change process-wide state (the server URL variable, the current culture,
 * cookies) put it back and log out, so the next test starts with no session. This relies on the
 * assembly-wide setting in StoreTests that runs tests one at a time.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using MvvmCross;
using Newtonsoft.Json.Linq;
using Xunit;

namespace MDSS_Project.Tests
{
    /// <summary>
    /// The rules of the core's services that the screens rest on: downloads, lookups, cookies and the map loop.
    /// </summary>
    public class ServiceTests
    {
        [Fact]
        public async Task MetadataDownloadsThatFailSaySoAndLeaveNoStaleSites()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            // The group comes from the session that LogInToHome opened, so the login must come
            // before this line.
            var groups = new List<string> { Mvx.Resolve<IAuthenticationService>().GetMDSSGroup() };
            var metar = Mvx.Resolve<IMETARService>();
            var rwis = Mvx.Resolve<IRWISService>();
            var trucks = Mvx.Resolve<ITruckService>();
            try
            {
                // Every fetch below must report false against this address.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", "http://127.0.0.1:9");
                Assert.False(await metar.FetchMetarMetadata(groups));
                Assert.False(await rwis.FetchRwisMetadata(groups));
                Assert.False(await trucks.FetchMetadata(new List<string> { "garsavik" }));
                // After the failed downloads, a nearby query must find no sites, so nothing from
                // an earlier successful download is still listed.
                Assert.Empty(metar.GetNearby(44.95, -93.1, 20));
                Assert.Empty(rwis.GetNearby(44.95, -93.1, 20));
            }
            finally
            {
                // Restores the test server's URL so that later tests reach it again.
                Environment.SetEnvironmentVariable("MDSS_SERVER_URL", AppDriver.Server.Url);
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void RouteNumbersAreReadWithADecimalPointWhateverTheLocale()
        {
            AppDriver.Launch();
            AppDriver.LogInToHome();
            var culture = CultureInfo.CurrentCulture;
            try
            {
                var routes = Mvx.Resolve<IRouteViewService>();
                // The expected numbers are read with the invariant culture here, before the switch
                // to de-DE, so they do not depend on the test's own locale.
                var segment = (JObject)routes.GetRouteViewMetadataForGroup("garsavik-mdss").First();
                // de-DE uses the comma as its decimal separator and the dot as a group separator,
                // so a culture-sensitive parse would read "44.95" as 4495.
                CultureInfo.CurrentCulture = new CultureInfo("de-DE");

                Assert.Equal(new[] { float.Parse((string)segment["central_latitude"], CultureInfo.InvariantCulture), float.Parse((string)segment["central_longitude"], CultureInfo.InvariantCulture) },
                    routes.CentralLatLonForSegment((string)segment["segment_ident"]));
                // There are two buckets: light covers 0 to 1 with r = 1, and heavy covers 1 to 100
                // with r = 2.
                var lookup = new JObject { ["snow_rate"] = new JObject { ["buckets"] = new JArray(new JObject { ["lower"] = 0, ["upper"] = 1, ["key"] = "light" }, new JObject { ["lower"] = 1, ["upper"] = 100, ["key"] = "heavy" }), ["light"] = new JObject { ["r"] = 1 }, ["heavy"] = new JObject { ["r"] = 2 } } };
                // The snow rate for segment S1 is the string "0.5". Read correctly it falls in
                // light (r = 1). Read under de-DE it becomes 5 and would land in heavy (r = 2).
                var data = new JObject { ["S1"] = new JObject { ["alerts_mdss"] = new JObject { ["value"] = new JObject { ["snow_rate"] = "0.5" } } } };
                Assert.Equal(1, (int)routes.GetColorForRoute("S1", "alerts_mdss", "snow_rate", data, lookup)["r"]);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
                AppDriver.LogOut();
            }
        }

        [Fact]
        public void IndexLookupsGiveTheNearestFrameAndNothingForALayerNotInTheIndex()
        {
            // All three dependencies are null, so the lookups below must work without them.
            var index = new IndexService(null, null, null);
            var frames = new List<string> { "1000", "1600", "2200" };

            // 400 lies before the first frame and gives 1000. 1700 is 100 from 1600 and 500 from
            // 2200, so it gives 1600. 9000 lies past the last frame and gives 2200.
            Assert.Equal("1000", index.GetIndexTimestampForTimestamps(frames, "400"));
            Assert.Equal("1600", index.GetIndexTimestampForTimestamps(frames, "1700"));
            Assert.Equal("2200", index.GetIndexTimestampForTimestamps(frames, "9000"));
            // A layer absent from the index gives an empty result rather than an error.
            Assert.Empty(index.GetDataForLayer("DB_alerts", "alerts_mdss"));
        }

        [Fact]
        public void CookieIsFoundByNameAmongTheOthersOfItsHost()
        {
            AppDriver.Launch();
            var connection = Mvx.Resolve<IConnectionService>();
            // Another cookie is set first on the same host and path, so the lookup has to match by
            // name rather than take the first cookie.
            connection.SetCookie("a_first", "other", "/", "www.weatherportal.example");
            connection.SetCookie("webmdss_auth_meridian", "session", "/", "www.weatherportal.example");

            Assert.Equal("session", connection.GetCookie("https://www.weatherportal.example", "webmdss_auth_meridian"));
            // Clears both cookies so that later launches find no session cookie.
            connection.DropCookies();
        }

        [Fact]
        public void LoopSteppingBackFromItsStartWrapsToItsEnd()
        {
            var looper = new MDSSMapLooperService();
            // The loop spans 1000 to 2200. Stepping back from its first frame should wrap to 2200
            // instead of going below 1000.
            looper.Initialize(1000, 2200, 600, 1000);
            looper.SetLooperListener(new SteppingListener());

            looper.Back();

            Assert.Equal(2200, looper.LoopCurrentTimestamp);
        }

        /// <summary>
        /// A listener that answers true to every step it is told of.
        /// </summary>
        private class SteppingListener : IMDSSMapLooperListener
        {
            public bool LoopStepped(long timestamp) => true;
        }
    }
}
