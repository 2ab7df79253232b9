/*
 * Builds an offer-search screen: it styles its labels, loads food-type and service choices from
 * the REST API into tappable icon rows, and draws a map of nearby offers that is rebuilt whenever
 * the distance slider is released. The selected food-type and service ids live in two lists. The
 * icon tap handlers edit these lists, and the icon loaders read them to draw each choice checked
 * or unchecked. A price switch turns the range slider between a price range and a minimum
 * discount. Applying copies every choice into App.filtro and opens the results page, and loading
 * the last search reads App.filtro back and reloads the icons.
 */
using Acr.UserDialogs;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Rentatia.Data;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;

namespace Rentatia
{
    public partial class BusquedaPorOfertaPage : CustomBasePage
    {
        /// <summary>
        /// Set to the newest page in the constructor; being public and static, it lets code outside
        /// the page reach this instance, for example to call AsignarParametroCiudad.
        /// </summary>
        public static BusquedaPorOfertaPage busquedaPorOfertaPage;

        /// <summary>
        /// City and district picked for the search; null until set, and btnApply_Clicked stores a
        /// null or empty value as an empty string.
        /// </summary>
        string ciudad;
        string distrito;
        /// <summary>
        /// Ids of the checked food types and services. The tap handlers add and remove ids, and
        /// GetTipoComida and GetServicios read them to draw each icon checked or not, so they must
        /// hold the wanted selection before those loaders run.
        /// </summary>
        List<int> listTipoComida;
        List<int> listServicios;

        /// <summary>
        /// Relative API paths handed to RestService.CallRest; only the offer path gets a query
        /// string, built in GetMapPoints.
        /// </summary>
        const string GETTIPOCOMIDAMETHOD = "api/v1/tipocomida";
        const string GETSERVICIOMETHOD = "api/v1/servicio";
        const string GETMAPPOINTMETHOD = "api/v1/oferta";

        public BusquedaPorOfertaPage()
        {
            InitializeComponent();
            lblTitulo.Text = "Búsqueda de ofertas";

            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "imgRest", "imgFav" }, this);

