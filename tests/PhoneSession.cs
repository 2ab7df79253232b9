using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Http;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using PhoneStub;
using Rentatia.Server;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Rentatia.Tests
{
    /// <summary>A fresh backend and a phone with an empty data folder, driven command by command.</summary>
    public sealed class PhoneSession : IDisposable
    {
        public readonly RunningServer Server;
        public readonly string DataDir = Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N"));
        public Handset Phone;
        readonly List<TcpListener> fakes = new List<TcpListener>();

        public PhoneSession(bool backend = true)
        {
            if (backend) Server = BackendServer.Start(0);
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + (Server?.Port ?? 9));
            Phone = new Handset(DataDir);
        }

        public string Run(params string[] commands)
        {
            string output = "";
            foreach (var command in commands) output = Phone.Run(command);
            return output;
        }

        /// <summary>Starts the app with a location fix and the permission answered, and returns the home screen.</summary>
        public string StartHome() => Run("gps -12.1219 -77.0300", "start Rentatia.Droid.MainActivity", "answer Allow", "screen");

        /// <summary>The number of the first touchable thing on the line after the one holding text.</summary>
        public static string NumberNear(string screen, string text, int after = 0)
        {
            var lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(text));
            Assert.True(i >= 0, "not on screen: " + text + "\n" + screen);
            for (int j = i + after; j >= 0; j--)
            {
                var l = lines[j].Trim();
                if (l.StartsWith("[")) return l.Substring(1, l.IndexOf(']') - 1);
            }
            throw new Exception("nothing touchable near " + text);
        }

        /// <summary>From now on the app's requests are refused, as with no network.</summary>
        public static void BackendDown() => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:9");

        /// <summary>From now on the app's backend answers each request line with reply's body, or 500 where reply gives null.</summary>
        public void FakeBackend(Func<string, string> reply)
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            fakes.Add(listener);
            Task.Run(async () =>
            {
                while (true)
                    using (var client = await listener.AcceptTcpClientAsync())
                    using (var stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream);
                        var body = reply(await reader.ReadLineAsync());
                        while (!string.IsNullOrEmpty(await reader.ReadLineAsync())) { }
                        var bytes = Encoding.UTF8.GetBytes(body ?? "");
                        var head = Encoding.ASCII.GetBytes((body == null ? "HTTP/1.1 500 Internal Server Error" : "HTTP/1.1 200 OK")
                            + "\r\nContent-Type: application/json\r\nContent-Length: " + bytes.Length + "\r\nConnection: close\r\n\r\n");
                        await stream.WriteAsync(head, 0, head.Length);
                        await stream.WriteAsync(bytes, 0, bytes.Length);
                    }
            });
            HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + ((IPEndPoint)listener.LocalEndpoint).Port);
        }

        public void Dispose()
        {
            Run("back", "back", "back", "back");
            fakes.ForEach(f => f.Stop());
            Server?.Dispose();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
