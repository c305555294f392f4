/*
 * Handles login, logout and password reset against the portal's form endpoints, and keeps the
 * session cookie in the private `_cookie` field. A successful login copies the cookie from the
 * connection service into memory and into preferences. On a later start, LoadCookie reads it back
 * from preferences and installs it into the connection service again. The user id, group and
 * Meridian flag are all parsed from `_cookie` on demand. Until PerformLogin or LoadCookie has
 * filled that field, those reads see an empty JSON object and fall back to their defaults.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;

using MvvmCross.Logging;
using MvvmCross.Plugin.Messenger;

using MDSS_Project.Models.Messages;
using Newtonsoft.Json.Linq;
using System.Net.Http;

namespace MDSS_Project
{
    public interface IAuthenticationService
    {
        bool IsMeridianUser();
        Task<bool> PerformLogin(string username, string password);
        void Login();
        bool PerformLogout();
        Task<bool> LoadCookie();
        string GetMDSSGroup();
        Task<bool> SendPasswordEmail(string username);
        Task<bool> PerformPasswordReset(string code, string password);
        string GetUserId();
        string GetWXAPIPrefix();
        JToken GetCookieWebmdssAuthMeridian(string key = null);
    }
}

namespace MDSS_Project
{
    /// <summary>
    /// Logs the user in on the weather portal and keeps its session cookie, webmdss_auth_meridian (URL-encoded JSON
    /// holding the email, user id, groups and whether the user is a Meridian user), in the preferences.
    /// </summary>
    public class AuthenticationService : IAuthenticationService
    {
        private const string CookieName = "webmdss_auth_meridian";
        private const string CookiePrefPrefix = "authentication";
        /// <summary>
        /// The {0}{1} placeholders are left for ICommonService.GetURLWithEnv to fill. Url always
        /// passes null as its second argument.
        /// </summary>
        private const string PortalLocation = "https://www{0}{1}.weatherportal.example";
        private const string LoginLocation = PortalLocation + "/login.pl";
        private const string PasswordResetLocation = PortalLocation + "/reset_password.pl";

        private readonly ICommonService _commonService;
        private readonly IConnectionService _connectionService;
        private readonly IPreferencesService _preferencesService;

        private string _cookie;

        public AuthenticationService(ICommonService commonService, IConnectionService connectionService, IPreferencesService preferencesService)
        {
            _commonService = commonService;
            _connectionService = connectionService;
            _preferencesService = preferencesService;
        }

        private string Url(string location) => _commonService.GetURLWithEnv(location, null);

        /// <summary>
        /// Returns true only when the body is non-empty and its "success" field converts to true. A
        /// missing "success" casts to null, which gives false. A body that is not JSON makes
        /// JObject.Parse throw to the caller.
        /// </summary>
        private async Task<bool> PostForm(string location, params (string Key, string Value)[] fields)
        {
            var form = new FormUrlEncodedContent(fields.Select(f => new KeyValuePair<string, string>(f.Key, f.Value)));
            var response = await _connectionService.PostAsync(Url(location), form);
            return !string.IsNullOrEmpty(response) && (bool?)JObject.Parse(response)["success"] == true;
        }

        public async Task<bool> PerformLogin(string username, string password)
        {
            if (!await PostForm(LoginLocation, ("username", username), ("password", password)))
            {
                return false;
            }
            // The cookie is read for the portal's base URL after the form post. It is written to
            // preferences even when null, but in that case the method returns false.
            _cookie = _connectionService.GetCookie(Url(PortalLocation), CookieName);
            _preferencesService.SetPreference(CookiePrefPrefix, CookieName, _cookie);
            return _cookie != null;
        }

        public void Login()
        {
        }

        public bool PerformLogout()
        {
            // Clears the cookie in memory, in the connection service and in preferences, then
            // resets the initial-downloads flag. It always returns true.
            _cookie = null;
            _connectionService.DropCookies();
            _preferencesService.DeletePreference(CookiePrefPrefix, CookieName);
            _commonService.AreInitialDownloadsCompleted = false;
            return true;
        }

        public Task<bool> LoadCookie()
        {
            // Runs synchronously and returns a completed task. An empty or missing preference
            // returns false and leaves the connection service untouched.
            _cookie = _preferencesService.GetPreference(CookiePrefPrefix, CookieName);
            if (string.IsNullOrEmpty(_cookie))
            {
                return Task.FromResult(false);
            }
            // Reinstalls the cookie on path "/" for the host of the portal URL, so later requests
            // carry it without logging in again.
            _connectionService.SetCookie(CookieName, _cookie, "/", new Uri(Url(PortalLocation)).Host);
            return Task.FromResult(true);
        }

        public JToken GetCookieWebmdssAuthMeridian(string key = null)
        {
            // The cookie is stored URL-escaped and is unescaped before parsing on every call. A
            // null cookie gives an empty object, so every key lookup returns null.
            var cookie = _cookie == null ? new JObject() : JObject.Parse(Uri.UnescapeDataString(_cookie));
            return key == null ? cookie : cookie[key];
        }

        public bool IsMeridianUser()
        {
            // A missing "meridian" key casts to null, giving false. Only the integer 1 counts as a
            // Meridian user.
            return (int?)GetCookieWebmdssAuthMeridian("meridian") == 1;
        }

        public string GetMDSSGroup()
        {
            if (IsMeridianUser())
            {
                return _commonService.MeridianGroup;
            }
            // Takes the first property name of the "groups" object. For example,
            // {"ops":…,"roads":…} gives "ops". A missing or non-object "groups" falls back to
            // MeridianGroup.
            return (GetCookieWebmdssAuthMeridian("groups") as JObject)?.Properties().Select(p => p.Name).FirstOrDefault() ?? _commonService.MeridianGroup;
        }

        public string GetUserId()
        {
            // Returns "default" when there is no cookie or it has no "user_id".
            return (string)GetCookieWebmdssAuthMeridian("user_id") ?? "default";
        }

        public string GetWXAPIPrefix()
        {
            return "wx-api";
        }

        /// <summary>
        /// Uses the same endpoint as PerformPasswordReset. The two calls differ only in the form
        /// fields they send.
        /// </summary>
        public Task<bool> SendPasswordEmail(string username)
        {
            return PostForm(PasswordResetLocation, ("username", username));
        }

        public Task<bool> PerformPasswordReset(string code, string password)
        {
            return PostForm(PasswordResetLocation, ("code", code), ("password", password));
        }
    }
}
