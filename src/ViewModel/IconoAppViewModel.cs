/*
 * Data holder for an icon's Id, Name, Url and DeleteMark; MetodoPagoViewModel,
 * NotificacionViewModel, ServicioViewModel and TipoComidaViewModel each hold one as Icono.
 */
namespace Rentatia.ViewModel
{
    public class IconoAppViewModel
    {
        public IconoAppViewModel()
        {
        }
        public int Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public bool DeleteMark { get; set; }
    }
}
