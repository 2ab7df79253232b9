/*
 * Checks the offer detail page, long web addresses, and the saved-favourites tabs by driving a
 * PhoneSession and reading its screen text. Row finds the list row above a title. Bullets counts ■
 * marks to measure how many steps or conditions are listed. Favoritos reads the raw favourites
 * JSON from the backend, so changes made on the phone can be confirmed there. One test switches to
 * FakeBackend and then BackendDown after the home list has loaded, so only the detail page sees
 * those failures.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Text;
using Xunit;

namespace Rentatia.Tests
{
    public class OfferTests
    {
        /// <summary>The number of the list row that holds text.</summary>
        static string Row(string screen, string text)
        {
            // Searches line by line: it finds the first line that holds the text, then walks
            // upward to the nearest "[n] row:" line and returns n.
            var lines = screen.Split('\n');
            int i = Array.FindIndex(lines, l => l.Contains(text));
            // Fails with the whole screen when the text is absent, so a missing title reports what
            // was actually shown.
            Assert.True(i >= 0, "not on screen: " + text + "\n" + screen);
            while (!lines[i].Contains("] row:")) i--;
            var l = lines[i].Trim();
            // A line "  [7] row:" trims to "[7] row:", and the text between the first character
            // and ']' is "7".
            return l.Substring(1, l.IndexOf(']') - 1);
        }

        /// <summary>
        /// Each ■ marks one listed item, so the count is the number of steps or conditions
        /// rendered.
        /// </summary>
        static int Bullets(string screen) => screen.Count(c => c == '■');

        /// <summary>
        /// Kept as raw JSON, so tests can search for fragments such as "\"Id\":105" or compare with
        /// "[]".
        /// </summary>
        static string Favoritos() => new HttpClient().GetStringAsync("http://rentatia.example/api/v1/favoritos").Result;

        [Fact]
        public void OfferDetailShowsEverySectionAndItsStepsWithoutEmptyOnes()
        {
            using (var s = new PhoneSession())
            {
                var home = s.StartHome();
                // Tap and screen are separate calls here; only the second call returns the detail
                // page.
                s.Run("tap " + Row(home, "Leche de tigre"));
                var ficha = s.Run("screen");
                Assert.Contains("== FichaOfertaPage", ficha);
                // Texts from each section: restaurant, description, countdown, both prices, web
                // and phone, images, food type, service and payment icons, opening texts, and a
                // carousel on the first of its three images.
                foreach (var text in new[] { "Cevichería El Muelle", "Av. Larco 345, Miraflores", "Vaso de leche de tigre con cancha.", "Acaba en",
                    "S/. 18", "S/. 12", "www.elmuelle.example", "014451234", "restaurante-1.jpg", "tipo-marina-on-", "servicio-wifi-on-", "pago-visa",
                    "ahora mismo.", "con horario ininterrumpido.", "<carousel 1/3>", "<image dot_on.png>\n  <image dot_off.png>\n  <image dot_off.png>" })
                    Assert.Contains(text, ficha);
                // Either decimal separator is accepted.
                Assert.Matches(@"A 0[.,]1 KM", ficha);
                // The data's steps hold repeated and trailing <br>: three steps, three bullets.
                Assert.Equal(3, Bullets(ficha));

                // Swiping the carousel by 2 from image 1 lands on image 3, and the last dot turns
                // on.
                ficha = s.Run("swipe " + PhoneSession.NumberNear(ficha, "<carousel") + " 2", "screen");
                Assert.Contains("<carousel 3/3>", ficha);
                Assert.Contains("oferta-105-3.jpg", ficha);
                Assert.Contains("<image dot_off.png>\n  <image dot_off.png>\n  <image dot_on.png>", ficha);

                var popup = s.Run("tap " + PhoneSession.NumberNear(ficha, "Condiciones"), "screen");
                // Cuts the screen down to the popup, so bullets on the page underneath are not
                // counted.
                popup = popup.Substring(popup.IndexOf("== popup CondicionesPage"));
                Assert.Equal(4, Bullets(popup));
                Assert.Contains("Una oferta por mesa", popup);
                // after = 1 takes the touchable thing on the line below the popup header; tapping
                // it closes the popup.
                ficha = s.Run("tap " + PhoneSession.NumberNear(popup, "== popup CondicionesPage", 1), "screen");
                Assert.DoesNotContain("== popup", ficha);

                Assert.Contains("== system: Browser: http://www.elmuelle.example/", s.Run("tap " + PhoneSession.NumberNear(ficha, "www.elmuelle.example"), "screen"));
                s.Run("back");
                Assert.Contains("== system: Dialer: 014451234", s.Run("tap " + PhoneSession.NumberNear(ficha, "014451234"), "screen"));
                s.Run("back");

                // The white heart fills, the menu badge shows 1, and the backend holds offer 105.
                // A second tap reverses all three.
                ficha = s.Run("tap " + PhoneSession.NumberNear(ficha, "icon_heart_white.png"), "screen");
                Assert.Contains("icon_heart_whiteall.png", ficha);
                Assert.EndsWith("<image icon_heart_menu.png>\n  1", ficha);
                Assert.Contains("\"Id\":105", Favoritos());
                ficha = s.Run("tap " + PhoneSession.NumberNear(ficha, "icon_heart_whiteall.png"), "screen");
                Assert.Contains("icon_heart_white.png", ficha);
                Assert.EndsWith("<image icon_heart_menu.png>", ficha);
                Assert.Equal("[]", Favoritos());

                // The link at the foot of the detail leads to the restaurant's page.
                Assert.Contains("== FichaRestaurantePage", s.Run("tap " + PhoneSession.NumberNear(ficha, "Ver todas las ofertas"), "screen"));
            }
        }

        [Fact]
        public void LongWebAddressesOpenWhole()
        {
            using (var s = new PhoneSession())
            {
                const string Web = "== system: Browser: http://www.barrancobello.example/reservas";
                // The detail shows the web address shortened with "...", but a tap opens it whole.
                // The same holds in the restaurant page's more-info section.
                var ficha = s.Run("tap " + Row(s.StartHome(), "Pizza familiar"), "screen");
                Assert.Contains("http://www.barrancobello.exa...", ficha);
                Assert.Contains(Web, s.Run("tap " + PhoneSession.NumberNear(ficha, "barrancobello"), "screen"));
                var restaurante = s.Run("back", "tap " + PhoneSession.NumberNear(ficha, "Ver todas las ofertas"), "screen");
                restaurante = s.Run("tap " + PhoneSession.NumberNear(restaurante, "icon_mas_info_off.png"), "screen");
                Assert.Contains(Web, s.Run("tap " + PhoneSession.NumberNear(restaurante, "barrancobello"), "screen"));
            }
        }

        [Fact]
        public void OfferDetailWithFailingSectionsOrOfferStillShowsAndSaysSo()
        {
            using (var s = new PhoneSession())
            {
                var home = s.StartHome();
                // Fetched from the real backend before the fake is installed, so the fake can
                // serve the same offer.
                var oferta = new HttpClient().GetStringAsync("http://rentatia.example/api/v1/oferta/105").Result;
                // Only the offer itself comes back; food types, services and payment methods fail.
                s.FakeBackend(line => line.Contains("/api/v1/oferta/105") ? oferta : null);
                var ficha = s.Run("tap " + Row(home, "Leche de tigre"), "screen");
                Assert.StartsWith("== FichaOfertaPage", ficha);
                Assert.Contains("Vaso de leche de tigre con cancha.", ficha);
                // The failed payment methods leave no payment icons, and no loading marker is left
                // on screen.
                Assert.DoesNotContain("pago-visa", ficha);
                Assert.DoesNotContain("(loading)", ficha);

                // From here every request is refused. The step back is followed by answering OK,
                // and the next detail reports its failures in one "Errores" dialog.
                PhoneSession.BackendDown();
                home = s.Run("back", "answer OK", "screen");
                ficha = s.Run("tap " + Row(home, "Leche de tigre"), "screen");
                Assert.Contains("== dialog: Errores", ficha);
                ficha = s.Run("answer OK", "screen");
                // Once the dialog is answered, the detail page is still shown and nothing is left
                // loading.
                Assert.StartsWith("== FichaOfertaPage", ficha);
                Assert.DoesNotContain("(loading)", ficha);
            }
        }

        [Fact]
        public void SavedTabsShowCardsWithoutEndedOffersOpenThemAndRemoveThem()
        {
            using (var s = new PhoneSession())
            {
                var home = s.StartHome();
                // A favourite restaurant, a current offer and an ended one (106), saved on the backend for this phone.
                foreach (var fav in new[] { "\"Restaurante\":{\"Id\":1}", "\"Oferta\":{\"Id\":105}", "\"Oferta\":{\"Id\":106}" })
                    new HttpClient().PostAsync("http://rentatia.example/api/v1/favoritos", new StringContent(
                        "{" + fav + ",\"Usuario\":{\"Id\":" + App.UsuarioId + "}}", Encoding.UTF8, "application/json")).Result.EnsureSuccessStatusCode();

                // Saved offers open on the restaurant card, which shows the restaurant's count of
                // active offers.
                var saved = s.Run("tap " + PhoneSession.NumberNear(home, "icon_heart_menu.png"), "screen");
                Assert.Contains("== OfertasGuardadasPage", saved);
                Assert.Contains("Cevichería El Muelle\n      5 ofertas activas", saved);
                Assert.Contains("== FichaRestaurantePage", s.Run("tap " + PhoneSession.NumberNear(saved, "restaurante-1.jpg"), "screen"));
                saved = s.Run("back", "screen");

                // The two leading spaces match the tab label and not the "== OfertasGuardadasPage"
                // header, which NumberNear would otherwise find first.
                saved = s.Run("tap " + PhoneSession.NumberNear(saved, "  Ofertas"), "screen");
                Assert.Contains("Leche de tigre", saved);
                Assert.Contains("S/. 12", saved);
                // Offer 106 was saved but has ended, so it gets no card.
                Assert.DoesNotContain("Tiradito nikkei", saved);
                Assert.Contains("== FichaOfertaPage", s.Run("tap " + PhoneSession.NumberNear(saved, "oferta-105-1.jpg"), "screen"));
                saved = s.Run("back", "screen");

                // Removal asks first. Only after Si is the card gone and the favourite deleted on
                // the backend.
                saved = s.Run("tap " + PhoneSession.NumberNear(saved, "icon_eliminar.png"), "screen");
                Assert.Contains("== dialog: RentaTia | ¿Esta seguro de quitar la oferta de los favoritos? [Si] [No]", saved);
                saved = s.Run("answer Si", "screen");
                Assert.DoesNotContain("Leche de tigre", saved);
                Assert.DoesNotContain("\"Id\":105", Favoritos());

                saved = s.Run("tap " + PhoneSession.NumberNear(saved, "Restaurantes"), "screen");
                // Removal works the same way on the Restaurants tab, and an emptied tab shows its
                // prompt.
                s.Run("tap " + PhoneSession.NumberNear(saved, "icon_eliminar.png"), "answer Si");
                saved = s.Run("screen");
                Assert.Contains("Prepara tu lista de restaurantes favoritos", saved);
                Assert.DoesNotContain("restaurante-1.jpg", saved);
                Assert.DoesNotContain("\"Restaurante\":{", Favoritos());
            }
        }
    }
}
