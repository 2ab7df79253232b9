/*
 * Declares the TipoHorario enumeration with values Morning, Afternoon and Allday.
 */
namespace Rentatia.ViewModel
{
    public enum TipoHorario
    {
        Morning,
        Afternoon,
        Allday
    }
}
