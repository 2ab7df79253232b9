/*
 * Checks app start-up, user registration and push messages by running the app in a PhoneSession
 * and reading the backend's user list over HTTP. UseBackend routes HTTP traffic through the
 * process-wide default proxy to a local server, which lets the failure tests swap in their own
 * servers. A failed registration shows as the loading ContentPage staying on screen and
 * Settings.UsuarioId staying -1. The push tests feed messages through session commands or straight
 * into the messaging service, then check the notification and the activity's intent extras.
 */
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text.Json.Nodes;
using System.Threading.Tasks;
using AndroidStub;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Http;
using Microsoft.AspNetCore.Hosting;
using Microsoft.Extensions.Logging;
using Rentatia.Server;
using Xunit;

namespace Rentatia.Tests
{
    public class StartTests
    {
        const string Start = "start Rentatia.Droid.MainActivity";

        /// <summary>The backend's users, all or those matching query.</summary>
        static JsonArray Users(string query = "")
            => JsonNode.Parse(new HttpClient().GetStringAsync("http://rentatia.example/api/v1/usuario?" + query).Result).AsArray();

        /// <summary>
        /// HttpClient.DefaultProxy is static, so this redirects every later HttpClient that uses
        /// the default proxy, including the one in Users.
        /// </summary>
        static void UseBackend(int port) => HttpClient.DefaultProxy = new WebProxy("http://127.0.0.1:" + port);

