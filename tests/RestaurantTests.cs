/*
 * Covers the restaurant search list, restaurant detail, backend failures on both, the open-now
 * check, distance maths and the offer-count texts. Screen tests start from home, go through the
 * restaurant search icon, and tap whatever NumberNear finds for a text. The last three tests call
 * app code directly: a private method found by reflection, DistanceHelper, and
 * RestauranteViewModel with App.lat and App.lng set to 0 and then put back, since those are
 * static.
 */
using System;
using System.Linq;
using System.Reflection;
using AndroidStub;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xunit;

namespace Rentatia.Tests
{
    public class RestaurantTests
    {
        /// <summary>Taps the touchable thing nearest to text and returns the next screen.</summary>
        static string Tap(PhoneSession s, string screen, string text) => s.Run("tap " + PhoneSession.NumberNear(screen, text), "screen");

        /// <summary>
        /// Starts the app and opens the restaurant search from the home screen.
        /// </summary>
        static string Restaurants(PhoneSession s) => Tap(s, s.StartHome(), "icon_buscar_oferta_restaurante.png");

        [Fact]
        public void RestaurantsListNearestFirstFiltersByNameAndOpensOne()
        {
            using (var s = new PhoneSession())
            {
                var list = Restaurants(s);
                Assert.StartsWith("== BusquedaPorRestaurant", list);
                var order = new[] { "Cevichería El Muelle", "Chifa Dragón Dorado", "Sushi Nikkei Sakura", "Pizzería Barranco Bello", "Parrillas La Estancia", "Picantería" };
                // IndexOf is -1 for a missing name, and a -1 would sort ahead of the other
                // positions and break the order. The check therefore also requires every name,
                // nearest restaurant first.
                var at = order.Select(n => list.IndexOf(n)).ToArray();
                Assert.True(at[0] >= 0 && at.SequenceEqual(at.OrderBy(i => i)), list);
                // Row format: image, name, then the count of active offers and the distance.
                Assert.Contains("<image http://rentatia.example/images/restaurante-1.jpg>\n    Cevichería El Muelle\n    5 ofertas activas - A 0.07 KM", list);
                // A count of one takes the singular form.
                Assert.Contains("1 oferta activa - A 4.44 KM", list);
                Assert.Contains("icon_heart_off2.png", list);

                var search = PhoneSession.NumberNear(list, "<search");
                // The match ignores case: "piz" keeps Pizzería, and "CHIFA" keeps Chifa Dragón
                // Dorado.
                var piz = s.Run("type " + search + " piz", "screen");
                Assert.Contains("Pizzería Barranco Bello", piz);
                Assert.DoesNotContain("Cevichería", piz);
                // A query of a single space brings Picantería back.
                Assert.Contains("Picantería", s.Run("type " + search + " ", "screen"));
                // Typing and then pressing enter gives the filtered list.
                var chifa = s.Run("type " + search + " CHIFA", "enter " + search, "screen");
                Assert.Contains("Chifa Dragón Dorado", chifa);
                Assert.DoesNotContain("Sushi", chifa);

                var ficha = Tap(s, chifa, "Chifa Dragón Dorado");
                Assert.StartsWith("== FichaRestaurantePage", ficha);
                Assert.Contains("Calle Berlín 150, Miraflores", ficha);
            }
        }

