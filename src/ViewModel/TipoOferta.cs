/*
 * Declares the TipoOferta enumeration with two values, Valor and Porcentaje.
 */
namespace Rentatia.ViewModel
{
    public enum TipoOferta
    {
        Valor,
        Porcentaje
    }
}
