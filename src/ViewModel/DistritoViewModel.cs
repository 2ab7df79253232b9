/*
 * Same shape as CiudadViewModel: Nombre, Id, DeleteMark, and a TextColor that always returns
 * black.
 */
using Xamarin.Forms;

namespace Rentatia.ViewModel
{
    public class DistritoViewModel 
    {
        public string Nombre { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }

        public Color TextColor
        {
            get
            {
                return Color.Black;
            }
        }
    }
}
