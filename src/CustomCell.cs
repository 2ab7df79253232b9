/*
 * Builds one list row for an offer each time the cell's binding context changes, and swaps the new
 * layout in as the cell's View. BuildRow creates every control fresh. The left side holds the
 * restaurant name with a heart icon, above city, pin and distance. The right side is a
 * three-column grid with the image, the headline and time, and a purple price block. The heart's
 * tap handler reads and changes the shared App.ofertaFavList dictionary, keyed by offer Id, calls
 * Helper to delete or post the favourite, then broadcasts "favorito" through MessagingCenter.
 */
using System;
using System.Collections.Generic;
using Rentatia.Utils;
using Rentatia.ViewModel;
using Xamarin.Forms;
namespace Rentatia
{
    public class CustomCell : ViewCell
    {
        /// <summary>
        /// Rebuilds the whole row whenever the cell gets a new item, so a reused cell keeps no
        /// controls from an earlier offer. A null context leaves the current View unchanged.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            if (BindingContext != null)
            {
                // Any failure while building is written to the console and the cell shows an empty
                // row, not the View it had before.
                try
                {
                    // The cast throws InvalidCastException when the context is not an
                    // OfertaViewModel, and that ends in the catch below.
                    View = BuildRow((OfertaViewModel)BindingContext);
                }
                catch (Exception ex)
                {
                    System.Console.WriteLine(ex.Message);
                    View = new StackLayout();
                }
            }
        }
        /// <summary>
        /// Needs non-null ImagenPrincipal, RestauranteOferta, RestauranteOferta.Nombre and
        /// OfertaEconomica, because each is dereferenced here. A null one throws
        /// NullReferenceException, which OnBindingContextChanged catches.
        /// </summary>
        public View BuildRow(OfertaViewModel oferta)
        {
            StackLayout stackRow = new StackLayout();
            StackLayout stackData = new StackLayout();
            StackLayout stackLocation = new StackLayout();
            StackLayout stackInfo = new StackLayout();
            StackLayout stackFav = new StackLayout();
            Grid gridRow = new Grid();
            CustomLabel lblOferta = new CustomLabel();
            CustomLabel lblTiempo = new CustomLabel();
            CustomLabel lblRestaurante = new CustomLabel();
            CustomLabel lblDesc = new CustomLabel();
            CustomLabel lblDist = new CustomLabel();
            Image favorito = new Image();
            CustomImage imgRest = new CustomImage();
            Image imgPin = new Image();
            CustomLabel lblCity = new CustomLabel();

            imgRest.Source = Metodos.StringToUriConverter(oferta.ImagenPrincipal.Url, null);
            imgRest.HeightRequest = 60;
            imgRest.WidthRequest = 60;
            imgRest.Aspect = Aspect.AspectFill;
            imgRest.Radius = 6;
            imgPin.Source = "icon_location.png";
            imgPin.WidthRequest = 7;

            // The starting icon comes from the shared dictionary when the row is built. The tap
            // handler casts Source to FileImageSource and compares it with "icon_heart_on.png", so
            // the "on" state must be set as that file name. Any other source type throws inside
            // the handler and is only logged.
            favorito.Source = Metodos.FavoritoToStringConverter(oferta.Id, App.ofertaFavList);
            favorito.WidthRequest = 21;
            // The 25×25 wrapper with padding is larger than the 21-wide icon, and the same
            // recognizer is added to both below. A tap on the padding therefore toggles too.
            var optionsFavorito = new StackLayout
            {
                Spacing = 0,
                WidthRequest = 25,
                HeightRequest = 25,
                Padding = new Thickness(1, 2, 3, 2),
                Children = { favorito },

            };

            var tgr = new TapGestureRecognizer();
            // The offer Id travels as the command parameter, and the handler reads it back from
            // TappedEventArgs.Parameter as an int.
            tgr.CommandParameter = oferta.Id;
            tgr.Tapped += async (s, e) =>
            {
                try
                {
                    // The icon currently shown, not the dictionary, picks the direction: "on"
                    // deletes, anything else adds.
                    if (((FileImageSource)favorito.Source).File == "icon_heart_on.png")
                    {
                        // If the icon is on but the Id is not in the dictionary, nothing is
                        // deleted and the icon stays on, but the "favorito" message is still sent.
                        if (App.ofertaFavList.ContainsKey((int)((TappedEventArgs)e).Parameter))
                        {
                            // The dictionary's value for this Id is what gets deleted. The icon
                            // turns off and the entry is removed only after the await returns. If
                            // the delete throws, both stay as they were.
                            await Helper.DeleteFavorito(App.ofertaFavList[(int)((TappedEventArgs)e).Parameter]);
                            favorito.Source = "icon_heart_off.png";
                            App.ofertaFavList.Remove((int)((TappedEventArgs)e).Parameter);
                        }
                    }
                    else
                    {
                        // Adding a favourite sends only the offer Id and the current user Id. The
                        // heart turns on first, so a tap while the post runs does not post again.
                        favorito.Source = "icon_heart_on.png";
                        // This branch does not write to App.ofertaFavList itself. If the post or
                        // the refresh after it throws, the icon keeps the "on" image set above and
                        // no message is sent.
                        await Helper.PostFavorito(new FavoritosViewModel
                        {
                            DeleteMark = false,
                            Oferta = new OfertaViewModel { Id = (int)((TappedEventArgs)e).Parameter },
                            Usuario = new UsuarioViewModel { Id = App.UsuarioId }
                        });
                        await Helper.ActualizarFavoritos();
                    }
                    // Reached after either branch unless something threw. The running App instance
                    // is the sender, so subscribers must listen on App with the "favorito"
                    // message.
                    MessagingCenter.Send((App)Application.Current, "favorito");
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex.Message);
                }
            };
            optionsFavorito.GestureRecognizers.Add(tgr);
            favorito.GestureRecognizers.Add(tgr);

