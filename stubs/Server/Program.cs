// Stand-in for the app's REST backend: starts it on 127.0.0.1, from the command line or in-process.
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Rentatia.Server
{
    public static class Program
    {
        /// <summary>Port from the first argument, else env PORT, else 5080. Runs until killed.</summary>
        public static void Main(string[] args)
        {
            var env = Environment.GetEnvironmentVariable("PORT");
            int port = args.Length > 0 ? int.Parse(args[0]) : string.IsNullOrEmpty(env) ? 5080 : int.Parse(env);
            using var server = BackendServer.Start(port);
            Console.WriteLine($"Backend listening on http://127.0.0.1:{server.Port}");
            Thread.Sleep(Timeout.Infinite);
        }
    }

    public static class BackendServer
    {
        /// <summary>
        /// Starts a fresh backend (data from data.json beside this assembly, no users or favourites)
        /// on 127.0.0.1:port (0 picks a free port, see Port). Requests come in proxy form, so point
        /// HttpClient.DefaultProxy or http_proxy at it. Dispose to stop it.
        /// </summary>
        public static RunningServer Start(int port)
        {
            var dir = Path.GetDirectoryName(typeof(BackendServer).Assembly.Location);
            var backend = new Backend(Path.Combine(dir, "data.json"));
            var builder = WebApplication.CreateSlimBuilder();
            builder.Logging.ClearProviders();
            builder.Services.AddSingleton<IHostLifetime, NoLifetime>();
            builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, port));
            var app = builder.Build();
            app.Run(backend.Handle);
            app.StartAsync().GetAwaiter().GetResult();
            return new RunningServer(app);
        }

        // Leaves Ctrl+C and SIGTERM to the process (the default lifetime would swallow them).
        sealed class NoLifetime : IHostLifetime
        {
            public Task WaitForStartAsync(CancellationToken token) => Task.CompletedTask;
            public Task StopAsync(CancellationToken token) => Task.CompletedTask;
        }
    }

    public sealed class RunningServer : IDisposable
    {
        readonly WebApplication app;

        internal RunningServer(WebApplication app)
        {
            this.app = app;
            Port = new Uri(app.Urls.First()).Port;
        }

        /// <summary>The port it listens on.</summary>
        public int Port { get; }

        public void Dispose()
        {
            app.StopAsync().GetAwaiter().GetResult();
            ((IDisposable)app).Dispose();
        }
    }
}