        [Fact]
        public void RestaurantDetailShowsItsSectionsOffersContactsHeartAndShare()
        {
            using (var s = new PhoneSession())
            {
                var d = Tap(s, Restaurants(s), "Chifa Dragón Dorado");
                // Status counts: two active offers, none scheduled, one ended.
                foreach (var text in new[] { "Chifa tradicional desde 1985.", "Calle Berlín 150, Miraflores", "restaurante-4.jpg", "2 ofertas activas", "0 ofertas programadas", "1 oferta finalizada" })
                    Assert.Contains(text, d);
                // The phone number stays hidden until the more-info section is opened.
                Assert.DoesNotContain("012418877", d);

                d = Tap(s, d, "icon_mas_info_off.png");
                // Open or closed depends on the real clock against hours of 11:00 to 22:30, so the
                // expected text is computed the same way; at 10:59 it reads cerrado.
                var now = DateTime.Now.TimeOfDay;
                bool open = now >= new TimeSpan(11, 0, 0) && now <= new TimeSpan(22, 30, 0);
                Assert.Contains("Este local esta " + (open ? "abierto" : "cerrado") + " ahora mismo.", d);
                foreach (var text in new[] { "www.dragondorado.example", "A 0.5 KM", "tipo-china-on-.png", "servicio-delivery-on-.png", "pago-efectivo.png" })
                    Assert.Contains(text, d);
                // A tap on a day clears the hours, then its own handler shows them again.
                Assert.Contains("Abierto de 11:00 a 22:30", Tap(s, d, "    L"));
                Assert.Contains("== system: Browser: http://www.dragondorado.example/", Tap(s, d, "www.dragondorado.example"));
                // Once more-info is open, the number is shown and a tap dials it; closing the
                // section hides it again.
                Assert.Contains("== system: Dialer: 012418877", s.Run("back", "tap " + PhoneSession.NumberNear(d, "012418877"), "screen"));
                s.Run("back");
                d = Tap(s, d, "icon_mas_info_on.png");
                Assert.DoesNotContain("012418877", d);

                // The ended tab marks offers "Finalizada" and leaves out active ones. Tapping an
                // ended offer stays on the restaurant page.
                d = Tap(s, d, "1 oferta finalizada");
                Assert.Contains("Finalizada", d);
                Assert.DoesNotContain("Arroz chaufa especial", d);
                Assert.StartsWith("== FichaRestaurantePage", Tap(s, d, "35% en wantanes"));

                // The heart fills and the menu badge shows 1; a second tap empties the heart
                // again.
                d = Tap(s, d, "icon_heart_white.png");
                Assert.Contains("icon_heart_whiteall.png", d);
                Assert.Contains("<image icon_heart_menu.png>\n  1", d);
                Assert.DoesNotContain("icon_heart_whiteall.png", Tap(s, d, "icon_heart_whiteall.png"));

                // Sharing asks first, and Si opens the share sheet with the app icon as a PNG.
                Assert.Contains("== dialog: Compartir | ¿Deseas compartir esta tarjeta? [Si] [No]", Tap(s, d, "<button Compartir>"));
                Assert.Contains("== system: Share sheet: Compartir android.intent.action.SEND image/png file:///android_asset/icon1024.png", s.Run("answer Si", "screen"));
                s.Run("back");

                // The active tab leaves out the ended offer, and its rows open the offer detail.
                d = Tap(s, d, "2 ofertas activas");
                Assert.DoesNotContain("35% en wantanes", d);
                Assert.StartsWith("== FichaOfertaPage", Tap(s, d, "Arroz chaufa especial"));

                // An offer with no price text still gets its row, with an empty price.
                Assert.NotNull(CustomLayout.GetOferta(new OfertaViewModel { Cabecera = "Sin precio", OfertaEconomica = "", ImagenPrincipal = new ImagenAppViewModel { Url = "http://rentatia.example/images/a.jpg" } }, 0));
            }
        }

        [Fact]
        public void RestaurantPagesSayWhenTheBackendFails()
        {
            using (var s = new PhoneSession())
            {
                var list = Restaurants(s);
                // The list is already loaded; from here every request is refused.
                PhoneSession.BackendDown();
                var d = Tap(s, list, "Chifa Dragón Dorado");
                Assert.StartsWith("== FichaRestaurantePage", d);
                Assert.Contains("== dialog: Errores", d);
                Assert.DoesNotContain("(loading)", s.Run("answer OK", "screen"));

                // Going back, the list also reports the failure, and it clears its loading state
                // after OK.
                list = s.Run("back", "screen");
                Assert.StartsWith("== BusquedaPorRestaurant", list);
                Assert.Contains("== dialog: Errores", list);
                Assert.DoesNotContain("(loading)", s.Run("answer OK", "screen"));
            }
        }

