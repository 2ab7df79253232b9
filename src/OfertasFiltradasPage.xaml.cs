/*
 * Shows the offers that match a FiltroBusqueda given at construction, and defines DistanceHelper
 * for distances between two coordinates. Each time the page appears, GetData loads food-type
 * pairings, service pairings and every offer near App.lat/App.lng from the REST service. It
 * narrows them in memory by the filter, sorts them and binds them to listHome. Tapping a row
 * pushes that offer's detail page, and the back image pops this page. The favorites badge is
 * refreshed on appearing and on each "favorito" message, and leaving the page sends "contador".
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rentatia.Data;
using Rentatia.ViewModel;
using Xamarin.Forms;

namespace Rentatia
{
    public partial class OfertasFiltradasPage : CustomBasePage
    {
        /// <summary>
        /// Relative REST paths passed to RestService.CallRest; only the offers call sends a query
        /// string, the user's latitude and longitude.
        /// </summary>
        const string GETOFERTAMETHOD = "api/v1/oferta";
        const string GETMAPPOINTMETHOD = "api/v1/oferta";
        const string GETTIPOCOMIDAMETHOD = "api/v1/restaurante_tipocomida";
        const string GETSERVICIOMETHOD = "api/v1/restaurante_servicio";

        /// <summary>
        /// Criteria from the constructor; OnAppearing reruns GetData with them whenever they are
        /// not null.
        /// </summary>
        FiltroBusqueda filtroBusqueda;

        public OfertasFiltradasPage(FiltroBusqueda arg)
        {
            InitializeComponent();

            this.filtroBusqueda = arg;

            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "imgRest", "imgFav" }, this);

            listHome.RowHeight = 150;
            listHome.ItemTemplate = new DataTemplate(typeof(CustomCell));
            listHome.ItemSelected += ListHome_ItemSelected;

            lblTitulo.Text = "Ofertas encontradas";
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                Navigation.PopAsync();
            };
            imgBack.GestureRecognizers.Add(tap);
        }

        /// <summary>
        /// The badge counts favorite offers plus favorite restaurants; with a total of zero the
        /// label is hidden rather than showing 0.
        /// </summary>
        void RefreshFavoritos()
        {
            if (App.ofertaFavList.Count + App.ofertaRestList.Count > 0)
            {
                lblContFav.IsVisible = true;
                lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
            }
            else
            {
                lblContFav.IsVisible = false;
            }
        }

        /// <summary>
        /// Fetches every restaurant/food-type pairing unfiltered; GetData narrows it to the
        /// selected ids.
        /// </summary>
        private async Task<List<Restaurante_TipoComidaModel>> GetTipoComida()
        {
            var myJsonResponse = await RestService.CallRest(GETTIPOCOMIDAMETHOD, string.Empty, true);
            var response = JsonConvert.DeserializeObject<List<Restaurante_TipoComidaModel>>(myJsonResponse);
            return response.ToList();
        }

        private async Task<List<Restaurante_ServicioModel>> GetServicios()
        {
            var myJsonResponse = await RestService.CallRest(GETSERVICIOMETHOD, string.Empty, true);
            var response = JsonConvert.DeserializeObject<List<Restaurante_ServicioModel>>(myJsonResponse);
            return response.ToList();
        }

        private async Task<List<OfertaViewModel>> GetOfertasAll()
        {
            // "N6" formats with the current culture, so a comma decimal separator is replaced with
            // a dot, e.g. -12,046400 becomes -12.046400; coordinates stay under 1000, so no group
            // separators appear.
            var myJsonResponse = await RestService.CallRest(GETOFERTAMETHOD, "latitud=" + App.lat.ToString("N6").Replace(",", ".") + "&longitud=" + App.lng.ToString("N6").Replace(",", "."), true);
            var response = JsonConvert.DeserializeObject<List<OfertaViewModel>>(myJsonResponse);
            return response;
        }


        void ListHome_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            if (((ListView)sender).SelectedItem == null)
            {
                return;
            }
            else
            {
                // Clearing the selection raises ItemSelected again with a null item, which the
                // early return absorbs; it also lets the same row be tapped again later.
                Navigation.PushAsync(new FichaOfertaPage((e.SelectedItem as OfertaViewModel).Id));
                ((ListView)sender).SelectedItem = null;
            }
        }

        /// <summary>
        /// The filter steps run in order on one list, each with ToList, so every later step sees
        /// only survivors; any failure in the REST calls or filtering is shown in an alert, and the
        /// loading dialog is always hidden.
        /// </summary>
        private async void GetData(FiltroBusqueda arg)
        {
            UserDialogs.Instance.ShowLoading("Cargando...");
            try
            {
                var listTipoComida = await GetTipoComida();
                // Keeps pairings whose food type is selected; an empty selection empties this
                // list, which below means no food-type restriction at all.
                listTipoComida = listTipoComida.Where(l => arg.TipoComida.Contains(l.TipoComida.Id)).ToList();

                var listServicio = await GetServicios();
                listServicio = listServicio.Where(l => arg.Servicio.Contains(l.Servicio.Id)).ToList();

                var listOfertas = await GetOfertasAll();
                // Offers whose limit is not later than the local current time are dropped.
                listOfertas = listOfertas.Where(o=>o.TiempoLimite > DateTime.Now).ToList();

                // A proximity search compares the server-supplied Distancia against
                // DistanciaEnMts; otherwise city and district must match exactly, and only when
                // given.
                if (arg.OfertaCerca)
                {
                    listOfertas = listOfertas.Where(l => l.Distancia <= arg.DistanciaEnMts).ToList();
                }
                else
                {
                    if (!string.IsNullOrEmpty(arg.Ciudad))
                        listOfertas = listOfertas.Where(l => l.RestauranteOferta.Ciudad.Equals(arg.Ciudad)).ToList();

                    if (!string.IsNullOrEmpty(arg.Distrito))
                        listOfertas = listOfertas.Where(l => l.RestauranteOferta.Distrito.Equals(arg.Distrito)).ToList();
                }

                // string.Contains is ordinal, so the name match is case-sensitive.
                if (!string.IsNullOrEmpty(arg.TextoBusqueda))
                    listOfertas = listOfertas.Where(l => l.RestauranteOferta.Nombre.Contains(arg.TextoBusqueda)).ToList();

                listOfertas = listOfertas.Where(l => l.TipoOferta.Equals(arg.TipoOferta)).ToList();

                // For Valor the range is inclusive, e.g. min 10 and max 50 keep values 10 through
                // 50; any other type keeps only values strictly above SliderMax, so 50 is then
                // dropped.
                if (arg.TipoOferta == TipoOferta.Valor)
                {
                    listOfertas = listOfertas.Where(l => l.OfertaEconomicaValor >= arg.SliderMin && l.OfertaEconomicaValor <= arg.SliderMax).ToList();
                }
                else
                {
                    listOfertas = listOfertas.Where(l => l.OfertaEconomicaValor > arg.SliderMax).ToList();
                }

                // With both kinds selected, the inner join on restaurant id keeps restaurants that
                // have a selected food type and a selected service; repeated ids from the join do
                // not matter to Any.
                if (listServicio.Count > 0 && listTipoComida.Count > 0)
                {
                    var filteredRest = listTipoComida.Join(listServicio, tc => tc.Restaurante.Id, s => s.Restaurante.Id, (tipocomida, servicio) => new
                    {
                        Id = tipocomida.Restaurante.Id
                    }).ToList();

                    listOfertas = listOfertas.Where(l => filteredRest.Any(f => f.Id == l.RestauranteOferta.Id)).ToList();
                }
                else if (listServicio.Count > 0)
                    listOfertas = listOfertas.Where(l => listServicio.Any(f => f.Restaurante.Id == l.RestauranteOferta.Id)).ToList();
                else if (listTipoComida.Count > 0)
                    listOfertas = listOfertas.Where(l => listTipoComida.Any(f => f.Restaurante.Id == l.RestauranteOferta.Id)).ToList();

                App.countFiltro = listOfertas.Count;
                // Soonest deadline first, then earlier start date, then nearer distance.
                listHome.ItemsSource = listOfertas.OrderBy(o => o.TiempoLimite).ThenBy(o => o.FechaOferta).ThenBy(o => o.Distancia).ToList();
                lblSinResultados.IsVisible = listOfertas.Count == 0;
            }
            catch (Exception x)
            {
                await DisplayAlert("Errores", x.Message, "OK");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Keeps the favorites badge in step when an App publishes "favorito" while this page
            // is shown.
            MessagingCenter.Subscribe<App>(this, "favorito", (sender) =>
            {
                RefreshFavoritos();
            });

            if (filtroBusqueda != null)
                GetData(filtroBusqueda);

            RefreshFavoritos();
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            // Sends "contador" with the current App as sender whenever this page leaves the
            // screen.
            MessagingCenter.Send((App)Xamarin.Forms.Application.Current, "contador");
        }
    }

    public static class DistanceHelper
    {
        /// <summary>
        /// Uses the spherical law of cosines on degree inputs: the cosine of the central angle is
        /// built from both latitudes and the longitude gap, then turned back into an angle in
        /// degrees.
        /// </summary>
        public static double GetDistance(double lat1, double lon1, double lat2, double lon2, char unit)
        {
            double theta = lon1 - lon2;
            double dist = Math.Sin(deg2rad(lat1)) * Math.Sin(deg2rad(lat2)) + Math.Cos(deg2rad(lat1)) * Math.Cos(deg2rad(lat2)) * Math.Cos(deg2rad(theta));
            // Rounding can push the cosine slightly above 1 for identical points, so it is capped
            // at 1, where Acos gives 0 instead of NaN.
            dist = Math.Acos(Math.Min(dist, 1));
            dist = rad2deg(dist);
            // The arc in degrees times 60 * 1.1515 gives the base distance; 'K' and 'N' rescale
            // it, and any other unit character returns it unscaled.
            dist = dist * 60 * 1.1515;
            if (unit == 'K')
            {
                dist = dist * 1.609344;
            }
            else if (unit == 'N')
            {
                dist = dist * 0.8684;
            }
            return (dist);
        }

        private static double deg2rad(double deg)
        {
            return (deg * Math.PI / 180.0);
        }

        private static double rad2deg(double rad)
        {
            return (rad / Math.PI * 180.0);
        }
    }
}