            lblTiempo.Text = Metodos.DateTimeToString(oferta.TiempoOferta, null);
            lblTiempo.FontFamily = "Montserrat-Light";
            lblTiempo.TextColor = Xamarin.Forms.Color.FromHex("#9CA9B2");
            lblTiempo.FontSize = 14;
            lblTiempo.VerticalTextAlignment = TextAlignment.End;

            lblCity.Text = oferta.RestauranteOferta.Ciudad_Distrito;
            lblCity.FontFamily = "Montserrat-Regular";
            lblCity.TextColor = Color.FromHex("#9CA9B2");
            lblCity.FontSize = 13;

            lblOferta.Text = oferta.Cabecera;
            lblOferta.FontFamily = "Montserrat-Light";
            lblOferta.TextColor = Color.FromHex("#000000");
            lblOferta.FontSize = 15;

            // Distance is given to the converter as stored on the offer, and its returned string
            // is shown unchanged.
            lblDist.Text = Metodos.MtsToKmConverter(oferta.Distancia, null);
            lblDist.FontFamily = "Montserrat-Regular";
            lblDist.TextColor = Color.FromHex("#9CA9B2");
            lblDist.FontSize = 13;

            // The price text is split on "<br>" with empty parts dropped. The first part fills the
            // first line, the second part the second line, and any further parts are not shown.
            // Example: "<s>20€</s><br>15€" gives ["<s>20€</s>", "15€"]: 20€ struck through in
            // lilac above a white 15€. Text with no part gives one empty line.
            var desc = oferta.OfertaEconomica.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries);
            // Split with RemoveEmptyEntries returns an empty array for "" or "<br>" alone. The
            // fallback keeps desc[0] valid.
            if (desc.Length == 0)
                desc = new[] { string.Empty };
            StackLayout stackPrice = new StackLayout
            {
                Spacing = 0,
                BackgroundColor = Color.FromHex("#784dc3"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                HeightRequest = 45
            };
            lblDesc.Margin = new Thickness(5, 0, 5, 0);
            // Only the tags are removed and the text between them is kept, so "<s>20€</s>" shows
            // as "20€". Containing "<s>" anywhere is what selects lilac and strike-through.
            lblDesc.Text = desc[0].Replace("<s>", "").Replace("</s>", "");
            lblDesc.FontFamily = "Montserrat-Bold";
            lblDesc.TextColor = desc[0].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.White;
            lblDesc.VerticalTextAlignment = TextAlignment.Center;
            lblDesc.HorizontalTextAlignment = TextAlignment.Center;
            lblDesc.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDesc.FontSize = 15;
            lblDesc.Strike = desc[0].Contains("<s>") ? true : false;
            stackPrice.Children.Add(lblDesc);

            if (desc.Length > 1)
            {
                CustomLabel lblDesc2 = new CustomLabel();
                // With two lines, the first moves to the bottom of its half and the second to the
                // top of its half, so they meet near the middle of the 45-high block.
                lblDesc.VerticalOptions = LayoutOptions.EndAndExpand;
                lblDesc.VerticalTextAlignment = TextAlignment.End;
                lblDesc2.Margin = new Thickness(5, 0, 5, 0);
                lblDesc2.Text = desc[1].Replace("<s>", "").Replace("</s>", "");
                lblDesc2.FontFamily = "Montserrat-Bold";
                lblDesc2.TextColor = desc[1].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.White;
                lblDesc2.VerticalTextAlignment = TextAlignment.Start;
                lblDesc2.HorizontalTextAlignment = TextAlignment.Center;
                lblDesc2.VerticalOptions = LayoutOptions.StartAndExpand;
                lblDesc2.FontSize = 15;
                lblDesc2.Strike = desc[1].Contains("<s>") ? true : false;
                stackPrice.Children.Add(lblDesc2);
            }

            // The frame uses the same purple as the stack, so its rounded edges, set by
            // Borders.Izquierdos, blend with the price area. Padding 0 lets the stack fill it.
            CustomFrame gridPrice = new CustomFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex("#784dc3"),
                Radius = 7,
                HasShadow = false,
                BorderWidth = 0,
                VerticalOptions = LayoutOptions.Center,
                RoundBorders = Borders.Izquierdos,
                Content = stackPrice
            };

            // Names longer than 28 characters are cut to 28 and get "...", for at most 31
            // characters. A 30-character name shows its first 28 plus "...". A name of exactly 28
            // is kept whole.
            if (oferta.RestauranteOferta.Nombre.Length > 28)
                lblRestaurante.Text = oferta.RestauranteOferta.Nombre.Substring(0, 28) + "...";
            else
                lblRestaurante.Text = oferta.RestauranteOferta.Nombre;
            lblRestaurante.FontFamily = "Montserrat-Regular";
            lblRestaurante.TextColor = Color.FromHex("#000000");
            lblRestaurante.FontSize = 20;
            stackInfo.Orientation = StackOrientation.Horizontal;
            stackInfo.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackInfo.VerticalOptions = LayoutOptions.CenterAndExpand;
            stackLocation.Orientation = StackOrientation.Horizontal;
            stackLocation.HorizontalOptions = LayoutOptions.Start;
            stackLocation.VerticalOptions = LayoutOptions.StartAndExpand;

            stackData.Orientation = StackOrientation.Vertical;
            stackData.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackData.VerticalOptions = LayoutOptions.FillAndExpand;
            stackData.Padding = new Thickness(15, 0, 15, 5);

            stackFav.Orientation = StackOrientation.Vertical;
            stackFav.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackFav.VerticalOptions = LayoutOptions.FillAndExpand;
            stackFav.Padding = new Thickness(15, 0, 5, 0);

            // One star row fills the height. Column weights 0.18, 0.7 and 0.17 sum to 1.05, giving
            // about 17%, 67% and 16% of the grid width.
            gridRow.RowDefinitions.Add(
                new RowDefinition
                {
                    Height = new GridLength(1, GridUnitType.Star),
                });
            gridRow.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(0.18, GridUnitType.Star)
                });
            gridRow.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(0.7, GridUnitType.Star)
                });
            gridRow.ColumnDefinitions.Add(
                new ColumnDefinition
                {
                    Width = new GridLength(0.17, GridUnitType.Star)
                });

            lblRestaurante.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblRestaurante.VerticalOptions = LayoutOptions.CenterAndExpand;
            favorito.HorizontalOptions = LayoutOptions.EndAndExpand;
            favorito.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblCity.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblCity.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDist.HorizontalOptions = LayoutOptions.StartAndExpand;
            lblDist.VerticalOptions = LayoutOptions.CenterAndExpand;
            lblDesc.HorizontalOptions = LayoutOptions.EndAndExpand;

            stackInfo.Children.Add(lblRestaurante);
            stackInfo.Children.Add(optionsFavorito);

            stackLocation.Children.Add(lblCity);
            stackLocation.Children.Add(imgPin);
            stackLocation.Children.Add(lblDist);

            stackData.Children.Add(stackInfo);
            stackData.Children.Add(stackLocation);
            stackData.Spacing = 0;

            lblOferta.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblOferta.VerticalOptions = LayoutOptions.StartAndExpand;
            lblTiempo.HorizontalOptions = LayoutOptions.FillAndExpand;
            lblTiempo.VerticalOptions = LayoutOptions.EndAndExpand;

            stackFav.Children.Add(lblOferta);
            stackFav.Children.Add(lblTiempo);

            gridRow.Padding = new Thickness(15, 5, 0, 0);
            gridRow.RowSpacing = 0;
            gridRow.ColumnSpacing = 0;
            // Columns hold the image, then the headline with time, then the price frame, all in
            // the single row.
            gridRow.Children.Add(imgRest, 0, 0);
            gridRow.Children.Add(stackFav, 1, 0);
            gridRow.Children.Add(gridPrice, 2, 0);

            // A horizontal stack places the name and location block to the left of the grid, not
            // above it.
            stackRow.Orientation = StackOrientation.Horizontal;
            stackRow.Spacing = 0;
            stackRow.BackgroundColor = Color.FromHex("#ffffff");
            stackRow.Children.Add(stackData);
            stackRow.Children.Add(gridRow);
            stackRow.HorizontalOptions = LayoutOptions.FillAndExpand;
            stackRow.VerticalOptions = LayoutOptions.CenterAndExpand;

            return stackRow;
        }
    }
}
