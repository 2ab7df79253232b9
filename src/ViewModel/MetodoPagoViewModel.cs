/*
 * Data holder with Identificador, Nombre, Descripcion and an IconoAppViewModel, alongside a
 * separate Id and DeleteMark. Restaurante_MetodoPagoModel pairs one with a RestauranteViewModel.
 */
namespace Rentatia.ViewModel
{
    public class MetodoPagoViewModel
    {
        public MetodoPagoViewModel()
        {
        }
        /// <summary>
        /// Id del tipo de pago
        /// </summary>
        /// <returns>The identificador.</returns>
        public int Identificador { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public IconoAppViewModel Icono { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
