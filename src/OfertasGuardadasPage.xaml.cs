/*
 * Shows the user's saved favourites on two tabs. Tab 1 lists favourite restaurants and any other
 * tab lists favourite offers, each as a two-column grid of cards. Both loaders refresh the
 * favourites and the count badge through Helper, fetch the full restaurant or offer list from the
 * REST service, and build one card for each favourite whose id is in that list. currTab is the
 * shared state: the tab handlers and OnAppearing pick a loader by it, and each loader checks it
 * again after its fetch so only the tab picked last fills the layout. While the page is on screen,
 * a "favorito" message from App refreshes the badge.
 */
namespace Rentatia
{
    using Acr.UserDialogs;
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading.Tasks;
    using Rentatia.Data;
    using Rentatia.ViewModel;
    using Xamarin.Forms;
    using Xamarin.Forms.Xaml;

    public partial class OfertasGuardadasPage : CustomBasePage
    {
        /// <summary>
        /// Relative REST paths passed to RestService.CallRest; GetOfertas and GetRestaurantes
        /// deserialize each response as a JSON array of view models.
        /// </summary>
        private const string GETOFERTAMETHOD = "api/v1/oferta";
        private const string GETRESTAURANTEMETHOD = "api/v1/restaurante";

        /// <summary>
        /// Tab to show: 1 means restaurants and any other value means offers. It starts at -1, is
        /// set from the constructor argument and then by each tab tap, and OnAppearing reloads by
        /// it, so coming back to the page keeps the last tab.
        /// </summary>
        private int currTab = -1;

        public OfertasGuardadasPage(int tab)
        {
            InitializeComponent();

            currTab = tab;

            // Hands the bottom button bar setup to Helper, with four image names and an empty
            // fifth entry.
            Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "imgRest", "" }, this);

            tabControl.Tab1_Tapped += (sender, e) =>
            {
                this.GetDataRestaurantes();
                // This is set after the loader starts, but the loader is async void and yields at
                // its first await. The assignment therefore lands before the fetch finishes, and
                // the loader's currTab check sees tab 1.
                currTab = 1;
            };

