using Xamarin.Forms;

namespace Rentatia
{
    /// <summary>
    /// Frame whose corner radius, border width and rounded sides are stored only for a platform
    /// renderer to read.
    /// </summary>
    public class CustomFrame : Frame
    {
        /// <summary>
        /// The default is written 0d because Create throws when the default value is not of the
        /// declared return type, and a plain 0 would be an int.
        /// </summary>
        public static readonly BindableProperty RadiusProperty =
            BindableProperty.Create("Radius", typeof(double), typeof(CustomFrame), 0d);

        public static readonly BindableProperty BorderWidthProperty =
            BindableProperty.Create("BorderWidth", typeof(double), typeof(CustomFrame), 0d);

        public static readonly BindableProperty RoundBordersProperty =
            BindableProperty.Create("RoundBorders", typeof(Borders), typeof(CustomFrame), Borders.Todos);

        public double Radius
        {
            get => (double)GetValue(RadiusProperty);
            set => SetValue(RadiusProperty, value);
        }

        public double BorderWidth
        {
            get => (double)GetValue(BorderWidthProperty);
            set => SetValue(BorderWidthProperty, value);
        }

        public Borders RoundBorders
        {
            get => (Borders)GetValue(RoundBordersProperty);
            set => SetValue(RoundBordersProperty, value);
        }
    }
}
