/*
 * Links a RestauranteViewModel, an OfertaViewModel and a UsuarioViewModel under one Id; the
 * constructor leaves all three null.
 */
using Xamarin.Forms;

namespace Rentatia.ViewModel
{
    public class FavoritosViewModel
    {
        public FavoritosViewModel()
        {
        }
        public int Id { get; set; }
        public bool DeleteMark { get; set; }

        public RestauranteViewModel Restaurante { get; set; }
        public OfertaViewModel Oferta { get; set; }
        public UsuarioViewModel Usuario { get; set; }
    }
}
