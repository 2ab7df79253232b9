/*
 * Wraps one UriImageSource in ImagenURL and stores nothing else.
 */
using Xamarin.Forms;

namespace Rentatia.ViewModel
{
    public class OfertaMapa
    {
        public UriImageSource ImagenURL { get; set; }
    }
}
