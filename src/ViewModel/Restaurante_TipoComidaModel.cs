/*
 * Pairs one RestauranteViewModel with one TipoComidaViewModel under an Id; both references start
 * null.
 */
namespace Rentatia.ViewModel
{
    public class Restaurante_TipoComidaModel
    {
        public Restaurante_TipoComidaModel()
        {
        }
        public int Id { get; set; }
        public RestauranteViewModel Restaurante { get; set; }
        public TipoComidaViewModel TipoComida{ get; set; }

    }
}