            tabControl.Tab2_Tapped += (sender, e) =>
            {
                this.GetDataOfertas();
                // Same order as for tab 1: the loader yields first, then currTab becomes 2 before
                // the offers fetch returns.
                currTab = 2;
            };
        }

        /// <summary>
        /// Awaits Helper.ActualizarFavoritos, then shows the combined count of favourite offers and
        /// restaurants in the badge. For example, 3 offers and 2 restaurants show "5"; with none
        /// the badge is hidden.
        /// </summary>
        private async Task RefreshFavoritos()
        {
            await Helper.ActualizarFavoritos();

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

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Pairs with the Unsubscribe in OnDisappearing, so the badge refresh on "favorito"
            // only runs while this page is shown.
            MessagingCenter.Subscribe<App>(this, "favorito", (sender) =>
            {
                this.RefreshFavoritos();
            });

            // Any tab other than 1, including the initial -1, loads the offers.
            if (currTab == 1)
            {
                this.GetDataRestaurantes();
            }
            else
            {
                this.GetDataOfertas();
            }

            // Runs as soon as the loader yields at its first await, so the tab strip is marked
            // before the cards arrive.
            tabControl.SetActiveTab(currTab);
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            MessagingCenter.Unsubscribe<App>(this, "favorito");
        }

        /// <summary>
        /// Builds the restaurant cards. This is async void, so callers don't wait for it. Errors
        /// are caught here and shown in an alert, and the finally hides the loading dialog on every
        /// path, including the early return after the fetch.
        /// </summary>
        private async void GetDataRestaurantes()
        {
            try
            {
                lblTitulo.Text = "Mis favoritos";
                // Cleared at once so the previous tab's cards vanish while the data loads.
                layout.Children.Clear();

                UserDialogs.Instance.ShowLoading("Cargando...");

                await this.RefreshFavoritos();

                var grid = new Grid
                {
                    RowSpacing = 10,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill
                };

                // The grid starts with one 205-high row and two equal star columns; more rows are
                // added as cards fill them.
                grid.RowDefinitions.Add(new RowDefinition { Height = 205 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var restaurantes = await this.GetRestaurantes();

                // A tab picked while this load waited gets the page, and a second load of this tab
                // replaces the grid instead of adding another one.
                if (currTab != 1)
                {
                    return;
                }
                layout.Children.Clear();

                int row = 0;
                int col = 0;

                this.lblSinDatos.Text = "Prepara tu lista de restaurantes favoritos";
                // The empty-list message follows the favourites count, not the number of cards
                // built.
                this.lblSinDatos.IsVisible = App.ofertaRestList.Count == 0;

                // Each entry is keyed by id: its Key is matched against the fetched Id, and the
                // same id later indexes and removes it.
                foreach (var restaurante in App.ofertaRestList)
                {
                    // A favourite whose id is not in the fetched list gets no card.
                    var r = restaurantes.FirstOrDefault(o => o.Id == restaurante.Key);

                    if (r != null)
                    {
                        // Names over 28 characters are cut to 28 plus "...", so a 40-character
                        // name becomes 31 characters.
                        var nombre = r.Nombre.Length > 28 ? r.Nombre.Substring(0, 28) + "..." : r.Nombre;

                        // The image is cached by UriImageSource for seven days.
                        var foto = new CustomImage()
                        {
                            Source = new UriImageSource
                            {
                                Uri = new Uri(r.ImagenPrincipal.Url),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(7, 0, 0, 0)
                            },
                            HeightRequest = 130,
                            Aspect = Aspect.Fill,
                            Radius = 6
                        };

                        var labelNombre = new CustomLabel
                        {
                            Text = nombre + (nombre.Length < 16 ? Environment.NewLine : string.Empty),
                            TextColor = Color.FromHex("#000000"),
                            FontFamily = "Montserrat-Regular",
                            FontSize = 16,
                            HorizontalTextAlignment = TextAlignment.Start
                        };

                        var labelOferta = new CustomLabel
                        {
                            Text = r.OfertasActivasString,
                            TextColor = Color.FromHex("#97A9B3"),
                            FontFamily = "Montserrat-Regular",
                            FontSize = 13,
                            HorizontalTextAlignment = TextAlignment.Start
                        };

                        var labels = new StackLayout
                        {
                            Padding = new Thickness(15, 5, 15, 10),
                            Spacing = 0,
                            Children =
                            {
                                labelNombre,
                                labelOferta
                            }
                        };

                        var stlRestaurante = new StackLayout
                        {
                            BackgroundColor = Color.FromHex("#ffffff"),
                            VerticalOptions = LayoutOptions.Start,
                            Children =
                            {
                                foto,
                                labels
                            },
                            Padding = 0
                        };

                        var frame = new CustomFrame
                        {
                            BackgroundColor = Color.FromHex("#ffffff"),
                            Padding = 0,
                            Radius = 6,
                            HasShadow = false,
                            BorderColor = Color.Silver,
                            BorderWidth = 0.8,
                            Content = stlRestaurante,
                            IsClippedToBounds = true
                        };

                        var delete = new Image
                        {
                            Source = "icon_eliminar.png",
                            HeightRequest = 24
                        };

                        // CommandParameter carries the restaurant id, which the handler reads back
                        // from TappedEventArgs.Parameter.
                        var tapD = new TapGestureRecognizer { CommandParameter = r.Id };
                        tapD.Tapped += async (s, e) =>
                        {
                            var deleteOfert = await this.DisplayAlert("RentaTia", "¿Esta seguro de quitar el restaurante de los favoritos?", "Si", "No");

                            if (deleteOfert)
                            {
                                // The entry found by id goes to Helper.DeleteFavorito first and is
                                // then dropped from the local list. The reload rebuilds both the
                                // grid and the badge count.
                                await Helper.DeleteFavorito(App.ofertaRestList[(int)((TappedEventArgs)e).Parameter]);
                                App.ofertaRestList.Remove((int)((TappedEventArgs)e).Parameter);
                                this.GetDataRestaurantes();
                            }
                        };
                        delete.GestureRecognizers.Add(tapD);

                        var stack = new RelativeLayout();
                        // The frame fills the cell. The delete icon, added after it so it sits on
                        // top, is placed 30 from the right edge and 10 from the top, 20 wide and
                        // 24 high.
                        stack.Children.Add(frame,
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent(parent => { return parent.Width; }),
                            Constraint.RelativeToParent(parent => { return parent.Height; }));
                        stack.Children.Add(delete,
                            Constraint.RelativeToParent(parent => { return parent.Width - 30; }),
                            Constraint.RelativeToParent(parent => { return 10; }),
                            Constraint.Constant(20),
                            Constraint.Constant(24));

                        var tap2 = new TapGestureRecognizer { CommandParameter = r.Id };
                        tap2.Tapped += (s, e) =>
                        {
                            this.Navigation.PushAsync(new FichaRestaurantePage((int)((TappedEventArgs)e).Parameter));
                        };
                        // The same recognizer is put on the outer layout and on the inner stack,
                        // so a tap on either opens the restaurant's detail page with its id.
                        stack.GestureRecognizers.Add(tap2);
                        stlRestaurante.GestureRecognizers.Add(tap2);

                        grid.Children.Add(stack, col, row);

                        // Cards fill column 0, then column 1, and then a new row is added. Three
                        // cards land at (0,0), (1,0) and (0,1). After an even count, such as two
                        // or four cards, the grid ends with an added row that has no card.
                        if (col < 1)
                        {
                            col++;
                        }
                        else
                        {
                            col = 0;
                            grid.RowDefinitions.Add(new RowDefinition { Height = 205 });
                            row++;
                        }
                    }
                }

                layout.Children.Add(grid);
            }
            catch (Exception ex)
            {
                // Any failure, such as a fetch, JSON or URI error, is reported with its message,
                // and the partly built grid is not added.
                await this.DisplayAlert("Errores", ex.Message, "OK");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        /// <summary>
        /// Builds the offer cards with the same flow as GetDataRestaurantes. The differences are
        /// that expired offers are dropped, the second line shows the offer's time text, and a
        /// price box is placed over the image.
        /// </summary>
        private async void GetDataOfertas()
        {
            try
            {
                lblTitulo.Text = "Mis favoritos";
                layout.Children.Clear();

                UserDialogs.Instance.ShowLoading("Cargando...");

                await this.RefreshFavoritos();

                var grid = new Grid
                {
                    RowSpacing = 10,
                    ColumnSpacing = 10,
                    HorizontalOptions = LayoutOptions.FillAndExpand,
                    VerticalOptions = LayoutOptions.Fill
                };

                grid.RowDefinitions.Add(new RowDefinition { Height = 205 });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
                grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });

                var ofertas = await this.GetOfertas();

                // As for restaurants: only the tab picked last shows its grid, and only once.
                if (currTab == 1)
                {
                    return;
                }
                layout.Children.Clear();

                // Only offers whose TiempoLimite is still ahead of the local clock are kept, so an
                // expired favourite gets no card.
                ofertas = ofertas.Where(o => o.TiempoLimite > DateTime.Now).ToList();

                int row = 0;
                int col = 0;

                this.lblSinDatos.Text = "Guarda tus ofertas favoritas";
                // As for restaurants, the message follows the favourites count, not the number of
                // cards built.
                this.lblSinDatos.IsVisible = App.ofertaFavList.Count == 0;

                foreach (var oferta in App.ofertaFavList)
                {
                    var r = ofertas.FirstOrDefault(o => o.Id == oferta.Key);

                    if (r != null)
                    {
                        // The header uses the same rule as restaurant names: more than 28
                        // characters are cut to 28 plus "...", and under 16 a line break is added.
                        var titulo = r.Cabecera.Length > 28 ? r.Cabecera.Substring(0, 28) + "..." : r.Cabecera;

                        var foto = new CustomImage()
                        {
                            Source = new UriImageSource
                            {
                                Uri = new Uri(r.ImagenPrincipal.Url),
                                CachingEnabled = true,
                                CacheValidity = new TimeSpan(7, 0, 0, 0)
                            },
                            HeightRequest = 130,
                            Aspect = Aspect.Fill,
                            Radius = 6
                        };

                        var labelTitulo = new CustomLabel
                        {
                            Text = titulo + (titulo.Length < 16 ? Environment.NewLine : string.Empty),
                            TextColor = Color.FromHex("#000000"),
                            FontFamily = "Montserrat-Regular",
                            FontSize = 16,
                            HorizontalTextAlignment = TextAlignment.Start
                        };

                        // Helper.ObtenerTiempoOferta builds the time text from the offer's date
                        // and its limit.
                        var labelFechaOferta = new CustomLabel
                        {
                            Text = Helper.ObtenerTiempoOferta(r.FechaOferta, r.TiempoLimite),
                            TextColor = Color.FromHex("#97A9B3"),
                            FontFamily = "Montserrat-Regular",
                            FontSize = 13,
                            HorizontalTextAlignment = TextAlignment.Start
                        };

                        var labels = new StackLayout
                        {
                            Padding = new Thickness(15, 5, 15, 10),
                            Spacing = 0,
                            Children =
                            {
                                labelTitulo,
                                labelFechaOferta
                            }
                        };

                        var stl = new StackLayout
                        {
                            BackgroundColor = Color.FromHex("#ffffff"),
                            VerticalOptions = LayoutOptions.Start,
                            Children =
                            {
                                foto,
                                labels
                            },
                            Padding = 0
                        };

                        var frame = new CustomFrame
                        {
                            BackgroundColor = Color.FromHex("#ffffff"),
                            Padding = 0,
                            Radius = 6,
                            HasShadow = false,
                            BorderColor = Color.Silver,
                            BorderWidth = 0.8,
                            Content = stl,
                            IsClippedToBounds = true
                        };

                        var delete = new Image
                        {
                            Source = "icon_eliminar.png",
                            HeightRequest = 24
                        };

                        var tapD = new TapGestureRecognizer { CommandParameter = r.Id };
                        tapD.Tapped += async (s, e) =>
                        {
                            var deleteOfert = await this.DisplayAlert("RentaTia", "¿Esta seguro de quitar la oferta de los favoritos?", "Si", "No");

                            if (deleteOfert)
                            {
                                // The favourite looked up by offer id is removed through Helper,
                                // then from the local list, and the reload redraws the offers and
                                // the badge.
                                await Helper.DeleteFavorito(App.ofertaFavList[(int)((TappedEventArgs)e).Parameter]);
                                App.ofertaFavList.Remove((int)((TappedEventArgs)e).Parameter);
                                this.GetDataOfertas();
                            }
                        };
                        delete.GestureRecognizers.Add(tapD);

                        // Splits the price text at "<br>", dropping empty pieces. A segment
                        // containing "<s>" is shown struck through in the lighter colour, with the
                        // tags removed. An OfertaEconomica with no non-empty piece gives one empty
                        // piece.
                        var ofertaSplited = r.OfertaEconomica.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
                        if (ofertaSplited.Length == 0)
                        {
                            ofertaSplited = new[] { string.Empty };
                        }

                        // For "<s>20€</s><br>15€", this label shows "20€" struck through in
                        // #8B7DDD and the next one shows "15€" in white. Pieces after the second
                        // are not shown.
                        var labelNew = new CustomLabel
                        {
                            Text = ofertaSplited[0].Replace("<s>", "").Replace("</s>", ""),
                            FontFamily = "Montserrat-Bold",
                            TextColor = ofertaSplited[0].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.FromHex("#ffffff"),
                            VerticalTextAlignment = TextAlignment.Center,
                            HorizontalTextAlignment = TextAlignment.Center,
                            VerticalOptions = LayoutOptions.CenterAndExpand,
                            WidthRequest = 60,
                            FontSize = 15,
                            Strike = ofertaSplited[0].Contains("<s>")
                        };

                        var stackPrecio = new StackLayout
                        {
                            Spacing = 0,
                            BackgroundColor = Color.FromHex("#784dc3"),
                            VerticalOptions = LayoutOptions.FillAndExpand,
                            Children = { labelNew }
                        };

                        if (ofertaSplited.Length > 1)
                        {
                            var labelOld = new CustomLabel
                            {
                                Text = ofertaSplited[1].Replace("<s>", "").Replace("</s>", ""),
                                FontFamily = "Montserrat-Bold",
                                TextColor = ofertaSplited[1].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.FromHex("#ffffff"),
                                VerticalTextAlignment = TextAlignment.Start,
                                HorizontalTextAlignment = TextAlignment.Center,
                                VerticalOptions = LayoutOptions.StartAndExpand,
                                WidthRequest = 60,
                                FontSize = 15,
                                Strike = ofertaSplited[1].Contains("<s>")
                            };
                            // With two pieces, the first is pushed to the bottom of the space
                            // above and the second starts right below it, so the pair meets in the
                            // middle of the price box.
                            labelNew.VerticalOptions = LayoutOptions.EndAndExpand;
                            labelNew.VerticalTextAlignment = TextAlignment.End;
                            stackPrecio.Children.Add(labelOld);
                        }

                        // The purple box has rounded corners only on the side given by
                        // Borders.Izquierdos, and it holds one or two price lines.
                        var priceFrame = new CustomFrame
                        {
                            BackgroundColor = Color.FromHex("#784dc3"),
                            Padding = 0,
                            Radius = 7,
                            HasShadow = false,
                            BorderWidth = 0,
                            RoundBorders = Borders.Izquierdos,
                            Content = stackPrecio
                        };

                        var stack = new RelativeLayout();
                        stack.Children.Add(frame,
                            Constraint.Constant(0),
                            Constraint.Constant(0),
                            Constraint.RelativeToParent(parent => { return parent.Width; }),
                            Constraint.RelativeToParent(parent => { return parent.Height; }));
                        stack.Children.Add(delete,
                            Constraint.RelativeToParent(parent => { return parent.Width - 30; }),
                            Constraint.RelativeToParent(parent => { return 10; }),
                            Constraint.Constant(20),
                            Constraint.Constant(24));
                        // The price box is 60 wide and 40 high, flush with the right edge, with
                        // its top 112 above the cell's bottom. In a 205-high cell it spans 93 to
                        // 133, about where the 130-high image ends.
                        stack.Children.Add(priceFrame,
                            Constraint.RelativeToParent(parent => { return parent.Width - 60; }),
                            Constraint.RelativeToParent(parent => { return parent.Height - 112; }),
                            Constraint.Constant(60),
                            Constraint.Constant(40));

                        var tap2 = new TapGestureRecognizer { CommandParameter = r.Id };
                        tap2.Tapped += (s, e) =>
                        {
                            // Opens the offer's detail page with the id carried in
                            // CommandParameter.
                            this.Navigation.PushAsync(new FichaOfertaPage((int)((TappedEventArgs)e).Parameter));
                        };
                        stack.GestureRecognizers.Add(tap2);
                        stl.GestureRecognizers.Add(tap2);

                        grid.Children.Add(stack, col, row);

                        // Same two-column placement as for restaurants: a new 205-high row is
                        // added after every second card.
                        if (col < 1)
                        {
                            col++;
                        }
                        else
                        {
                            col = 0;
                            grid.RowDefinitions.Add(new RowDefinition { Height = 205 });
                            row++;
                        }
                    }
                }

                layout.Children.Add(grid);
            }
            catch (Exception ex)
            {
                await this.DisplayAlert("Errores", ex.Message, "OK");
            }
            finally
            {
                UserDialogs.Instance.HideLoading();
            }
        }

        private async Task<List<OfertaViewModel>> GetOfertas()
        {
            // Fetches every offer from the offer endpoint with an empty second argument and true
            // as the third. The callers filter the result by the favourite ids.
            var json = await RestService.CallRest(GETOFERTAMETHOD, string.Empty, true);
            return JsonConvert.DeserializeObject<List<OfertaViewModel>>(json);
        }

        private async Task<List<RestauranteViewModel>> GetRestaurantes()
        {
            // Fetches every restaurant the same way. The caller keeps only those whose Id matches
            // a favourite.
            var json = await RestService.CallRest(GETRESTAURANTEMETHOD, string.Empty, true);
            return JsonConvert.DeserializeObject<List<RestauranteViewModel>>(json);
        }
    }
}
