/*
 * Shows the detail screen for one offer. The screen downloads the offer by id and fills the
 * header, the bullet-point participation steps, the price box, an image carousel with dot
 * indicators, the restaurant's details, its weekday opening hours and a map pin. Init awaits
 * GetData, then attaches the back, web, phone and favourite taps and updates the favourites badge
 * from App's shared collections. GetData starts the food-type, service and payment loaders without
 * awaiting them, so those sections fill in later. horariosOferta is set in GetData and read by
 * LimpiaDias, so day highlighting depends on GetData having reached that assignment.
 */
using Acr.UserDialogs;
using CarouselView.FormsPlugin.Abstractions;
using Newtonsoft.Json;
using Plugin.Messaging;
using Rg.Plugins.Popup.Extensions;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rentatia.Data;
using Rentatia.Resources;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Xamarin.Forms.Xaml;
using static Rentatia.Resources.Utils;

namespace Rentatia
{
    public partial class FichaOfertaPage : CustomBasePage
    {
        /// <summary>
        /// Assigned near the end of Init, after the load attempt, so it refers to the most recently
        /// initialised detail page. It is assigned even when GetData failed.
        /// </summary>
        public static FichaOfertaPage fichaofertaPageInstance;
        /// <summary>
        /// The restaurant's schedule, stored by GetData and walked again by LimpiaDias each time
        /// the day labels are reset.
        /// </summary>
        List<HorarioViewModel> horariosOferta;
        /// <summary>
        /// Carousel items. Their count sets how many dots DrawBullets draws.
        /// </summary>
        List<ImagenAppViewModel> imagenes;
        /// <summary>
        /// The full web address. lblWeb may show only a shortened form, so the tap handler opens
        /// this value.
        /// </summary>
        string webRestaurante;
        #region GetMethods

