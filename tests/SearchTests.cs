/*
 * Drives the Rentatia app's offer search end to end through a PhoneSession, sending text commands
 * and reading back a text rendering of the screen. OpenSearch, Tap and Apply are chained so that
 * each returns the screen the next step acts on. Apply leaves the search page showing but returns
 * the results text, so callers run "screen" again before acting on the search page. The tests
 * cover toggles, the city and district pickers, the nearby map, the value and discount sliders,
 * clearing and reloading, result order and counts, and a failing backend. The last test calls the
 * page's private zoom method by reflection.
 */
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xunit;

namespace Rentatia.Tests
{
    public class SearchTests
    {
        /// <summary>Starts the app and opens the search page from home's search icon.</summary>
        static string OpenSearch(PhoneSession s)
        {
            // Location granted beforehand: on a busy machine the prompt can come after StartHome's answer.
            var home = s.Run("gps -12.1219 -77.0300", "grant location", "start Rentatia.Droid.MainActivity", "screen");
            // The search page is reached by tapping whatever the session finds near the filter
            // icon on the home screen.
            return s.Run("tap " + PhoneSession.NumberNear(home, "icon_filter_e2.png"), "screen");
        }

        /// <summary>Taps the thing near text on the current screen and returns the next screen.</summary>
        static string Tap(PhoneSession s, string screen, string text) =>
            s.Run("tap " + PhoneSession.NumberNear(screen, text), "screen");

        /// <summary>
        /// Counts result rows by matching "] row:" in the screen text, so a screen without rows
        /// gives 0.
        /// </summary>
        static int Rows(string screen) => Regex.Matches(screen, @"\] row:").Count;

        /// <summary>Applies the search and returns the results page; going back leaves the search page on screen.</summary>
        static string Apply(PhoneSession s, string screen)
        {
            // The assert fails before going back if the tap does not land on the results page.
            var results = Tap(s, screen, "Actualizar Búsqueda");
            Assert.Contains("== OfertasFiltradasPage", results);
            // After going back the search page is on screen, but only the results text is
            // returned.
            s.Run("back");
            return results;
        }

        [Fact]
        public void SearchTogglesPicksPlacesShowsTheMapClearsAndLoadsTheLastSearch()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                // The value slider reads S/. 12 .. S/. 59 before any filter is touched.
                Assert.Contains("<slider S/. 12 .. S/. 59>", screen);
                // A tapped "off" icon switches on: afterwards the marina type shows as "on" and
                // the wifi service as "check".
                screen = Tap(s, screen, "tipo-marina-off-");
                screen = Tap(s, screen, "servicio-wifi-off-");
                Assert.Contains("tipo-marina-on-", screen);
                Assert.Contains("servicio-wifi-check-", screen);

                // The city list filters as text is typed: "ar" keeps Arequipa and drops Lima.
                // Picking an entry returns to the search page.
                screen = Tap(s, screen, "¿En qué Ciudad?");
                screen = s.Run("type " + PhoneSession.NumberNear(screen, "<entry") + " ar", "screen");
                Assert.Contains("Arequipa", screen);
                Assert.DoesNotContain("Lima", screen);
                screen = Tap(s, screen, "Arequipa");
                screen = Tap(s, screen, "¿En qué Distrito?");
                screen = s.Run("type " + PhoneSession.NumberNear(screen, "<entry") + " yana", "screen");
                Assert.DoesNotContain("Miraflores", screen);
                screen = Tap(s, screen, "Yanahuara");
                Assert.Contains("== BusquedaPorOfertaPage", screen);
                Assert.Contains("Arequipa", screen);
                Assert.Contains("Yanahuara", screen);

