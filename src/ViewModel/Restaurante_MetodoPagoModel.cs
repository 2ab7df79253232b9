/*
 * Pairs one RestauranteViewModel with one MetodoPagoViewModel under an Id; both references start
 * null.
 */
namespace Rentatia.ViewModel
{
    public class Restaurante_MetodoPagoModel
    {
        public Restaurante_MetodoPagoModel()
        {
        }
        public int Id { get; set; }
        public RestauranteViewModel Restaurante { get; set; }
        public MetodoPagoViewModel MetodoPago{ get; set; }
    }
}
