/*
 * Sends GET and POST requests and returns each response body as a string, rewriting every outgoing
 * URL through ServerUrl so the MDSS_SERVER_URL environment variable can redirect traffic. A shared
 * client and handler are built by CreateClient and rebuilt by DropCookies. Their cookie jar is
 * used by SetCookie, GetCookie, PostAsync, GetNoCache and GetWithCache. The two WithDisposable
 * methods build a separate client with custom headers and no cookie container. Network failures
 * are swallowed and show up as an empty string.
 */
using System;
using System.Net;
using System.Net.Http;
using System.Collections.Generic;
using System.Threading.Tasks;
using MvvmCross;

namespace MDSS_Project
{
    public class ConnectionService : IConnectionService
    {
     private HttpClient Client;
        private HttpClientHandler Handler;

        private readonly ICommonService _commonService;

        public ConnectionService(ICommonService commonService)
        {
            _commonService = commonService;
            CreateClient();
        }

        private void CreateClient()
        {
            Handler = new HttpClientHandler()
            {
                CookieContainer = new CookieContainer(),
                AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate,
                AllowAutoRedirect = true
            };

            Client = new HttpClient(Handler);

            Client.Timeout = new TimeSpan(0, 0, 60);
        }

        /// <summary>
        /// With the environment variable MDSS_SERVER_URL set, sends https://HOST/PATH?Q (or http) to MDSS_SERVER_URL/HOST/PATH?Q.
        /// </summary>
        private static string ServerUrl(string url)
        {
            var serverUrl = Environment.GetEnvironmentVariable("MDSS_SERVER_URL");
            // When url has no "://", IndexOf returns -1, so hostStart is 2 and the url comes back
            // unchanged even when the variable is set.
            var hostStart = url.IndexOf("://", StringComparison.Ordinal) + 3;
            return string.IsNullOrEmpty(serverUrl) || hostStart < 3 ? url : serverUrl.TrimEnd('/') + "/" + url.Substring(hostStart);
        }

        public void SetCookie(string name, string value, string path, string domain)
        {
            domain = new Uri(ServerUrl("https://" + domain)).Host;
            Handler.CookieContainer.Add(new Cookie(name, value, path, domain));
       }

        public string GetCookie(string domain, string name)
        {
            // Unlike SetCookie, domain here must already be an absolute URL with a scheme, because
            // new Uri rejects a bare host name.
            CookieCollection cookies = Handler.CookieContainer.GetCookies(new Uri(ServerUrl(domain)));
            if(cookies[name] != null)
            {
                return cookies[name].Value;
            }
            return null;
        }

        public void DropCookies()
        {
            // A new handler brings a new, empty CookieContainer, so every cookie set so far is
            // lost.
            CreateClient();
        }

        public async Task<string> PostAsync(string url, HttpContent content)
        {
            string message = "";
            HttpResponseMessage response = null;

            int retries = 0;
            // retries is compared before it is incremented, so a GlobalRequestRetryCount of 3
            // allows at most three attempts, and a count of 0 or less sends nothing and returns
            // "". Only thrown exceptions such as network errors or timeouts lead to another try;
            // any HTTP status, including 4xx or 5xx, yields a response and ends the loop.
            while (response == null && retries++ < _commonService.GlobalRequestRetryCount)
            {
                try
                {
                    response = await Client.PostAsync(ServerUrl(url), content);
                }
                catch (Exception)
                {

                }

            }

            if (response != null)
            {
                try
                {
                    message = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {

                }

                response.Content.Dispose();
                response.Dispose();
            }

            return message;
        }

        public async Task<string> PostAsyncWithDisposable(string url, HttpContent content, Dictionary<string, string> customHeaders)
        {
            HttpResponseMessage response = null;

            // This fresh handler has no cookie container, so cookies from the shared client are
            // not sent, and only one attempt is made, with a 20-second timeout.
            var handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            HttpClient client = new HttpClient(handler) { Timeout = new TimeSpan(0, 0, 20) };

            // This loop is outside the try, so a null dictionary or a header name that
            // DefaultRequestHeaders refuses throws to the caller.
            foreach (var customHeader in customHeaders)
            {
                client.DefaultRequestHeaders.Add(customHeader.Key, customHeader.Value);
            }

            try
            {
                response = await client.PostAsync(ServerUrl(url), content);
            }
            catch (Exception)
            {

            }

            string message = "";

            if (response != null)
            {
                try
                {
                    message = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {

                }

                response.Content.Dispose();
                response.Dispose();
            }

            return message;
        }

        public async Task<string> GetNoCache(string url)
        {
            string message = "";
            HttpResponseMessage response = null;

            int retries = 0;
            while (response == null && retries++ < _commonService.GlobalRequestRetryCount)
            {
                try
                {
                    response = await Client.GetAsync(ServerUrl(url));
                }
                catch (Exception)
                {

                }

            }

            if (response != null)
            {
                try
                {
                    message = await response.Content.ReadAsStringAsync();
                }
                catch (Exception)
                {

                }

                response.Content.Dispose();
                response.Dispose();
            }

            return message;
        }
        public async Task<string> GetWithDisposable(string url, Dictionary<string, string> customHeaders)
        {
            string message = "";
            var handler = new HttpClientHandler() { AutomaticDecompression = DecompressionMethods.GZip | DecompressionMethods.Deflate };
            HttpClient client = new HttpClient(handler) { Timeout = new TimeSpan(0, 0, 20) };

            foreach (var customHeader in customHeaders)
            {
                client.DefaultRequestHeaders.Add(customHeader.Key, customHeader.Value);
            }

            try
            {
                // Any exception from GetCache, including a failed body read there, is swallowed
                // here and leaves message as "".
                message = await GetCache(url, client);
            }
            catch (Exception)
            {

            }
            client.Dispose();

            return message;
        }

        public async Task<string> GetWithCache(string url)
        {
            return await GetCache(url, this.Client);
        }

        public async Task<string> GetCache(string url, HttpClient client)
        {
            string message = null;
            if (message == null || !_commonService.CacheOn)
            {
                HttpResponseMessage response = null;

                int retries = 0;
                while (response == null && retries++ < _commonService.GlobalRequestRetryCount)
                {
                    try
                    {
                        response = await client.GetAsync(ServerUrl(url));
                    }
                    catch (Exception)
                    {

                    }

                }

                // When every attempt threw, "" is returned without reading any headers.
                if (response == null)
                {
                    return "";
                }

                int delay = 0;
                try
                {
                    // GetValues throws when a header is absent, which jumps to the catch and
                    // leaves delay at 0; only the first Age value is used.
                    var Age = response.Headers.GetValues("Age");
                    var MastAge = response.Headers.GetValues("Cache-Control");
                    int age = 0, mastAge = 0;

                    foreach (var v in Age)
                    {
                        age = int.Parse(v);
                        break;
                    }

                    foreach (var v in MastAge)
                    {
                        if (v.Contains("max-age"))
                        {
                            // The text after the first '=' must parse as a whole integer. "public,
                            // max-age=300" gives 300, and with Age 20 delay becomes 280, but
                            // "max-age=300, must-revalidate" makes int.Parse throw and delay stays
                            // 0.
                            mastAge = int.Parse(v.Split('=')[1]);
                            break;
                        }
                    }

                    delay = mastAge - age;
                }
                catch (Exception)
                {

                }

                // This read is outside any try, so a failure here propagates from GetCache to its
                // caller.
                message = await response.Content.ReadAsStringAsync();

                response.Content.Dispose();
                response.Dispose();

                DateTime.Now.AddSeconds(delay);
            }

            return message;
        }
    }
}
