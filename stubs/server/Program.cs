// Replacement for the MDSS back ends: the program entry and the host that tests start in-process.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting.Server;
using Microsoft.AspNetCore.Hosting.Server.Features;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json.Linq;

namespace MdssServer
{
    public static class Program
    {
        public static void Main(string[] args)
        {
            string url = Argument(args, "--urls") ?? "http://127.0.0.1:5080";
            string dataDir = Argument(args, "--data");
            using (ServerHost host = ServerHost.Start(url, dataDir))
            {
                Console.WriteLine("MDSS replacement server listening on " + host.Url + " (data: " + host.Data.Directory + ")");
                host.App.WaitForShutdown();
            }
        }

        private static string Argument(string[] args, string name)
        {
            for (int i = 0; i < args.Length; i++)
            {
                if (args[i].StartsWith(name + "="))
                {
                    return args[i].Substring(name.Length + 1);
                }
                if (args[i] == name && i + 1 < args.Length)
                {
                    return args[i + 1];
                }
            }
            return null;
        }
    }

    // The running server: its address, its data and the state that requests change.
    public sealed class ServerHost : IDisposable
    {
        public WebApplication App { get; private set; }
        public string Url { get; private set; }
        public DemoData Data { get; private set; }
        public ServerState State { get; private set; }

        public IReadOnlyList<JObject> OperatorReports { get { return State.Snapshot(State.OperatorReports); } }
        public IReadOnlyList<JObject> ManualReports { get { return State.Snapshot(State.ManualReports); } }
        public IReadOnlyList<JObject> Evaluations { get { return State.Snapshot(State.Evaluations); } }
        public IReadOnlyList<JObject> ResetRequests { get { return State.Snapshot(State.ResetRequests); } }

        public JToken GetPreference(string userId, string name, string appName = "mdss")
        {
            return State.GetPreference(userId, appName, name);
        }

        public static ServerHost Start(string url, string dataDir = null)
        {
            if (dataDir == null)
            {
                dataDir = Path.Combine(AppContext.BaseDirectory, "data");
                if (!Directory.Exists(dataDir))
                {
                    dataDir = Path.Combine(Path.GetDirectoryName(typeof(ServerHost).Assembly.Location), "data");
                }
            }

            DemoData data = new DemoData(dataDir);
            ServerState state = new ServerState(data);

            WebApplicationBuilder builder = WebApplication.CreateBuilder(new WebApplicationOptions
            {
                ContentRootPath = AppContext.BaseDirectory,
                Args = new string[0]
            });
            builder.Logging.ClearProviders();
            builder.Logging.AddConsole();
            builder.Logging.SetMinimumLevel(LogLevel.Warning);
            builder.Services.AddSingleton(data);
            builder.Services.AddSingleton(state);

            WebApplication app = builder.Build();
            app.Urls.Clear();
            app.Urls.Add(url);
            Endpoints.Map(app, data, state);
            app.StartAsync().GetAwaiter().GetResult();

            IServerAddressesFeature addresses = app.Services.GetRequiredService<IServer>().Features.Get<IServerAddressesFeature>();
            string actual = addresses != null && addresses.Addresses.Count > 0 ? addresses.Addresses.First() : url;

            return new ServerHost { App = app, Url = actual.TrimEnd('/'), Data = data, State = state };
        }

        public void Dispose()
        {
            if (App != null)
            {
                App.StopAsync().GetAwaiter().GetResult();
                App.DisposeAsync().AsTask().GetAwaiter().GetResult();
                App = null;
            }
        }
    }
}