            // Tapping the back image pops this page off the navigation stack.
            var tapGestureRecognizer = new TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                Navigation.PopAsync();
            };
            imgBack.GestureRecognizers.Add(tapGestureRecognizer);

            lblOfertasCerca.Text = "Buscar ofertas cerca de mi";
            lblOfertasCerca.FontFamily = "Montserrat-Regular";
            lblOfertasCerca.TextColor = Color.Black;
            lblOfertasCerca.FontSize = 18;

            lblCargaAnterior.Text = "Cargar mi última búsqueda";
            lblCargaAnterior.FontFamily = "Montserrat-Regular";
            lblCargaAnterior.TextColor = Color.FromHex("#784dc3");
            lblCargaAnterior.FontSize = 18;

            lblPrecio.Text = "Precio";
            lblPrecio.FontFamily = "Montserrat-Regular";
            lblPrecio.TextColor = Color.Black;
            lblPrecio.FontSize = 18;

            lblDistanciaMax.Text = "Distancia máxima (Km)";
            lblDistanciaMax.FontFamily = "Montserrat-Regular";
            lblDistanciaMax.TextColor = Color.Black;
            lblDistanciaMax.FontSize = 18;

            lblResultados.Text = " resultados disponibles";
            lblResultados.FontFamily = "Montserrat-Regular";
            lblResultados.TextColor = Color.Black;
            lblResultados.FontSize = 20;

            // The counter starts at 0 and changes only when App sends the "contador" message
            // subscribed below.
            lblContador.Text = "0";
            lblContador.FontFamily = "Montserrat-Regular";
            lblContador.TextColor = Color.FromHex("#784dc3");
            lblContador.FontSize = 20;

            lblCiudad.Text = "¿En qué Ciudad?";
            lblCiudad.FontFamily = "Montserrat-Regular";
            lblCiudad.TextColor = Color.Black;
            lblCiudad.FontSize = 17;

            lblCiudadSel.FontFamily = "Montserrat-Regular";
            lblCiudadSel.FontSize = 16;

            lblDistrito.Text = "¿En qué Distrito?";
            lblDistrito.FontFamily = "Montserrat-Regular";
            lblDistrito.TextColor = Color.Black;
            lblDistrito.FontSize = 17;

            lblDistritoSel.FontFamily = "Montserrat-Regular";
            lblDistritoSel.FontSize = 16;

            lblTipoComida.Text = "Tipos de Comida";
            lblTipoComida.FontFamily = "Montserrat-Regular";
            lblTipoComida.TextColor = Color.Black;
            lblTipoComida.FontSize = 18;

            lblTipoServicio.Text = "Servicios Disponibles";
            lblTipoServicio.FontFamily = "Montserrat-Regular";
            lblTipoServicio.TextColor = Color.Black;
            lblTipoServicio.FontSize = 18;

            TapGestureRecognizer tapCiudad = new TapGestureRecognizer();
            tapCiudad.Tapped += Tap_Tapped;
            stackCiudad.GestureRecognizers.Add(tapCiudad);

            TapGestureRecognizer tapDistrito = new TapGestureRecognizer();
            tapDistrito.Tapped += TapDistrito_Tapped;
            stackDistrito.GestureRecognizers.Add(tapDistrito);

            TapGestureRecognizer tapAnterior = new TapGestureRecognizer();
            tapAnterior.Tapped += TapCargaAnterior_Tapped;
            lblCargaAnterior.GestureRecognizers.Add(tapAnterior);

            // Price mode starts with the slider spanning the full App.precioMin to App.precioMax
            // range, both thumbs at the ends.
            RangeSlider.LowerValue = (float)App.precioMin;
            RangeSlider.UpperValue = (float)App.precioMax;
            RangeSlider.MinimumValue = (float)App.precioMin;
            RangeSlider.MaximumValue = (float)App.precioMax;
            // Releasing the distance thumb rebuilds the map with the new radius in km;
            // Convert.ToInt32 rounds the float, so 12.6 becomes 13.
            RangeSliderDistancia.DragCompleted += (s, e) => 
            {
                FillMapPoints(Convert.ToInt32(((Xamarin.RangeSlider.Forms.RangeSlider)s).UpperValue));
            };

            busquedaPorOfertaPage = this;

            listTipoComida = new List<int>();
            listServicios = new List<int>();

            // The switch shows either the map or the city and district choices, never both at
            // once.
            swOfertasCerca.Toggled += (s, e) => 
            {
                mapStack.IsVisible = swOfertasCerca.IsToggled;
                direccionStack.IsVisible = !swOfertasCerca.IsToggled;
            };

            RangeSliderDistancia.FormatLabel = FormatDistancia;

            RangeSlider.FormatLabel = FormatPrecios;
            // Discount mode hides the lower thumb and resets the slider to 0–100 with the upper
            // thumb at 5, so only a minimum discount is chosen; switching back restores the full
            // price range and swaps the highlighted label. Any earlier slider position is lost
            // either way.
            swPrecio.Toggled += (s, e) => 
            {
                if (swPrecio.IsToggled)
                {
                    RangeSlider.MinThumbHidden = true;
                    RangeSlider.MaxThumbHidden = false;
                    lblPrecio.Text = "Descuento";
                    RangeSlider.FormatLabel = FormatDescuentos;
                    RangeSlider.LowerValue = 0;
                    RangeSlider.UpperValue = 5;
                    RangeSlider.MinimumValue = 0;
                    RangeSlider.MaximumValue = 100;
                    lblPrecioDto.TextColor = Color.FromHex("#784dc3");
                    lblPrecioValor.TextColor = Color.Silver;
                }
                else 
                {
                    RangeSlider.MinThumbHidden = false;
                    RangeSlider.MaxThumbHidden = false;
                    lblPrecio.Text = "Precio";
                    RangeSlider.FormatLabel = FormatPrecios;
                    RangeSlider.LowerValue = (float)App.precioMin;
                    RangeSlider.UpperValue = (float)App.precioMax;
                    RangeSlider.MinimumValue = (float)App.precioMin;
                    RangeSlider.MaximumValue = (float)App.precioMax;
                    lblPrecioValor.TextColor = Color.FromHex("#784dc3");
                    lblPrecioDto.TextColor = Color.Silver;
                }
            };

            // Neither call is awaited: the food-type and service icons and the 50 km map load
            // alongside the rest of the constructor.
            GetData();
            FillMapPoints(50);

            // Removing this page's subscription first keeps at most one handler for the message;
            // each "contador" message from App puts App.countFiltro in the counter label.
            MessagingCenter.Unsubscribe<App>(this, "contador");
            MessagingCenter.Subscribe<App>(this, "contador", (sender) => 
            {
                lblContador.Text = App.countFiltro.ToString();
            });

            RefreshFavoritos();
        }

        /// <summary>
        /// The favourite badge shows the combined size of both favourite lists, e.g. 2 offers plus
        /// 1 restaurant gives "3", and is hidden when both are empty.
        /// </summary>
        private void RefreshFavoritos() 
        {
            if (App.ofertaFavList.Count + App.ofertaRestList.Count > 0)
            {
                this.lblContFav.IsVisible = true;
                this.lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
            }
            else
            {
                this.lblContFav.IsVisible = false;
            }

        }

        /// <summary>
        /// Math.Round rounds half to even, so 12.6 reads "13 Km" and 2.5 reads "2 Km".
        /// </summary>
        private string FormatDistancia(Xamarin.RangeSlider.Common.Thumb thumb, float val) 
        {
            return string.Format("{0} Km", Math.Round(val));
        }

        /// <summary>
        /// Truncates rather than rounds, so 12.9 reads "S/. 12".
        /// </summary>
        private string FormatPrecios(Xamarin.RangeSlider.Common.Thumb thumb, float val) 
        {
            return string.Format("S/. {0}", Math.Truncate((decimal)val));
        }

        private string FormatDescuentos(Xamarin.RangeSlider.Common.Thumb thumb, float val) 
        {
            string text = string.Empty;
            if (thumb == Xamarin.RangeSlider.Common.Thumb.Upper) 
            {
                // Only the upper thumb, the one shown, gets a percentage label, e.g. "Más de 20%".
                // The hidden lower one gets a blank.
                text = string.Format("Más de {0}%", Math.Truncate((decimal)val));
            }
            else 
            {
                text = " ";
            }
            return text;
        }

        /// <summary>
        /// Both loaders run concurrently and each appends its controls when its response arrives.
        /// The loading dialog stays until both are done, and a failure is shown as an alert.
        /// </summary>
        async void GetData()
        {
            UserDialogs.Instance.ShowLoading("Cargando...");

            try
            {
                // Awaiting WhenAll rethrows only the first exception among the failed loaders, so
                // only that message reaches the alert; controls added by a loader that succeeded
                // stay on screen.
                await System.Threading.Tasks.Task.WhenAll(GetTipoComida(), GetServicios());
            }
            catch (Exception ex)
            {
                await DisplayAlert("Errores", ex.Message, "OK");
            }

            // Reached after success or after the alert is dismissed.
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// Builds a fresh map on every call and swaps it into mapContainer, so pins from an earlier
        /// radius never linger. Offers are fetched around App.lat and App.lng within distancia km.
        /// </summary>
        async void FillMapPoints(int distancia)
        {
            CustomMap map = new CustomMap()
            {
                Readonly = true,
                MapType = MapType.Street,
                UnselectedPin = "icon_location_on.png",
            };

            try
            {                
                UserDialogs.Instance.ShowLoading("Cargando...");
                var points = (await GetMapPoints(App.lat, App.lng, distancia)).ToList();
                // Keeps only offers whose time limit is still in the future.
                points = points.Where(p => p.TiempoLimite > DateTime.Now).ToList();
                if (points.Count > 0)
                {
                    map.Pins.Clear();
                    // One custom pin per offer, carrying the restaurant's position and name, the
                    // offer's main image and the offer itself.
                    map.CustomPins = new List<CustomPin>(points.Select(v => 
                    {
                        return new CustomPin()
                        {
                            Pin = new Pin()
                            {
                                Type = PinType.Place,
                                Position = new Position(v.RestauranteOferta.Latitud, v.RestauranteOferta.Longitud)
                            },
                            Id = v.RestauranteOferta.Nombre,
                            Url = v.ImagenPrincipal.Url,
                            Ofertas = new List<OfertaViewModel>() { v },
                        };
                    }).ToList());
                    // The user's own position is added last as an icon pin with the id "CurPos".
                    map.CustomPins.Add(new CustomPin()
                    {
                        PinIcon = true,
                        Pin = new Pin()
                        {
                            Type = PinType.Place,
                            Position = new Position(App.lat, App.lng)
                        },
                        Id = "CurPos",
                        Url = string.Empty,
                    });
                    // On iOS the plain Pins collection is filled as well, with one pin per live
                    // offer plus the user's position.
                    if (Device.RuntimePlatform == Device.iOS)
                    { 
                        // Marcadores para iOS
                        map.Pins.Clear();
                        points = points.Where(p => p.TiempoLimite > DateTime.Now).ToList();
                        foreach (var p in points)
                            map.Pins.Add(new Pin()
                            {
                                Label = string.Empty,
                                Type = PinType.Place,
                                Position = new Position(p.RestauranteOferta.Latitud, p.RestauranteOferta.Longitud)
                            });
                        map.Pins.Add(
                            new Pin()
                            {
                                Label = string.Empty,
                                Type = PinType.Place,
                                Position = new Position(App.lat, App.lng)
                            });
                    }
                }
                else
                {
                    // With no live offers the map shows only the user's position pin.
                    map.Pins.Clear();
                    map.CustomPins = new List<CustomPin>();
                    map.CustomPins.Add(new CustomPin()
                    {
                        PinIcon = true,
                        Pin = new Pin()
                        {
                            Type = PinType.Place,
                            Position = new Position(App.lat, App.lng)
                        },
                        Id = "CurPos",
                        Url = string.Empty,
                    });
                    if (Device.RuntimePlatform == Device.iOS)
                    {
                        // Marcadores para iOS
                        map.Pins.Clear();
                        map.Pins.Add(
                            new Pin()
                            {
                                Label = string.Empty,
                                Type = PinType.Place,
                                Position = new Position(App.lat, App.lng)
                            });
                    }
                }                
                mapContainer.Children.Clear();
                mapContainer.Children.Add(map);

                // Centres on the user at a 500 m radius at once; the delayed step below then
                // widens the view to suit distancia.
                map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(App.lat, App.lng), Distance.FromMeters(500)));
                map.SetVisibleRegion(MapSpan.FromCenterAndRadius(new Position(App.lat, App.lng), Distance.FromMeters(500)));
                // Runs once, since returning false stops the timer. zoomRadius is 360 / 2^zoom
                // degrees: for 50 km, ReturnZoom gives 14 and the span is 360 / 16384, about 0.022
                // degrees each way. The map stack is hidden here, after the zoom, when the
                // near-offers switch is off.
                Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
                {
                    double zoomRadius = 360 / Math.Pow(2, ReturnZoom(distancia));
                    map.MoveToRegion(new MapSpan(map.VisibleRegion.Center, zoomRadius, zoomRadius));
                    if(!swOfertasCerca.IsToggled)
                        mapStack.IsVisible = false;
                    return false;
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a failed request or an unreadable reply, is shown as an
                // alert; the finally block hides the loading dialog in every case.
                await DisplayAlert("Errores", ex.Message, "OK");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        private async System.Threading.Tasks.Task<List<OfertaViewModel>> GetMapPoints(double latitud, double longitud, int distancia)
        {
            // double.ToString follows the current culture, which may use a comma as decimal
            // separator, so commas are turned into dots for the query.
            var latitude = latitud.ToString().Replace(",", ".");
            var longitude = longitud.ToString().Replace(",", ".");
            // The radius goes in metres: 5 km at latitude -12,05 gives
            // DistanciaEnMts=5000&latitud=-12.05.
            var parametros = $"DistanciaEnMts={distancia * 1000}&latitud={latitude}&longitud={longitude}";
            var detalles = JsonConvert.DeserializeObject<List<OfertaViewModel>>(
                await RestService.CallRest(GETMAPPOINTMETHOD, parametros, true));
            return detalles;
        }

        async System.Threading.Tasks.Task GetServicios()
        {
            // Each service becomes a 45×45 icon followed by a 5-wide spacer in one horizontal row
            // appended to stackServicios; the loader only appends, so callers clear the stack
            // before reloading.
            var serviciosJson = await RestService.CallRest(GETSERVICIOMETHOD, string.Empty, true);
            var allServicios = JsonConvert.DeserializeObject<List<ServicioViewModel>>(serviciosJson).ToList();
            StackLayout stackCont2 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                VerticalOptions = LayoutOptions.End,
                Spacing = 0,
                HeightRequest = 50,
            };
            foreach (var servicio in allServicios)
            {
                Image iconServicio = new Image();
                // The icon URL's "-on-" part becomes "-check-" for a selected service or "-off-"
                // otherwise; the tap handler later reads that marker to know the current state.
                if (listServicios.Contains(servicio.Id))
                    iconServicio.Source = servicio.Icono.Url.Replace("-on-", "-check-");
                else
                    iconServicio.Source = servicio.Icono.Url.Replace("-on-", "-off-");
                iconServicio.WidthRequest = 45;
                iconServicio.HeightRequest = 45;
                iconServicio.VerticalOptions = LayoutOptions.End;
                var line = new StackLayout()
                {
                    WidthRequest = 5,
                };
                var iconCheck = new TapGestureRecognizer();
                iconCheck.CommandParameter = servicio.Id;
                iconCheck.Tapped += (sender, e) => 
                {
                    // The cast relies on the source having been set from an absolute web URL
                    // string, which Xamarin.Forms turns into a UriImageSource. A file name
                    // containing "-off-" means unchecked, so the tap checks it and adds the id;
                    // otherwise it unchecks it and removes the id. The new sources are cached for
                    // seven days.
                    var uri = ((UriImageSource)iconServicio.Source).Uri;
                    string fileName = Path.GetFileName(uri.LocalPath);
                    // The service id comes from the recognizer's CommandParameter, set to servicio.Id
                    // when the icon was created.
                    int id = Convert.ToInt32(((TappedEventArgs)e).Parameter);
                    if (fileName.Contains("-off-"))
                    {
                        iconServicio.Source = new UriImageSource()
                        {
                            Uri = new Uri(uri.AbsoluteUri.Replace("-off-", "-check-")),
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(7, 0, 0, 0)
                        };
                        listServicios.Add(id);
                    }
                    else
                    {
                        iconServicio.Source = new UriImageSource()
                        {
                            Uri = new Uri(uri.AbsoluteUri.Replace("-check-", "-off-")),
                            CachingEnabled = true,
                            CacheValidity = new TimeSpan(7, 0, 0, 0)
                        };
                        listServicios.Remove(id);
                    }
                };
                iconServicio.GestureRecognizers.Add(iconCheck);
                stackCont2.Children.Add(iconServicio);
                stackCont2.Children.Add(line);                
            }
            stackServicios.Children.Add(stackCont2);
        }

        /// <summary>
        /// Lays the food types out in rows of up to three ButtonCheck controls inside a vertical
        /// stack appended to stackTipoComida; like GetServicios it only appends.
        /// </summary>
        async System.Threading.Tasks.Task GetTipoComida()
        {            
            int count = 0;
            var tiposJson = await RestService.CallRest(GETTIPOCOMIDAMETHOD, string.Empty, true);
            var allTipos = JsonConvert.DeserializeObject<List<TipoComidaViewModel>>(tiposJson).ToList();
            StackLayout stackCont1 = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
            };
            StackLayout stackCont2 = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.StartAndExpand,
                HeightRequest = 30,
            };
            foreach (var tipo in allTipos)
            {
                bool checkValue = false;
				if (listTipoComida.Contains(tipo.Id))
                {
                    checkValue = true;
                }
                if (tipo.Icono != null)
                {
                    // A selected type keeps its "-on-" icon; the others get the "-off-" variant.
                    string icon = string.Empty;
                    if (checkValue)
                        icon = tipo.Icono.Url;
                    else
                        icon = tipo.Icono.Url.Replace("-on-", "-off-");                    
                    ButtonCheck bCheck = new ButtonCheck(tipo.Id, tipo.Nombre, icon, checkValue);
                    bCheck.Check_Tapped += Tipo_Check_Tapped;
                    stackCont2.Children.Add(bCheck);
                }
                // count is the number of buttons already in the open row before this one. With
                // four iconed types it goes 1, 2, then the third closes a row of three and resets
                // to 0, and the fourth makes 1 and lands in the last row. A type without an icon
                // adds no button but still closes the row, at two buttons, when count is 2.
                if (count == 2)
                {
                    stackCont1.Children.Add(stackCont2);
                    stackCont2 = new StackLayout()
                    {
                        Orientation = StackOrientation.Horizontal,
                        HorizontalOptions = LayoutOptions.StartAndExpand,
                        HeightRequest = 30,
                    };
                    count = 0;
                }
                else if (tipo.Icono != null)
                {
                    count++;
                }
            }
            // A partly filled last row is added only if it holds a counted button.
            if (count > 0)
                stackCont1.Children.Add(stackCont2);
            stackTipoComida.Children.Add(stackCont1);
        }

        /// <summary>
        /// Reads the button's Checked state after its tap: true adds the type's id, false removes
        /// its first occurrence.
        /// </summary>
        private void Tipo_Check_Tapped(object sender, EventArgs e) 
        {
            var btnCheck = (ButtonCheck)sender;
            if (btnCheck.Checked)
                listTipoComida.Add(btnCheck.TipoComidaID);
            else
                listTipoComida.Remove(btnCheck.TipoComidaID);
        }

        private void TapCargaAnterior_Tapped(object sender, EventArgs e)
        {
            // Does nothing when App.filtro is null.
            if (App.filtro != null) 
            {
                // The switches are set before the slider values because changing swPrecio fires
                // its handler, which resets the slider range; the saved values are then put on
                // top. Distance goes back from metres to km, so 5000 becomes 5.
                swOfertasCerca.IsToggled = App.filtro.OfertaCerca;
                swPrecio.IsToggled = App.filtro.TipoOferta == TipoOferta.Valor ? false : true;
                RangeSlider.LowerValue = App.filtro.SliderMin;
                RangeSlider.UpperValue = App.filtro.SliderMax;
                RangeSliderDistancia.UpperValue = App.filtro.DistanciaEnMts / 1000f;
                lblCiudadSel.Text = App.filtro.Ciudad;
                lblDistritoSel.Text = App.filtro.Distrito;
                entrySearch.Text = App.filtro.TextoBusqueda;
                ciudad = App.filtro.Ciudad;
                distrito = App.filtro.Distrito;
                // The saved filter's lists are copied, so later taps change the saved search only
                // when it is applied again.
                listTipoComida = new List<int>(App.filtro.TipoComida);
                listServicios = new List<int>(App.filtro.Servicio);
                // The loaders only append, so both stacks are cleared before GetData redraws the
                // icons with the restored selections.
                stackTipoComida.Children.Clear();
                stackServicios.Children.Clear();
                GetData();
            }
        }

        /// <summary>
        /// Stores the chosen city for btnApply_Clicked and shows it in its label; the district
        /// setter below works the same way.
        /// </summary>
        public void AsignarParametroCiudad(string ciudad)
        {
            this.ciudad = ciudad;
            lblCiudadSel.Text = ciudad;
        }

        public void AsignarParametroDistrito(string distrito)
        {
            this.distrito = distrito;
            lblDistritoSel.Text = distrito;
        }

        /// <summary>
        /// Opens the city search page; the district handler below opens the district search page.
        /// </summary>
        private async void Tap_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BuscarCiudadPage());
        }

        private async void TapDistrito_Tapped(object sender, EventArgs e)
        {
            await Navigation.PushAsync(new BuscarDistritoPage());
        }

        private async void btnClear_Clicked(object sender, EventArgs e)
        {
                // Switches are reset first, so the price-switch handler runs before the slider is
                // forced to 0–100 with both thumbs at the ends.
                swOfertasCerca.IsToggled = false;
                swPrecio.IsToggled = false;
                RangeSlider.LowerValue = 0;
                RangeSlider.UpperValue = 100;
                RangeSlider.MinimumValue = 0;
                RangeSlider.MaximumValue = 100;
                lblCiudadSel.Text = string.Empty;
                lblDistritoSel.Text = string.Empty;
                entrySearch.Text = string.Empty;
                ciudad = string.Empty;
                distrito = string.Empty;
                // With fresh empty selection lists, GetData redraws every icon unchecked.
                listTipoComida = new List<int>();
                listServicios = new List<int>();
                stackTipoComida.Children.Clear();
                stackServicios.Children.Clear();
                GetData();
        }

        private void btnApply_Clicked(object sender, EventArgs e)
        {
                // Empty or null text fields are stored as empty strings. The distance in km is
                // stored in metres: 10 → 10000. The selections are copied, so later taps leave the
                // saved search as it is.
                App.filtro = new FiltroBusqueda
                {
                    Ciudad = string.IsNullOrEmpty(ciudad) ? string.Empty : ciudad,
                    Distrito = string.IsNullOrEmpty(distrito) ? string.Empty : distrito,
                    TextoBusqueda = string.IsNullOrEmpty(entrySearch.Text) ? string.Empty : entrySearch.Text,
                    SliderMax = RangeSlider.UpperValue,
                    SliderMin = RangeSlider.LowerValue,
                    TipoComida = new List<int>(listTipoComida),
                    Servicio = new List<int>(listServicios),
                    OfertaCerca = swOfertasCerca.IsToggled,
                    TipoOferta = swPrecio.IsToggled ? TipoOferta.Porcentaje : TipoOferta.Valor,
                    DistanciaEnMts = RangeSliderDistancia.UpperValue * 1000,
                };
                // The results page gets the same object stored in App.filtro, which
                // TapCargaAnterior_Tapped later reads back.
                Navigation.PushAsync(new OfertasFiltradasPage(App.filtro));
        }

        /// <summary>
        /// Integer division by 10 buckets distancia in km: 0–39 gives 15, 40–79 gives 14, 80–119
        /// gives 13, 120–159 gives 12, and any other value falls back to 15. Each step up halves
        /// zoomRadius in FillMapPoints, giving a tighter view.
        /// </summary>
        private int ReturnZoom(int distancia)
        {
            switch (distancia / 10)
            {
                case 12:
                case 13:
                case 14:
                case 15:
                    return 12;
                case 8:
                case 9:
                case 10:
                case 11:
                    return 13;
                case 4:
                case 5:
                case 6:
                case 7:
                    return 14;
                case 0:
                case 1:
                case 2:
                case 3:
                    return 15;
                default:
                    return 15;
            }
        }
    }
}
