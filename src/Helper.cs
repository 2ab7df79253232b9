/*
 * Static helpers shared by pages: countdown text for an offer's start or end, meters shown as
 * kilometers, tap navigation for a page's button bar, and favorites kept in step with the REST
 * path api/v1/favoritos. ActualizarFavoritos empties App.ofertaFavList and App.ofertaRestList and
 * refills them from GetFavoritos, mapping each offer id or restaurant id to the favorite's own id.
 * PostFavorito and DeleteFavorito treat an empty response as success, and the network methods show
 * a loading dialog while they run.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rentatia.Data;
using Rentatia.ViewModel;
using Xamarin.Forms;

namespace Rentatia
{
    public static class Helper
    {

        private const string GETFAVORITOMETHOD = "api/v1/favoritos";

        /// <summary>
        /// Before fechaOferta the text counts down to the start ("Empieza en"), after it to
        /// tiempoLimite ("Acaba en"), both measured against the local clock. Under 24 hours it
        /// shows hours and minutes, e.g. 3 h 7 min gives "Acaba en 03h 07m"; otherwise it shows
        /// days and leftover hours, e.g. 53.5 hours gives days 2 and hours 53.5 - 48 = 5.5, so
        /// "Acaba en 02d 05h". The "00" format pads to two digits but does not cap longer values.
        /// </summary>
        public static string ObtenerTiempoOferta(DateTime fechaOferta, DateTime tiempoLimite)
        {
            string result = string.Empty;
            //Si hoy es mayor o igual a la fecha en que comienza la fecha se obtiene la fecha que acaba
            if (fechaOferta < DateTime.Now)
            {
                // Math.Abs on every part means a time already past prints the same as that time
                // still to come.
                TimeSpan difference = tiempoLimite.Subtract(DateTime.Now);
                //Si el tiempo que queda es menor a un dia se obtiene
                if (Math.Abs(difference.TotalHours) < 24)
                {
                    result = "Acaba en " + Math.Abs(Math.Truncate(difference.TotalHours)).ToString("00") + "h " + Math.Abs(difference.Minutes).ToString("00") + "m";
                }
                else
                {
                    double days = Math.Truncate(difference.TotalDays);
                    double hours = difference.TotalHours - (days * 24);
                    result = "Acaba en " + Math.Abs(Math.Truncate(days)).ToString("00") + "d " + Math.Abs(Math.Truncate(hours)).ToString("00") + "h";
                }

            }
            else
            {
                // Also reached when fechaOferta equals now, so an offer starting this instant
                // shows "Empieza en 00h 00m".
                TimeSpan difference = fechaOferta.Subtract(DateTime.Now);
                //Si el tiempo que queda es menor a un dia se obtiene
                if (Math.Abs(difference.TotalHours) < 24)
                {
                    result = "Empieza en " + Math.Abs(Math.Truncate(difference.TotalHours)).ToString("00") + "h " + Math.Abs(difference.Minutes).ToString("00") + "m";
                }
                else
                {
                    double days = Math.Truncate(difference.TotalDays);
                    double hours = difference.TotalHours - Math.Truncate(days) * 24;
                    result = "Empieza en " + Math.Abs(Math.Truncate(days)).ToString("00") + "d " + Math.Abs(Math.Truncate(hours)).ToString("00") + "h";
                }

            }

            return result;
        }

        /// <summary>
        /// Transforma de metros a kilometross
        /// </summary>
        /// <param name="metros"></param>
        /// <returns></returns>
        public static string MtsToKM(double metros)
        {
            // Zero or negative meters show as 0; N1 rounds to one decimal using the current
            // culture's separators, so 1534 gives "1.5 KM" in an English culture.
            var result = metros > 0 ? metros / 1000 : 0;
            return result.ToString("N1") + " KM";
        }

        /// <summary>
        /// Both dictionaries are cleared before the request, so if it fails they stay empty; the
        /// error is only written to the console, and finally closes the loading dialog on every
        /// path.
        /// </summary>
        public static async Task ActualizarFavoritos()
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Cargando...");
                App.ofertaFavList.Clear();
                App.ofertaRestList.Clear();
                // Obtiene los restaurantes favoritos
                var lista = await GetFavoritos();
                // Para cada favorito si el objeto es una oferta lo añade a la lista de ofertas favoritas
                // si el objeto es de tipo restaurante lo añade a la lista de favoritos
                foreach (FavoritosViewModel favorito in lista)
                {
                    // A favorite holding both an offer and a restaurant is recorded in both
                    // dictionaries; for a repeated id the first favorite read keeps its entry.
                    if (favorito.Oferta != null)
                    {
                        // Añade el favorito SI NO esta en la lista
                        if (!App.ofertaFavList.ContainsKey(favorito.Oferta.Id))
                        {
                            App.ofertaFavList.Add(favorito.Oferta.Id, favorito.Id);
                        }
                    }
                    if (favorito.Restaurante != null)
                    {
                        // Añade el favorito SI NO esta en la lista
                        if (!App.ofertaRestList.ContainsKey(favorito.Restaurante.Id))
                        {
                            App.ofertaRestList.Add(favorito.Restaurante.Id, favorito.Id);
                        }
                    }
                }

                Console.WriteLine("fin actualizarfav()");
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        public static async Task<List<FavoritosViewModel>> GetFavoritos()
        {
            var resp = await RestService.CallRest(GETFAVORITOMETHOD, string.Empty, true);
            var lista = JsonConvert.DeserializeObject<List<FavoritosViewModel>>(resp);

            // Keeps only favorites whose Usuario.Id matches App.UsuarioId; errors from the call or
            // the parsing reach the caller, since this method has no try.
            return lista.Where(f => f.Usuario.Id == App.UsuarioId).ToList();
        }

        public static async Task<bool> PostFavorito(FavoritosViewModel favorito)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Cargando...");


                var json = JsonConvert.SerializeObject(favorito);
                var resp = await RestService.CallRest(GETFAVORITOMETHOD, json, false);

                // Hidden here on the normal path and again in catch, since there is no finally.
                UserDialogs.Instance.HideLoading();

                // Any non-empty response body counts as failure; its content is not inspected.
                if (resp == string.Empty)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                UserDialogs.Instance.HideLoading();
                return false;
            }
        }

        public static async Task<bool> DeleteFavorito(int id)
        {
            try
            {
                UserDialogs.Instance.ShowLoading("Cargando...");

                // The favorite id is appended to the path, e.g. 42 gives api/v1/favoritos/42.
                var resp = await RestService.CallDelete($"{GETFAVORITOMETHOD}/{id}");

                UserDialogs.Instance.HideLoading();

                if (resp == string.Empty)
                {
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                UserDialogs.Instance.HideLoading();
                return false;
            }
        }

        /// <summary>
        /// botones holds element names in a fixed order: logo, home, map, search, saved offers, so
        /// it needs at least five entries. A null or empty name skips that button; any other name
        /// must match an Image on the page. Each tap pushes a new page instance, so repeated taps
        /// stack more pages.
        /// </summary>
        public static void ConfigurarBotonera(string[] botones, Page pagina)
        {
            if (!string.IsNullOrEmpty(botones[0]))
            {
                var tapGestureRecognizerLogo = new TapGestureRecognizer();
                tapGestureRecognizerLogo.Tapped += (sender, e) =>
                {
                };
                var imgLogo = pagina.FindByName<Image>(botones[0]);
                imgLogo.GestureRecognizers.Add(tapGestureRecognizerLogo);
            }

            if (!string.IsNullOrEmpty(botones[1]))
            {
                var tapGestureRecognizerHome = new TapGestureRecognizer();
                tapGestureRecognizerHome.Tapped += (sender, e) =>
                {
                    pagina.Navigation.PushAsync(new HomePage());
                };
                var imgHome = pagina.FindByName<Image>(botones[1]);
                imgHome.GestureRecognizers.Add(tapGestureRecognizerHome);
            }

            if (!string.IsNullOrEmpty(botones[2]))
            {
                var tapGestureRecognizerMaps = new TapGestureRecognizer();
                tapGestureRecognizerMaps.Tapped += (sender, e) =>
                {
                    pagina.Navigation.PushAsync(new LocationPage(true));
                };
                var imgMap = pagina.FindByName<Image>(botones[2]);
                imgMap.GestureRecognizers.Add(tapGestureRecognizerMaps);
            }

            if (!string.IsNullOrEmpty(botones[3]))
            {
                var tapGestureRecognizerBuscar = new TapGestureRecognizer();
                tapGestureRecognizerBuscar.Tapped += (sender, e) =>
                {
                    pagina.Navigation.PushAsync(new BusquedaPorRestaurant());
                };
                var imgBuscar = pagina.FindByName<Image>(botones[3]);
                imgBuscar.GestureRecognizers.Add(tapGestureRecognizerBuscar);
            }

            if (!string.IsNullOrEmpty(botones[4]))
            {
                var tapGestureRecognizerHeart = new TapGestureRecognizer();
                tapGestureRecognizerHeart.Tapped += (sender, e) =>
                {
                    pagina.Navigation.PushAsync(new OfertasGuardadasPage(1));
                };
                var imgHeart = pagina.FindByName<Image>(botones[4]);
                imgHeart.GestureRecognizers.Add(tapGestureRecognizerHeart);
            }
        }

    }
}
