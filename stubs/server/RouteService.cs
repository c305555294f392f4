// Replacement for the MDSS back ends: the route service (wx-api.demo.routeweather.example), answered from routes.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class RouteService
    {
        private static readonly string[] AlertVariables = { "weather", "roads", "blowing_snow", "maintenance" };

        private static readonly Dictionary<string, int> Rank = new Dictionary<string, int>
        {
            { "none", 0 }, { "low", 1 }, { "moderate", 2 }, { "high", 3 }, { "performed", 1 }, { "recommended", 2 }
        };

        public static JObject Bbox(DemoData data, string group)
        {
            List<JToken> points = data.SegmentsOfGroup(group).SelectMany(s => s["coordinates"]).ToList();
            if (points.Count == 0)
            {
                return new JObject { ["error"] = "unknown group" };
            }
            return new JObject
            {
                ["min_lat"] = points.Min(p => (double)p[1]),
                ["max_lat"] = points.Max(p => (double)p[1]),
                ["min_lon"] = points.Min(p => (double)p[0]),
                ["max_lon"] = points.Max(p => (double)p[0])
            };
        }

        public static JArray Metadata(DemoData data, string group)
        {
            JArray result = new JArray();
            foreach (JObject segment in data.SegmentsOfGroup(group))
            {
                JArray line = (JArray)segment["coordinates"];
                double[] middle = Geo.Along(line, Geo.LineMiles(line) / 2);
                JObject item = new JObject();
                foreach (string key in new[] { "segment_ident", "group_name", "route_ident", "route_name", "route_description", "segment_name", "segment_description" })
                {
                    item[key] = segment[key];
                }
                item["central_latitude"] = middle[1].ToString("0.#####", CultureInfo.InvariantCulture);
                item["central_longitude"] = middle[0].ToString("0.#####", CultureInfo.InvariantCulture);
                item["tiles"] = new JArray(segment["tiles"].Select(t => new JObject { ["number"] = t["number"], ["name"] = t["name"] }));
                result.Add(item);
            }
            return result;
        }

        public static JObject MetadataDetailed(DemoData data, string route)
        {
            JObject result = new JObject();
            foreach (JObject segment in data.Segments.Where(s => (string)s["route_ident"] == route))
            {
                result[(string)segment["segment_ident"]] = new JObject
                {
                    ["forecast types"] = segment["forecast types"],
                    ["segment_length_miles"] = Math.Round(Geo.LineMiles((JArray)segment["coordinates"]), 2)
                };
            }
            return result;
        }

        public static JObject Geometry(DemoData data, string group)
        {
            JArray features = new JArray();
            foreach (JObject segment in data.SegmentsOfGroup(group))
            {
                features.Add(new JObject
                {
                    ["type"] = "Feature",
                    ["geometry"] = new JObject { ["type"] = "LineString", ["coordinates"] = segment["coordinates"].DeepClone() },
                    ["properties"] = new JObject { ["segment_ident"] = segment["segment_ident"], ["segment_name"] = segment["segment_name"] }
                });
            }
            return new JObject { ["type"] = "FeatureCollection", ["features"] = features };
        }

        // Offsets in routes.json count from the start of the current hour; a route may run its profile later.
        private static double Offset(JObject segment, long time)
        {
            return time - DemoData.Floor(DemoData.Now, 3600) - ((long?)segment["shift_seconds"] ?? 0);
        }

        private static void Adjust(JObject values, JToken adjust)
        {
            if (adjust == null)
            {
                return;
            }
            foreach (JProperty property in ((JObject)adjust).Properties())
            {
                if (Series.IsNumber(values[property.Name]))
                {
                    values[property.Name] = Math.Round((double)values[property.Name] + (double)property.Value, 2);
                }
            }
        }

        public static JObject WeatherAt(DemoData data, JObject segment, long time)
        {
            JObject values = Series.AllAt((JObject)data.Profile(segment)["weather"], Offset(segment, time));
            Adjust(values, segment["adjust"]);
            if (Series.IsNumber(values["air_temp"]) && Series.IsNumber(values["wind_speed"]))
            {
                double t = (double)values["air_temp"];
                double v = (double)values["wind_speed"];
                double chill = t <= 50 && v > 3 ? 35.74 + 0.6215 * t - 35.75 * Math.Pow(v, 0.16) + 0.4275 * t * Math.Pow(v, 0.16) : t;
                values["wind_chill"] = Math.Round(chill, 1);
            }
            return values;
        }

        public static JObject PavementAt(DemoData data, JObject segment, string tile, string treatment, long time)
        {
            JObject profile = data.Profile(segment);
            JObject values = Series.AllAt((JObject)profile["pavement"], Offset(segment, time));
            if (treatment == "mdss")
            {
                values.Merge(Series.AllAt((JObject)profile["mdss_pavement"], Offset(segment, time)));
            }
            Adjust(values, segment["adjust"]);
            JToken tileConf = segment["tiles"].FirstOrDefault(t => (string)t["number"] == tile);
            Adjust(values, tileConf?["adjust"]);
            return values;
        }

        // The treatment of the profile that covers this time, with its absolute start and end.
        public static JObject MaintenanceAt(DemoData data, JObject segment, long time)
        {
            long hour = DemoData.Floor(DemoData.Now, 3600);
            foreach (JObject item in segment["maintenance"])
            {
                long start = hour + (long)item["start"];
                long end = hour + (long)item["end"];
                if (time >= start && time < end)
                {
                    JObject result = (JObject)item.DeepClone();
                    result["start_time"] = start;
                    result["end_time"] = end;
                    return result;
                }
            }
            return null;
        }

        private static string Format(JToken value, string pattern = "0.##")
        {
            return Series.IsNumber(value) ? ((double)value).ToString(pattern, CultureInfo.InvariantCulture) : (string)value;
        }

        private static string Practice(JObject maintenance)
        {
            string rate = (string)maintenance["rate"];
            return maintenance["description"] + (rate == null || rate.StartsWith("-9999") ? "" : " @ " + rate);
        }

        // Alert level and text per alert variable, from the forecast values at that time.
        public static JObject AlertsAt(DemoData data, JObject segment, long time)
        {
            JObject weather = WeatherAt(data, segment, time);
            string treatment = ((string)segment["forecast types"]).Split(',').Contains("mdss") ? "mdss" : "none";
            JObject pavement = PavementAt(data, segment, null, treatment, time);
            double snow = Series.Number(weather["snow_rate"]);
            double ice = Series.Number(weather["ice_rate"]);
            double rain = Series.Number(weather["liquid_rate"]);
            double wind = Series.Number(weather["wind_speed"]);
            double depth = Series.Number(pavement["snow_depth"]);

            JObject result = new JObject();
            if (ice > 0)
            {
                result["weather"] = Alert("high", "Freezing rain, " + Format(ice) + " in/hr of ice");
            }
            else if (snow >= 1.0)
            {
                result["weather"] = Alert("high", "Heavy snow, " + Format(snow) + " in/hr");
            }
            else if (snow >= 0.4)
            {
                result["weather"] = Alert("moderate", "Moderate snow, " + Format(snow) + " in/hr");
            }
            else if (snow > 0)
            {
                result["weather"] = Alert("low", "Light snow, " + Format(snow) + " in/hr");
            }
            else if (rain > 0)
            {
                result["weather"] = Alert("low", "Rain, " + Format(rain) + " in/hr");
            }
            else
            {
                result["weather"] = Alert("none", "No precipitation");
            }

            string condition = ((string)pavement["pavement_conditions"] ?? "unknown").ToLowerInvariant();
            string roadLevel = (string)data.Routes["road_levels"][condition] ?? "none";
            result["roads"] = Alert(roadLevel, "Roads " + condition);

            string blowing = "none";
            if (depth > 0.1 || snow > 0)
            {
                blowing = wind >= 30 ? "high" : wind >= 20 ? "moderate" : wind >= 12 ? "low" : "none";
            }
            string[] blowingText = { "No blowing snow", "Some blowing snow", "Blowing and drifting snow", "Severe blowing snow, near zero visibility" };
            result["blowing_snow"] = Alert(blowing, blowingText[Rank[blowing]] + " (winds " + Format(wind, "0") + " mph)");

            JObject maintenance = treatment == "mdss" ? MaintenanceAt(data, segment, time) : null;
            if (maintenance == null)
            {
                result["maintenance"] = Alert("none", "No treatment");
            }
            else if ((string)maintenance["status"] == "recommended")
            {
                result["maintenance"] = Alert("recommended", "Recommended: " + Practice(maintenance));
            }
            else
            {
                result["maintenance"] = Alert("performed", ((string)maintenance["status"] == "imposed" ? "Imposed: " : "Performed: ") + Practice(maintenance));
            }
            return result;
        }

        private static JObject Alert(string level, string text)
        {
            return new JObject { ["level"] = level, ["text"] = text };
        }

        private static double[] TemperaturesAt(DemoData data, JObject segment, long time)
        {
            return new[]
            {
                Series.Number(WeatherAt(data, segment, time)["air_temp"]),
                Series.Number(PavementAt(data, segment, null, "none", time)["pavement_temp"])
            };
        }

        public static JObject Colors(DemoData data, string group, long time)
        {
            return Worst(data, group, time, time);
        }

        // The worst level of each alert (and the lowest temperatures) over the hours from start to end.
        public static JObject Worst(DemoData data, string group, long start, long end)
        {
            JObject result = new JObject();
            end = Math.Min(end, start + 48 * 3600);
            foreach (JObject segment in data.SegmentsOfGroup(group))
            {
                JObject levels = new JObject();
                double[] lowest = { double.MaxValue, double.MaxValue };
                for (long t = start; t <= end; t += 3600)
                {
                    JObject alerts = AlertsAt(data, segment, t);
                    foreach (string variable in AlertVariables)
                    {
                        string level = (string)alerts[variable]["level"];
                        if (levels[variable] == null || Rank[level] > Rank[(string)levels[variable]])
                        {
                            levels[variable] = level;
                        }
                    }
                    double[] temperatures = TemperaturesAt(data, segment, t);
                    lowest[0] = Math.Min(lowest[0], temperatures[0]);
                    lowest[1] = Math.Min(lowest[1], temperatures[1]);
                }
                result[(string)segment["segment_ident"]] = new JObject
                {
                    ["alerts_mdss"] = new JObject { ["value"] = levels },
                    ["forecast_wx"] = new JObject
                    {
                        ["value"] = new JObject { ["air_temp"] = Format(lowest[0], "0.#"), ["pavement_temp"] = Format(lowest[1], "0.#") }
                    }
                };
            }
            return result;
        }

        // Hourly alert colors and texts for one segment: at most 24 hours from start_time.
        public static JObject Details(DemoData data, string group, string segmentIdent, long start, long end)
        {
            JObject segment = data.Segment(segmentIdent);
            JObject result = new JObject();
            if (segment == null || (string)segment["group_name"] != group)
            {
                return result;
            }
            for (long t = start; t <= end && result.Count < 24; t += 3600)
            {
                JObject alerts = AlertsAt(data, segment, t);
                JObject hour = new JObject();
                foreach (string variable in AlertVariables)
                {
                    JObject color = (JObject)data.RouteColorLookup[variable][(string)alerts[variable]["level"]];
                    hour[variable] = new JObject { ["r"] = color["r"], ["g"] = color["g"], ["b"] = color["b"], ["text"] = alerts[variable]["text"] };
                }
                result[t.ToString()] = hour;
            }
            return result;
        }

        // source=route_view: weather rows without a treatment; with one, pavement rows (and treatments for mdss).
        public static JObject DataStruct(DemoData data, HttpRequest request)
        {
            JObject segment = data.Segment(Endpoints.Query(request, "ident"));
            if (segment == null)
            {
                return new JObject { ["error"] = "unknown ident", ["data"] = new JObject() };
            }
            long start = Endpoints.Number(request, "start_time");
            long count = Math.Max(0, Math.Min(Endpoints.Number(request, "count"), 240));
            long interval = Math.Max(600, Endpoints.Number(request, "interval"));
            string treatment = Endpoints.Query(request, "treatment");
            string tile = Endpoints.Query(request, "tile");
            JObject units = (JObject)data.Routes["units"];

            JObject rows = new JObject();
            for (long i = 0; i < count; i++)
            {
                long t = start + i * interval;
                JObject row = new JObject();
                if (treatment == null)
                {
                    foreach (JProperty value in WeatherAt(data, segment, t).Properties())
                    {
                        JObject cell = new JObject { ["value"] = value.Value, ["units"] = units[value.Name] ?? "" };
                        string severity = Severity(data, value.Name, value.Value);
                        if (severity != null)
                        {
                            cell["severity"] = severity;
                        }
                        row[value.Name] = new JArray(cell);
                    }
                }
                else
                {
                    foreach (JProperty value in PavementAt(data, segment, tile, treatment, t).Properties())
                    {
                        row[value.Name] = new JArray(new JObject { ["value"] = new JArray(value.Value), ["units"] = units[value.Name] ?? "" });
                    }
                    JObject maintenance = treatment == "mdss" ? MaintenanceAt(data, segment, t) : null;
                    if (maintenance != null)
                    {
                        AddMaintenance(row, maintenance);
                    }
                }
                rows[t.ToString()] = row;
            }
            return new JObject { ["data"] = rows };
        }

        private static void AddMaintenance(JObject row, JObject maintenance)
        {
            JArray alternates = (JArray)maintenance["alternates"] ?? new JArray();
            JArray descriptions = new JArray(new JObject { ["value"] = maintenance["description"] });
            JArray rates = new JArray(new JObject { ["value"] = maintenance["rate"] });
            foreach (JObject alternate in alternates)
            {
                descriptions.Add(new JObject { ["value"] = alternate["description"] });
                rates.Add(new JObject { ["value"] = alternate["rate"] });
            }
            row["maintenance_action_description"] = descriptions;
            row["maintenance_action_rate"] = rates;
            row["maintenance_action_icon_name"] = Scalar(maintenance["icon"]);
            row["practice_nature"] = Scalar(maintenance["practice_nature"]);
            row["start_time"] = Scalar(maintenance["start_time"]);
            row["end_time"] = Scalar(maintenance["end_time"]);
            row["number_of_alt_practices"] = Scalar(alternates.Count);
            row["plow_position"] = Scalar(maintenance["plow_position"]);
            row["number_of_notes"] = Scalar(maintenance["notes"] ?? 0);
        }

        private static JArray Scalar(JToken value)
        {
            return new JArray(new JObject { ["value"] = value });
        }

        // Rules are tried in order and the last that matches wins: {"min"|"max"|"equals": x, "level": name}.
        private static string Severity(DemoData data, string variable, JToken value)
        {
            JArray rules = data.Routes["severity"]?[variable] as JArray;
            string level = null;
            if (rules == null)
            {
                return null;
            }
            foreach (JObject rule in rules)
            {
                bool match = rule["equals"] != null
                    ? string.Equals((string)rule["equals"], (string)value, StringComparison.OrdinalIgnoreCase)
                    : Series.IsNumber(value) && (rule["min"] == null || (double)value >= (double)rule["min"]) && (rule["max"] == null || (double)value <= (double)rule["max"]);
                if (match)
                {
                    level = (string)rule["level"];
                }
            }
            return level;
        }
    }
}