        [Fact]
        public void StartShowsTheHomePageWithCurrentOffers()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.StartHome();
                Assert.Contains("== HomePage", screen);
                Assert.Contains("Cevichería El Muelle", screen);
                Assert.Contains("Acaba en", screen);
                // The app's static CurrentActivity must be the same object the stub phone treats
                // as current.
                Assert.Same(Phone.CurrentActivity, Rentatia.Droid.MainActivity.CurrentActivity);
            }
        }

        [Fact]
        public void ASecondStartRegistersNobodyNew()
        {
            using (var s = new PhoneSession())
            {
                s.StartHome();
                // A second start reuses the stored Guid and id. The backend still holds exactly
                // one user, with Os "Android".
                var screen = s.Run("back", Start, "screen");
                Assert.Contains("== HomePage", screen);
                var user = Assert.Single(Users());
                Assert.Equal(Settings.Guid, (string)user["Guid"]);
                Assert.Equal(Settings.UsuarioId, (int)user["Id"]);
                Assert.Equal("Android", (string)user["Os"]);
            }
        }

        [Fact]
        public void WithTheBackendDownTheLoadingPageStaysAndTheNextStartRegisters()
        {
            using (var s = new PhoneSession(backend: false))
            {
                var screen = s.Run(Start, "screen");
                Assert.StartsWith("== ContentPage", screen);
                Assert.Equal(-1, Settings.UsuarioId);
                // Port 0 lets the server take a free port, which is read back through server.Port.
                using (var server = BackendServer.Start(0))
                {
                    UseBackend(server.Port);
                    // Starting again once a backend is reachable completes registration and
                    // reaches the home page.
                    screen = s.Run("back", Start, "screen");
                    Assert.Contains("== HomePage", screen);
                    Assert.Equal(Settings.UsuarioId, (int)Assert.Single(Users("Guid=" + Settings.Guid))["Id"]);
                }
            }
        }

        /// <summary>A create call answered with postReply, and no user found by Guid: the loading page stays, no id is kept.</summary>
        [Theory]
        [InlineData("")]
        [InlineData("error")]
        public void AFailedRegistrationKeepsNoUser(string postReply)
        {
            using (var s = new PhoneSession(backend: false))
            {
                // A minimal web app on a free loopback port answers POST with postReply and every
                // other request with "[]", so no user is found by Guid.
                var builder = WebApplication.CreateSlimBuilder();
                builder.Logging.ClearProviders();
                builder.WebHost.ConfigureKestrel(k => k.Listen(IPAddress.Loopback, 0));
                var fake = builder.Build();
                fake.Run(c => c.Response.WriteAsync(c.Request.Method == "POST" ? postReply : "[]"));
                fake.StartAsync().Wait();
                UseBackend(new System.Uri(fake.Urls.First()).Port);
                var screen = s.Run(Start, "screen");
                // The screen text is already captured, so the fake server can stop here.
                fake.StopAsync().Wait();
                ((System.IDisposable)fake).Dispose();
                Assert.StartsWith("== ContentPage", screen);
                Assert.Equal(-1, Settings.UsuarioId);
                // An "error" reply also blanks the stored Guid. With an empty reply the Guid is
                // not checked.
                if (postReply != "") Assert.Equal("", Settings.Guid);
            }
        }

        [Fact]
        public void APushTokenGoesToThisPhonesUser()
        {
            using (var s = new PhoneSession())
            {
                // A token received before start goes with the registration. A later token replaces
                // it on the same single user.
                s.Run("token PRE", Start);
                Assert.Equal("PRE", (string)Assert.Single(Users("Guid=" + Settings.Guid))["Token"]);
                s.Run("token ABC");
                Assert.Equal("ABC", (string)Assert.Single(Users())["Token"]);
            }
        }

        [Fact]
        public async Task SaveTokenWithResetBlanksTheServerCopyOnly()
        {
            using (var s = new PhoneSession())
            {
                s.Run("token ABC", Start);
                // With reset true, the server copy becomes empty while App.Token keeps the new
                // value.
                Assert.True(await App.SaveToken("XYZ", true));
                Assert.Equal("", (string)Assert.Single(Users())["Token"]);
                Assert.Equal("XYZ", App.Token);
            }
        }

        [Fact]
        public void APushMessageShowsANotificationThatOpensTheApp()
        {
            using (var s = new PhoneSession())
            {
                s.StartHome();
                // The list reference is kept to show that opening from the notification does not
                // replace it.
                var favourites = App.ofertaFavList;
                // A push command gives title, body and one extra, separated by "|". The
                // notification shows the title and body with the flag icon.
                var screen = s.Run("push Oferta nueva|Ceviche 2x1|oferta=105", "screen");
                Assert.Contains("== notification: Oferta nueva | Ceviche 2x1 (icon flag)", screen);
                screen = s.Run("open", "screen");
                Assert.Contains("== HomePage", screen);
                Assert.Contains("Cevichería El Muelle", screen);
                Assert.Equal("105", Phone.CurrentActivity.Intent.Extras.GetString("oferta"));
                Assert.Same(favourites, App.ofertaFavList);
                Assert.DoesNotContain("== notification", screen);
            }
        }

        [Fact]
        public void ANewerMessageAndADataOnlyMessageOpenTheAppWithTheirOwnData()
        {
            using (var s = new PhoneSession())
            {
                s.StartHome();
                // After two pushes, opening carries the second message's extra, 102.
                s.Run("push Uno|Primera|oferta=101", "push Dos|Segunda|oferta=102", "open");
                Assert.Equal("102", Phone.CurrentActivity.Intent.Extras.GetString("oferta"));

                // A data-only message is built directly and delivered on the main thread. It
                // yields a notification with empty title and body that still opens the app with
                // its own extra.
                var message = new Firebase.Messaging.RemoteMessage(null, new System.Collections.Generic.Dictionary<string, string> { ["oferta"] = "103" });
                Phone.MainThread.Send(_ => new FCMClient.MyFirebaseMessagingService().OnMessageReceived(message), null);
                Assert.Contains("== notification:  |  (icon flag)", s.Run("screen"));
                Assert.Contains("== HomePage", s.Run("open", "screen"));
                Assert.Equal("103", Phone.CurrentActivity.Intent.Extras.GetString("oferta"));
            }
        }
    }
}
