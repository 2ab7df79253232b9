/*
 * Declares Xamarin.Forms control subclasses that add plain auto-properties: a tint color on the
 * slider and switch, a radius and border flag on the image, or nothing.
 */
using Xamarin.Forms;

namespace Rentatia
{
    public class CustomSlider : Xamarin.RangeSlider.Forms.RangeSlider
    {
        public Color TintColor { get; set; }
    }

    public class CustomSwitch : Switch
    {
        public Color TintColor { get; set; }
    }

    public class CustomSearchBar : SearchBar
    {
        
    }

    public class CustomEntry : Entry
    {
        
    }

    public class CustomImage : Image
    {
        public double Radius { get; set; }
        public bool AllBorders { get; set; }
    }
}
