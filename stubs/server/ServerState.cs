// Replacement for the MDSS back ends: what requests change (accounts, preferences, received reports), kept in memory.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public sealed class ServerState
    {
        public const string CookieName = "webmdss_auth_meridian";

        private readonly object gate = new object();
        private readonly JArray users;
        private readonly Dictionary<string, JObject> preferences = new Dictionary<string, JObject>();

        public List<JObject> OperatorReports { get; } = new List<JObject>();
        public List<JObject> ManualReports { get; } = new List<JObject>();
        public List<JObject> Evaluations { get; } = new List<JObject>();
        public List<JObject> ResetRequests { get; } = new List<JObject>();

        public ServerState(DemoData data)
        {
            users = (JArray)data.Users.DeepClone();
        }

        public IReadOnlyList<JObject> Snapshot(List<JObject> list)
        {
            lock (gate)
            {
                return list.Select(item => (JObject)item.DeepClone()).ToList();
            }
        }

        public void Add(List<JObject> list, JObject item)
        {
            lock (gate)
            {
                list.Add(item);
            }
        }

        public static string Hash(string password)
        {
            byte[] digest = SHA256.HashData(Encoding.UTF8.GetBytes(password ?? ""));
            return Convert.ToHexString(digest).ToLowerInvariant();
        }

        private JObject FindUser(string username)
        {
            return users.OfType<JObject>().FirstOrDefault(u => string.Equals((string)u["username"], username, StringComparison.OrdinalIgnoreCase));
        }

        // Returns the cookie's JSON payload for a good user name and password, or null.
        public JObject Login(string username, string password)
        {
            lock (gate)
            {
                JObject user = FindUser(username);
                if (user == null || (string)user["password_sha256"] != Hash(password))
                {
                    return null;
                }
                JObject groups = new JObject();
                foreach (string group in user["groups"])
                {
                    groups[group] = 1;
                }
                return new JObject
                {
                    ["email"] = user["email"],
                    ["user_id"] = user["user_id"],
                    ["groups"] = groups,
                    ["meridian"] = (int)user["meridian"]
                };
            }
        }

        // The user that a cookie value names, or null when it names nobody we know.
        public JObject UserFromCookie(string value)
        {
            if (string.IsNullOrEmpty(value))
            {
                return null;
            }
            value = value.Trim().Trim('"');
            if (value.Contains('%'))
            {
                value = Uri.UnescapeDataString(value);
            }
            try
            {
                JObject payload = JObject.Parse(value);
                lock (gate)
                {
                    JObject user = users.OfType<JObject>().FirstOrDefault(u => (string)u["user_id"] == (string)payload["user_id"]);
                    if (user == null || (string)user["email"] != (string)payload["email"])
                    {
                        return null;
                    }
                    return (JObject)user.DeepClone();
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        public void RequestReset(string username)
        {
            lock (gate)
            {
                JObject user = FindUser(username);
                ResetRequests.Add(new JObject
                {
                    ["username"] = username,
                    ["known_user"] = user != null,
                    ["requested_at"] = DemoData.Now
                });
            }
        }

        public JToken GetPreference(string userId, string appName, string name)
        {
            lock (gate)
            {
                JObject prefs;
                if (!preferences.TryGetValue(userId + "|" + appName, out prefs) || prefs[name] == null)
                {
                    return null;
                }
                return prefs[name].DeepClone();
            }
        }

        public void SetPreference(string userId, string appName, string name, JToken value)
        {
            lock (gate)
            {
                string key = userId + "|" + appName;
                if (!preferences.ContainsKey(key))
                {
                    preferences[key] = new JObject();
                }
                preferences[key][name] = value.DeepClone();
            }
        }

        public List<JObject> OperatorReportsFor(string mdcavlGroup, string groupAssignedIdent, long from, long to)
        {
            lock (gate)
            {
                List<JObject> result = new List<JObject>();
                foreach (JObject bundle in OperatorReports)
                {
                    List<JToken> reports = new List<JToken> { bundle["report"] };
                    if (bundle["backfill_reports"] is JArray backfill)
                    {
                        reports.AddRange(backfill);
                    }
                    foreach (JObject report in reports.OfType<JObject>())
                    {
                        long time = (long?)report["timestamp"] ?? 0;
                        if ((string)report["mdcavl_group"] == mdcavlGroup && (string)report["group_assigned_ident"] == groupAssignedIdent && time >= from && time <= to)
                        {
                            result.Add((JObject)report.DeepClone());
                        }
                    }
                }
                return result;
            }
        }
    }
}
