/*
 * Builds one offer card as a plain view tree: a padded stack holding an empty horizontal row,
 * followed by an 80-unit grid with the offer image, a time-and-name column and a purple price box.
 * The time text depends on tipo through Helper.ObtenerTiempoOferta, and grisado fades the image to
 * 0.3 opacity and greys the name. Prices come from OfertaEconomica and fill at most two labels,
 * each struck through when marked with <s>.
 */
using System;
using Rentatia.ViewModel;
using Xamarin.Forms;

namespace Rentatia
{
    public class CustomLayout : StackLayout
    {
        /// <summary>
        /// Returns a new layout on each call, which the caller places on its own page.
        /// oferta.ImagenPrincipal.Url goes straight into new Uri, so it must be an absolute URL,
        /// and the downloaded image is cached for seven days.
        /// </summary>
        public static StackLayout GetOferta(OfertaViewModel oferta, int tipo, bool grisado = false)
        {
            ///////// Oferta /////////
            var layout = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                Spacing = 0,
                BackgroundColor = Color.White
            };

            //Icono
            var iconImage = new Image
            {
                Source = new UriImageSource
                {
                    Uri = new Uri(oferta.ImagenPrincipal.Url),
                    CachingEnabled = true,
                    CacheValidity = new TimeSpan(7, 0, 0, 0)
                },
                HeightRequest = 50,
                WidthRequest = 50,
                Aspect = Aspect.AspectFit,
                Opacity = grisado ? 0.3 : 1
            };

            //Tiempo de restaurante
            var timeLabel = new CustomLabel()
            {
                FontFamily = "Montserrat-Light",
                TextColor = Color.FromHex("#9BA6AA"),
                FontSize = 14,
                VerticalTextAlignment = TextAlignment.End
            };

            // tipo 0 and 1 both show the countdown, 2 shows "Finalizada", and any other value
            // leaves the time label empty.
            switch (tipo)
            {
                case 0:
                    timeLabel.Text = Helper.ObtenerTiempoOferta(oferta.FechaOferta, oferta.TiempoLimite);
                    break;
                case 1:
                    timeLabel.Text = Helper.ObtenerTiempoOferta(oferta.FechaOferta, oferta.TiempoLimite);
                    break;
                case 2:
                    timeLabel.Text = "Finalizada";
                    break;

            }

            //Nombre de restaurante
            CustomLabel namerestLabel = new CustomLabel()
            {
                Text = oferta.Cabecera,
                FontFamily = "Montserrat-Regular",
                TextColor = grisado ? Color.FromHex("#989898") : Color.FromHex("#374546"),
                FontSize = 18
            };

            //Precio de restaurante
            String[] splitters = { "<br>" };
            // OfertaEconomica holds one or two prices separated by "<br>", each possibly wrapped
            // in <s></s> to mark a crossed-out price; empty pieces are dropped. For example
            // "<s>20€</s><br>15€" gives a struck "20€" above "15€". A string that is empty or only
            // separators gives one empty price, so prices[0] below is always there.
            var prices = oferta.OfertaEconomica.Split(splitters, StringSplitOptions.RemoveEmptyEntries);
            if (prices.Length == 0)
                prices = new[] { string.Empty };

            var pricerestLabelLayout = new StackLayout()
            {
                Spacing = 0,
                VerticalOptions = LayoutOptions.FillAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand
            };
            //precio tachado
            var pricerestLabel = new CustomLabel()
            {
                Text = prices[0].Replace("<s>", "").Replace("</s>", ""),
                FontFamily = "Montserrat-Bold",
                TextColor = prices[0].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.FromHex("#ffffff"),
                VerticalTextAlignment = TextAlignment.Center,
                HorizontalTextAlignment = TextAlignment.Center,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand,
                WidthRequest = 50,
                FontSize = 15,
                Strike = prices[0].Contains("<s>") ? true : false
            };
            pricerestLabelLayout.Children.Add(pricerestLabel);

