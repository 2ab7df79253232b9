/*
 * Drives the app's home screen, favourites, map and countdown texts through a PhoneSession, which
 * gives each test a fresh local backend reached as the HTTP proxy and a phone whose screen is read
 * back as indented text. Tests find what to tap by its text, through PhoneSession.NumberNear or
 * RowOf, and send commands such as tap, back, gps, wait and marker. Some steps switch the backend
 * with FakeBackend or BackendDown. These only change where later requests go, so the order of
 * those calls decides which screens see which backend. Two helpers read a row number from the
 * screen and the favourites stored on the backend.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using AndroidStub;
using Newtonsoft.Json.Linq;
using Rentatia.Utils;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace Rentatia.Tests
{
    public class HomeTests
    {
        [Fact]
        public void HomeListsCurrentOffersByDeadlineAndItsIconsOpenTheirPages()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.StartHome();
                // Expected top-to-bottom order of the current offers on the home list.
                var order = new[] { "Leche de tigre", "Pizza familiar", "Ceviche clásico", "25% en makis", "Ronda marina para dos",
                    "30% en pastas", "20% en toda la carta", "Barco de sushi", "Arroz chaufa especial", "15% en combinados",
                    "Parrillada para dos", "Rocoto relleno", "40% en cócteles", "50% en la segunda jarra", "Menú nikkei", "Calzone y refresco" };
                // IndexOf gives -1 for a missing title. Since at[0] must be positive, any later -1
                // would sort ahead of it and break SequenceEqual, so this checks that every title
                // is present and in order. The whole screen is passed as the failure message.
                var at = order.Select(o => screen.IndexOf(o)).ToArray();
                Assert.True(at[0] > 0 && at.SequenceEqual(at.OrderBy(i => i)), screen);
                // Offers that are already over must not be listed at all.
                foreach (var finished in new[] { "Tiradito nikkei", "35% en wantanes", "Lomo al grill" })
                    Assert.DoesNotContain(finished, screen);
                // The empty-list text must not appear while there are offers.
                Assert.DoesNotContain("No hay resultados", screen);
                // Layout of the first row: row 2 holds the restaurant, taps 3 and 4 wrap the
                // unfilled heart, then come the address, distance, image, title, a countdown under
                // an hour, the old and new prices, and row 5 starts the next offer.
                Assert.Matches(@"\[2\] row:\s+Cevichería El Muelle\s+\[3\] tap:\s+\[4\] tap:\s+<image icon_heart_off2.png>\s+Av\. Larco 345, Miraflores\s+"
                    + @"<image icon_location.png>\s+0\.07 KM\s+<image \S+oferta-105-1.jpg>\s+Leche de tigre\s+Acaba en 00h 5\dm\s+S/\. 18\s+S/\. 12\s+\[5\] row:", screen);
                // An offer that has not started yet counts down to its start instead of its end.
                Assert.Contains("40% en cócteles\n    Empieza en 02h 5", screen);

                // The price badge: the struck part of "<s>S/. 18</s><br>S/. 12" in lilac over the price.
                var home = (HomePage)((NavigationPage)Application.Current.MainPage).RootPage;
                // Builds a row straight from the first view model in the list's ItemsSource, so
                // the labels' Strike and TextColor can be checked; the screen text does not show
                // them.
                var row = (StackLayout)new CustomCell().BuildRow(((List<OfertaViewModel>)home.FindByName<ListView>("listHome").ItemsSource)[0]);
                // The child indices follow the row layout: the second child is a Grid, and its
                // third child is the Frame whose StackLayout holds the price labels.
                var price = ((StackLayout)((Frame)((Grid)row.Children[1]).Children[2]).Content).Children.Cast<CustomLabel>().ToList();
                Assert.Equal(new[] { "S/. 18", "S/. 12" }, price.Select(l => l.Text));
                Assert.True(price[0].Strike && price[0].TextColor == Color.FromHex("#8B7DDD") && !price[1].Strike && price[1].TextColor == Color.White);

                // RowOf gives the row that holds the title, and tapping that row opens the offer
                // detail.
                Assert.Contains("== FichaOfertaPage", s.Run("tap " + RowOf(screen, "Leche de tigre"), "screen"));
                screen = s.Run("back", "screen");
                // The heart menu icon opens the saved offers page, and the filter icon opens the
                // offer search.
                Assert.Contains("== OfertasGuardadasPage", s.Run("tap " + PhoneSession.NumberNear(screen, "icon_heart_menu.png"), "screen"));
                screen = s.Run("back", "screen");
                var search = s.Run("tap " + PhoneSession.NumberNear(screen, "icon_filter_e2.png"), "screen");
                Assert.Contains("== BusquedaPorOfertaPage", search);
                // With the backend's data, the price slider is expected to span S/. 12 to S/. 59.
                Assert.Contains("<slider S/. 12 .. S/. 59>", search);

                // Once the phone has had a fix, location switched off gives the page's own alert.
                screen = s.Run("back", "gps off", "screen");
                // The alert is on screen after backing out of the restaurant search.
                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "icon_buscar_oferta_restaurante.png"), "back", "screen");
                Assert.Contains("== dialog: Error | La geolocalización no está habilitada en el dispositivo. [Aceptar]", screen);
            }
        }

        [Fact]
        public void HomeFetchesAgainEachMinuteAndSaysWhenThereAreNoOffers()
        {
            using (var s = new PhoneSession())
            {
                // The first fetch goes to the real backend; only the fetches after this get the
                // empty array.
                Assert.Contains("Leche de tigre", s.StartHome());
                s.FakeBackend(_ => "[]");
                // Waiting 61 seconds lets at least one minute-long refresh run against the faked
                // backend.
                var screen = s.Run("wait 61", "screen");
                Assert.Contains("No hay resultados", screen);
                Assert.DoesNotContain("Leche de tigre", screen);
            }
        }

        [Fact]
        public void HeartsOnOfferAndRestaurantRowsAddAndRemoveTheFavourite()
        {
            using (var s = new PhoneSession())
            {
                // after = 2 moves two lines below the restaurant name, to the "[4] tap:" line.
                // That is the heart's own target, not the row's.
                var screen = s.Run("tap " + PhoneSession.NumberNear(s.StartHome(), "Cevichería El Muelle", 2), "screen");
                Assert.Contains("<image icon_heart_on.png>\n    Av. Larco 345, Miraflores", screen);
                // The heart menu's badge is last on screen and now reads 1.
                Assert.Matches(@"icon_heart_menu.png>\s+1$", screen);
                // Favourites() reads the backend directly, so the add is confirmed where it is
                // stored and not only on screen.
                var fav = Assert.Single(Favourites());
                Assert.Equal(105, (int)fav["Oferta"]["Id"]);
                Assert.Equal(App.UsuarioId, (int)fav["Usuario"]["Id"]);

                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "Cevichería El Muelle", 2), "screen");
                Assert.Contains("<image icon_heart_off.png>\n    Av. Larco 345, Miraflores", screen);
                // With no favourites the badge shows no count, so the screen ends at the icon.
                Assert.EndsWith("icon_heart_menu.png>", screen);
                Assert.Empty(Favourites());

                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "icon_buscar_oferta_restaurante.png"), "screen");
                // In the restaurant list, the offers line follows the name, so the heart's target
                // is three lines down rather than two.
                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "Cevichería El Muelle", 3), "screen");
                Assert.Contains("5 ofertas activas - A 0.07 KM\n    [3] tap:\n      [4] tap:\n        <image icon_heart_on.png>", screen);
                Assert.Matches(@"icon_heart_menu.png>\s+1$", screen);
                Assert.Equal(1, (int)Assert.Single(Favourites())["Restaurante"]["Id"]);

                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "Cevichería El Muelle", 3), "screen");
                Assert.Contains("<image icon_heart_off.png>", screen);
                Assert.EndsWith("icon_heart_menu.png>", screen);
                Assert.Empty(Favourites());

                // With no network, a failed add or remove takes its loading dialog down again.
                PhoneSession.BackendDown();
                // BackendDown sends requests to a refused port. Both helpers then return false,
                // and LoadingText is back to null, so the loading dialog was taken down.
                Assert.False(Helper.PostFavorito(new FavoritosViewModel { Oferta = new OfertaViewModel { Id = 105 }, Usuario = new UsuarioViewModel { Id = App.UsuarioId } }).Result);
                Assert.Null(Phone.LoadingText);
                Assert.False(Helper.DeleteFavorito(1).Result);
                Assert.Null(Phone.LoadingText);
            }
        }

        [Fact]
        public void MapMarksRestaurantsByOfferCountAndAMarkerShowsItsOffers()
        {
            using (var s = new PhoneSession())
            {
                var screen = s.StartHome();
                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "icon_buscar_oferta_map.png"), "screen");
                Assert.Contains("== LocationPage", screen);
                // Marker kinds in screen order; the capture is the image name inside the
                // parentheses.
                Assert.Equal(new[] { "pin_miscelanea", "pin_4_normal", "pin_3_normal", "pin_2_normal", "pin_1_normal", "pin_restaurantes_normal", "pin_restaurantes_normal" },
                    Regex.Matches(screen, @"marker +\((\w+)\)").Select(m => m.Groups[1].Value));
                var sushi = PhoneSession.NumberNear(screen, "(pin_2_normal)");

                // A first tap on a marker makes it active and lists its restaurant's offers. The
                // regex takes the line after "Sushi Nikkei Sakura" in each row, which is the
                // offer's title.
                screen = s.Run("marker " + sushi, "screen");
                Assert.Contains("(pin_2_active)", screen);
                Assert.Equal(new[] { "25% en makis", "Barco de sushi", "Menú nikkei" },
                    Regex.Matches(screen, @"row:\n.*\n\s+(?:Acaba|Empieza) en .*\n\s+Sushi Nikkei Sakura\n\s+(.+)").Select(m => m.Groups[1].Value));

                // A second tap on the same marker restores it and clears the rows; a third tap
                // lists them again.
                screen = s.Run("marker " + sushi, "screen");
                Assert.Contains("(pin_2_normal)", screen);
                Assert.DoesNotContain("row:", screen);

                screen = s.Run("marker " + sushi, "screen");
                Assert.Contains("== FichaOfertaPage", s.Run("tap " + RowOf(screen, "Barco de sushi"), "screen"));

                // A renderer handed a new map before the first one is ready.
                Exception error = null;
                // SetElement runs on the phone's main thread through Send. Any exception is caught
                // there and asserted null back on the test thread.
                Phone.MainThread.Send(_ =>
                {
                    try
                    {
                        var renderer = new Rentatia.Droid.Renderers.CustomMapRenderer(Phone.CurrentActivity);
                        renderer.SetElement(new CustomMap());
                        renderer.SetElement(new CustomMap());
                    }
                    catch (Exception e) { error = e; }
                }, null);
                Assert.Null(error);

                // Two restaurants of the same name, each with an offer, get a marker each.
                string Offer(int id, string lat) => "{\"Id\":" + id + ",\"Cabecera\":\"Menú\",\"OfertaEconomica\":\"S/. 10\",\"FechaOferta\":\"2000-01-01T00:00:00\",\"Duracion\":1000000,"
                    + "\"ImagenPrincipal\":{\"Url\":\"http://rentatia.example/images/a.jpg\"},\"RestauranteOferta\":{\"Id\":" + id + ",\"Nombre\":\"La Sazón\",\"Latitud\":" + lat + ",\"Longitud\":-77.03}}";
                // Backs out to home before faking, so the map that opens next is built from the
                // fake list only.
                screen = s.Run("back", "back", "screen");
                // Offers 91 and 92, whose restaurants share the name "La Sazón" but have their own
                // ids and the latitudes -12.123 and -12.13.
                s.FakeBackend(_ => "[" + Offer(91, "-12.123") + "," + Offer(92, "-12.13") + "]");
                screen = s.Run("tap " + PhoneSession.NumberNear(screen, "icon_buscar_oferta_map.png"), "screen");
                Assert.Equal(new[] { "pin_miscelanea", "pin_restaurantes_normal", "pin_restaurantes_normal" },
                    Regex.Matches(screen, @"marker +\((\w+)\)").Select(m => m.Groups[1].Value));
            }
        }

        [Fact]
        public void ActualizarFavoritosRebuildsBothMapsKeepingTheFirstRecordOfAnId()
        {
            using (var s = new PhoneSession())
            {
                s.StartHome();
                var me = "\"Usuario\":{\"Id\":" + App.UsuarioId + "}";
                // Five favourites: offer 101 twice, restaurant 2, offer 102 together with
                // restaurant 3, and offer 103 for another user.
                foreach (var body in new[] { "{\"Oferta\":{\"Id\":101}," + me + "}", "{\"Oferta\":{\"Id\":101}," + me + "}",
                    "{\"Restaurante\":{\"Id\":2}," + me + "}", "{\"Oferta\":{\"Id\":102},\"Restaurante\":{\"Id\":3}," + me + "}",
                    "{\"Oferta\":{\"Id\":103},\"Usuario\":{\"Id\":" + (App.UsuarioId + 1) + "}}" })
                    new HttpClient().PostAsync("http://rentatia.example/api/v1/favoritos", new StringContent(body, Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();
                // Stale keys that must be gone afterwards, which shows the maps are rebuilt rather
                // than merged.
                App.ofertaFavList[999] = 1;
                App.ofertaRestList[999] = 1;

                Helper.ActualizarFavoritos().Wait();

                // The expected values match the order of the posts above, counting from 1. Offer
                // 101 keeps 1, not its duplicate's 2; restaurant 2 gets 3; the record for both 102
                // and 3 puts 4 in both maps; the other user's 103 is left out.
                Assert.Equal(new Dictionary<int, int> { [101] = 1, [102] = 4 }, App.ofertaFavList);
                Assert.Equal(new Dictionary<int, int> { [2] = 3, [3] = 4 }, App.ofertaRestList);
            }
        }

        [Fact]
        public void CountdownTextsOnBothSidesOfADayBeforeAndAfterTheStart()
        {
            // Start and end come from a single reading of the clock. The extra 30 seconds or 30
            // minutes keep the last shown unit steady while the test runs, so 3h 7m 30s still
            // reads 07m.
            var now = DateTime.Now;
            // Under a day the text shows hours and minutes; from a day on it shows days and hours.
            // Before the start it counts down to the start, and after the start it counts down to
            // the end.
            var cases = new (DateTime Start, DateTime End, string Text)[]
            {
                (now.AddHours(-1), now.Add(new TimeSpan(3, 7, 30)), "Acaba en 03h 07m"),
                (now.AddHours(-1), now.Add(new TimeSpan(2, 5, 30, 0)), "Acaba en 02d 05h"),
                (now.Add(new TimeSpan(2, 30, 30)), now.AddDays(3), "Empieza en 02h 30m"),
                (now.Add(new TimeSpan(1, 6, 30, 0)), now.AddDays(3), "Empieza en 01d 06h"),
            };
            foreach (var c in cases)
            {
                Assert.Equal(c.Text, Helper.ObtenerTiempoOferta(c.Start, c.End));
                // DateTimeToString takes the start and end as an array and must give the same
                // text.
                Assert.Equal(c.Text, Metodos.DateTimeToString(new[] { c.Start, c.End }, null));
            }
        }

        /// <summary>The number of the list row that holds text.</summary>
        static string RowOf(string screen, string text) =>
            Regex.Matches(screen.Substring(0, screen.IndexOf(text)), @"\[(\d+)\] row:").Last().Groups[1].Value;

        /// <summary>All favourites on the backend.</summary>
        static JArray Favourites() => JArray.Parse(new HttpClient().GetStringAsync("http://rentatia.example/api/v1/favoritos").Result);
    }
}
