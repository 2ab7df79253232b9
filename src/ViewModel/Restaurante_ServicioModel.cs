/*
 * Pairs one RestauranteViewModel with one ServicioViewModel under an Id; both references start
 * null.
 */
namespace Rentatia.ViewModel
{
    public class Restaurante_ServicioModel
    {
        public Restaurante_ServicioModel()
        {
        }
        public int Id { get; set; }
        public RestauranteViewModel Restaurante { get; set; }
        public ServicioViewModel Servicio { get; set; }
    }
}
