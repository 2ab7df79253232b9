/*
 * Data holder with Identificador, an IconoAppViewModel, and Titulo and Cuerpo strings, plus Id and
 * DeleteMark; the constructor sets nothing, so Icono starts null.
 */
namespace Rentatia.ViewModel
{
    public class NotificacionViewModel
    {
        public NotificacionViewModel()
        {
        }
        public int Identificador { get; set; }
        public IconoAppViewModel Icono { get; set; }
        public string Titulo { get; set; }
        public string Cuerpo { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