                // Nearby mode shows six map markers, including a pin_miscelanea one. Narrowing the
                // distance to 0..3 km leaves four. The second toggle turns nearby mode off again.
                screen = s.Run("toggle " + PhoneSession.NumberNear(screen, "cerca de mi", 1), "screen");
                Assert.Equal(6, Regex.Matches(screen, " marker ").Count);
                Assert.Contains("(pin_miscelanea)", screen);
                screen = s.Run("slide " + PhoneSession.NumberNear(screen, "Distancia máxima", 1) + " 0 3", "screen");
                Assert.Contains("0 Km .. 3 Km", screen);
                Assert.Equal(4, Regex.Matches(screen, " marker ").Count);
                screen = s.Run("toggle " + PhoneSession.NumberNear(screen, "cerca de mi", 1), "screen");

                // Enabling the discount switch brings up its slider at "Más de 5%".
                screen = s.Run("toggle " + PhoneSession.NumberNear(screen, "Descuento"), "screen");
                Assert.Contains("<slider Más de 5%>", screen);

                // Applying stores the search. Clearing resets the toggles and the city, and
                // loading the last search brings back the toggles, the district and the discount.
                Apply(s, screen);
                // Apply returned the results page, so the search page is read afresh here.
                screen = Tap(s, s.Run("screen"), "Borrar Parámetros");
                Assert.Contains("tipo-marina-off-", screen);
                Assert.Contains("servicio-wifi-off-", screen);
                Assert.DoesNotContain("Arequipa", screen);

