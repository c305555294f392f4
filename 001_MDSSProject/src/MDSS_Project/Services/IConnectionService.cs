/*
 * Declares the HTTP layer. It gets, sets and drops cookies, and sends POST requests with or
 * without custom headers. GET requests can bypass the cache, use it, or carry custom headers.
 * Every request returns the response body as a string.
 */
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;

using Akavache;
using MvvmCross.Logging;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    public interface IConnectionService
    {
        void SetCookie(String name, String value, String path, String domain);
        String GetCookie(String domain, String name);
        Task<String> PostAsync(string url, HttpContent content);
        Task<String> PostAsyncWithDisposable(string url, HttpContent content, Dictionary<String, String> customHeaders);
        Task<String> GetNoCache(string url);
        Task<String> GetWithCache(string url);
        Task<String> GetWithDisposable(string url, Dictionary<String, String> headers);
        void DropCookies();
    }
}
