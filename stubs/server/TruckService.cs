// Replacement for the MDSS back ends: truck AVL (wx-mdc.fleet.example) and end-of-shift totals (wx-api.fleet.example), from trucks.json.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class TruckService
    {
        public static IResult Handle(HttpRequest request, DemoData data, ServerState state)
        {
            string group = Endpoints.Query(request, "group");
            string key = request.Headers["x-api-key"].ToString();
            bool allowed = data.Regions.Properties().Any(p => (string)p.Value["mdcavl_group"] == group && (string)p.Value["api_key"] == key);
            if (!allowed)
            {
                return Endpoints.Error("Forbidden", 403);
            }
            List<JObject> trucks = data.Trucks["trucks"].OfType<JObject>().Where(t => (string)t["group"] == group).ToList();
            long earliest = Endpoints.Number(request, "earliest_start_time");
            long latest = Endpoints.Number(request, "latest_start_time");
            switch (Endpoints.Query(request, "endpoint"))
            {
                case "listing":
                    JObject listing = new JObject();
                    foreach (JObject truck in trucks)
                    {
                        listing[(string)truck["listing"]["id"]] = truck["listing"].DeepClone();
                    }
                    return Endpoints.Json(listing);
                case "details":
                    return Endpoints.Json(data.Trucks["details"][group] ?? new JObject { ["detailed_applications"] = new JObject() });
                case "reports":
                    JArray newest = new JArray();
                    foreach (JObject truck in trucks)
                    {
                        JObject report = Reports(data, state, truck, earliest, latest).LastOrDefault();
                        if (report != null)
                        {
                            newest.Add(report);
                        }
                    }
                    return Endpoints.Json(Collection(newest));
                case "breadcrumb":
                    string truckId = Endpoints.Query(request, "truck_id");
                    JObject found = trucks.FirstOrDefault(t => (string)t["listing"]["id"] == truckId);
                    return Endpoints.Json(Collection(found == null ? new JArray() : new JArray(Reports(data, state, found, earliest, latest))));
                default:
                    return Endpoints.Error("unknown endpoint", 400);
            }
        }

        private static JObject Collection(JArray features)
        {
            return new JObject { ["type"] = "FeatureCollection", ["features"] = features };
        }

        private static long Interval(DemoData data)
        {
            return (long)data.Trucks["interval_seconds"];
        }

        private static JObject PhaseAt(JObject truck, double offset)
        {
            return truck["phases"].OfType<JObject>().FirstOrDefault(p => offset >= (double)p["from"] && offset < (double)p["to"]);
        }

        // Miles driven since the truck's start miles: every driving phase adds speed x time spent in it.
        private static double Odometer(JObject truck, double offset)
        {
            double miles = (double?)truck["start_miles"] ?? 0;
            foreach (JObject phase in truck["phases"].Where(p => (string)p["mode"] == "driving"))
            {
                double from = (double)phase["from"];
                double to = (double)phase["to"];
                double speed = (double?)phase["speed_mph"] ?? (double)truck["speed_mph"];
                miles += speed * Math.Max(0, Math.Min(offset, to) - from) / 3600;
            }
            return miles;
        }

        private static JArray Path(DemoData data, JObject truck)
        {
            JArray path = new JArray();
            foreach (string ident in truck["path_segments"])
            {
                foreach (JToken point in data.Segment(ident)["coordinates"])
                {
                    if (path.Count == 0 || !JToken.DeepEquals(path.Last, point))
                    {
                        path.Add(point.DeepClone());
                    }
                }
            }
            return path;
        }

        // The truck drives its path back and forth.
        private static double[] Position(JArray path, double odometer)
        {
            double length = Geo.LineMiles(path);
            double along = odometer % (2 * length);
            if (along > length)
            {
                along = 2 * length - along;
            }
            return Geo.Along(path, along);
        }

        public static List<JObject> Reports(DemoData data, ServerState state, JObject truck, long from, long to)
        {
            long interval = Interval(data);
            long now = DemoData.Now;
            long baseTime = DemoData.Floor(now, interval);
            long first = Math.Max(from, baseTime - (long)data.Trucks["history_seconds"]);
            first = DemoData.Floor(first + interval - 1, interval);
            JArray path = Path(data, truck);
            List<JObject> result = new List<JObject>();
            for (long t = first; t <= Math.Min(to, now); t += interval)
            {
                JObject report = Report(data, state, truck, path, t, t - baseTime, interval);
                if (report != null)
                {
                    result.Add(report);
                }
            }
            return result;
        }

        private static JObject Report(DemoData data, ServerState state, JObject truck, JArray path, long time, double offset, long interval)
        {
            JObject phase = PhaseAt(truck, offset);
            if (phase == null || (string)phase["mode"] == "off")
            {
                return null;
            }
            double odometer = Odometer(truck, offset);
            double distance = odometer - Odometer(truck, offset - interval);
            double[] position = Position(path, odometer);
            double[] previous = Position(path, odometer - distance);

            JArray points = new JArray();
            JObject segment = data.Segments
                .Where(s => Geo.MilesToLine((JArray)s["coordinates"], position[0], position[1]) < 0.25)
                .OrderBy(s => Geo.MilesToLine((JArray)s["coordinates"], position[0], position[1]))
                .FirstOrDefault();
            if (segment != null)
            {
                points.Add(new JObject { ["mdss_segment_name"] = segment["segment_ident"] });
            }
            JObject environment = new JObject();
            foreach (JProperty value in Series.AllAt((JObject)data.Trucks["environment"], offset).Properties())
            {
                environment[value.Name] = new JArray(value.Value);
            }
            JObject lane = new JObject
            {
                ["mdss_points"] = points,
                ["environment"] = environment,
                ["plow_usage"] = phase["plow_usage"]?.DeepClone() ?? new JArray(),
                ["application_usage"] = phase["application_usage"]?.DeepClone() ?? new JArray()
            };
            JObject properties = new JObject
            {
                ["truck_id"] = truck["listing"]["id"],
                ["start_time"] = time,
                ["lat_move"] = Math.Round(Math.Abs(position[1] - previous[1]), 5),
                ["lon_move"] = Math.Round(Math.Abs(position[0] - previous[0]), 5),
                ["speed"] = Math.Round(distance * 3600 / interval, 1),
                ["distance"] = Math.Round(distance, 3),
                ["duration"] = interval,
                ["lanes"] = new JObject { [(string)truck["lane"]] = lane }
            };
            JObject reported = state?.OperatorReportsFor((string)truck["group"], (string)truck["listing"]["group_assigned_ident"], time - 900, time + interval - 1)
                ?.OrderBy(r => (long)r["timestamp"]).LastOrDefault();
            if (reported != null)
            {
                properties["reported"] = new JObject { ["road"] = reported["road"], ["weather"] = reported["weather"], ["timestamp"] = reported["timestamp"] };
            }
            return new JObject
            {
                ["type"] = "Feature",
                ["geometry"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(Math.Round(position[0], 6), Math.Round(position[1], 6)) },
                ["properties"] = properties
            };
        }

        private sealed class Totals
        {
            public double MilesDriven, HoursDriven, MilesPlowed, HoursPlowed, MilesApplied, HoursApplied;
            public long Earliest = long.MaxValue, Latest = long.MinValue;
            public Dictionary<string, double> Practices = new Dictionary<string, double>();
            public Dictionary<string, double> Materials = new Dictionary<string, double>();
            public Dictionary<string, string> Units = new Dictionary<string, string>();

            public void Add(JObject properties, JObject applications)
            {
                long time = (long)properties["start_time"];
                double miles = (double)properties["distance"];
                double hours = miles > 0 ? (double)properties["duration"] / 3600 : 0;
                JObject lane = (JObject)((JObject)properties["lanes"]).Properties().First().Value;
                Earliest = Math.Min(Earliest, time);
                Latest = Math.Max(Latest, time);
                MilesDriven += miles;
                HoursDriven += hours;
                if (lane["plow_usage"].Any(p => (string)p["plow_position"] == "down"))
                {
                    MilesPlowed += miles;
                    HoursPlowed += hours;
                }
                if (lane["application_usage"].Any())
                {
                    MilesApplied += miles;
                    HoursApplied += hours;
                }
                foreach (JObject usage in lane["application_usage"])
                {
                    JObject application = applications[(string)usage["application_id"]] as JObject;
                    if (application == null)
                    {
                        continue;
                    }
                    double quantity = double.Parse((string)usage["rate"], CultureInfo.InvariantCulture) * miles;
                    List<JObject> forms = ((JObject)application["material_forms"]).Properties().Select(p => (JObject)p.Value).ToList();
                    JObject main = forms.OrderByDescending(f => (double)f["multiplier"]).FirstOrDefault();
                    Sum(Practices, (string)application["name"], quantity, main == null ? "" : (string)main["unit"]);
                    foreach (JObject form in forms)
                    {
                        Sum(Materials, (string)form["material_name"], quantity * (double)form["multiplier"], (string)form["unit"]);
                    }
                }
            }

            private void Sum(Dictionary<string, double> sums, string name, double quantity, string unit)
            {
                sums[name] = (sums.ContainsKey(name) ? sums[name] : 0) + quantity;
                Units[name] = unit;
            }

            private JObject Quantities(Dictionary<string, double> sums)
            {
                JObject result = new JObject();
                foreach (KeyValuePair<string, double> pair in sums)
                {
                    result[pair.Key] = Math.Round(pair.Value, 1).ToString(CultureInfo.InvariantCulture) + " " + Units[pair.Key];
                }
                return result;
            }

            public JObject ToJson(TimeZoneInfo zone)
            {
                return new JObject
                {
                    ["Miles Driven"] = Math.Round(MilesDriven, 2),
                    ["Hours Driven"] = Math.Round(HoursDriven, 2),
                    ["Miles Plowed"] = Math.Round(MilesPlowed, 2),
                    ["Hours Plowed"] = Math.Round(HoursPlowed, 2),
                    ["Miles Applied"] = Math.Round(MilesApplied, 2),
                    ["Hours Applied"] = Math.Round(HoursApplied, 2),
                    ["Earliest Report Time"] = LocalTime(Earliest, zone),
                    ["Latest Report Time"] = LocalTime(Latest, zone),
                    ["practices"] = Quantities(Practices),
                    ["materials"] = Quantities(Materials)
                };
            }
        }

        private static string LocalTime(long time, TimeZoneInfo zone)
        {
            return TimeZoneInfo.ConvertTime(DateTimeOffset.FromUnixTimeSeconds(time), zone).ToString("yyyy-MM-dd HH:mm zzz", CultureInfo.InvariantCulture);
        }

        // eos.pl?arg_0=--region&arg_1=R&...&arg_5=start&arg_7=end&arg_9=tz&...&arg_13=truck: sums the truck's reports per route.
        public static IResult EndOfShift(HttpRequest request, DemoData data)
        {
            Dictionary<string, string> options = new Dictionary<string, string>();
            for (int i = 0; Endpoints.Query(request, "arg_" + i) != null; i += 2)
            {
                options[Endpoints.Query(request, "arg_" + i).TrimStart('-')] = Endpoints.Query(request, "arg_" + (i + 1)) ?? "";
            }
            string Option(string name) => options.ContainsKey(name) ? options[name] : null;
            long start, end;
            if (!long.TryParse(Option("start_unix"), out start) || !long.TryParse(Option("end_unix"), out end))
            {
                return Endpoints.Error("--start_unix and --end_unix are required", 400);
            }
            HashSet<string> groups = new HashSet<string>(data.Regions.Properties()
                .Where(p => (string)p.Value["region"] == Option("region") && p.Value["mdcavl_group"] != null)
                .Select(p => (string)p.Value["mdcavl_group"]));
            JObject truck = data.Trucks["trucks"].OfType<JObject>()
                .FirstOrDefault(t => groups.Contains((string)t["group"]) && (string)t["listing"]["group_assigned_ident"] == Option("truck"));
            JObject result = new JObject();
            if (truck == null)
            {
                return Endpoints.Json(result);
            }
            List<JObject> reports = Reports(data, null, truck, start, end);
            if (reports.Count == 0)
            {
                return Endpoints.Json(result);
            }
            JObject applications = (JObject)data.Trucks["details"][(string)truck["group"]]?["detailed_applications"] ?? new JObject();
            Dictionary<string, Totals> totals = new Dictionary<string, Totals> { { "overall", new Totals() } };
            foreach (JObject report in reports)
            {
                JObject properties = (JObject)report["properties"];
                JObject lane = (JObject)((JObject)properties["lanes"]).Properties().First().Value;
                JToken point = lane["mdss_points"].FirstOrDefault();
                string route = point == null ? "other" : (string)data.Segment((string)point["mdss_segment_name"])["route_ident"];
                if (!totals.ContainsKey(route))
                {
                    totals[route] = new Totals();
                }
                totals["overall"].Add(properties, applications);
                totals[route].Add(properties, applications);
            }
            TimeZoneInfo zone;
            if (!TimeZoneInfo.TryFindSystemTimeZoneById(Option("tzspec") ?? "", out zone))
            {
                zone = TimeZoneInfo.Utc;
            }
            JObject entries = new JObject();
            foreach (KeyValuePair<string, Totals> pair in totals)
            {
                entries[pair.Key] = pair.Value.ToJson(zone);
            }
            entries["overall"]["Query Start Time"] = LocalTime(start, zone);
            entries["overall"]["Query End Time"] = LocalTime(end, zone);
            result[Option("truck")] = entries;
            return Endpoints.Json(result);
        }
    }
}
