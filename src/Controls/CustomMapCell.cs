/*
 * Builds a list row for an OfertaViewModel in code each time the cell's binding context changes.
 * BuildRow lays out a white horizontal strip with three parts: a 55×55 logo, a text column and a
 * badge. The text column holds the time label, the restaurant name cut to 25 characters, and
 * Cabecera followed by a location icon and the distance. The badge comes from TakeDto. The strip
 * sits inside a silver parent with 0.5 padding, so a thin silver edge shows around a row fixed at
 * 92 units high.
 */
using System;
using System.Linq;
using Xamarin.Forms;
using Rentatia.Utils;
namespace Rentatia.Controls
{
    public class CustomMapCell : ViewCell
    {
        /// <summary>
        /// The row is rebuilt on every new binding context; a failure is written to the console
        /// and leaves an empty row, not the previous offer's.
        /// </summary>
        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null context leaves the current View in place, so the row built for the previous
            // context stays on screen.
            if (BindingContext != null)
            {
                try
                {
                    // The cast throws InvalidCastException for any other context type, and the
                    // catch below turns that into an empty row.
                    View = BuildRow((ViewModel.OfertaViewModel)this.BindingContext);
                }
                catch (Exception e)
                {
                    Console.WriteLine(e.Message);
                    View = new StackLayout();
                }

            }
        }
        /// <summary>
        /// oferta, ImagenPrincipal, RestauranteOferta, its Nombre and OfertaEconomica must all be
        /// non-null. A null one throws NullReferenceException, which is caught only when the call
        /// comes from OnBindingContextChanged.
        /// </summary>
        public View BuildRow(ViewModel.OfertaViewModel oferta)

        {
            // parent is configured at the end; its silver background shows through the 0.5 padding
            // around principal as a hairline border.
            var parent = new StackLayout();

            var principal = new StackLayout
            {
                Padding = new Thickness(10, 10, 0, 10),
                BackgroundColor = Color.White,
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
            };



            CustomImage logo = new CustomImage()
            {
                HorizontalOptions = LayoutOptions.StartAndExpand,
                Source = Metodos.StringToUriConverter(oferta.ImagenPrincipal.Url, null),
                VerticalOptions = LayoutOptions.Center,
                HeightRequest = 55,
                WidthRequest = 55,
                Aspect = Aspect.Fill,
                AllBorders = true
            };
            // Every platform other than iOS, not only Android, gets radius 15.
            if (Device.RuntimePlatform == Device.iOS)
            {
                logo.Radius = 5;
            }
            else
            {
                logo.Radius = 15;
            }
            principal.Children.Add(logo);

            StackLayout segundoStack = new StackLayout()
            {
                
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = 0,

            };
            principal.Children.Add(segundoStack);

            var tiempoOferta = new CustomLabel
            {
                Text = Helper.ObtenerTiempoOferta(oferta.FechaOferta,oferta.TiempoLimite),// "Hace 53 min",
                FontFamily = "Montserrat-Light",
                TextColor = Color.Silver,
                FontSize = 13



            };

            segundoStack.Children.Add(tiempoOferta);

            // Names longer than 25 characters keep their first 25 characters plus "...", so a
            // 30-character name shows as 28 characters; names of 25 or fewer show unchanged.
            var nombreRestaurante = new CustomLabel
            {
                Text = oferta.RestauranteOferta.Nombre.Length > 25 ? (oferta.RestauranteOferta.Nombre.Substring(0,25) + "...") : (oferta.RestauranteOferta.Nombre),
                FontFamily = "Montserrat-Regular",
                TextColor = Color.FromHex("#000000"),
                FontSize = 16



            };

            segundoStack.Children.Add(nombreRestaurante);

            StackLayout tercerStack = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                
            };
            segundoStack.Children.Add(tercerStack);

            var descOferta = new CustomLabel
            {
                Text = oferta.Cabecera,
                FontFamily = "Montserrat-Light",
                TextColor = Color.Silver,
                FontSize = 13
            };

