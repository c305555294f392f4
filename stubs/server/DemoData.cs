// Replacement for the MDSS back ends: the demo agency's data, loaded from the data folder, and small helpers over it.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public sealed class StationDevice
    {
        public string Kind;
        public JObject Site;
        public JObject Device;
        public JObject Series;
        public long Interval;
        public long Phase;
    }

    public sealed class DemoData
    {
        public static readonly string[] ConfigFileNames =
        {
            "settings.pl", "map_configuration.json", "main_menu_settings.pl", "route_color_lookup.json",
            "route_table_conf.pl", "metar_table_conf.pl", "rwis_table_conf.pl", "cynedor_hourly_table_conf.pl",
            "legends.json", "icon_lookup.json", "regions.json", "manual_reporting_conf.pl", "help.pl", "region_select.json"
        };

        public string Directory { get; private set; }
        public Dictionary<string, string> ConfigFiles { get; private set; }
        public JObject Settings { get; private set; }
        public JObject Regions { get; private set; }
        public JObject RouteColorLookup { get; private set; }
        public JObject ManualReportingConf { get; private set; }
        public JArray Users { get; private set; }
        public JObject Index { get; private set; }
        public JObject Routes { get; private set; }
        public List<JObject> Segments { get; private set; }
        public JObject Stations { get; private set; }
        public Dictionary<string, StationDevice> Devices { get; private set; }
        public JObject Trucks { get; private set; }
        public JArray Places { get; private set; }

        /// <summary>
        /// All data is read once, at construction, from files under the given folder rather than
        /// from live MDSS services. A missing or malformed file throws here, not when a request
        /// arrives.
        /// </summary>
        public DemoData(string directory)
        {
            Directory = Path.GetFullPath(directory);
            ConfigFiles = new Dictionary<string, string>();
            foreach (string name in ConfigFileNames)
            {
                string text = File.ReadAllText(Path.Combine(Directory, "config", name));
                // Each config file is parsed only to reject bad JSON at startup. The config
                // endpoint serves the unparsed text back unchanged.
                JToken.Parse(text);
                ConfigFiles[name] = text;
            }
            Settings = JObject.Parse(ConfigFiles["settings.pl"]);
            Regions = JObject.Parse(ConfigFiles["regions.json"]);
            RouteColorLookup = JObject.Parse(ConfigFiles["route_color_lookup.json"]);
            ManualReportingConf = JObject.Parse(ConfigFiles["manual_reporting_conf.pl"]);

            Users = (JArray)Load("users.json");
            Index = (JObject)Load("index.json");
            Routes = (JObject)Load("routes.json");
            Stations = (JObject)Load("stations.json");
            Trucks = (JObject)Load("trucks.json");
            Places = (JArray)Load("places.json");

            Segments = new List<JObject>();
            foreach (JObject route in Routes["routes"])
            {
                foreach (JObject segment in route["segments"])
                {
                    JObject record = (JObject)segment.DeepClone();
                    foreach (string key in new[] { "route_ident", "route_name", "route_description", "group_name", "profile", "shift_seconds", "forecast types", "maintenance" })
                    {
                        record[key] = route[key];
                    }
                    Segments.Add(record);
                }
            }

            // A sensor's series is either key frames or {"use": other sensor guid, "adjust": {variable: added amount}}.
            Dictionary<string, JObject> allSeries = new Dictionary<string, JObject>();
            // Sensor readings come from these key-frame series, replayed relative to the current
            // time, not from measured station data. A device whose guid has no series gets a null
            // Series.
            foreach (string kind in new[] { "rwis", "metar", "camera" })
            {
                foreach (JObject site in Stations[kind])
                {
                    foreach (JProperty series in ((JObject)site["series"])?.Properties() ?? Enumerable.Empty<JProperty>())
                    {
                        allSeries[series.Name] = (JObject)series.Value;
                    }
                }
            }
            Devices = new Dictionary<string, StationDevice>();
            foreach (string kind in new[] { "rwis", "metar", "camera" })
            {
                foreach (JObject site in Stations[kind])
                {
                    foreach (JObject device in site["properties"]["devices"])
                    {
                        string guid = (string)device["guid"];
                        JObject series = allSeries.ContainsKey(guid) ? allSeries[guid] : null;
                        if (series != null && series["use"] != null)
                        {
                            series = Adjusted(allSeries[(string)series["use"]], (JObject)series["adjust"]);
                        }
                        bool camera = (string)device["sensor_type"] == "camera";
                        Devices[guid] = new StationDevice
                        {
                            Kind = kind, Site = site, Device = device, Series = series,
                            Interval = camera ? (long)Stations["camera_interval"] : (long)site["interval"],
                            Phase = camera ? 0 : (long?)site["phase"] ?? 0
                        };
                    }
                }
            }
            // Truck cameras join the same guid-keyed Devices map as station devices, using the
            // shared camera_interval. A repeated guid overwrites the earlier entry.
            foreach (JObject truck in Trucks["trucks"])
            {
                if (truck["camera"] is JObject camera)
                {
                    Devices[(string)camera["device"]["guid"]] = new StationDevice
                    {
                        Kind = "mobile_camera", Site = truck, Device = (JObject)camera["device"], Interval = (long)Stations["camera_interval"]
                    };
                }
            }
        }

        // A copy of key-frame series with the numbers of the adjusted variables moved by the given amounts.
        public static JObject Adjusted(JObject series, JObject adjust)
        {
            JObject result = (JObject)series.DeepClone();
            foreach (JProperty property in result.Properties())
            {
                double amount = (double?)adjust?[property.Name] ?? 0;
                foreach (JArray frame in property.Value)
                {
                    if (Series.IsNumber(frame[1]))
                    {
                        frame[1] = Math.Round((double)frame[1] + amount, 2);
                    }
                }
            }
            return result;
        }

        private JToken Load(string name)
        {
            return JToken.Parse(File.ReadAllText(Path.Combine(Directory, name)));
        }

        public static long Now
        {
            get { return DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }
        }

        public static long Floor(long time, long step)
        {
            return time - (((time % step) + step) % step);
        }

        public IEnumerable<JObject> SegmentsOfGroup(string group)
        {
            return Segments.Where(s => (string)s["group_name"] == group);
        }

        public JObject Segment(string ident)
        {
            return Segments.FirstOrDefault(s => (string)s["segment_ident"] == ident);
        }

        public JObject Profile(JObject segment)
        {
            return (JObject)Routes["profiles"][(string)segment["profile"]];
        }
    }

    // Key-frame series: [[offset seconds from now, value], ...]; numbers are interpolated, anything else is held.
    public static class Series
    {
        /// <summary>
        /// Frames are offsets from now, so the demo shows the same pattern whenever it runs. Before
        /// the first frame the first value is held, and after the last frame the last value. For
        /// example, frames [0,10] and [3600,20] at offset 1800 give 15.
        /// </summary>
        public static JToken At(JToken frames, double offset)
        {
            JArray list = frames as JArray;
            if (list == null || list.Count == 0)
            {
                return null;
            }
            JArray previous = null;
            JArray next = null;
            foreach (JArray frame in list)
            {
                if ((double)frame[0] <= offset)
                {
                    previous = frame;
                }
                else
                {
                    next = frame;
                    break;
                }
            }
            if (previous == null)
            {
                return next[1];
            }
            if (next == null || !IsNumber(previous[1]) || !IsNumber(next[1]))
            {
                return previous[1];
            }
            double t0 = (double)previous[0];
            double t1 = (double)next[0];
            double v0 = (double)previous[1];
            double v1 = (double)next[1];
            return new JValue(Math.Round(v0 + (v1 - v0) * (offset - t0) / (t1 - t0), 2));
        }

        public static JObject AllAt(JObject series, double offset)
        {
            JObject result = new JObject();
            if (series == null)
            {
                return result;
            }
            foreach (JProperty property in series.Properties())
            {
                JToken value = At(property.Value, offset);
                if (value != null && value.Type != JTokenType.Null)
                {
                    result[property.Name] = value.DeepClone();
                }
            }
            return result;
        }

        public static bool IsNumber(JToken token)
        {
            return token != null && (token.Type == JTokenType.Integer || token.Type == JTokenType.Float);
        }

        public static double Number(JToken token, double fallback = 0)
        {
            return IsNumber(token) ? (double)token : fallback;
        }
    }

    public static class Geo
    {
        public static double Miles(double lon1, double lat1, double lon2, double lat2)
        {
            double rad = Math.PI / 180;
            double dLat = (lat2 - lat1) * rad;
            double dLon = (lon2 - lon1) * rad;
            double a = Math.Sin(dLat / 2) * Math.Sin(dLat / 2) + Math.Cos(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Sin(dLon / 2) * Math.Sin(dLon / 2);
            return 3958.8 * 2 * Math.Atan2(Math.Sqrt(a), Math.Sqrt(1 - a));
        }

        public static double Bearing(double lon1, double lat1, double lon2, double lat2)
        {
            double rad = Math.PI / 180;
            double y = Math.Sin((lon2 - lon1) * rad) * Math.Cos(lat2 * rad);
            double x = Math.Cos(lat1 * rad) * Math.Sin(lat2 * rad) - Math.Sin(lat1 * rad) * Math.Cos(lat2 * rad) * Math.Cos((lon2 - lon1) * rad);
            return (Math.Atan2(y, x) / rad + 360) % 360;
        }

        public static string Compass(double degrees)
        {
            string[] names = { "N", "NE", "E", "SE", "S", "SW", "W", "NW" };
            return names[(int)Math.Round(((degrees % 360) + 360) % 360 / 45) % 8];
        }

        public static bool InPolygon(JArray polygon, double lon, double lat)
        {
            bool inside = false;
            int count = polygon.Count;
            for (int i = 0, j = count - 1; i < count; j = i++)
            {
                double xi = (double)polygon[i][0], yi = (double)polygon[i][1];
                double xj = (double)polygon[j][0], yj = (double)polygon[j][1];
                if ((yi > lat) != (yj > lat) && lon < (xj - xi) * (lat - yi) / (yj - yi) + xi)
                {
                    inside = !inside;
                }
            }
            return inside;
        }

        public static double LineMiles(JArray line)
        {
            double total = 0;
            for (int i = 1; i < line.Count; i++)
            {
                total += Miles((double)line[i - 1][0], (double)line[i - 1][1], (double)line[i][0], (double)line[i][1]);
            }
            return total;
        }

        // The point [lon, lat] that lies the given miles along the line (clamped to its ends).
        public static double[] Along(JArray line, double miles)
        {
            for (int i = 1; i < line.Count; i++)
            {
                double lon0 = (double)line[i - 1][0], lat0 = (double)line[i - 1][1];
                double lon1 = (double)line[i][0], lat1 = (double)line[i][1];
                double part = Miles(lon0, lat0, lon1, lat1);
                if (miles <= part || i == line.Count - 1)
                {
                    double f = part <= 0 ? 0 : Math.Max(0, Math.Min(1, miles / part));
                    return new[] { lon0 + (lon1 - lon0) * f, lat0 + (lat1 - lat0) * f };
                }
                miles -= part;
            }
            return new[] { (double)line[0][0], (double)line[0][1] };
        }

        // Distance in miles from a point to a polyline, on a local flat projection.
        public static double MilesToLine(JArray line, double lon, double lat)
        {
            double kx = 69.17 * Math.Cos(lat * Math.PI / 180);
            double ky = 69.05;
            double best = double.MaxValue;
            for (int i = 1; i < line.Count; i++)
            {
                double ax = ((double)line[i - 1][0] - lon) * kx, ay = ((double)line[i - 1][1] - lat) * ky;
                double bx = ((double)line[i][0] - lon) * kx, by = ((double)line[i][1] - lat) * ky;
                double dx = bx - ax, dy = by - ay;
                double length = dx * dx + dy * dy;
                double t = length <= 0 ? 0 : Math.Max(0, Math.Min(1, -(ax * dx + ay * dy) / length));
                double px = ax + t * dx, py = ay + t * dy;
                best = Math.Min(best, Math.Sqrt(px * px + py * py));
            }
            return best;
        }
    }
}
