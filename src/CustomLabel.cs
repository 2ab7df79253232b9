/*
 * Label subclass that adds styling values. Underline, Strike, LineSpacing, RoundedBorders and
 * RangeColor are plain properties that can't be bound. ExtraColor and BgColor are bindable
 * properties and default to black.
 */
using Xamarin.Forms;

namespace Rentatia
{
    public class CustomLabel : Label
    {
        public bool Underline { get; set; }
        public bool Strike { get; set; }
        public bool LineSpacing { get; set; }
        public bool RoundedBorders { get;  set; }
        public string RangeColor { get; set; }

        /// <summary>
        /// Stored through GetValue and SetValue, so these two can be set from bindings and styles.
        /// </summary>
        public static readonly BindableProperty ExtraColorProperty =
                    BindableProperty.Create("ExtraColor", typeof(Color), typeof(CustomLabel), Color.Black);

        public static readonly BindableProperty BgColorProperty =
            BindableProperty.Create("BgColor", typeof(Color), typeof(CustomLabel), Color.Black);

        public Color ExtraColor
        {
            get => (Color)GetValue(ExtraColorProperty);
            set => SetValue(ExtraColorProperty, value);
        }

        public Color BgColor
        {
            get => (Color)GetValue(BgColorProperty);
            set => SetValue(BgColorProperty, value);
        }
    }
}
