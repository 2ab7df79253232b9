/*
 * Holds a DayOfWeek with Apertura and Cierre times and a TipoHorario; RestauranteViewModel keeps a
 * list of these in HorariosCollection.
 */
using System;
namespace Rentatia.ViewModel
{
    public class HorarioViewModel
    {
        public HorarioViewModel()
        {
        }

        public DayOfWeek Dia { get; set; }
        public DateTime Apertura { get; set; }
        public DateTime Cierre { get; set; }
        public TipoHorario HorarioTipo { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
