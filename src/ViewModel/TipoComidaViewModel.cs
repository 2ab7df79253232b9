/*
 * Same shape as ServicioViewModel; FiltroViewModel holds one as ValorTipoComida, and
 * Restaurante_TipoComidaModel pairs one with a RestauranteViewModel.
 */
namespace Rentatia.ViewModel
{
    public class TipoComidaViewModel
    {
        public TipoComidaViewModel()
        {
        }

        public int Identificador { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public IconoAppViewModel Icono { get; set; }
        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
