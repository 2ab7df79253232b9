/*
 * Loads food offers near the device from a REST endpoint, drops expired ones, lists them sorted,
 * and reloads once a minute while the page is visible. The constructor sets up the list and taps,
 * then starts GetLimits, which fills the app-wide price range from the full offer list.
 * OnAppearing subscribes to "favorito" messages and starts the timer and the first load.
 * OnDisappearing undoes both, so the two must stay paired. GetOfertas reads a new GPS position
 * only when the last one is over 10 minutes old, and its running flag makes timer ticks skip while
 * a load is in progress.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Plugin.Geolocator;
using Plugin.Geolocator.Abstractions;
using Plugin.Permissions;
using Plugin.Permissions.Abstractions;
using Rentatia.Data;
using Rentatia.Helpers;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Acr.UserDialogs;
using Newtonsoft.Json;

namespace Rentatia
{
    public partial class HomePage : CustomBasePage
    {
        const string GETOFERTAMETHOD = "api/v1/oferta";
        const string GETMAPPOINTMETHOD = "api/v1/oferta";
        const string GETTIPOCOMIDAMETHOD = "api/v1/restaurante_tipocomida";
        const string GETSERVICIOMETHOD = "api/v1/restaurante_servicio";

        /// <summary>
        /// Both flags start true. soloHoy is handed to LocationPage, and autoBusqueda decides
        /// whether OnAppearing starts the timer and the first load.
        /// </summary>
        bool soloHoy = true;
        bool autoBusqueda = true;
        MyTimer timer;
        /// <summary>
        /// Set just before the loading dialog appears and cleared in the finally block.
        /// HandleAction checks it so a tick never starts a second overlapping load.
        /// </summary>
        bool running;
        /// <summary>
        /// Starting at MinValue makes the first GetOfertas always read a position, because the gap
        /// is far above 10 minutes.
        /// </summary>
        DateTime lastPositionTime;

        public HomePage()
        {
            InitializeComponent();
            Helper.ConfigurarBotonera(new string[] { "imgNews", "", "imgMap", "imgRest", "imgFav" }, this);
            lastPositionTime = DateTime.MinValue;
            listHome.RowHeight = 150;
            listHome.ItemTemplate = new DataTemplate(typeof(CustomCell));

            #region TapGesture
            TapGestureRecognizer tapFavoritos = new TapGestureRecognizer();
            tapFavoritos.Tapped += TapFavoritos_Tapped;

            TapGestureRecognizer tapBuscar = new TapGestureRecognizer();
            tapBuscar.Tapped += TapBuscar_Tapped;
            imgBuscar.GestureRecognizers.Add(tapBuscar);
            listHome.ItemSelected += ListHome_ItemSelected;
            #endregion

            GetLimits();
        }

        #region private methods
        /// <summary>
        /// Only offers of type Valor count. If there are none, Min throws
        /// InvalidOperationException, which the catch shows as an alert, and App.precioMin and
        /// App.precioMax keep their old values.
        /// </summary>
        private async void GetLimits()
        {
            try
            {
                var list = await GetOfertasAll();

                App.precioMin = list.Where(o => o.TipoOferta == TipoOferta.Valor).Min(o => o.OfertaEconomicaValor);
                App.precioMax = list.Where(o => o.TipoOferta == TipoOferta.Valor).Max(o => o.OfertaEconomicaValor);
            }
            catch (Exception ex)
            {
                await DisplayAlert("Error", ex.Message, "Aceptar");                
            }
        }

        private async Task RefreshFavoritos()
        {
            await Helper.ActualizarFavoritos();
            // The badge shows the two lists added together. For example, 2 saved offers and 3
            // favourite restaurants show "5", and a total of zero hides it.
            if (App.ofertaFavList.Count + App.ofertaRestList.Count > 0)
            {
                lblContFav.IsVisible = true;
                lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
            }
            else
                lblContFav.IsVisible = false;
        }

        private async Task<List<Restaurante_TipoComidaModel>> GetTipoComida()
        {
            var data = await RestService.CallRest(GETTIPOCOMIDAMETHOD, string.Empty, true);
            var list = JsonConvert.DeserializeObject<List<Restaurante_TipoComidaModel>>(data).ToList();

            return list;
        }

        private async Task<List<Restaurante_ServicioModel>> GetServicios()
        {
            var data = await RestService.CallRest(GETSERVICIOMETHOD, string.Empty, true);
            var list = JsonConvert.DeserializeObject<List<Restaurante_ServicioModel>>(data).ToList();

            return list;
        }

        void ListHome_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem below raises ItemSelected again with null. This guard ends
            // that second call, and the clearing lets the same row be tapped again.
            if (((ListView)sender).SelectedItem == null)
                return;

            Navigation.PushAsync(new FichaOfertaPage(((OfertaViewModel)e.SelectedItem).Id));

            ((ListView)sender).SelectedItem = null;
        }
        #endregion

        #region override methods
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // Subscribed here and removed in OnDisappearing, so the badge refreshes on "favorito"
            // only while the page is shown.
            MessagingCenter.Subscribe<App>
                (this, "favorito", (sender) =>
                {
                    RefreshFavoritos();
                });

            if (autoBusqueda)
            {
                // A fresh timer is made on each appearance, because OnDisappearing stops the
                // previous one and sets it to null.
                timer = new MyTimer(TimeSpan.FromMinutes(1), HandleAction, true);
                timer.Start();
                GetOfertas();
            }
        }
        protected override void OnDisappearing()
        {
            base.OnDisappearing();
            if (timer != null)
            {
                timer.Stop();
                timer = null;
            }
            MessagingCenter.Unsubscribe<App>(this, "favorito");
        }
        #endregion

        #region metodos privados

        async Task GetOfertas()
        {
            try
            {
                var locator = CrossGeolocator.Current;
                locator.DesiredAccuracy = 1000;

                // Settings.Gps becomes 1 after a successful fix further down. Until then this
                // check is skipped and the code goes straight to the permission request.
                if (Settings.Gps == 1)
                {
                    if (!locator.IsGeolocationAvailable || !locator.IsGeolocationEnabled)
                    {
                        await DisplayAlert("Error", "La geolocalización no está habilitada en el dispositivo.", "Aceptar");
                        return;
                    }
                }

                // RefreshFavoritos shows and hides the loading dialog itself, so this one comes
                // after it and stays up while the offers are fetched.
                await RefreshFavoritos();

                UserDialogs.Instance.ShowLoading("Cargando...");

                running = true;

                // With the last fix 12 minutes old, 12 > 10 and a new position is read. At 5
                // minutes the stored App.lat and App.lng are reused.
                if (DateTime.Now.Subtract(lastPositionTime).TotalMinutes > 10)
                {

                    var status = await CrossPermissions.Current.CheckPermissionStatusAsync(Permission.Location);
                    if (status != PermissionStatus.Granted)
                    {
                        await CrossPermissions.Current.ShouldShowRequestPermissionRationaleAsync(Permission.Location);
                        var results = await CrossPermissions.Current.RequestPermissionsAsync(Permission.Location);
                        status = results[Permission.Location];
                    }

                    // If permission is still not granted, no position is read and the request
                    // below uses whatever App.lat and App.lng already hold.
                    if (status == PermissionStatus.Granted)
                    {
                        var position = await locator.GetPositionAsync(null, null, false);
                        App.lat = position.Latitude;
                        App.lng = position.Longitude;
                        Settings.Gps = 1;
                        lastPositionTime = DateTime.Now;
                    }
                }

                // ToString follows the current culture, so a decimal comma such as "40,4" becomes
                // "40.4" before it goes into the query string.
                var lat = App.lat.ToString().Replace(",", ".");
                var lng = App.lng.ToString().Replace(",", ".");

                var data = await RestService.CallRest(GETOFERTAMETHOD, "latitud=" + lat + "&longitud=" + lng, true);
                var list = JsonConvert.DeserializeObject<List<OfertaViewModel>>(data).ToList();

                // Expired offers are removed first. The rest are sorted by nearest deadline, with
                // ties broken by FechaOferta and then by Distancia.
                list = list.Where(o => o.TiempoLimite > DateTime.Now).ToList();
                list = list
                    .OrderBy(o => o.TiempoLimite)
                    .ThenBy(o => o.FechaOferta)
                    .ThenBy(o => o.Distancia).ToList();

                listHome.ItemsSource = list;
                lblSinResultados.IsVisible = list.Count == 0;
            }
            catch (Exception ex)
            {
                await DisplayAlert("Errores", ex.Message, "OK");
            }
            finally
            {
                // The finally block also runs on the early return after the geolocation alert,
                // where HideLoading is called without a loading dialog having been shown.
                running = false;
                UserDialogs.Instance.HideLoading();
            }
        }

        //Evento en cada minuto
        void HandleAction()
        {
            if (running)
                return;

            // GetOfertas updates controls, so it is sent to the UI thread whatever thread the
            // timer calls back on.
            Device.BeginInvokeOnMainThread(async () =>
            {
                await GetOfertas();
            });
        }
        #endregion

        #region events
        async void Tap_Tapped(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new LocationPage(soloHoy));
        }

        async void TapFavoritos_Tapped(object sender, EventArgs e)
        {
            // Cancelling returns "Cancelar" and dismissing may return null. Neither matches, so
            // nothing happens. The argument 1 or 2 tells OfertasGuardadasPage which list to open.
            var resp = await DisplayActionSheet("Favoritos", "Cancelar", null, "Ofertas guardadas", "Restaurantes favoritos");
            if (resp == "Ofertas guardadas")
                await this.Navigation.PushAsync(new OfertasGuardadasPage(1));
            else if (resp == "Restaurantes favoritos")
                await this.Navigation.PushAsync(new OfertasGuardadasPage(2));
        }

        async void TapBuscar_Tapped(object sender, EventArgs e)
        {
            await this.Navigation.PushAsync(new BusquedaPorOfertaPage());
        }

        async Task<List<OfertaViewModel>> GetOfertasAll()
        {
            // With no coordinates the endpoint is asked for every offer. Unlike GetOfertas,
            // expired offers are not filtered out here, and GetLimits uses this result as it
            // comes.
            var data = await RestService.CallRest(GETOFERTAMETHOD, string.Empty, true);
            var list = JsonConvert.DeserializeObject<List<OfertaViewModel>>(data);

            return list;
        }

        #endregion
    }
}
