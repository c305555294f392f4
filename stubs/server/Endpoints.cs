// Replacement for the MDSS back ends: the URL map (every route is /{host}/path) and the account, preference, report and config calls.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class Endpoints
    {
        /// <summary>
        /// The app's separate hosts are all served by this one process, with the host name as the
        /// first path segment. The app's base URLs must therefore point here with that prefix.
        /// </summary>
        public static void Map(WebApplication app, DemoData data, ServerState state)
        {
            // Accounts (www.demo.weatherportal.example) and remote preferences (www.preferences.example).
            app.MapPost("/{host}/login.pl", (HttpRequest request, HttpResponse response) => Login(request, response, state));
            app.MapPost("/{host}/reset_password.pl", (HttpRequest request) => ResetPassword(request, state));
            app.MapGet("/{host}/prefs-json.pl", (HttpRequest request) => Preferences(request, state, null));
            app.MapPost("/{host}/prefs-json.pl", async (HttpRequest request) => Preferences(request, state, await request.ReadFormAsync()));

            // Config CDN and index.
            app.MapGet("/{host}/MobileApps/MDSS/{version}/{file}", (string file) =>
                data.ConfigFiles.TryGetValue(file, out string text) ? Raw(text) : Error("no such config file: " + file, 404));
            app.MapGet("/{host}/get_new_index_cynedor.pl", () => Json(Index(data)));
            app.MapGet("/{host}/get_route_color_index.pl", (HttpRequest request) => Json(ColorIndex(data, Query(request, "groups"))));

            // Route service.
            app.MapGet("/{host}/mobile/route/bbox.pl", (HttpRequest request) => Json(RouteService.Bbox(data, Query(request, "group"))));
            app.MapGet("/{host}/mobile/route/metadata.pl", (HttpRequest request) => Json(RouteService.Metadata(data, Query(request, "group"))));
            app.MapGet("/{host}/mobile/route/metadata_detailed.pl", (HttpRequest request) => Json(RouteService.MetadataDetailed(data, Query(request, "route_ident"))));
            app.MapGet("/{host}/mobile/route/geom.pl", (HttpRequest request) => Json(RouteService.Geometry(data, Query(request, "group"))));
            app.MapGet("/{host}/routes/routeColors.pl", (HttpRequest request) =>
                Json(RouteService.Colors(data, Query(request, "group"), Number(request, "e_time"))));
            app.MapGet("/{host}/routes/routeWorst.pl", (HttpRequest request) =>
                Json(RouteService.Worst(data, Query(request, "group"), Number(request, "start_time"), Number(request, "end_time"))));
            app.MapGet("/{host}/routes/routeDetails.pl", (HttpRequest request) =>
                Json(RouteService.Details(data, Query(request, "group"), Query(request, "segment_id"), Number(request, "start_time"), Number(request, "end_time"))));
            app.MapGet("/{host}/get_wxdatastruct.pl", (HttpRequest request) => Json(RouteService.DataStruct(data, request)));

            // Stations API: host and path come from settings.pl.
            app.MapGet("/{host}" + (string)data.Settings["stations_path"], (HttpRequest request) => StationService.Handle(request, data));

            // Trucks, end-of-shift and operator reports.
            app.MapGet("/{host}/prod/mdcavl-v2", (HttpRequest request) => TruckService.Handle(request, data, state));
            app.MapGet("/{host}/eos.pl", (HttpRequest request) => TruckService.EndOfShift(request, data));
            app.MapPost("/{host}/dev/submit", (HttpRequest request) => OperatorReport(request, data, state));

            // Manual report (path from manual_reporting_conf.pl) and maintenance-recommendation assessments.
            app.MapGet("/{host}" + (string)data.ManualReportingConf["report_path"], (HttpRequest request) => ManualReport(request, data, state));
            app.MapGet("/{host}/submit_eval_pg.pl", (HttpRequest request) => Evaluation(request, state));

            // ClearAg forecasts and the NWS landmark.
            app.MapGet("/{host}/v1.1/forecast/hourly", (HttpRequest request) => Forecast.Handle(request, data, "hourly"));
            app.MapGet("/{host}/v1.1/forecast/daily", (HttpRequest request) => Forecast.Handle(request, data, "daily"));
            app.MapGet("/{host}/v1.1/currentconditions", (HttpRequest request) => Forecast.Handle(request, data, "current"));
            app.MapGet("/{host}/get_nws.pl", (HttpRequest request) => Json(Forecast.Landmark(data, Double(request, "lat"), Double(request, "lon"))));

            app.MapFallback((HttpRequest request) =>
            {
                Console.Error.WriteLine("MDSS server: no endpoint for " + request.Method + " " + request.Path + request.QueryString);
                return Error("no such endpoint", 404);
            });
        }

        public static IResult Json(JToken token, int status = 200)
        {
            return Raw(token.ToString(Formatting.None), status);
        }

        // The app URL-decodes most bodies before parsing them, so a '%' never goes out bare.
        public static IResult Raw(string json, int status = 200)
        {
            return Results.Text(json.Replace("%", "\\u0025"), "application/json; charset=utf-8", null, status);
        }

        public static IResult Error(string message, int status)
        {
            return Json(new JObject { ["error"] = message }, status);
        }

        public static string Query(HttpRequest request, string name)
        {
            return request.Query.ContainsKey(name) ? request.Query[name].ToString() : null;
        }

        public static long Number(HttpRequest request, string name)
        {
            long value;
            return long.TryParse(Query(request, name), NumberStyles.Integer, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static double Double(HttpRequest request, string name)
        {
            double value;
            return double.TryParse(Query(request, name), NumberStyles.Float, CultureInfo.InvariantCulture, out value) ? value : 0;
        }

        public static JObject CurrentUser(HttpRequest request, ServerState state)
        {
            return state.UserFromCookie(request.Cookies[ServerState.CookieName]);
        }

        /// <summary>
        /// Accounts live only in ServerState. The cookie carries the whole user payload as
        /// URL-escaped JSON, which CurrentUser reads back on later calls.
        /// </summary>
        private static async Task<IResult> Login(HttpRequest request, HttpResponse response, ServerState state)
        {
            IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
            JObject payload = state.Login(form["username"].ToString(), form["password"].ToString());
            if (payload == null)
            {
                return Json(new JObject { ["success"] = false });
            }
            string value = Uri.EscapeDataString(payload.ToString(Formatting.None));
            response.Headers.Append("Set-Cookie", ServerState.CookieName + "=" + value + "; path=/");
            return Json(new JObject { ["success"] = true });
        }

        private static async Task<IResult> ResetPassword(HttpRequest request, ServerState state)
        {
            IFormCollection form = request.HasFormContentType ? await request.ReadFormAsync() : FormCollection.Empty;
            string username = form["username"].ToString();
            if (string.IsNullOrWhiteSpace(username))
            {
                return Json(new JObject { ["success"] = false });
            }
            state.RequestReset(username);
            return Json(new JObject { ["success"] = true });
        }

        // GET ?get=["name"]&app_name=a, or POST get/set/app_name: answers ["OK", {name: value, ...}].
        private static IResult Preferences(HttpRequest request, ServerState state, IFormCollection form)
        {
            JObject user = CurrentUser(request, state);
            if (user == null)
            {
                return Raw(new JArray("ERROR", "not logged in").ToString(Formatting.None));
            }
            string userId = (string)user["user_id"];
            string appName = form != null ? form["app_name"].ToString() : Query(request, "app_name");
            string get = form != null ? form["get"].ToString() : Query(request, "get");
            appName = string.IsNullOrEmpty(appName) ? "default" : appName;
            try
            {
                if (form != null && !string.IsNullOrEmpty(form["set"].ToString()))
                {
                    foreach (JProperty property in JObject.Parse(form["set"].ToString()).Properties())
                    {
                        state.SetPreference(userId, appName, property.Name, property.Value);
                    }
                }
                JObject values = new JObject();
                if (!string.IsNullOrEmpty(get))
                {
                    foreach (string name in JArray.Parse(get))
                    {
                        JToken value = state.GetPreference(userId, appName, name);
                        if (value != null)
                        {
                            values[name] = value;
                        }
                    }
                }
                return Raw(new JArray("OK", values).ToString(Formatting.None));
            }
            catch (JsonException exception)
            {
                return Raw(new JArray("ERROR", "bad request: " + exception.Message).ToString(Formatting.None));
            }
        }

        /// <summary>
        /// Operator reports are only kept in memory. The reply echoes the report timestamp and
        /// counts the backfill_reports entries, so a body without that array reports 0 backfilled.
        /// </summary>
        private static async Task<IResult> OperatorReport(HttpRequest request, DemoData data, ServerState state)
        {
            if (request.Headers["x-api-key"].ToString() != (string)data.Settings["stations_api_key"])
            {
                return Error("Forbidden", 403);
            }
            JObject bundle = null;
            try
            {
                bundle = JObject.Parse(await new StreamReader(request.Body).ReadToEndAsync());
            }
            catch (JsonException)
            {
            }
            JObject report = bundle?["report"] as JObject;
            if (report == null || report["timestamp"] == null || report["group_assigned_ident"] == null)
            {
                return Error("a JSON body with report.timestamp and report.group_assigned_ident is required", 400);
            }
            bundle["received_at"] = DemoData.Now;
            state.Add(state.OperatorReports, bundle);
            int backfilled = bundle["backfill_reports"] is JArray backfill ? backfill.Count : 0;
            return Json(new JObject { ["status"] = "OK", ["timestamp"] = report["timestamp"], ["backfilled"] = backfilled });
        }

        /// <summary>
        /// Manual reports are checked against manual_reporting_conf.pl and then kept in memory as
        /// the raw query strings; nothing is forwarded elsewhere.
        /// </summary>
        private static IResult ManualReport(HttpRequest request, DemoData data, ServerState state)
        {
            JObject user = CurrentUser(request, state);
            List<string> segments = new List<string>();
            for (int i = 0; Query(request, "route" + i) != null; i++)
            {
                segments.Add(Query(request, "route" + i));
            }
            string unknown = segments.FirstOrDefault(s => data.Segment(s) == null);
            string error = user == null ? "not logged in"
                : Query(request, "M_runmode") != "record" ? "unknown run mode"
                : segments.Count == 0 ? "no route segments"
                : unknown != null ? "unknown route segment " + unknown
                : Query(request, "report_road") == "1" && !HasKey(data, "reportable_road_conditions", Query(request, "road")) ? "unknown road condition"
                : Query(request, "report_weather") == "1" && !HasKey(data, "reportable_weather_conditions", Query(request, "weather")) ? "unknown weather condition"
                : null;
            if (error != null)
            {
                return Results.Text("ERROR: " + error, "text/plain");
            }
            JObject report = new JObject { ["user_id"] = user["user_id"], ["received_at"] = DemoData.Now, ["segments"] = new JArray(segments) };
            foreach (string key in request.Query.Keys)
            {
                report[key] = Query(request, key);
            }
            state.Add(state.ManualReports, report);
            return Results.Text("OK", "text/plain");
        }

        private static bool HasKey(DemoData data, string list, string key)
        {
            return ((JArray)data.ManualReportingConf[list]).Any(item => (string)item["key"] == key);
        }

        private static IResult Evaluation(HttpRequest request, ServerState state)
        {
            JObject user = CurrentUser(request, state);
            JObject evaluation;
            try
            {
                evaluation = JObject.Parse(Query(request, "eval") ?? "");
            }
            catch (JsonException)
            {
                return Json(new JObject { ["success"] = false, ["error"] = "eval is not JSON" });
            }
            state.Add(state.Evaluations, new JObject
            {
                ["user_id"] = user == null ? null : user["user_id"],
                ["submit_timestamp"] = Number(request, "submit_timestamp"),
                ["received_at"] = DemoData.Now,
                ["eval"] = evaluation
            });
            return Json(new JObject { ["success"] = true });
        }

        /// <summary>
        /// The radar index is made up from the clock rather than from stored frames. With
        /// frame_seconds 300, past_seconds 600 and future_seconds 300 at time 1000, the floor is
        /// 900 and the frames are 300, 600, 900 and 1200.
        /// </summary>
        private static JObject Index(DemoData data)
        {
            long frame = (long)data.Index["frame_seconds"];
            long current = DemoData.Floor(DemoData.Now, frame);
            JObject layers = new JObject();
            foreach (JObject layer in data.Index["layers"])
            {
                JObject frames = new JObject();
                for (long t = current - (long)layer["past_seconds"]; t <= current + (long)layer["future_seconds"]; t += frame)
                {
                    frames[t.ToString()] = new JObject { ["path"] = "http://" + data.Index["tile_host"] + "/tiles/" + layer["id"] + "/" + t + "/" };
                }
                layers[(string)layer["id"]] = new JArray(new JObject { ["subtype"] = layer["subtype"], ["data"] = frames });
            }
            return new JObject { ["index_current_timestamp"] = current.ToString(), ["index"] = layers };
        }

        // Route-alert frames: hourly, c_time = the forecast run that made them, e_time = the time they are valid for.
        private static JObject ColorIndex(DemoData data, string groups)
        {
            JObject alerts = (JObject)data.Index["route_alerts"];
            JArray entries = new JArray();
            bool known = false;
            try
            {
                known = JObject.Parse(groups ?? "{}").Properties().Any(p => data.SegmentsOfGroup(p.Name).Any());
            }
            catch (JsonException)
            {
            }
            if (known)
            {
                long step = (long)alerts["step_seconds"];
                long run = DemoData.Floor(DemoData.Now, step);
                foreach (string subtype in alerts["subtypes"])
                {
                    JObject frames = new JObject();
                    for (long t = run - (long)alerts["past_seconds"]; t <= run + (long)alerts["future_seconds"]; t += step)
                    {
                        frames[t.ToString()] = new JObject { ["c_time"] = Math.Min(t, run), ["e_time"] = t };
                    }
                    entries.Add(new JObject { ["subtype"] = subtype, ["data"] = frames });
                }
            }
            return new JObject { ["index"] = new JObject { ["DB_alerts"] = entries } };
        }
    }
}