        [Fact]
        public void OpenNowInsideOutsideAndPastMidnight()
        {
            using (var s = new PhoneSession())
            {
                var d = Tap(s, Restaurants(s), "Pizzería Barranco Bello");
                Tap(s, d, "icon_mas_info_off.png");
                // The detail page is the top of the navigation stack. Its private AbiertoAhora is
                // called by reflection with lblLun and today's day.
                var page = (FichaRestaurantePage)Application.Current.MainPage.Navigation.NavigationStack.Last();
                var method = typeof(FichaRestaurantePage).GetMethod("AbiertoAhora", BindingFlags.NonPublic | BindingFlags.Instance);
                var label = page.FindByName<CustomLabel>("lblLun");
                var today = DateTime.Today;
                // hour is today at the start of the current hour, for example 14:00 when the test
                // runs at 14:20.
                var hour = today.AddHours(DateTime.Now.Hour);
                string OpenNow(DateTime desde, DateTime hasta)
                {
                    // Runs on the phone's main thread. The screen text then shows which result the
                    // label got; the two false arguments are passed as they stand.
                    Phone.MainThread.Send(_ => method.Invoke(page, new object[] { label, DateTime.Now.DayOfWeek, desde, hasta, false, false }), null);
                    return s.Run("screen").Contains("abierto ahora mismo") ? "abierto" : "cerrado";
                }
                // The whole of today, from midnight to one tick before the next midnight, must
                // read open.
                Assert.Equal("abierto", OpenNow(today, today.AddDays(1).AddTicks(-1)));
                // A one-hour window in the other half of the day: 22:00 to 23:00 before noon, and
                // 01:00 to 02:00 from noon on, so now is never inside it.
                var away = today.AddHours(DateTime.Now.Hour < 12 ? 22 : 1);
                Assert.Equal("cerrado", OpenNow(away, away.AddHours(1)));
                // Closing before the opening time means closing the next day, as 19:00 to 02:00 checked at 23:00.
                Assert.Equal("abierto", OpenNow(hour, hour.AddMinutes(-1)));
            }
        }

        [Fact]
        public void DistanceInKilometresAndNauticalMiles()
        {
            // One degree of arc along a meridian.
            Assert.Equal(111.19, DistanceHelper.GetDistance(0, 0, 1, 0, 'K'), 2);
            // The same arc is 60 nautical miles. Assert.Equal's last argument rounds both values
            // to that many decimals.
            Assert.Equal(60.0, DistanceHelper.GetDistance(0, 0, 1, 0, 'N'), 1);
        }

        [Fact]
        public void RestaurantOfferTexts()
        {
            // App.lat and App.lng are static, so they are saved here and restored in finally. From
            // 0,0 a restaurant at Latitud 1 is one degree away, the 111.19 KM of the distance
            // test.
            double lat = App.lat, lng = App.lng;
            App.lat = 0; App.lng = 0;
            try
            {
                Assert.Equal("1 oferta activa - A 111.19 KM", new RestauranteViewModel { Ofertas = 1, Latitud = 1 }.OfertasString);
                // A count of zero takes the plural form.
                Assert.Equal("0 ofertas activas - A 111.19 KM", new RestauranteViewModel { Ofertas = 0, Latitud = 1 }.OfertasString);
                // OfertasActivasString gives the count without the distance: singular for 1,
                // plural for 5.
                Assert.Equal("1 oferta activa", new RestauranteViewModel { Ofertas = 1 }.OfertasActivasString);
                Assert.Equal("5 ofertas activas", new RestauranteViewModel { Ofertas = 5 }.OfertasActivasString);
            }
            finally { App.lat = lat; App.lng = lng; }
        }
    }
}
