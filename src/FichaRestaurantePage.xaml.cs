/*
 * Builds the detail page for one restaurant, looked up by id. Its fields, image, weekly hours,
 * food type, service and payment sections, map, and the restaurant's offers all come from REST
 * calls whose JSON is deserialized with Newtonsoft.Json. Init drives the load: it awaits GetData
 * and then GetOfertas behind a loading dialog, and only afterwards attaches the tap handlers for
 * the info toggle, website, phone, back and favourite controls. GetData stores the schedule in
 * horariosRestaurante, which LimpiaDias reads again whenever a day label is tapped. The offer
 * headers find their bodies by fixed child positions in stackOfertas, so the three AddLayout calls
 * must run once, in order, on an empty container.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Rentatia.Data;
using Rentatia.ViewModel;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Maps;
using Newtonsoft.Json;
using Plugin.Messaging;

namespace Rentatia
{
	public partial class FichaRestaurantePage : CustomBasePage
	{
        /// <summary>
        /// Weekly schedule from the loaded restaurant. GetData sets it before any day label becomes
        /// tappable, and LimpiaDias iterates it on every day tap.
        /// </summary>
        List<HorarioViewModel> horariosRestaurante;
        /// <summary>
        /// Full website value as received. lblWeb may show a version cut to 28 characters, so the
        /// tap handler opens this value instead.
        /// </summary>
        string webRestaurante;
        /// <summary>
        /// Relative endpoint paths passed to RestService.CallRest. Only the restaurant path has an
        /// {id} placeholder, which GetRestaurante fills in. The other lists are fetched whole and
        /// filtered here by restaurant id.
        /// </summary>
        const string GETOFERTAMETHOD = "api/v1/oferta";
        const string GETRESTAURANTEMETHOD = "api/v1/restaurante";
        const string GETRESTAURANTEIDMETHOD = "api/v1/restaurante/{id}";
        const string GETTIPOCOMIDAMETHOD = "api/v1/restaurante_tipocomida";
        const string GETSERVICIOMETHOD = "api/v1/restaurante_servicio";
        const string GETMETODOPAGOMETHOD = "api/v1/restaurante_metodopago";

        /// <summary>
        /// Last non-zero vertical scroll offset. The Scrolled handler uses it to undo a sudden jump
        /// back to the top.
        /// </summary>
        double savedScrollPos = 0;
        /// <summary>
        /// Shared toggle state for the info, map and other-info sections, which are always shown or
        /// hidden together.
        /// </summary>
        bool infoVisible = false;

        public FichaRestaurantePage (int restauranteId)
		{           
			InitializeComponent ();

            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "imgRest", "imgFav" }, this);
            // Init is started without await, so the constructor returns while the data loads; the
            // loading dialog covers that gap.
            Init(restauranteId);

            scrollView.Scrolled += (sender, e) =>
            {
                // A smooth scroll to the top passes through small offsets, so the saved value will
                // be small by the time it reaches 0. A reset straight to 0 from more than 15 units
                // down is treated as unwanted, and the old position is restored without animation.
                if (e.ScrollY == 0 && savedScrollPos > 15)
                {
                    scrollView.ScrollToAsync(0, savedScrollPos, false);
                    return;
                }
                // Zero is never saved, so a reset cannot overwrite the position that needs
                // restoring.
                if (scrollView.ScrollY != 0)
                    savedScrollPos = scrollView.ScrollY;
            };        
        }

        /// <summary>
        /// GetData runs before GetOfertas, so the restaurant fields and schedule are filled before
        /// the offer sections are added. A failed load is shown as an alert. The loading dialog
        /// stays up until all the tap handlers are attached.
        /// </summary>
        private async Task Init(int restauranteId)
        {
            UserDialogs.Instance.ShowLoading("Cargando...");
            try
            {
                await GetData(restauranteId);
                await GetOfertas(restauranteId);
            }
            catch (Exception ex)
            {
                // After the alert, setup continues, so the back button and other handlers still
                // work on a page whose data failed to load.
                await DisplayAlert("Errores", ex.Message, "OK");
            }

            // One tap flips infoVisible and applies it to all three sections, then swaps the icon
            // between its on and off images to match.
            var tapInfo = new TapGestureRecognizer();
            tapInfo.Tapped += (s, e) =>
            {
                infoVisible = !infoVisible;
                stackInfo.IsVisible = infoVisible;
                stackMapa.IsVisible = infoVisible;
                stackOtraInfo.IsVisible = infoVisible;

                if (infoVisible)
                    iconInfo.Source = "icon_mas_info_on.png";
                else
                    iconInfo.Source = "icon_mas_info_off.png";
            };
            iconInfo.GestureRecognizers.Add(tapInfo);

            var tapWeb = new TapGestureRecognizer();
            tapWeb.Tapped += (s, e) =>
            {
                try
                {
                    // The whole address is opened, not the label's truncated text.
                    Device.OpenUri(new Uri((webRestaurante.Contains("http")) ? webRestaurante : string.Format("http://{0}", webRestaurante)));
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            };
            lblWeb.GestureRecognizers.Add(tapWeb);

            var tapTelefono = new TapGestureRecognizer();
            tapTelefono.Tapped += (s, e) =>
            {
                try
                {
                    // The call is placed only when the platform reports it can dial. The number
                    // comes from the label text, which GetData sets from restaurante.Telefono.
                    var phoneDialer = CrossMessaging.Current.PhoneDialer;
                    if (phoneDialer.CanMakePhoneCall)
                        phoneDialer.MakePhoneCall(lblTelefono.Text);
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            };
            lblTelefono.GestureRecognizers.Add(tapTelefono);

            // App.ofertaRestList is keyed by restaurant id. Its membership decides which heart
            // image is shown at first.
            if (!App.ofertaRestList.ContainsKey(restauranteId))
                imgFavorito.Source = "icon_heart_white.png";
            else
                imgFavorito.Source = "icon_heart_whiteall.png";

            var tapBack = new TapGestureRecognizer();
            tapBack.Tapped += (sender, e) =>
            {
                Navigation.PopAsync();
            };
            imgBack.GestureRecognizers.Add(tapBack);

            var tapFavorito = new TapGestureRecognizer();
            tapFavorito.Tapped += async (sender, e) =>
            {
                // Membership is checked again on every tap, so the heart follows the dictionary
                // rather than a local flag.
                if (!App.ofertaRestList.ContainsKey(restauranteId))
                {
                    // Adding posts a new favourite and then calls Helper.ActualizarFavoritos. This
                    // branch does not insert into App.ofertaRestList, so the badge count changes
                    // only if that helper updates the dictionary.
                    await Helper.PostFavorito(new FavoritosViewModel()
                    {
                        DeleteMark = false,
                        Restaurante = new RestauranteViewModel()
                        {
                            Id = restauranteId
                        },
                        Usuario = new UsuarioViewModel()
                        {
                            Id = App.UsuarioId
                        }
                    });
                    imgFavorito.Source = "icon_heart_whiteall.png";
                    await Helper.ActualizarFavoritos();
                }
                else
                {
                    // The dictionary value for this id is what gets passed for deletion. The entry
                    // is removed locally afterwards, so the next tap takes the add branch.
                    await Helper.DeleteFavorito(App.ofertaRestList[restauranteId]);
                    imgFavorito.Source = "icon_heart_white.png";
                    App.ofertaRestList.Remove(restauranteId);
                }

                RefreshFavoritos();
            };
            imgFavorito.GestureRecognizers.Add(tapFavorito);

            // Sets the badge once at load; each favourite tap updates it again.
            RefreshFavoritos();
            UserDialogs.Instance.HideLoading();
        }

        /// <summary>
        /// The badge shows the total of favourite offers and favourite restaurants, for example 2
        /// and 1 shown as "3". It is hidden when both are empty.
        /// </summary>
        void RefreshFavoritos()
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
        /// All offers are downloaded and then filtered here to this restaurant. Each of the three
        /// groups is ordered by start date, then start time of day, then Distancia.
        /// </summary>
        private async Task GetOfertas(int restauranteId)
        {
            var data = await RestService.CallRest(GETOFERTAMETHOD, string.Empty, true);
            var response = JsonConvert.DeserializeObject<List<OfertaViewModel>>(data);

            // Only offers whose RestauranteOferta.Id matches are kept. The three groups below are
            // all built from this filtered list.
            response = response.Where(o => o.RestauranteOferta.Id == restauranteId).ToList();
            // Active means started strictly before now and not yet past TiempoLimite. An offer
            // whose start equals the current instant falls in neither the active nor the scheduled
            // group.
            var items = response.Where(o => o.FechaOferta < DateTime.Now && o.TiempoLimite >= DateTime.Now).OrderBy(o => o.FechaOferta.Date).ThenBy(o => o.FechaOferta.TimeOfDay).ThenBy(o => o.Distancia).ToList();
            // Scheduled means the start is still in the future; the end time is not checked here.
            var prog = response.Where(o => o.FechaOferta > DateTime.Now).OrderBy(o => o.FechaOferta.Date).ThenBy(o => o.FechaOferta.TimeOfDay).ThenBy(o => o.Distancia).ToList();
            // Finished is decided by TiempoLimite alone, so it does not depend on the other two
            // tests.
            var fin = response.Where(o => o.TiempoLimite < DateTime.Now).OrderBy(o => o.FechaOferta.Date).ThenBy(o => o.FechaOferta.TimeOfDay).ThenBy(o => o.Distancia).ToList();

            string texto = string.Empty;

            // Picks the singular text for exactly one offer. Zero uses the plural form, giving "0
            // ofertas activas".
            if (items.Count == 1)
                texto = "1 oferta activa";
            else
                texto = string.Format("{0} ofertas activas", items.Count);
            // Call order fixes the child positions: active header 0 and body 1, scheduled 2 and 3,
            // finished 4 and 5. The header tap handler in AddLayout relies on these positions.
            AddLayout("#794EC4", texto, items, 0);

            if (prog.Count == 1)
                texto = "1 oferta programada";
            else
                texto = string.Format("{0} ofertas programadas", prog.Count);
            AddLayout("#794EC4", texto, prog, 1);

            if (fin.Count == 1)
                texto = "1 oferta finalizada";
            else
                texto = string.Format("{0} ofertas finalizadas", fin.Count);
            // The finished group is built greyed, so its items cannot be tapped to open an offer.
            AddLayout("#989898", texto, fin, 2, true);
        }

        /// <summary>
        /// Marks a tapped closed day: it clears the day colours and removes the hours detail. The
        /// closed text stays only when LimpiaDias finds no hours for today.
        /// </summary>
        void tapDiaCerrado_Tapped(object sender, EventArgs e)
        {
            lblAbiertoAhora.Text = "Este local esta cerrado ahora mismo.";

            LimpiaDias();
            // Cleared after LimpiaDias because LimpiaDias may have written today's hours into this
            // label.
            lblHorarioDetalle.Text = string.Empty;
            ((CustomLabel)sender).BgColor = Color.FromHex("#794EC4");
            ((CustomLabel)sender).TextColor = Color.FromHex("#ffffff");
        }

        /// <summary>
        /// Asks for confirmation first; DisplayAlert returns true only for "Si". The shared item is
        /// a fixed asset path, not data from this restaurant.
        /// </summary>
        async void Handle_Clicked(object sender, EventArgs e)
        {
            if (await DisplayAlert("Compartir", "¿Deseas compartir esta tarjeta?", "Si", "No"))
                await App.ExternalShareService.Show("assets/icon1024.png");
        }

        /// <summary>
        /// Stacks one layout per offer with a thin silver line between neighbours, never before the
        /// first. The tipo and grisado values are passed on to CustomLayout.GetOferta.
        /// </summary>
        StackLayout AddOfertas(List<OfertaViewModel> lista, int tipo, bool grisado = false)
        {
            var stackFichaOfertas = new StackLayout();
            foreach (var oferta in lista)
            {
                // A separator is added only once the stack already holds an offer, so the lines
                // fall between items.
                if (stackFichaOfertas.Children.Count > 0)
                {
                    var boxLinea = new BoxView();
                    boxLinea.HeightRequest = .5;
                    boxLinea.Color = Color.Silver;
                    stackFichaOfertas.Children.Add(boxLinea);
                }

                // The tap recognizer below is attached to this returned view, so the whole offer
                // layout is tappable.
                var layOfert = CustomLayout.GetOferta(oferta, tipo, grisado);                

                stackFichaOfertas.Children.Add(layOfert);
                var tapOferta = new TapGestureRecognizer();
                // Each closure captures its own oferta, because the foreach variable is fresh per
                // iteration. A tap therefore opens the offer it belongs to. Greyed items ignore
                // taps.
                tapOferta.Tapped += (s, e) =>
                {
                    if (!grisado)
                        Navigation.PushAsync(new FichaOfertaPage(oferta.Id));
                };
                layOfert.GestureRecognizers.Add(tapOferta);
            }
            return stackFichaOfertas;
        }
        /// <summary>
        /// Adds exactly two children to stackOfertas: a coloured header and its body. The body
        /// starts hidden, and a tap on a header reveals only its own body.
        /// </summary>
        void AddLayout(string color, string texto, List<OfertaViewModel> ofertas, int tipo, bool grisado = false)
        {
            var stackGeneric = new StackLayout();
            stackGeneric.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackGeneric.BackgroundColor = Color.FromHex(color);
            stackGeneric.Padding = new Thickness(0, 5, 0, 5);            
            stackGeneric.Children.Add(new CustomLabel() { Text = texto, TextColor = Color.FromHex("#ffffff"), FontSize = 16, FontFamily = "Montserrat-Bold", HorizontalTextAlignment=TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand });
            
            var stackFicha = new StackLayout();
            stackFicha.HorizontalOptions = LayoutOptions.FillAndExpand;

            // An empty group still gets a body, holding a placeholder label, so the position
            // pattern 1, 3, 5 holds even with no offers.
            if (ofertas.Count == 0)
            {
                var stackOferta = new StackLayout();
                stackOferta.Children.Add(new CustomLabel() { Margin = new Thickness(15, 0, 0, 0), Text = "No hay ofertas...", TextColor = Color.FromHex("#000000"), FontSize = 14, FontFamily = "Montserrat-Regular" });
                stackFicha.Children.Add(stackOferta);
            }
            else
                stackFicha = AddOfertas(ofertas, tipo, grisado);

            // The group index is stored as the recognizer's CommandParameter and read back from
            // TappedEventArgs.Parameter. The handler therefore does not depend on which header
            // raised the tap.
            var tapHeader = new TapGestureRecognizer() { CommandParameter = tipo };
            tapHeader.Tapped += (s, e) =>
            {
                // Opening a group always hides the other two. Tapping an open header again leaves
                // it open; nothing toggles it closed.
                switch ((int)((TappedEventArgs)e).Parameter)
                {
                    case 0:
                        stackOfertas.Children[1].IsVisible = true;
                        stackOfertas.Children[3].IsVisible = false;
                        stackOfertas.Children[5].IsVisible = false;
                        break;
                    case 1:
                        stackOfertas.Children[1].IsVisible = false;
                        stackOfertas.Children[3].IsVisible = true;
                        stackOfertas.Children[5].IsVisible = false;
                        break;
                    case 2:
                        stackOfertas.Children[1].IsVisible = false;
                        stackOfertas.Children[3].IsVisible = false;
                        stackOfertas.Children[5].IsVisible = true;
                        break;
                }
            };
            stackGeneric.GestureRecognizers.Add(tapHeader);

            // Header first, then body. Swapping these two lines would break the odd-position
            // lookups in the tap handler.
            stackOfertas.Children.Add(stackGeneric);
            stackOfertas.Children.Add(stackFicha);
            // The element just added is the body, so only bodies start hidden and headers stay
            // visible.
            stackOfertas.Children[stackOfertas.Children.Count - 1].IsVisible = false;
        }        

        /// <summary>
        /// Any exception from the awaited restaurant fetch reaches the try in Init. The three
        /// section loaders below run detached, so their exceptions do not reach that try.
        /// </summary>
        async Task GetData(int restauranteId)
        {     
            var restaurante = await GetRestaurante(restauranteId);
                        
            // Names longer than 28 characters become their first 28 characters plus "...", 31
            // characters in all. A 30-character name loses its last two characters.
            lblTitulo.Text = (restaurante.Nombre.Length > 28) ? restaurante.Nombre.Substring(0, 28) + "..." : restaurante.Nombre;
            lblRestaurante.Text = (restaurante.Nombre.Length > 28) ? restaurante.Nombre.Substring(0, 28) + "..." : restaurante.Nombre;
            lblDescripcion.Text = restaurante.Descripcion;
            lblDireccion.Text = restaurante.Ciudad_Distrito;
            // Only the display text is shortened; webRestaurante keeps the full value for the tap
            // handler.
            lblWeb.Text = (restaurante.Web.Length > 28) ? restaurante.Web.Substring(0, 28) + "..." : restaurante.Web;
            webRestaurante = restaurante.Web;
            lblTelefono.Text = restaurante.Telefono;
            // The main image is cached for seven days, keyed by its URL.
            imgRestaurante.Source = new UriImageSource() { Uri = new Uri(restaurante.ImagenPrincipal.Url), CachingEnabled = true, CacheValidity = TimeSpan.FromDays(7) };
            // These three loaders are not awaited, so their sections fill in after GetData
            // returns; one that fails leaves its section empty.
            GetTipoComida(restaurante.Id);
            GetServicios(restaurante.Id);
            GetFormasPago(restaurante.Id);
            // The cast needs HorariosCollection to be a List at runtime; any other collection type
            // throws InvalidCastException. This field is set before GetHorarios makes the day
            // labels tappable, because their handler reads it through LimpiaDias.
            horariosRestaurante = (List<HorarioViewModel>)restaurante.HorariosCollection;
            GetHorarios((List<HorarioViewModel>)restaurante.HorariosCollection);
            // Runs last so the map is built once the rest of the fields are set.
            FillMapPoint(restaurante);
        }

        async Task<RestauranteViewModel> GetRestaurante(int restauranteId)
        {
            // The id replaces the placeholder, so id 42 requests "api/v1/restaurante/42".
            var response = await RestService.CallRest(GETRESTAURANTEIDMETHOD.Replace("{id}", restauranteId.ToString()), string.Empty, true);
            return JsonConvert.DeserializeObject<RestauranteViewModel>(response);       
        }

        /// <summary>
        /// Acts only when dia equals today's day of week. clicked set to true skips the open or
        /// closed text and shows only the hours. selDiaActual set to false writes the texts but
        /// leaves the label's colours alone.
        /// </summary>
        void AbiertoAhora(CustomLabel lbl, DayOfWeek dia, DateTime desde, DateTime hasta, bool clicked = false, bool selDiaActual = true)
        {
            if (DateTime.Now.DayOfWeek == dia)
            {
                if (!clicked)
                {
                    // Closing time is placed today when hasta is later than desde, and tomorrow
                    // otherwise. The comparison uses the full DateTime values, not just the times.
                    // For example, with hours from 20:00 to 02:00 on the same date, the closing
                    // moment becomes 02:00 tomorrow, so at 23:00 the text says open.
                    var fecha = (hasta > desde) ? DateTime.Now.Date.Add(hasta.TimeOfDay) : DateTime.Now.Date.Add(hasta.TimeOfDay).AddDays(1);
                    // Opening time is today's date plus desde's time of day. Both ends of the
                    // range count as open.
                    if (DateTime.Now >= DateTime.Now.Date.Add(desde.TimeOfDay) && DateTime.Now <= fecha)
                        lblAbiertoAhora.Text = "Este local esta abierto ahora mismo.";
                    else
                        lblAbiertoAhora.Text = "Este local esta cerrado ahora mismo.";
                }

                // The "t" format is the culture's short time pattern, so the lengths used below
                // vary with the device culture.
                lblHorarioDetalle.Text = "Abierto de " + desde.ToString("t") + " a " + hasta.ToString("t") + " con horario ininterrumpido.";
                // "Abierto de " has 11 characters, so the first range starts at 11 and spans the
                // opening time. The second starts after that time and the three-character " a ".
                // With times of 9:00 and 23:30, this gives "11,4;18,5".
                lblHorarioDetalle.RangeColor = string.Format("11,{0};{1},{2}", desde.ToString("t").Length, 11 + desde.ToString("t").Length + 3, hasta.ToString("t").Length);
                lblHorarioDetalle.ExtraColor = Color.FromHex("#000000");
                lblHorarioDetalle.ExtraColor= Color.FromHex("#744CC0");

                // The label is highlighted only when the caller asks for it; LimpiaDias passes
                // false so that today is not highlighted again.
                if (selDiaActual)
                {
                    lbl.BgColor = Color.FromHex("#794EC4");
                    lbl.TextColor = Color.FromHex("#ffffff");
                }
            }
        }

        /// <summary>
        /// Resets all seven day labels to silver text on white. It then marks each day that has
        /// hours in the accent colour and rewrites today's open or closed text and detail. It reads
        /// horariosRestaurante, so it needs GetData to have run first.
        /// </summary>
        void LimpiaDias()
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
            
            foreach (var dia in horariosRestaurante)
            {
                switch (dia.Dia)
                {
                    case DayOfWeek.Monday:
                        lblLun.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblLun, DayOfWeek.Monday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Tuesday:
                        lblMar.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblMar, DayOfWeek.Tuesday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Wednesday:
                        lblMie.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblMie, DayOfWeek.Wednesday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Thursday:
                        lblJue.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblJue, DayOfWeek.Thursday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Friday:
                        lblVie.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblVie, DayOfWeek.Friday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Saturday:
                        lblSab.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblSab, DayOfWeek.Saturday, dia.Apertura, dia.Cierre, false, false);
                        break;
                    case DayOfWeek.Sunday:
                        lblDom.TextColor = Color.FromHex("#794EC4");
                        AbiertoAhora(lblDom, DayOfWeek.Sunday, dia.Apertura, dia.Cierre, false, false);
                        break;
                }
            }
        }

        /// <summary>
        /// One recognizer instance is shared by every day that has hours. It is attached only to
        /// those labels, so days without hours cannot be tapped.
        /// </summary>
        void GetHorarios(List<HorarioViewModel> horarios, bool selDiaActual = true)
        {
            var tap = new TapGestureRecognizer();
            tap.Tapped += (sender, e) =>
            {
                LimpiaDias();
                // The switch matches the labels' displayed letters, so it depends on the day
                // labels showing exactly these seven single letters.
                var label = ((CustomLabel)sender).Text;
                var horario = new HorarioViewModel();
                switch (label)
                {
                    case "L":
                        // If a day has several entries, only the first is used. With no entry
                        // nothing more happens, and the day is left as LimpiaDias drew it.
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Monday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblLun, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "M":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Tuesday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblMar, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "X":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Wednesday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblMie, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "J":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Thursday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblJue, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "V":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Friday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblVie, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "S":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Saturday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblSab, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                    case "D":
                        horario = horarios.Where(h => h.Dia.Equals(DayOfWeek.Sunday)).FirstOrDefault();
                        if (horario != null)
                            AbiertoAhora(lblDom, DateTime.Now.DayOfWeek, horario.Apertura, horario.Cierre, true);
                        break;
                }
            };

            // Colours each scheduled day, attaches the shared tap, and evaluates it against today.
            // The default selDiaActual highlights today's label at load.
            foreach (var horario in horarios)
            {                
                switch (horario.Dia)
                {
                    case DayOfWeek.Monday:
                        lblLun.TextColor = Color.FromHex("#794EC4");
                        lblLun.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblLun, DayOfWeek.Monday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Tuesday:
                        lblMar.TextColor = Color.FromHex("#794EC4");
                        lblMar.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblMar, DayOfWeek.Tuesday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Wednesday:
                        lblMie.TextColor = Color.FromHex("#794EC4");
                        lblMie.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblMie, DayOfWeek.Wednesday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Thursday:
                        lblJue.TextColor = Color.FromHex("#794EC4");
                        lblJue.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblJue, DayOfWeek.Thursday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Friday:
                        lblVie.TextColor = Color.FromHex("#794EC4");
                        lblVie.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblVie, DayOfWeek.Friday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Saturday:
                        lblSab.TextColor = Color.FromHex("#794EC4");
                        lblSab.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblSab, DayOfWeek.Saturday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                    case DayOfWeek.Sunday:
                        lblDom.TextColor = Color.FromHex("#794EC4");
                        lblDom.GestureRecognizers.Add(tap);
                        AbiertoAhora(lblDom, DayOfWeek.Sunday, horario.Apertura, horario.Cierre, false, selDiaActual);
                        break;
                }
            }
        }

        async Task GetTipoComida(int restauranteId)
        {
            var dattipo = await RestService.CallRest(GETTIPOCOMIDAMETHOD, string.Empty, true);
            // The whole food-type list is fetched and then filtered by restaurant id.
            var tipoComidaRest = JsonConvert.DeserializeObject<List<Restaurante_TipoComidaModel>>(dattipo).Where(o => o.Restaurante.Id == restauranteId).ToList();

            int cont = 0;

            var stackTip = new StackLayout();
            var layHor = new StackLayout();
            stackTip.Orientation = StackOrientation.Vertical;
            stackTip.HorizontalOptions = LayoutOptions.FillAndExpand;

            layHor.Orientation = StackOrientation.Horizontal;
            layHor.HorizontalOptions = LayoutOptions.StartAndExpand;
            layHor.HeightRequest = 30;

            // Frames are laid out two per row. The row is committed when cont is already 1, and
            // then cont restarts at 0. Three items give a row of two and then a row of one.
            foreach (var tipo in tipoComidaRest)
            {
                Image icon = new Image();
                // Types without an icon still get an empty Image, so every row keeps the same
                // child layout.
                if (tipo.TipoComida.Icono != null)
                {
                    icon.Source = tipo.TipoComida.Icono.Url;
                    icon.HeightRequest = 25;
                }

                CustomLabel tipoComida = new CustomLabel();
                tipoComida.Text = tipo.TipoComida.Nombre;
                tipoComida.FontSize = 12;
                tipoComida.FontFamily = "Montserrat-Regular";
                tipoComida.VerticalTextAlignment = TextAlignment.Center;
                tipoComida.VerticalOptions = LayoutOptions.CenterAndExpand;
                tipoComida.TextColor = Color.FromHex("#794EC4");
                
                StackLayout stackSep = new StackLayout();
                stackSep.WidthRequest = 5;
                StackLayout stack = new StackLayout() { Orientation = StackOrientation.Horizontal, HorizontalOptions = LayoutOptions.CenterAndExpand };
                stack.Children.Add(icon);
                stack.Children.Add(tipoComida);
                stack.Children.Add(stackSep);
                Frame frame = new Frame();
                // The frame shadow is enabled only on Android.
                frame.HasShadow = Device.RuntimePlatform == Device.Android;
                frame.Padding = new Thickness(10, 2, 0, 2);
                frame.Content = stack;
                frame.BorderColor = Color.FromHex("794EC4");
                frame.HorizontalOptions = LayoutOptions.Start;
                frame.VerticalOptions = LayoutOptions.Center;
                layHor.Children.Add(frame);

                if (cont == 1)
                {
                    stackTip.Children.Add(layHor);
                    layHor = new StackLayout();
                    layHor.Orientation = StackOrientation.Horizontal;
                    layHor.HorizontalOptions = LayoutOptions.StartAndExpand;
                    layHor.HeightRequest = 30;
                    cont = 0;
                }
                else
                    cont++;                
            }
            // Adds the trailing half-filled row. When the count is even, the last row was already
            // committed inside the loop.
            if (cont > 0)
                stackTip.Children.Add(layHor);

            // An empty result still adds an empty vertical stack to the section.
            stackTipocomida.Children.Add(stackTip);
        }

        async Task GetServicios(int restauranteId)
        {
            var servrest = await RestService.CallRest(GETSERVICIOMETHOD, string.Empty, true);
            // Keeps only this restaurant's services. Each one becomes a 32 by 32 icon followed by
            // a 1-unit spacer, all on one horizontal line.
            var servicios = JsonConvert.DeserializeObject<List<Restaurante_ServicioModel>>(servrest).Where(o => o.Restaurante.Id == restauranteId).ToList();

            var layServ = new StackLayout();
            layServ.Orientation = StackOrientation.Horizontal;
            foreach (var serv in servicios)
            {
                Image icon = new Image();
                icon.Source = serv.Servicio.Icono.Url;
                icon.HeightRequest = 32;
                icon.WidthRequest = 32;

                StackLayout stackSep = new StackLayout();
                stackSep.WidthRequest = 1;

                layServ.Children.Add(icon);
                layServ.Children.Add(stackSep);
            }
            // The section receives the row only when at least one service exists.
            if (servicios.Count > 0)
                stackServicios.Children.Add(layServ);
        }

        async Task GetFormasPago(int restauranteId)
        {
            var pagrest = await RestService.CallRest(GETMETODOPAGOMETHOD, string.Empty, true);
            // Same pattern as GetServicios, for payment methods. These icons are 50 by 31 and are
            // cached for seven days.
            var pagos = JsonConvert.DeserializeObject<List<Restaurante_MetodoPagoModel>>(pagrest).Where(o => o.Restaurante.Id == restauranteId).ToList();

            var layPag = new StackLayout();
            layPag.Orientation = StackOrientation.Horizontal;
            foreach (var pag in pagos)
            {
                Image icon = new Image();
                icon.Source = new UriImageSource() { Uri = new Uri(pag.MetodoPago.Icono.Url), CachingEnabled = true, CacheValidity = TimeSpan.FromDays(7) };
                icon.HeightRequest = 31;
                icon.WidthRequest = 50;
                
                StackLayout stackSep = new StackLayout();
                stackSep.WidthRequest = 1;

                layPag.Children.Add(icon);
                layPag.Children.Add(stackSep);
            }
            // No row is added when the restaurant has no payment methods.
            if (pagos.Count > 0)
                stackFormapago.Children.Add(layPag);
        } 

        /// <summary>
        /// Builds a read-only street map centred on the restaurant with a 500-metre radius. It sets
        /// one custom pin and the distance label, then replaces whatever map mapContainer held.
        /// </summary>
        void FillMapPoint(RestauranteViewModel restaurante)
        {            
            // Latitude and longitude come straight from the restaurant record; the same position
            // is rebuilt for the pin and for each region call below.
            var map = new CustomMap(MapSpan.FromCenterAndRadius(new Position(restaurante.Latitud, restaurante.Longitud), Distance.FromMeters(500)));            
            map.Readonly = true;
            map.PurplePin = true;
            map.MapType = MapType.Street;

            try
            {
                // The single custom pin uses the restaurant name as Id and the main image URL as
                // Url.
                map.CustomPins = new List<CustomPin>
                {
                    new CustomPin
                    {
                        Pin = new Pin
                        {
                            Type = PinType.Place,
                            Position = new Position(restaurante.Latitud, restaurante.Longitud),
                        },
                        Id = restaurante.Nombre,
                        Url = restaurante.ImagenPrincipal.Url
                    }
                };
                
                // Distance from the stored device position App.lat and App.lng, requested with
                // unit 'K', shown with one decimal in the device culture, for example "A 2.3 KM".
                lblDistanciaToPin.Text = "A " + DistanceHelper.GetDistance(App.lat, App.lng, restaurante.Latitud, restaurante.Longitud, 'K').ToString("N1") + " KM";

                // On iOS the standard Pins collection is also cleared and given one labelled pin
                // at the same position.
                if (Device.RuntimePlatform == Device.iOS)
                {
                    map.Pins.Clear();
                    map.Pins.Add(new Pin()
                    {                                                                     
                        Label = restaurante.Nombre,                        
                        Type = PinType.Place,                        
                        Position = new Position(restaurante.Latitud, restaurante.Longitud)
                    });
                }
            }
            catch (Exception ex)
            {
                // A failure here shows an alert, but the map is still added and positioned below.
                DisplayAlert("Errores", ex.Message, "OK");
            }
            // Clearing first means the container holds only this map after a reload.
            mapContainer.Children.Clear();
            mapContainer.Children.Add(map);            
            // Both calls apply the same 500-metre span around the restaurant.
            map.MoveToRegion(MapSpan.FromCenterAndRadius(new Position(restaurante.Latitud, restaurante.Longitud), Distance.FromMeters(500)));
            map.SetVisibleRegion(MapSpan.FromCenterAndRadius(new Position(restaurante.Latitud, restaurante.Longitud), Distance.FromMeters(500)));
            
            // Runs once after 500 ms, because the callback returns false. It re-centres on the
            // map's current visible centre with a square span of 360 divided by 2 to the 15th,
            // about 0.011 degrees.
            Device.StartTimer(TimeSpan.FromMilliseconds(500), () =>
            {                
                var expand = 360 / Math.Pow(2, 15);
                map.MoveToRegion(new MapSpan(map.VisibleRegion.Center, expand, expand));
                return false;
            });
        }
    }
}