            // With two prices the first label moves to the bottom of its half and the second to
            // the top, so the pair meets in the middle of the 40-unit box; a single price stays
            // centered.
            if (prices.Length > 1)
            {
                pricerestLabel.VerticalOptions = LayoutOptions.EndAndExpand;
                pricerestLabel.VerticalTextAlignment = TextAlignment.End;

                //precio
                CustomLabel pricerestLabel2 = new CustomLabel()
                {
                    Text = prices[1].Replace("<s>", "").Replace("</s>", ""),
                    FontFamily = "Montserrat-Bold",
                    TextColor = prices[1].Contains("<s>") ? Color.FromHex("#8B7DDD") : Color.FromHex("#ffffff"),
                    VerticalTextAlignment = TextAlignment.Start,
                    HorizontalTextAlignment = TextAlignment.Center,
                    HorizontalOptions = LayoutOptions.CenterAndExpand,
                    VerticalOptions = LayoutOptions.StartAndExpand,
                    WidthRequest = 50,
                    FontSize = 15,
                    Strike = prices[1].Contains("<s>") ? true : false
                };
                pricerestLabelLayout.Children.Add(pricerestLabel2);
            }

            // Only the left corners are rounded (Borders.Izquierdos) and the box is aligned to the
            // end of its column, so it sits flush against the right edge, which the grid leaves
            // unpadded.
            var priceFrame = new CustomFrame()
            {
                HeightRequest = 40,
                WidthRequest = 60,
                VerticalOptions = LayoutOptions.Center,
                HorizontalOptions = LayoutOptions.End,
                Padding = 0,
                BackgroundColor = Color.FromHex("#794EC4"),
                Radius = 7,
                HasShadow = false,
                BorderWidth = 0,
                RoundBorders = Borders.Izquierdos,
                Content = pricerestLabelLayout
            };

            var tmplayout = new StackLayout()
            {
                Orientation = StackOrientation.Horizontal,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.CenterAndExpand
            };

            //LayoutNombreTime
            var layoutNombreTime = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(15, 0, 15, 5)
            };

            var layoutinfo = new StackLayout()
            {
                Orientation = StackOrientation.Vertical,
                HorizontalOptions = LayoutOptions.FillAndExpand,
                VerticalOptions = LayoutOptions.FillAndExpand,
                Padding = new Thickness(5, 15)
            };

            // One 80-unit row, with columns taking 0.18, 0.64 and 0.18 of the width left after the
            // 15-unit left padding; ignoring column spacing, a 375-wide card leaves 360, split
            // into about 64.8, 230.4 and 64.8.
            var grid = new Grid()
            {
                RowDefinitions =
                {
                    new RowDefinition {Height = new GridLength(80) }
                },
                ColumnDefinitions =
                {
                    new ColumnDefinition { Width = new GridLength(0.18, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.64, GridUnitType.Star) },
                    new ColumnDefinition { Width = new GridLength(0.18, GridUnitType.Star) }
                },
                Padding = new Thickness(15, 0, 0, 0)
            };

            // Replaces the CenterAndExpand set in the initializer.
            pricerestLabel.HorizontalOptions = LayoutOptions.EndAndExpand;
            layoutNombreTime.Children.Add(tmplayout);
            namerestLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            namerestLabel.VerticalOptions = LayoutOptions.StartAndExpand;
            timeLabel.HorizontalOptions = LayoutOptions.FillAndExpand;
            timeLabel.VerticalOptions = LayoutOptions.EndAndExpand;
            // Time is added before the name, so it is shown above it in the middle column.
            layoutinfo.Children.Add(timeLabel);
            layoutinfo.Children.Add(namerestLabel);

            // Column 0 gets the image, column 1 the time and name, column 2 the price box, all in
            // row 0.
            grid.Children.Add(iconImage, 0, 0);
            grid.Children.Add(layoutinfo, 1, 0);
            grid.Children.Add(priceFrame, 2, 0);

            // layoutNombreTime comes before the grid, so its bottom padding of 5 sits above the
            // card content.
            layout.Children.Add(layoutNombreTime);
            layout.Children.Add(grid);
            layout.HorizontalOptions = LayoutOptions.FillAndExpand;
            layout.VerticalOptions = LayoutOptions.Start;

            return layout;
        }
    }
}
