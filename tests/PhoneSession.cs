using System;
using System.IO;
using System.Net;
using System.Net.Http;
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

        public void Dispose()
        {
            Run("back", "back", "back", "back");
            Server?.Dispose();
            try { Directory.Delete(DataDir, true); } catch { }
        }
    }
}