            tercerStack.Children.Add(descOferta);

            var image = new Image()
            {
                Source = "icon_location.png",
                WidthRequest = 10,
                HeightRequest = 10
            };
            tercerStack.Children.Add(image);

            var distanciaCercana = new CustomLabel
            {
                Text = Helper.MtsToKM(oferta.Distancia),// "800 mts",
                FontFamily = "Montserrat-Light",
                TextColor = Color.Silver,
                FontSize = 13
            };

            tercerStack.Children.Add(distanciaCercana);

            // The badge is added last, so it sits at the right end of principal, after the text
            // column that expands to fill the width.
            principal.Children.Add(TakeDto(oferta));

            parent.Orientation = StackOrientation.Vertical;
            parent.Padding = 0.5;
            // The height is fixed at 92 whatever the content, so long text is not given more room.
            parent.HeightRequest = 92;
            parent.BackgroundColor = Color.Silver;
            parent.Children.Add(principal);

            return parent;

        }

        /// <summary>
        /// Builds the badge: a frame rounded on its Borders.Izquierdos side, holding one or two
        /// stacked bold labels taken from OfertaEconomica.
        /// </summary>
        private static CustomFrame TakeDto(ViewModel.OfertaViewModel oferta)
        {
            StackLayout dtoLayout = new StackLayout
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand
            };

            string[] valoresOfertas;
            string[] sep = { "<br>" };
            // Empty pieces are dropped, so "<br>20%" yields one line; an empty string gives one
            // empty line.
            valoresOfertas = oferta.OfertaEconomica.Split(sep, StringSplitOptions.RemoveEmptyEntries);
            // Guarantees that valoresOfertas[0] exists for the first label below.
            if (valoresOfertas.Length == 0)
                valoresOfertas = new[] { string.Empty };
            // A piece containing "<s>" has its <s> and </s> tags removed and is drawn struck
            // through in the alternate color. Any other piece is drawn in the plain color, so
            // "<s>$20</s>" shows "$20" crossed out.
            var value1 = new CustomLabel
            {

                Text = valoresOfertas[0].Replace("<s>","").Replace("</s>", ""),
                FontFamily = "Montserrat-Bold",
                TextColor = (valoresOfertas[0].Contains("<s>"))?Color.FromHex("#8B7DDD"):Color.FromHex("#ffffff"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 55,
                FontSize = 16,
                Strike = (valoresOfertas[0].Contains("<s>") ) ? true : false,
                HorizontalOptions = LayoutOptions.EndAndExpand
            };
            
            dtoLayout.Children.Add(value1);

            // With two pieces, the first label is pushed to the bottom of its space and the second
            // to the top, so the two lines meet in the middle of the badge. Pieces after the
            // second are ignored. For example, "<s>$20</s><br>$15" shows a struck "$20" above
            // "$15".
            if (valoresOfertas.Length > 1 )
            {
                value1.VerticalOptions = LayoutOptions.EndAndExpand;
                value1.VerticalTextAlignment = TextAlignment.End;
                var value2 = new CustomLabel
                {
                    Text = valoresOfertas[1].Replace("<s>", "").Replace("</s>",""),
                    FontFamily = "Montserrat-Bold",
                    TextColor = (valoresOfertas[1].Contains("<s>")) ? Color.FromHex("#8B7DDD") : Color.FromHex("#ffffff"),
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = 55,
                    FontSize = 16,
                    Strike = (valoresOfertas[1].Contains("<s>")) ? true : false
                };
                dtoLayout.Children.Add(value2);
            }

            CustomFrame dtoFrame = new CustomFrame
            {
                Padding = 0,
                BackgroundColor = Color.FromHex("#784dc3"),
                Radius = 7,
                HasShadow = false,
                BorderWidth = 0,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                RoundBorders = Borders.Izquierdos,

                Content = dtoLayout,
                HeightRequest = 45
            };

            return dtoFrame;
        }
    }
}
