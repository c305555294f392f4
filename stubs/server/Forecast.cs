// Replacement for the MDSS back ends: ClearAg forecasts (ag.clearapis.com) from a small weather model, and the NWS landmark (get_nws.pl).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class Forecast
    {
        private sealed class Sample
        {
            public double Temp, Dew, Humidity, Wind, Gust, Direction, Liquid, Snow, Ice, Cloud, Visibility, Pressure, ShortWave, LongWave, Probability;
            public double ProbLiquid, ProbFreezing, ProbFrozen;
            public string Type;
        }

        private const string IconBase = "http://ag.clearapis.com/v1.1/icons/";

        // A storm crosses the region every four days, moving east; temperatures follow the sun and a weekly swing.
        private static Sample Model(double lat, double lon, long time)
        {
            double hours = time / 3600.0;
            double local = ((hours + lon / 15) % 24 + 24) % 24;
            double phase = ((hours - (lon + 93) * 2) % 96 + 96) % 96;
            double storm = Math.Exp(-Math.Pow((phase - 30) / 6, 2));
            double clouds = Math.Exp(-Math.Pow((phase - 28) / 14, 2));
            Sample s = new Sample();
            s.Temp = 24 - (lat - 45) * 2.5 + 7 * Math.Cos(2 * Math.PI * (local - 15) / 24) + 6 * Math.Sin(2 * Math.PI * hours / 168) + 4 * storm;
            s.Dew = s.Temp - 2 - 8 * (1 - clouds);
            double t = (s.Temp - 32) / 1.8;
            double d = (s.Dew - 32) / 1.8;
            s.Humidity = Math.Min(100, 100 * Math.Exp(17.625 * d / (243.04 + d)) / Math.Exp(17.625 * t / (243.04 + t)));
            s.Wind = 7 + 16 * Math.Exp(-Math.Pow((phase - 33) / 9, 2)) + 2 * Math.Sin(2 * Math.PI * local / 24);
            s.Gust = s.Wind >= 10 ? s.Wind * 1.45 : 0;
            s.Direction = ((200 + 140 * Math.Tanh((phase - 30) / 8)) % 360 + 360) % 360;
            double precipitation = storm < 0.05 ? 0 : 0.09 * storm;
            double frozen = Math.Max(0, Math.Min(1, (34 - s.Temp) / 4));
            s.ProbFrozen = Math.Round(100 * frozen);
            s.ProbFreezing = s.Temp < 33 ? Math.Round(100 * (1 - frozen)) : 0;
            s.ProbLiquid = 100 - s.ProbFrozen - s.ProbFreezing;
            s.Type = precipitation <= 0 ? "none" : s.ProbFrozen >= 50 ? "snow" : s.ProbFreezing >= 50 ? "freezing rain" : "rain";
            s.Snow = s.Type == "snow" ? precipitation * 12 : 0;
            s.Ice = s.Type == "freezing rain" ? precipitation : 0;
            s.Liquid = s.Type == "rain" ? precipitation : 0;
            s.Probability = Math.Round(100 * Math.Exp(-Math.Pow((phase - 30) / 9, 2)));
            s.Cloud = 15 + 80 * clouds;
            s.Visibility = precipitation > 0 ? Math.Max(0.25, 10 - 9 * Math.Min(1, s.Snow + s.Ice * 5 + s.Liquid * 5)) : (s.Humidity > 95 ? 0.5 : 10);
            s.Pressure = 30.05 - 0.45 * Math.Exp(-Math.Pow((phase - 30) / 10, 2));
            s.ShortWave = local > 7 && local < 17 ? 650 * Math.Sin(Math.PI * (local - 7) / 10) * (1 - 0.7 * s.Cloud / 100) : 0;
            s.LongWave = 230 + 0.9 * s.Cloud + s.Temp;
            return s;
        }

        public static IResult Handle(HttpRequest request, DemoData data, string kind)
        {
            if (Endpoints.Query(request, "app_id") != (string)data.Settings["cynedor_app_id"] || Endpoints.Query(request, "app_key") != (string)data.Settings["cynedor_app_key"])
            {
                return Endpoints.Error("invalid app_id or app_key", 401);
            }
            string location = Endpoints.Query(request, "location") ?? "";
            string[] parts = location.Split(',');
            double lat, lon;
            if (parts.Length != 2 || !double.TryParse(parts[0], NumberStyles.Float, CultureInfo.InvariantCulture, out lat)
                || !double.TryParse(parts[1], NumberStyles.Float, CultureInfo.InvariantCulture, out lon))
            {
                return Endpoints.Error("location must be lat,lon", 400);
            }
            int start = (int)Endpoints.Number(request, "start");
            int end = (int)Endpoints.Number(request, "end");
            JObject body;
            if (kind == "hourly")
            {
                body = Hourly(lat, lon, start, Math.Min(end, 240));
            }
            else if (kind == "daily")
            {
                body = Daily(lat, lon, start, Math.Min(end, 14));
            }
            else
            {
                body = new JObject { ["current_conditions"] = Current(lat, lon) };
            }
            return Endpoints.Json(new JObject { [location] = body });
        }

        private static JObject Value(double value, string unitKey, string unit, int digits = 1)
        {
            return new JObject { ["value"] = Math.Round(value, digits), [unitKey] = unit };
        }

        private static JObject Descriptors(Sample s, double snowTotal, double liquidTotal)
        {
            JObject descriptors = new JObject();
            if (s.Type != "none" || snowTotal > 0 || liquidTotal > 0)
            {
                string type = s.Type != "none" ? s.Type : snowTotal > 0 ? "snow" : "rain";
                string icon = type == "snow" ? "wx_snow" : type == "freezing rain" ? "wx_freezing_rain" : "wx_rain";
                string strength = s.Snow >= 0.5 || s.Liquid >= 0.1 ? "Heavy " : s.Snow >= 0.2 || s.Liquid >= 0.03 ? "" : "Light ";
                descriptors["precipitation_descriptor"] = new JObject
                {
                    ["icon"] = IconBase + icon + ".png",
                    ["text"] = strength + CultureInfo.InvariantCulture.TextInfo.ToTitleCase(type)
                };
            }
            string skyIcon = s.Visibility < 1 && s.Type == "none" ? "wx_fog" : s.Cloud < 30 ? "wx_clear" : "wx_cloudy";
            string skyText = skyIcon == "wx_fog" ? "Fog" : s.Cloud < 30 ? "Mostly Clear" : s.Cloud < 70 ? "Partly Cloudy" : "Cloudy";
            descriptors["cloud_cover_descriptor"] = new JObject { ["icon"] = IconBase + skyIcon + ".png", ["text"] = skyText };
            descriptors["wind_direction_descriptor"] = new JObject { ["text"] = DirectionName(s.Direction) };
            return descriptors;
        }

        private static string DirectionName(double degrees)
        {
            string[] names =
            {
                "North", "North-northeast", "Northeast", "East-northeast", "East", "East-southeast", "Southeast", "South-southeast",
                "South", "South-southwest", "Southwest", "West-southwest", "West", "West-northwest", "Northwest", "North-northwest"
            };
            return names[(int)Math.Round(degrees / 22.5) % 16];
        }

        private static JObject Hourly(double lat, double lon, int start, int end)
        {
            long hour = DemoData.Floor(DemoData.Now, 3600);
            JObject result = new JObject();
            for (int i = start; i < end; i++)
            {
                long time = hour + i * 3600L;
                Sample s = Model(lat, lon, time);
                result[time.ToString()] = new JObject
                {
                    ["air_temp"] = Value(s.Temp, "units", "F"),
                    ["dew_point"] = Value(s.Dew, "units", "F"),
                    ["relative_humidity"] = Value(s.Humidity, "units", "%", 0),
                    ["wind_speed"] = Value(s.Wind, "units", "mph", 0),
                    ["wind_gust"] = s.Gust > 0 ? Value(s.Gust, "units", "mph", 0) : new JObject { ["value"] = "n/a", ["units"] = "mph" },
                    ["wind_direction"] = Value(s.Direction, "units", "deg", 0),
                    ["precip_prob"] = Value(s.Probability, "units", "%", 0),
                    ["precip_acc_period"] = Value(s.Liquid + s.Ice + s.Snow / 12, "units", "in", 2),
                    ["snow_acc_period"] = Value(s.Snow, "units", "in", 1),
                    ["conditional_prob_liquid"] = Value(s.ProbLiquid, "units", "%", 0),
                    ["conditional_prob_freezing"] = Value(s.ProbFreezing, "units", "%", 0),
                    ["conditional_prob_frozen"] = Value(s.ProbFrozen, "units", "%", 0),
                    ["cloud_cover"] = Value(s.Cloud, "units", "%", 0),
                    ["visibility"] = Value(s.Visibility, "units", "mi", 1),
                    ["descriptors"] = Descriptors(s, 0, 0)
                };
            }
            return result;
        }

        // Day is 06:00-18:00 local time, night 18:00-06:00; dates are the location's local dates.
        private static JObject Daily(double lat, double lon, int start, int end)
        {
            TimeZoneInfo zone = TimeZoneInfo.FindSystemTimeZoneById("America/Chicago");
            DateTime today = TimeZoneInfo.ConvertTime(DateTimeOffset.UtcNow, zone).Date;
            JObject result = new JObject();
            for (int i = start; i <= end; i++)
            {
                DateTime date = today.AddDays(i);
                JObject dayParts = new JObject();
                foreach (string part in new[] { "day", "night" })
                {
                    DateTime from = date.AddHours(part == "day" ? 6 : 18);
                    long begin = new DateTimeOffset(from, zone.GetUtcOffset(from)).ToUnixTimeSeconds();
                    List<Sample> samples = Enumerable.Range(0, 12).Select(h => Model(lat, lon, begin + h * 3600L)).ToList();
                    Sample windiest = samples.OrderByDescending(s => s.Wind).First();
                    Sample wettest = samples.OrderByDescending(s => s.Snow + s.Liquid + s.Ice).First();
                    double snow = samples.Sum(s => s.Snow);
                    double liquid = samples.Sum(s => s.Liquid + s.Ice + s.Snow / 12);
                    double gust = samples.Max(s => s.Gust);
                    wettest.Cloud = samples.Average(s => s.Cloud);
                    wettest.Direction = windiest.Direction;
                    dayParts[part] = new JObject
                    {
                        ["air_temp_max"] = Value(samples.Max(s => s.Temp), "unit", "F", 0),
                        ["air_temp_min"] = Value(samples.Min(s => s.Temp), "unit", "F", 0),
                        ["precip_prob"] = Value(samples.Max(s => s.Probability), "unit", "%", 0),
                        ["wind_speed_max"] = Value(windiest.Wind, "unit", "mph", 0),
                        ["wind_gust_max"] = gust > 0 ? Value(gust, "unit", "mph", 0) : new JObject { ["value"] = "n/a", ["unit"] = "mph" },
                        ["snow_acc_period"] = Value(snow, "unit", "in", 1),
                        ["precip_acc_period"] = Value(liquid, "unit", "in", 2),
                        ["descriptors"] = Descriptors(wettest, snow, liquid)
                    };
                }
                result[date.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture)] = dayParts;
            }
            return result;
        }

        private static JObject Current(double lat, double lon)
        {
            long now = DemoData.Now;
            Sample s = Model(lat, lon, now);
            List<Sample> lastHour = Enumerable.Range(1, 6).Select(i => Model(lat, lon, now - i * 600)).ToList();
            return new JObject
            {
                ["air_temp"] = Value(s.Temp, "unit", "F"),
                ["dew_point"] = Value(s.Dew, "unit", "F"),
                ["relative_humidity"] = Value(s.Humidity, "unit", "%", 0),
                ["wind_speed"] = Value(s.Wind, "unit", "mph", 0),
                ["wind_gust"] = s.Gust > 0 ? Value(s.Gust, "unit", "mph", 0) : new JObject { ["value"] = "n/a", ["unit"] = "mph" },
                ["visibility"] = Value(s.Visibility, "unit", "mi"),
                ["liquid_acc_last_hour"] = Value(lastHour.Average(x => x.Liquid), "unit", "in", 2),
                ["ice_acc_last_hour"] = Value(lastHour.Average(x => x.Ice), "unit", "in", 2),
                ["snow_acc_last_hour"] = Value(lastHour.Average(x => x.Snow), "unit", "in", 1),
                ["station_pressure"] = Value(s.Pressure - 0.9, "unit", "inHg", 2),
                ["msl_pressure"] = Value(s.Pressure, "unit", "inHg", 2),
                ["short_wave_radiation"] = Value(s.ShortWave, "unit", "W/m2", 0),
                ["long_wave_radiation"] = Value(s.LongWave, "unit", "W/m2", 0),
                ["descriptors"] = Descriptors(s, 0, 0)
            };
        }

        // "N mi NE of Place, ST" from the nearest place in places.json.
        public static JObject Landmark(DemoData data, double lat, double lon)
        {
            JObject nearest = null;
            double best = double.MaxValue;
            foreach (JObject place in data.Places)
            {
                double miles = Geo.Miles((double)place["lon"], (double)place["lat"], lon, lat);
                if (miles < best)
                {
                    best = miles;
                    nearest = place;
                }
            }
            if (nearest == null || best > 150)
            {
                return new JObject { ["landmark"] = "Location Unknown" };
            }
            string name = nearest["name"] + ", " + nearest["state"];
            string landmark = best < 1.5
                ? name
                : Math.Round(best) + " mi " + Geo.Compass(Geo.Bearing((double)nearest["lon"], (double)nearest["lat"], lon, lat)) + " of " + name;
            return new JObject { ["landmark"] = landmark };
        }
    }
}
