/*
 * Holds filter values: the ValorBuscado, ValorCiudad and ValorDistrito strings, integer
 * ValorDistanciaMaxima and ValorOfertaEconomica, a TipoOferta, one TipoComidaViewModel and one
 * ServicioViewModel. UsuarioViewModel stores one as UltimoFiltro.
 */
namespace Rentatia.ViewModel
{
    public class FiltroViewModel
    {
        public FiltroViewModel()
        {
        }
        public string ValorBuscado { get; set; }
        public string ValorCiudad { get; set; }
        public string ValorDistrito { get; set; }
        public int ValorDistanciaMaxima { get; set; }
        public TipoOferta ValorTipoOferta { get; set; }
        public int ValorOfertaEconomica { get; set; }
        public TipoComidaViewModel ValorTipoComida { get; set; }
        public ServicioViewModel ValorServicio { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
