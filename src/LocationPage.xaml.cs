/*
 * Shows nearby offers on a map and lists the offers of a tapped pin in a panel at the bottom. The
 * constructor sets up the list and starts FillMapPoints without waiting for it. FillMapPoints
 * fetches offers for App.lat/App.lng and drops expired ones. It groups the offers into one
 * CustomPin per restaurant, adds a current-position pin, then places the map in mapContainer and
 * zooms it. ShowBottomPin and HideBottomPin are public and reached through the static
 * locationPageInstance. They fill or clear the list that ListHome_ItemSelected uses to open an
 * offer's detail page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Rentatia.ViewModel;
using Rentatia.Data;
using Rentatia.Controls;

using Newtonsoft.Json;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using Xamarin.Forms.PlatformConfiguration;

namespace Rentatia
{
    public partial class LocationPage : CustomBasePage
    {
        public static LocationPage locationPageInstance;
        private const string GETMAPPOINTMETHOD = "api/v1/oferta";

        public LocationPage(bool soloHoy)
        {
            InitializeComponent();

            listHome.RowHeight = 92;
            listHome.ItemTemplate = new DataTemplate(typeof(CustomMapCell));
            listHome.ItemSelected += ListHome_ItemSelected;
            lblTitulo.Text = "Ofertas por localización";

            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "", "imgRest", "imgFav" }, this);
            // This is an async void call, so the constructor goes on before the offers arrive. Any
            // failure is handled inside FillMapPoints.
            FillMapPoints(soloHoy);
            // Exposes this instance statically so other code can reach ShowBottomPin and
            // HideBottomPin.
            locationPageInstance = this;


        }

        protected override void OnAppearing()
        {
            base.OnAppearing();
            RefreshFavoritos();
        }

        private void RefreshFavoritos()
        {
            // The badge shows the combined size of the two App lists, for example 2 + 1 gives "3".
            // It is hidden when both lists are empty. Because this runs on every appearance, the
            // badge reflects changes made on other pages.
            if (App.ofertaFavList.Count + App.ofertaRestList.Count > 0)
            {
                lblContFav.IsVisible = true;
                lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
            }
            else
                lblContFav.IsVisible = false;
        }


        async void FillMapPoints(bool soloHoy)
        {
            CustomMap customMap = new CustomMap
            {
                MapType = MapType.Street,
                SelectedPin = "icon_location_rojo.png",
                UnselectedPin = "icon_location_on.png"
            };

            // Stays empty when the fetch fails or returns nothing. In that case the map still gets
            // an empty MultiplePin dictionary.
            Dictionary<int, int> counter = new Dictionary<int, int>();

            try
            {
                var result = await GetMapPoints(App.lat, App.lng);

                if (result.Count > 0)
                {
                    List<CustomPin> customPinList = new List<CustomPin>();
                    result = result.Where(v => v.TiempoLimite > DateTime.Now).ToList();
                    foreach (OfertaViewModel offer in result)
                    {
                        // Offers are grouped into pins by restaurant Id, so two restaurants with
                        // the same name each get a pin at their own position.
                        if (!customPinList.Any(p => p.Ofertas[0].RestauranteOferta.Id == offer.RestauranteOferta.Id))
                        {
                            customPinList.Add(new CustomPin
                            {
                                Pin = new Pin()
                                {
                                    Type = PinType.Place,
                                    Position = new Position(offer.RestauranteOferta.Latitud, offer.RestauranteOferta.Longitud),

                                },
                                Id = offer.RestauranteOferta.Nombre,
                                Url = offer.ImagenPrincipal.Url,
                                Ofertas = new List<OfertaViewModel> { offer }
                            });
                        }
                        else
                        {
                            customPinList.First(p => p.Ofertas[0].RestauranteOferta.Id == offer.RestauranteOferta.Id).Ofertas.Add(offer);
                        }

                    }

                    customMap.CustomPins = customPinList;

                    // Only restaurants with more than one live offer get an entry, keyed by
                    // restaurant Id. For example, Id 7 with three offers gives counter[7] = 3,
                    // while single-offer restaurants are left out.
                    foreach (var i in result.GroupBy(p => p.RestauranteOferta.Id).Where(p => p.Count() > 1).ToList())
                    {
                        counter.Add(i.Key, i.Count());
                    }

                    // The user's own position goes at index 0, marked by PinIcon = true, Id
                    // "CurPos" and an empty Url. It carries no Ofertas list.
                    customMap.CustomPins.Insert(0, new CustomPin()
                    {
                        PinIcon = true,
                        Pin = new Pin
                        {
                            Type = PinType.Place,
                            Position = new Position(App.lat, App.lng),
                        },
                        Id = "CurPos",
                        Url = string.Empty
                    });
                    // On iOS the standard Pins collection is rebuilt with one pin per offer rather
                    // than per restaurant. The user's position is inserted first, mirroring the
                    // CustomPins order.
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        customMap.Pins.Clear();
                        result = result.Where(v => v.TiempoLimite > DateTime.Now).ToList();
                        foreach (OfertaViewModel offer in result)
                        {
                            customMap.Pins.Add(new Pin
                            {
                                Label = "",
                                Type = PinType.Place,
                                Position = new Position(offer.RestauranteOferta.Latitud, offer.RestauranteOferta.Longitud),
                            });
                        }
                        customMap.Pins.Insert(0, new Pin
                        {
                            Label = "",
                            Type = PinType.Place,
                            Position = new Position(App.lat, App.lng),
                        });
                    }
                }
            }
            catch (Exception ex)
            {
                // After the alert, execution continues. The map below is still shown, centred on
                // the user, with whatever pins were set before the failure.
                await DisplayAlert("Errores", ex.Message, "OK");
            }


            mapContainer.Children.Clear();
            customMap.MultiplePin = counter;
            mapContainer.Children.Add(customMap);
            // The map is first centred on the user with a 1 km radius.
            customMap.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.lat, App.lng), Distance.FromKilometers(1)));
            customMap.SetVisibleRegion(MapSpan.FromCenterAndRadius(new Position(App.lat, App.lng), Distance.FromKilometers(1)));
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {
                // 360 / 2^13 is about 0.0439 degrees. Half a second later the map is re-spanned to
                // that width in both directions around its current centre. Returning false makes
                // the timer fire only once.
                double globeWidthInDegrees = 360.0d/Math.Pow(2.0, 13);
                customMap.MoveToRegion(new MapSpan(customMap.VisibleRegion.Center, globeWidthInDegrees, globeWidthInDegrees));
                return false;
            });
        }

        async Task<List<OfertaViewModel>> GetMapPoints(double latitud, double longitud)
        {
            // ToString follows the device culture, which may use a comma as the decimal separator.
            // The replace makes the query always use a dot, so 40,4168 is sent as "40.4168".
            string lat = latitud.ToString().Replace(",", ".");
            string lng = longitud.ToString().Replace(",", ".");
            var result = await RestService.CallRest(GETMAPPOINTMETHOD, "latitud=" + lat + "&longitud=" + lng, true);
            return JsonConvert.DeserializeObject<List<OfertaViewModel>>(result);
        }

        public void HideBottomPin()
        {
            literalContainer.IsVisible = false;
            listHome.ItemsSource = null;
        }

        public void ShowBottomPin(CustomPin customPin)
        {
            if (customPin.Ofertas.Count > 1)
            {
                // A pin with several offers gets 20 units more than the 92-unit row height, so
                // part of a second row shows and hints that the list scrolls.
                listHome.HeightRequest = 112;
            }
            else
            {
                listHome.HeightRequest = 92;
            }
            listHome.ItemsSource = customPin.Ofertas;
            literalContainer.IsVisible = true;

        }



        void ListHome_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Clearing SelectedItem at the end of this handler raises ItemSelected again with a
            // null item. This return stops that second call from navigating.
            if (((ListView)sender).SelectedItem == null)
            {
                return;
            }

            // On Android the bottom panel is closed before the detail page opens. On other
            // platforms it stays as it was.
            if (Device.RuntimePlatform == Device.Android)
            {
                HideBottomPin();
            }
            Navigation.PushAsync(new FichaOfertaPage(((OfertaViewModel)e.SelectedItem).Id));

            ((ListView)sender).SelectedItem = null;
        }
    }
}
