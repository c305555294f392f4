// Replacement for the MDSS back ends: the stations API (RWIS, METAR, cameras), told apart by the "q" of its item JSON.
using System;
using System.Collections.Generic;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class StationService
    {
        public static IResult Handle(HttpRequest request, DemoData data)
        {
            if (request.Headers["x-api-key"].ToString() != (string)data.Settings["stations_api_key"])
            {
                return Endpoints.Error("Forbidden", 403);
            }
            JObject item;
            try
            {
                item = JObject.Parse(Endpoints.Query(request, "item") ?? "");
            }
            catch (JsonException)
            {
                return Endpoints.Error("item must be a JSON object", 400);
            }
            long start = (long?)item["start"] ?? 0;
            long end = (long?)item["end"] ?? DemoData.Now;
            switch ((string)item["q"])
            {
                case "sites":
                    return Endpoints.Json(Sites(data, (string)item["kind"], item["polygon"] as JArray));
                case "breadth":
                    return Endpoints.Json(Breadth(data, (string)item["kind"], (string)item["sensor_type"], (string)item["variable"], item["polygon"] as JArray, start, end));
                case "depth":
                    return Endpoints.Json(Depth(data, item["guids"] as JArray, start, end, false));
                case "latest":
                    return Endpoints.Json(Depth(data, item["guids"] as JArray, start, end, true));
                default:
                    return Endpoints.Error("unknown query: " + item["q"], 400);
            }
        }

        public static JObject Sites(DemoData data, string kind, JArray polygon)
        {
            JArray features = new JArray();
            if (kind == "mobile_camera")
            {
                foreach (StationDevice device in data.Devices.Values.Where(d => d.Kind == "mobile_camera"))
                {
                    features.Add(new JObject
                    {
                        ["type"] = "Feature",
                        ["geometry"] = null,
                        ["properties"] = new JObject
                        {
                            ["guid"] = device.Site["camera"]["site_guid"],
                            ["ident"] = device.Site["listing"]["group_assigned_ident"],
                            ["devices"] = new JArray(device.Device.DeepClone())
                        }
                    });
                }
            }
            else if (kind != null && data.Stations[kind] is JArray sites)
            {
                foreach (JObject site in sites)
                {
                    double lon = (double)site["lon"];
                    double lat = (double)site["lat"];
                    if (polygon == null || Geo.InPolygon(polygon, lon, lat))
                    {
                        features.Add(new JObject
                        {
                            ["type"] = "Feature",
                            ["geometry"] = new JObject { ["type"] = "Point", ["coordinates"] = new JArray(lon, lat) },
                            ["properties"] = site["properties"].DeepClone()
                        });
                    }
                }
            }
            return new JObject { ["type"] = "FeatureCollection", ["features"] = features };
        }

        // The newest value of one variable for every matching sensor in the polygon: {guid: [{"variable": value}]}.
        public static JObject Breadth(DemoData data, string kind, string sensorType, string variable, JArray polygon, long start, long end)
        {
            JObject result = new JObject();
            foreach (StationDevice device in data.Devices.Values)
            {
                if (device.Kind != kind || (sensorType != null && (string)device.Device["sensor_type"] != sensorType))
                {
                    continue;
                }
                if (polygon != null && !Geo.InPolygon(polygon, (double)device.Site["lon"], (double)device.Site["lat"]))
                {
                    continue;
                }
                long time = Times(data, device, start, end).LastOrDefault();
                if (time == 0)
                {
                    continue;
                }
                JToken value = Properties(device, time)[variable ?? ""];
                if (value != null)
                {
                    result[(string)device.Device["guid"]] = new JArray(new JObject { ["variable"] = value });
                }
            }
            return result;
        }

        // Observations of the given sensors, newest first: {guid: [{"timestamp", "data": {"properties": {...}}}]}.
        public static JObject Depth(DemoData data, JArray guids, long start, long end, bool latestOnly)
        {
            JObject result = new JObject();
            foreach (string guid in guids ?? new JArray())
            {
                StationDevice device;
                if (!data.Devices.TryGetValue(guid, out device))
                {
                    continue;
                }
                List<long> times = Times(data, device, start, end).Reverse().ToList();
                if (latestOnly)
                {
                    times = times.Take(1).ToList();
                }
                if (times.Count == 0)
                {
                    continue;
                }
                result[guid] = new JArray(times.Select(t => new JObject
                {
                    ["timestamp"] = t,
                    ["data"] = new JObject { ["properties"] = Properties(device, t) }
                }));
            }
            return result;
        }

        // Observation times of a sensor inside [start, end], up to now (or the site's last report) and back to the kept history.
        private static IEnumerable<long> Times(DemoData data, StationDevice device, long start, long end)
        {
            long now = DemoData.Now;
            long from = Math.Max(start, now - (long)data.Stations["history_seconds"]);
            long to = Math.Min(end, now + ((long?)device.Site["last_report"] ?? 0));
            long first = DemoData.Floor(from - device.Phase, device.Interval) + device.Phase;
            if (first < from)
            {
                first += device.Interval;
            }
            for (long t = first; t <= to; t += device.Interval)
            {
                yield return t;
            }
        }

        private static JObject Properties(StationDevice device, long time)
        {
            string sensorType = (string)device.Device["sensor_type"];
            if (sensorType == "camera")
            {
                string ident = device.Kind == "mobile_camera" ? (string)device.Site["listing"]["group_assigned_ident"] : (string)device.Site["properties"]["ident"];
                return new JObject
                {
                    ["s3_key"] = device.Kind + "/" + ident + "/cam" + device.Device["vendor_info"]["cam"] + "/" + time + ".jpg",
                    ["cam"] = device.Device["vendor_info"]["cam"]
                };
            }
            JObject values = Series.AllAt(device.Series, time - DemoData.Now);
            if (values["surface_condition"] != null && values["sfc_condition"] == null)
            {
                values["sfc_condition"] = values["surface_condition"];
            }
            if (Series.IsNumber(values["air_temperature"]) && Series.IsNumber(values["dewpoint_temperature"]) && values["relative_humidity"] == null)
            {
                double t = ((double)values["air_temperature"] - 32) / 1.8;
                double d = ((double)values["dewpoint_temperature"] - 32) / 1.8;
                double humidity = 100 * Math.Exp(17.625 * d / (243.04 + d)) / Math.Exp(17.625 * t / (243.04 + t));
                values["relative_humidity"] = Math.Round(Math.Min(100, humidity), 0);
            }
            return values;
        }
    }
}