                screen = Tap(s, screen, "Cargar mi última búsqueda");
                Assert.Contains("tipo-marina-on-", screen);
                Assert.Contains("servicio-wifi-check-", screen);
                Assert.Contains("Yanahuara", screen);
                Assert.Contains("<slider Más de 5%>", screen);
            }
        }

        [Fact]
        public void ResultsListNearestDeadlineFirstAndBackShowsTheCount()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                var results = Apply(s, screen);
                // The ten value offers not yet finished, from the one ending soonest.
                Assert.Equal(10, Rows(results));
                // IndexOf compares positions in the text, so an offer ending sooner must appear
                // before the later one.
                Assert.True(results.IndexOf("Leche de tigre") < results.IndexOf("Pizza familiar"));
                Assert.True(results.IndexOf("Menú nikkei") < results.IndexOf("Calzone y refresco"));
                Assert.DoesNotContain("No hay resultados", results);
                // Back on the search page, the result count shows on its own line: 10 here, and 0
                // after the unmatched search.
                Assert.Contains("\n  10\n", s.Run("screen"));

                // "zzz" typed into the search page's entry matches no offer, so the results page
                // shows "No hay resultados".
                screen = s.Run("type " + PhoneSession.NumberNear(s.Run("screen"), "<entry") + " zzz", "screen");
                results = Apply(s, screen);
                Assert.Contains("No hay resultados", results);
                Assert.Contains("\n  0\n", s.Run("screen"));
            }
        }

        [Fact]
        public void NearbyFiltersOnDistanceAndIgnoresTheCity()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                // The inner Tap opens the city list and the outer one picks Arequipa. Only the
                // Yanahuara row matches.
                screen = Tap(s, Tap(s, screen, "¿En qué Ciudad?"), "Arequipa");
                var results = Apply(s, screen);
                Assert.Equal(1, Rows(results));
                Assert.Contains("Yanahuara", results);

                // Nearby mode at 0..3 km is applied while Arequipa is still chosen. The Yanahuara
                // row disappearing shows that the city no longer limits the results.
                screen = s.Run("toggle " + PhoneSession.NumberNear(s.Run("screen"), "cerca de mi", 1), "screen");
                screen = s.Run("slide " + PhoneSession.NumberNear(screen, "Distancia máxima", 1) + " 0 3", "screen");
                results = Apply(s, screen);
                // Cevichería, Sushi and Chifa lie within 3 km; Barranco (3.12 km) and Arequipa do not.
                Assert.Equal(6, Rows(results));
                Assert.DoesNotContain("Yanahuara", results);
                Assert.DoesNotContain("Barranco", results);
            }
        }

        [Fact]
        public void ValueRangeKeepsItsBoundsAndDiscountKeepsOnlyMoreThanTheSlider()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                // Narrowing the value slider to 12..25 keeps five rows, none of them showing a
                // percent discount.
                screen = s.Run("slide " + PhoneSession.NumberNear(screen, "<slider") + " 12 25", "screen");
                var results = Apply(s, screen);
                Assert.Equal(5, Rows(results));
                Assert.Contains("Leche de tigre", results);
                Assert.Contains("Ceviche clásico", results);
                Assert.DoesNotContain("%", results);

                screen = s.Run("toggle " + PhoneSession.NumberNear(s.Run("screen"), "Descuento"), "screen");
                // The discount slider set to 0..30 reads "Más de 30%" and keeps two rows: the -50%
                // and -40% offers.
                screen = s.Run("slide " + PhoneSession.NumberNear(screen, "<slider") + " 0 30", "screen");
                Assert.Contains("<slider Más de 30%>", screen);
                results = Apply(s, screen);
                Assert.Equal(2, Rows(results));
                Assert.Contains("-50%", results);
                Assert.Contains("-40%", results);
            }
        }

        [Fact]
        public void ServicesAndFoodTypesFilterAloneAndTogether()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                // Delivery: Cevichería and Chifa.
                screen = Tap(s, screen, "servicio-delivery-off-");
                // Only the row count matters, so Apply's results are counted directly.
                Assert.Equal(4, Rows(Apply(s, screen)));

                // Tapping the "check" icon turns delivery off again, so criolla is tested on its
                // own.
                screen = Tap(s, s.Run("screen"), "servicio-delivery-check-");
                // Criolla: Cevichería, Parrillas and the Picantería.
                screen = Tap(s, screen, "tipo-criolla-off-");
                Assert.Equal(5, Rows(Apply(s, screen)));

                // Both: only Cevichería has delivery and criolla food.
                screen = Tap(s, s.Run("screen"), "servicio-delivery-off-");
                var results = Apply(s, screen);
                Assert.Equal(3, Rows(results));
                Assert.DoesNotContain("Chifa", results);
                Assert.DoesNotContain("Parrillas", results);
            }
        }

        [Fact]
        public void SearchAndItsListsStayOpenWhenTheBackendFails()
        {
            using (var s = new PhoneSession())
            {
                var screen = OpenSearch(s);
                // The backend goes down only after the search page has loaded, so the steps below
                // exercise failing calls from an open page.
                PhoneSession.BackendDown();
                // The city and district lists still open when their data cannot load. Going back
                // from each returns to the search page.
                Assert.StartsWith("== BuscarCiudadPage", Tap(s, screen, "¿En qué Ciudad?"));
                Assert.StartsWith("== BuscarDistritoPage", Tap(s, s.Run("back", "screen"), "¿En qué Distrito?"));
                // Clearing reloads the food types and services, which fail now.
                screen = Tap(s, s.Run("back", "screen"), "Borrar Parámetros");
                Assert.StartsWith("== BusquedaPorOfertaPage", screen);
                Assert.Contains("== dialog: Errores", screen);
                // After OK closes the error dialog, no loading indicator may remain.
                Assert.DoesNotContain("(loading)", s.Run("answer OK", "screen"));
            }
        }

        [Fact]
        public void SearchMapZoomFollowsTheDistanceBuckets()
        {
            // GetUninitializedObject makes a page without running its constructor, so ReturnZoom
            // can be called without building any UI.
            var page = RuntimeHelpers.GetUninitializedObject(typeof(BusquedaPorOfertaPage));
            var zoom = typeof(BusquedaPorOfertaPage).GetMethod("ReturnZoom", BindingFlags.NonPublic | BindingFlags.Instance);
            int Zoom(int km) => (int)zoom.Invoke(page, new object[] { km });
            // 0 to 39 km gives zoom 15, while 40 and 50 km give 14, so the bucket changes at 40.
            Assert.Equal(15, Zoom(0));
            Assert.Equal(15, Zoom(39));
            Assert.Equal(14, Zoom(40));
            Assert.Equal(14, Zoom(50));
        }
    }
}