        /// <summary>
        /// Relative routes passed to RestService.CallRest. GetOferta replaces {id} with the offer
        /// id, so offer 42 gives "api/v1/oferta/42".
        /// </summary>
        const string GETMAPPOINTMETHOD = "api/v1/oferta";
        const string GETOFERTAIDMETHOD = "api/v1/oferta/{id}";
        const string GETOFERTAMETHOD = "api/v1/oferta";
        /// <summary>
        /// These three routes are called without a restaurant id. Each loader receives the records
        /// for every restaurant and keeps only the matching ones on the client.
        /// </summary>
        const string GETTIPOCOMIDAMETHOD = "api/v1/restaurante_tipocomida";
        const string GETSERVICIOMETHOD = "api/v1/restaurante_servicio";
        const string GETMETODOPAGOMETHOD = "api/v1/restaurante_metodopago";
        #endregion
        /// <summary>
        /// Constructor de la página Detalle de cada Oferta
        /// </summary>
        public FichaOfertaPage(int ofertaId)
		{
			InitializeComponent ();
            // Passes the names of the five bottom-bar images and this page to the shared helper,
            // once the XAML controls exist.
            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "imgRest", "imgFav" },this);
            // Init is started and not awaited. The constructor returns at once and the page can be
            // shown while the offer is still loading.
            Init(ofertaId);
        }

        /// <summary>
        /// Shows the loading dialog, awaits the data load and then wires the taps that do not
        /// depend on the offer's contents. A failed load is reported in an alert, and the handlers
        /// and favourite icon are still set up afterwards.
        /// </summary>
        private async Task Init(int ofertaId)
        {
            // Stays visible until the last step of Init, after every handler has been attached.
            UserDialogs.Instance.ShowLoading("Cargando...");	

            try
            {
                // Any exception from the request, the JSON parsing or filling the controls ends up
                // in the catch below. Controls filled before the failure keep their values.
                await GetData(ofertaId);
            }
            catch (Exception ex)
            {
                // Shows the exception's own message to the user and lets Init continue.
                await DisplayAlert("Errores", ex.Message, "OK");
            }

            // Set only after the load attempt, so a reader of this field sees a page whose data
            // has at least been requested.
            fichaofertaPageInstance = this;



            // App.ofertaFavList is keyed by offer id, and a key being present means the offer is a
            // favourite. A favourite shows the filled heart and anything else shows the outline.
            if (!App.ofertaFavList.ContainsKey(ofertaId))
                imgFavorito.Source = "icon_heart_white.png";
            else
                imgFavorito.Source = "icon_heart_whiteall.png";

            //Evento de la flecha para ir atrás
            TapGestureRecognizer imgBackEvent = new TapGestureRecognizer();
            imgBackEvent.Tapped += (sender, e) =>
            {
                // The pop task is not awaited. The handler returns right away.
                Navigation.PopAsync();
            };
            imgBack.GestureRecognizers.Add(imgBackEvent);


            TapGestureRecognizer URLEvent = new TapGestureRecognizer();
            URLEvent.Tapped += (s, e) =>
            {
                try
                {
                    // A scheme is added when the address has none. Because the check looks for
                    // "http", "https" addresses are also left unchanged. The whole address is
                    // opened, not the label's 28-character truncated text. Errors are written to
                    // the console only.
                    Device.OpenUri(new Uri(!webRestaurante.Contains("http") ? string.Format("http://{0}", webRestaurante) : webRestaurante));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            };
            // The tap target is the web label. The handler's address comes from webRestaurante,
            // not from the label's text.
            lblWeb.GestureRecognizers.Add(URLEvent);


            TapGestureRecognizer TelefonoEvent = new TapGestureRecognizer();
            TelefonoEvent.Tapped += (s, e) =>
            {
                try
                {
                    // Uses the messaging plugin's dialer. A call is placed only when the device
                    // reports it can make one, and the number is the label text set in GetData.
                    var phoneDialer = CrossMessaging.Current.PhoneDialer;
                    if (phoneDialer.CanMakePhoneCall)
                        phoneDialer.MakePhoneCall(lblTelefono.Text);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }

            };
            // An empty or null phone text still reaches MakePhoneCall when the device can dial.
            // Any exception is only written to the console.
            lblTelefono.GestureRecognizers.Add(TelefonoEvent);



            TapGestureRecognizer FavoritoEvent = new TapGestureRecognizer();
            // Toggles the favourite state. Adding posts a new favourite for the current user,
            // fills the heart and then asks the helper to refresh the favourites instead of adding
            // the key here. Removing deletes by the value stored under this offer's key and then
            // drops the key locally.
            FavoritoEvent.Tapped += async (sender, e) =>
            {
                if (!App.ofertaFavList.ContainsKey(ofertaId))
                {
                    // DeleteMark false together with the offer id and App.UsuarioId make up the
                    // whole new record.
                    await Helper.PostFavorito(new FavoritosViewModel { DeleteMark = false, Oferta = new OfertaViewModel { Id = ofertaId }, Usuario = new UsuarioViewModel { Id = App.UsuarioId } });
                    imgFavorito.Source = "icon_heart_whiteall.png";

                    await Helper.ActualizarFavoritos();
                }
                else
                {
                    // The dictionary value stored for this offer is what gets deleted. The local
                    // entry is removed only after this await completes, so if the delete throws,
                    // the key stays.
                    await Helper.DeleteFavorito(App.ofertaFavList[ofertaId]);
                    imgFavorito.Source = "icon_heart_white.png";
                    App.ofertaFavList.Remove(ofertaId);
                }


                // Runs after either branch so the badge matches the updated collections.
                RefreshFavoritos();

            };
            imgFavorito.GestureRecognizers.Add(FavoritoEvent);
            // Sets the badge once when the page opens, before any tap.
            RefreshFavoritos();

            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// The badge shows the combined count of App.ofertaFavList and App.ofertaRestList. For
        /// example, 2 favourite offers plus 1 entry in the other list shows "3", and a total of 0
        /// hides the badge.
        /// </summary>
        private void RefreshFavoritos()
        {
            if (App.ofertaFavList.Count + App.ofertaRestList.Count > 0)
            {
                lblContFav.IsVisible = true;
                lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
            }
            else
                lblContFav.IsVisible = false;
        }
        /// <summary>
        /// The sender must be a CustomLabel, because both casts below throw for any other element.
        /// </summary>
        private void tapDiaCerrado_Tapped(object sender, EventArgs e)
        {
            // Tapping a closed day clears the hours and marks it as selected in purple. The
            // closed text stays only when LimpiaDias finds no hours for today.
            lblAbiertoAhora.Text = "Este local esta cerrado ahora mismo.";
            LimpiaDias();
            lblHorarioDetalle.Text = string.Empty;
            ((CustomLabel)sender).BgColor = Color.FromHex("#794EC4");
            ((CustomLabel)sender).TextColor = Color.FromHex("#ffffff");

        }
        /// <summary>
        /// Método que obtiene la oferta y rellena los datos de la ficha
        /// </summary>
        private async Task GetData(int ofertaId)
        {
            // Exceptions from the request or from deserialising are not caught here and reach
            // Init's catch.
            var oferta = await GetOferta(ofertaId);

            //Información de la cabecera de la ficha
            lblTitulo.Text = oferta.Cabecera.Length > 28 ? oferta.Cabecera.Substring(0, 28) + "..." : oferta.Cabecera;
            lblRestaurante.Text = oferta.RestauranteOferta.Nombre;
            // The discount label gets the full header, while the title above is cut to 28
            // characters. A 40-character header shows its first 28 characters followed by "...".
            lblDescuento.Text = oferta.Cabecera;
            lblDtoDetalle.Text = oferta.Descripcion;
            lblDireccion.Text = oferta.RestauranteOferta.Ciudad_Distrito;
            // The helper builds the time-left text from the offer date and its time limit.
            lblTiempo.Text = Helper.ObtenerTiempoOferta(oferta.FechaOferta, oferta.TiempoLimite);
            //Web
            lblWeb.Text = oferta.RestauranteOferta.Web.Length > 28 ? oferta.RestauranteOferta.Web.Substring(0, 28) + "..." : oferta.RestauranteOferta.Web;
            // Kept untruncated for the URL tap handler set up in Init.
            webRestaurante = oferta.RestauranteOferta.Web;
            //Teléfono
            lblTelefono.Text = oferta.RestauranteOferta.Telefono;
            //Cómo participar
            //Añado a la ficha los pasos parseados por el tag de salto de linea <br> y los meto en un StackLayout dibujando así el bullet
            var saltos = new string[] { "<br>" };
            // Splits on the literal text "<br>" and drops empty pieces. "Paso 1<br><br>Paso 2"
            // gives two steps, and an empty string gives none, so no rows are added.
            var split = oferta.ComoParticipar.Split(saltos, StringSplitOptions.RemoveEmptyEntries);
            foreach (var s in split)
            {
                // One horizontal row per step, with the bullet on the left and the step text on
                // the right.
                StackLayout stackParticipar = new StackLayout();
                stackParticipar.Spacing = 5;
                stackParticipar.Orientation = StackOrientation.Horizontal;
                stackParticipar.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackParticipar.Padding = new Thickness(0, 5, 0, 5);
                
                // The bullet is a plain label holding a small square glyph at font size 5. Its top
                // margin of 7 lowers it against the step text.
                Label lblParticipa = new Label();
                lblParticipa.Margin = new Thickness(0, 7, 10, 0);
                lblParticipa.Text = "■";
                lblParticipa.FontSize = 5;
                lblParticipa.VerticalTextAlignment = TextAlignment.Start;
                lblParticipa.TextColor = Color.FromHex("784dc3");

                // The step text is shown exactly as the piece came from the split, with no
                // trimming.
                CustomLabel lblParticipar = new CustomLabel();
                lblParticipar.Text = s;
                lblParticipar.LineSpacing = true;
                lblParticipar.VerticalTextAlignment = TextAlignment.Start;
                lblParticipar.FontSize = 14;
                lblParticipar.FontFamily = "Montserrat-Light";
                lblParticipar.TextColor = Color.FromHex("#000000");

                stackParticipar.Children.Add(lblParticipa);
                stackParticipar.Children.Add(lblParticipar);

                // Rows are appended and never cleared, because GetData fills a page once.
                layoutComoParticipar.Children.Add(stackParticipar);
            }

            //Precios
            //Añado a la ficha los precios parseados por el tag de salto de linea <br> con dos <Label> donde si es <s> lo tacho (Aplicable a cada capa)
            var splitOfertaEconomica = oferta.OfertaEconomica.Split(saltos, StringSplitOptions.RemoveEmptyEntries);
            // Guards the [0] index below. An OfertaEconomica of "" or "<br>" splits into an empty
            // array, which becomes one empty line.
            if (splitOfertaEconomica.Length == 0)
                splitOfertaEconomica = new[] { string.Empty };

            // Zero spacing keeps the offer and price labels touching inside frameDto.
            StackLayout stackFrameOferta = new StackLayout();
            stackFrameOferta.Spacing = 0;
            stackFrameOferta.VerticalOptions = LayoutOptions.FillAndExpand;

            CustomLabel lblOferta = new CustomLabel();
            // The first line is the offer and the optional second line is the price. The text
            // wrapped in <s></s> is shown struck through in a lighter colour, with the tags
            // removed. An OfertaEconomica with no non-empty line gives one empty line.
            lblOferta.Text = splitOfertaEconomica[0].Replace("<s>", "").Replace("</s>", "");
            lblOferta.FontFamily = "Montserrat-Bold";
            // Any "<s>" in the line, wherever it is, switches the whole label to the lighter
            // purple text.
            lblOferta.TextColor = splitOfertaEconomica[0].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.White;
            lblOferta.BackgroundColor = Color.FromHex("#784dc3");
            lblOferta.VerticalTextAlignment = TextAlignment.Center;
            lblOferta.HorizontalTextAlignment = TextAlignment.Center;
            lblOferta.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblOferta.WidthRequest = 60;
            lblOferta.FontSize = 17;
            // The same "<s>" test turns on the CustomLabel's strike-through for the whole line.
            lblOferta.Strike = splitOfertaEconomica[0].Contains("<s>") ? true : false;

            stackFrameOferta.Children.Add(lblOferta);

            // Only the first two lines are used, and a third or later line is ignored. With a
            // second line, the offer label is pushed to the bottom of its half and the price to
            // the top, so the two sit together. For example, "-20%<br><s>15€</s>" shows "-20%" in
            // white above "15€" struck through.
            if (splitOfertaEconomica.Length > 1)
            {
                CustomLabel lblPrecio = new CustomLabel();
                // These two settings change the offer label created above, not the price label.
                lblOferta.VerticalOptions = LayoutOptions.EndAndExpand;                
                lblOferta.VerticalTextAlignment = TextAlignment.End;

                lblPrecio.Text = splitOfertaEconomica[1].Replace("<s>", "").Replace("</s>", "");
                lblPrecio.FontFamily = "Montserrat-Bold";
                lblPrecio.TextColor = splitOfertaEconomica[1].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.White;
                lblPrecio.BackgroundColor = Color.FromHex("#784dc3");
                lblPrecio.VerticalTextAlignment = TextAlignment.Start;
                lblPrecio.HorizontalTextAlignment = TextAlignment.Center;
                lblPrecio.VerticalOptions = LayoutOptions.StartAndExpand;
                lblPrecio.WidthRequest = 60;
                lblPrecio.FontSize = 17;
                lblPrecio.Strike = splitOfertaEconomica[1].Contains("<s>") ? true : false;
                stackFrameOferta.Children.Add(lblPrecio);

            }

            //Demás información de la ficha
            frameDto.Content = stackFrameOferta;

            #region galeria
            
            //instancio la imagen principal del carusel
            imagenes = (List<ImagenAppViewModel>)oferta.Presentacion;

            //Pinto los bullets
            DrawBullets(bulletsLayout, imagenes.Count, 0);


            // The same list instance backs both the carousel and the dot count.
            carouselView.ItemsSource = imagenes;
            // Each position change redraws every dot with the new index marked. This handler and
            // CarouselView_PositionSelected both rely on imagenes being assigned.
            carouselView.PositionSelected += (object sender, PositionSelectedEventArgs e) =>
            {
                 // e.NewValue is the carousel's new zero-based position and becomes the dot to
                 // highlight.
                 DrawBullets(bulletsLayout, imagenes.Count, e.NewValue);
            };


            //Incio variables del RestauranteModel
            imgRestaurante.Source = new UriImageSource { Uri = new Uri(oferta.RestauranteOferta.ImagenPrincipal.Url), CachingEnabled = true, CacheValidity = new TimeSpan(7, 0, 0, 0) };
            // These three loaders are not awaited. Each one fills its section after GetData has
            // returned, and one that fails leaves its section empty. Each one downloads every
            // record and keeps only those for this restaurant.
            GetTipoComida(oferta.RestauranteOferta.Id);
            GetServicios(oferta.RestauranteOferta.Id);
            GetFormasPago(oferta.RestauranteOferta.Id);
            // The explicit cast throws if the collection is not actually a List, which sends the
            // error to Init's alert.
            horariosOferta = (List<HorarioViewModel>)oferta.RestauranteOferta.HorariosCollection;
            // Uses the default selDiaActual of true, so today's label also gets the purple
            // background when the restaurant opens today.
            GetHorarios((List<HorarioViewModel>)oferta.RestauranteOferta.HorariosCollection);

            #endregion


            #region mapa

            // Builds and inserts the map after the text sections, with the offer passed for its
            // coordinates and images.
            FillMapPoint(oferta);
            #endregion mapa

            //condiciones oferta
            TapGestureRecognizer imgCondicionesUseEvent = new TapGestureRecognizer();
            // Opens the conditions as a popup over this page, using the offer captured in this
            // closure.
            imgCondicionesUseEvent.Tapped += (sender, e) =>
            {
                Navigation.PushPopupAsync(new CondicionesPage(oferta.Condiciones));
            };
            lblCondiciones.GestureRecognizers.Add(imgCondicionesUseEvent);

            //Verr todas las ofertas
            TapGestureRecognizer lblVerTodasEvent = new TapGestureRecognizer();
            lblVerTodasEvent.Tapped += (sender, e) =>
            {
                // Opens the restaurant's own page by the restaurant id carried in the offer.
                Navigation.PushAsync(new FichaRestaurantePage(oferta.RestauranteOferta.Id));
            };
            lblVerTodas.GestureRecognizers.Add(lblVerTodasEvent);
        }

        /// <summary>
        /// Draws nothing when count is 0 or 1, and the layout keeps whatever it already held. With
        /// 3 images and id_imagen 1 it adds off, on, off, and the active dot is one unit wider, 9
        /// against 8.
        /// </summary>
        private void DrawBullets(StackLayout layout, int count, int id_imagen)
        {
            if (count > 1)
            {
                // Clearing first means each redraw replaces the dots instead of adding to them.
                layout.Children.Clear();
                for (int i = 0; i < count; i++)
                    if (i == id_imagen)
                        layout.Children.Add(new Image { Source = "dot_on.png", WidthRequest = 9 });
                    else
                        layout.Children.Add(new Image { Source = "dot_off.png", WidthRequest = 8 });
            }
        }

        /// <summary>
        /// Does the same redraw as the lambda in GetData, but with
        /// SelectedPositionChangedEventArgs, whose SelectedPosition is cast to int.
        /// </summary>
        private void CarouselView_PositionSelected(object sender, SelectedPositionChangedEventArgs e)
        {
            DrawBullets(bulletsLayout, imagenes.Count, (int)e.SelectedPosition);
        }
        private async Task<OfertaViewModel> GetOferta(int ofertaId)
        {
            // The id is inserted as text into the route template, so 7 gives "api/v1/oferta/7".
            var metodo = GETOFERTAIDMETHOD.Replace("{id}", ofertaId.ToString());
            var Respuesta = await RestService.CallRest(metodo, string.Empty, true);

            // The whole response is mapped onto one OfertaViewModel. A JSON null gives null, and
            // GetData's first member access then throws.
            return JsonConvert.DeserializeObject<OfertaViewModel>(Respuesta);
        }
        /// <summary>
        /// Función que dibuja el fondo morado en el Layout del día abierto
        /// Además dibuja el texto de horarios de la ficha y si el local está abierto o no
        /// </summary>
        private void AbiertoAhora(CustomLabel lbl, DayOfWeek dia, DateTime desde, DateTime hasta, bool clicked = false, bool selDiaActual = true)
        {
            // Does nothing unless dia is today's weekday. Callers pass the schedule's own day to
            // update today's text, or today's weekday to force the update for a tapped label.
            var dateNow = DateTime.Now;
            if (dateNow.DayOfWeek == dia)
            {
                // With clicked true the open or closed sentence is left alone, so tapping another
                // day never changes what it says about right now.
                if (!clicked)
                {
                    // A closing time not after the opening time is taken as past midnight and
                    // moved to the next day. For 20:00–02:00, the close becomes tomorrow at 02:00,
                    // so at 23:00 the sentence says open.
                    DateTime hastaDateTime = (hasta > desde) ? DateTime.Now.Date.Add(hasta.TimeOfDay) : DateTime.Now.Date.Add(hasta.TimeOfDay).AddDays(1);
                    DateTime now = DateTime.Now;

                    // Both ends are inclusive: exactly at opening time or at closing time counts
                    // as open. Only the time of day of Apertura and Cierre is used, set onto
                    // today's date.
                    if (now >= DateTime.Now.Date.Add(desde.TimeOfDay) && now <= hastaDateTime)
                        lblAbiertoAhora.Text = "Este local esta abierto ahora mismo.";
                    else
                        lblAbiertoAhora.Text = "Este local esta cerrado ahora mismo.";
                }   
                // Short-time format depends on the device culture, so the text can read "13:00" or
                // "1:00 PM".
                lblHorarioDetalle.Text = $"Abierto de {desde.ToString("t")} a {hasta.ToString("t")} con horario ininterrumpido.";                              
                // Marks the two times for colouring. The first starts at 11, the length of
                // "Abierto de ", and the second at the first time's length plus 14, the 11 leading
                // characters plus " a ". With "13:00" and "20:00" this gives "11,5;19,5".
                lblHorarioDetalle.RangeColor = $"11,{desde.ToString("t").Length};" +
                                               $"{desde.ToString("t").Length + 14},{hasta.ToString("t").Length}";
                lblHorarioDetalle.ExtraColor = Color.FromHex("#000000");            
                lblHorarioDetalle.ExtraColor = Color.FromHex("#744CC0");
                // LimpiaDias passes false so that resetting the week never puts the purple
                // background back on today's label.
                if (selDiaActual)
                {              
                    lbl.BgColor = Color.FromHex("#794EC4");
                    lbl.TextColor = Color.FromHex("#ffffff");
                }
            }
        }
        /// <summary>
        /// Returns every day label to silver text on white, then recolours the days that appear in
        /// horariosOferta. For today's entry it also rewrites the open or closed sentence and the
        /// hours text, without any background.
        /// </summary>
        private void LimpiaDias()
        {
            lblDom.TextColor = Color.Silver;
            lblLun.TextColor = Color.Silver;
            lblMar.TextColor = Color.Silver;
            lblMie.TextColor = Color.Silver;
            lblJue.TextColor = Color.Silver;
            lblVie.TextColor = Color.Silver;
            lblSab.TextColor = Color.Silver;

            lblLun.BgColor = Color.FromHex("#ffffff");
            lblMar.BgColor = Color.FromHex("#ffffff");
            lblMie.BgColor = Color.FromHex("#ffffff");
            lblJue.BgColor = Color.FromHex("#ffffff");
            lblVie.BgColor = Color.FromHex("#ffffff");
            lblSab.BgColor = Color.FromHex("#ffffff");
            lblDom.BgColor = Color.FromHex("#ffffff");

            // Iterates the stored schedule in its own order. A day listed twice is processed
            // twice, and for today the later entry's text remains.
            foreach (var h in horariosOferta)
            {
                switch (h.Dia)
                {
                    case DayOfWeek.Monday:
                        lblLun.TextColor = Color.FromHex("#794EC4");                        
                        AbiertoAhora(lblLun, DayOfWeek.Monday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Tuesday:
                        lblMar.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblMar, DayOfWeek.Tuesday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Wednesday:
                        lblMie.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblMie, DayOfWeek.Wednesday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Thursday:
                        lblJue.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblJue, DayOfWeek.Thursday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Friday:
                        lblVie.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblVie, DayOfWeek.Friday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Saturday:
                        lblSab.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblSab, DayOfWeek.Saturday, h.Apertura, h.Cierre, false, false);
                        break;
                    case DayOfWeek.Sunday:
                        lblDom.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblDom, DayOfWeek.Sunday, h.Apertura, h.Cierre, false, false);
                        break;
                    default:
                        break;
                }                
            }
        }

        /// <summary>
        /// Función que saca los horarios completos de los días que abre el local y cumplimenta la ficha
        /// </summary>
        private void GetHorarios(List<HorarioViewModel> horarios, bool selDiaActual = true)
        {
            // One recognizer is shared by every open day label. The handler tells the days apart
            // only by the tapped label's text.
            TapGestureRecognizer tapDiaAbierto = new TapGestureRecognizer();
            tapDiaAbierto.Tapped += (object sender, EventArgs e) =>
            {
                // Resets all labels and today's texts first, so only the day tapped now ends up
                // with a background.
                LimpiaDias();
                // The text must be exactly one of "L", "M", "X", "J", "V", "S" or "D". Any other
                // text leaves the labels reset with nothing selected.
                var dia = ((CustomLabel)sender).Text;
                switch (dia)
                {
                    case "L":
                        // FirstOrDefault takes the first entry for that weekday and ignores any
                        // later one.
                        var lun = horarios.Where(h => h.Dia.Equals(DayOfWeek.Monday)).FirstOrDefault();
                        if (lun != null)
                            AbiertoAhora(lblLun, DateTime.Now.DayOfWeek, lun.Apertura, lun.Cierre, true);
                        break;
                    case "M":
                        var mar = horarios.Where(h => h.Dia.Equals(DayOfWeek.Tuesday)).FirstOrDefault();
                        if (mar != null)
                            AbiertoAhora(lblMar, DateTime.Now.DayOfWeek, mar.Apertura, mar.Cierre, true);
                        break;
                    case "X":
                        var mie = horarios.Where(h => h.Dia.Equals(DayOfWeek.Wednesday)).FirstOrDefault();
                        if (mie != null)
                            AbiertoAhora(lblMie, DateTime.Now.DayOfWeek, mie.Apertura, mie.Cierre, true);
                        break;
                    case "J":
                        var jue = horarios.Where(h => h.Dia.Equals(DayOfWeek.Thursday)).FirstOrDefault();
                        if (jue != null)
                            AbiertoAhora(lblJue, DateTime.Now.DayOfWeek, jue.Apertura, jue.Cierre, true);
                        break;
                    case "V":
                        var vie = horarios.Where(h => h.Dia.Equals(DayOfWeek.Friday)).FirstOrDefault();
                        if (vie != null)
                            AbiertoAhora(lblVie, DateTime.Now.DayOfWeek, vie.Apertura, vie.Cierre, true);
                        break;
                    case "S":
                        var sab = horarios.Where(h => h.Dia.Equals(DayOfWeek.Saturday)).FirstOrDefault();
                        if (sab != null)
                            AbiertoAhora(lblSab, DateTime.Now.DayOfWeek, sab.Apertura, sab.Cierre, true);
                        break;
                    case "D":
                        var dom = horarios.Where(h => h.Dia.Equals(DayOfWeek.Sunday)).FirstOrDefault();
                        if (dom != null)
                            AbiertoAhora(lblDom, DateTime.Now.DayOfWeek, dom.Apertura, dom.Cierre, true);
                        break;
                    default:
                        break;
                }
            };

            // For each schedule entry, the day is coloured purple and made tappable, and
            // AbiertoAhora fills today's texts. Days with no entry stay as the XAML set them and
            // have no tap. A day listed twice gets the recognizer twice.
            foreach (var h in horarios)
            {
                switch (h.Dia)
                {
                    case DayOfWeek.Monday:
                        lblLun.TextColor = Color.FromHex("#794EC4");
                        lblLun.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblLun, DayOfWeek.Monday, h.Apertura, h.Cierre, selDiaActual:selDiaActual);
                        break;
                    case DayOfWeek.Tuesday:
                        lblMar.TextColor = Color.FromHex("#794EC4");
                        lblMar.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblMar, DayOfWeek.Tuesday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    case DayOfWeek.Wednesday:
                        lblMie.TextColor = Color.FromHex("#794EC4");
                        lblMie.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblMie, DayOfWeek.Wednesday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    case DayOfWeek.Thursday:
                        lblJue.TextColor = Color.FromHex("#794EC4");
                        lblJue.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblJue, DayOfWeek.Thursday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    case DayOfWeek.Friday:
                        lblVie.TextColor = Color.FromHex("#794EC4");
                        lblVie.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblVie, DayOfWeek.Friday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    case DayOfWeek.Saturday:
                        lblSab.TextColor = Color.FromHex("#794EC4");
                        lblSab.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblSab, DayOfWeek.Saturday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    case DayOfWeek.Sunday:
                        lblDom.TextColor = Color.FromHex("#794EC4");
                        lblDom.GestureRecognizers.Add(tapDiaAbierto);
                        AbiertoAhora(lblDom, DayOfWeek.Sunday, h.Apertura, h.Cierre, selDiaActual: selDiaActual);
                        break;
                    default:
                        break;
                }
            }
        }
        /// <summary>
        /// Downloads every restaurant's food types, keeps this restaurant's, and lays them out as
        /// bordered chips, two per row, inside one vertical stack.
        /// </summary>
        private async Task GetTipoComida(int restauranteId)
        {
            var Respuesta = await RestService.CallRest(GETTIPOCOMIDAMETHOD, string.Empty, true);

            // Filters on the client by comparing each record's restaurant id with the one passed
            // in.
            var model = JsonConvert.DeserializeObject<List<Restaurante_TipoComidaModel>>(Respuesta).Where(o => o.Restaurante.Id == restauranteId).ToList();

            // Counts the chips already in the current row: 0 after a row starts and 1 once it
            // holds one chip.
            int contLinea = 0;

            StackLayout secondStackHorizontal = new StackLayout();
            StackLayout thirdStackHorizontal = new StackLayout();
            secondStackHorizontal.Orientation = StackOrientation.Vertical;
            secondStackHorizontal.HorizontalOptions = LayoutOptions.FillAndExpand;
            thirdStackHorizontal.Orientation = StackOrientation.Horizontal;
            thirdStackHorizontal.HorizontalOptions = LayoutOptions.StartAndExpand;
            thirdStackHorizontal.HeightRequest = 30;

            foreach (var tipocomida in model)
            {
                Image iconTipoc = new Image();
                // The icon is optional. Without one, an empty Image is still placed before the
                // name.
                if (tipocomida.TipoComida.Icono != null)
                {
                    iconTipoc.Source = tipocomida.TipoComida.Icono.Url;
                    iconTipoc.HeightRequest = 25;
                }
                CustomLabel lblTipoComida = new CustomLabel();
                lblTipoComida.Text = tipocomida.TipoComida.Nombre;
                lblTipoComida.FontSize = 12;
                lblTipoComida.FontFamily = "Montserrat-Regular";
                lblTipoComida.VerticalTextAlignment = TextAlignment.Center;
                lblTipoComida.VerticalOptions = LayoutOptions.CenterAndExpand;
                lblTipoComida.TextColor = Color.FromHex("#794EC4");

                StackLayout marginStackLayout = new StackLayout();
                marginStackLayout.WidthRequest = 5;

                StackLayout newStack = new StackLayout();
                newStack.Orientation = StackOrientation.Horizontal;

                newStack.HorizontalOptions = LayoutOptions.CenterAndExpand;

                newStack.Children.Add(iconTipoc);
                newStack.Children.Add(lblTipoComida);
                newStack.Children.Add(marginStackLayout);

                //Añado un frame exterior al stack con el ancho del contenido
                var frameStyle = new Frame();
                // The shadow is turned on only when running on Android.
                frameStyle.HasShadow = Device.RuntimePlatform == Device.Android;
                frameStyle.Padding = new Thickness(10, 2, 1, 2);
                frameStyle.Content = newStack;
                frameStyle.BorderColor = Color.FromHex("794EC4");
                frameStyle.HorizontalOptions = LayoutOptions.Start;
                frameStyle.VerticalOptions = LayoutOptions.Center;

                thirdStackHorizontal.Children.Add(frameStyle);

                // Closes the row after its second chip. With items A, B and C, the first row gets
                // A and B, a new row starts, and C goes into it.
                if (contLinea == 1)
                {
                    secondStackHorizontal.Children.Add(thirdStackHorizontal);
                    thirdStackHorizontal = new StackLayout();
                    thirdStackHorizontal.Orientation = StackOrientation.Horizontal;
                    thirdStackHorizontal.HorizontalOptions = LayoutOptions.StartAndExpand;
                    thirdStackHorizontal.HeightRequest = 30;
                    contLinea = 0;
                }
                else
                    contLinea++;
            }
            // Adds a last row holding the one leftover chip when the count is odd. With no food
            // types, nothing is added to the vertical stack, but the stack is still attached
            // below.
            if (contLinea > 0)
                secondStackHorizontal.Children.Add(thirdStackHorizontal);


            //Pinto el último estilo
            stackTipocomida.Children.Add(secondStackHorizontal);
        }

        /// <summary>
        /// Downloads every restaurant's services and keeps this restaurant's. Each one is drawn as
        /// a 32 by 32 icon followed by a 1-unit-wide spacer in a single horizontal row.
        /// </summary>
        private async Task GetServicios(int restauranteId)
        {
            var Respuesta = await RestService.CallRest(GETSERVICIOMETHOD, string.Empty, true);

            var model = JsonConvert.DeserializeObject<List<Restaurante_ServicioModel>>(Respuesta).Where(o => o.Restaurante.Id == restauranteId).ToList();

            StackLayout iconsStackLayout = new StackLayout();
            iconsStackLayout.Orientation = StackOrientation.Horizontal;

            foreach (var servicio in model)
            {
                Image iconServicio = new Image();
                iconServicio.Source = servicio.Servicio.Icono.Url;
                iconServicio.WidthRequest = 32;
                iconServicio.HeightRequest = 32;
                iconServicio.VerticalOptions = LayoutOptions.End;

                StackLayout rectS = new StackLayout();
                rectS.WidthRequest = 1;

                iconsStackLayout.Children.Add(iconServicio);
                iconsStackLayout.Children.Add(rectS);
            }

            // The row is attached only when at least one service matched, so an empty list leaves
            // stackServicios untouched.
            if (model.Count > 0)
                stackServicios.Children.Add(iconsStackLayout);
        }
        /// <summary>
        /// Same as the service loader, but for payment methods. The icons are 50 by 31 and are
        /// loaded through a UriImageSource cached for 7 days.
        /// </summary>
        private async Task GetFormasPago(int restauranteId)
        {
            var Respuesta = await RestService.CallRest(GETMETODOPAGOMETHOD, string.Empty, true);

            var model = JsonConvert.DeserializeObject<List<Restaurante_MetodoPagoModel>>(Respuesta).Where(o => o.Restaurante.Id == restauranteId).ToList();

            StackLayout iconsStackLayout = new StackLayout();
            iconsStackLayout.Orientation = StackOrientation.Horizontal;

            foreach (var metodo in model)
            {
                Image iconMetodo = new Image();
                // new Uri throws if the icon address is not absolute. That exception is not caught
                // here because the call is not awaited.
                iconMetodo.Source = new UriImageSource { Uri = new Uri(metodo.MetodoPago.Icono.Url), CachingEnabled = true, CacheValidity = new TimeSpan(7, 0, 0, 0) };
                iconMetodo.HeightRequest = 31;
                iconMetodo.WidthRequest = 50;

                StackLayout rectS = new StackLayout();
                rectS.WidthRequest = 1;

                iconsStackLayout.Children.Add(iconMetodo);
                iconsStackLayout.Children.Add(rectS);
            }

            // Attached only when at least one payment method matched.
            if (model.Count > 0)
                stackFormapago.Children.Add(iconsStackLayout);
        }

        /// <summary>
        /// Creates a fresh map centred on the restaurant with a single pin, shows the distance from
        /// App.lat and App.lng, and replaces the map container's contents with it.
        /// </summary>
        private void FillMapPoint(OfertaViewModel oferta)
        {
            var customMapR = new CustomMap();
            // Readonly and PurplePin are properties of CustomMap, set before the map is placed on
            // the page.
            customMapR.Readonly = true;
            customMapR.PurplePin = true;
            customMapR.MapType = MapType.Street;

            try
            {
                // The custom pin carries the restaurant name as Id, the offer's main image and
                // this single offer.
                var lstPos = new List<CustomPin>();
            lstPos.Add(new CustomPin { Pin = new Pin { Type = PinType.Place, Position = new Position(oferta.RestauranteOferta.Latitud, oferta.RestauranteOferta.Longitud) }, Id = oferta.RestauranteOferta.Nombre, Url = oferta.ImagenPrincipal.Url, Ofertas = new List<OfertaViewModel> { oferta } });
            customMapR.CustomPins = lstPos;
            // Distance is asked of DistanceHelper with unit 'K' and formatted to one decimal in
            // the current culture, so 1.234 shows as "A 1.2 KM".
            lblDistanciaToPin.Text = "A " + DistanceHelper.GetDistance(App.lat, App.lng, oferta.RestauranteOferta.Latitud, oferta.RestauranteOferta.Longitud, 'K').ToString("N1")+ " KM";
                // On iOS a standard Maps pin labelled with the restaurant name is also added,
                // after the existing Pins are cleared.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    customMapR.Pins.Clear();
                    customMapR.Pins.Add(new Xamarin.Forms.Maps.Pin() { Label = oferta.RestauranteOferta.Nombre, Type = PinType.Place, Position = new Position(oferta.RestauranteOferta.Latitud, oferta.RestauranteOferta.Longitud)});
                }
            }
            catch (Exception ex)
            {
                // The alert is not awaited. The map below is still placed even if building the pin
                // or the distance failed.
                DisplayAlert("Errores", ex.Message, "OK");
            }
            // Clearing first leaves only the new map in the container.
            mapContainer.Children.Clear();
            mapContainer.Children.Add(customMapR);
            // Both calls frame the restaurant with a 500 m radius.
            customMapR.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(oferta.RestauranteOferta.Latitud, oferta.RestauranteOferta.Longitud), Distance.FromMeters(500)));
            customMapR.SetVisibleRegion(MapSpan.FromCenterAndRadius(new Position(oferta.RestauranteOferta.Latitud, oferta.RestauranteOferta.Longitud), Distance.FromMeters(500)));
            // Runs once after 500 ms, because the callback returns false, which stops the timer.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () => {
                
                // 360 divided by 2 to the 15th is about 0.011 degrees. It is used for both the
                // latitude and longitude span.
                double delta = (360 / Math.Pow(2d, 15));
                // Re-centres on the visible region's current centre, so this step changes only the
                // span, not the place.
                customMapR.MoveToRegion(new MapSpan(customMapR.VisibleRegion.Center, delta, delta));

                return false;
            });
        }

    }
}
