// Stand-in for the Xam.Plugins.Forms.ImageCircle package: an Image drawn as a circle.
using Xamarin.Forms;

namespace ImageCircle.Forms.Plugin.Abstractions
{
    /// <summary>An Image its renderer clips to a circle; the app sets only Image's own properties on it.</summary>
    public class CircleImage : Image { }
}

namespace ImageCircle.Forms.Plugin.Droid
{
    public static class ImageCircleRenderer
    {
        /// <summary>Keeps the renderer in the app on a real device; the phone here shows a CircleImage as the Image it is.</summary>
        public static void Init() { }
    }
}
