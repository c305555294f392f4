using System;
using Newtonsoft.Json.Linq;

namespace MDSS_Project
{
    /// <summary>
    /// An info screen's parameter, kept under its recent_key for the Home "Recent" tab.
    /// </summary>
    public class MDSSRecentItem : ICachedEntity<string>
    {
        public string Id { get; set; }
        public DateTime DateLastCached { get; set; }
        public JObject Entity { get; set; }

        public MDSSRecentItem(string id, JObject entity)
        {
            Id = id;
            Entity = entity;
        }
    }

    /// <summary>
    /// A truck or dropped pin kept as a favorite on the phone.
    /// </summary>
    public class MDSSFavoritesItem : ICachedEntity<string>
    {
        public string Id { get; set; }
        public DateTime DateLastCached { get; set; }
        public JObject Entity { get; set; }

        public MDSSFavoritesItem(string id, JObject entity)
        {
            Id = id;
            Entity = entity;
        }
    }
}
