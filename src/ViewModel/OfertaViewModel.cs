/*
 * Holds one offer's data and derives its timing and type from it. TiempoLimite is FechaOferta plus
 * Duracion hours, TiempoOferta pairs the two, and TipoOferta maps Tipo to an enum value.
 * CustomMapCell reads ImagenPrincipal, RestauranteOferta, Cabecera, OfertaEconomica, Distancia,
 * FechaOferta and TiempoLimite to draw a row.
 */
using System;
using System.Collections.Generic;

namespace Rentatia.ViewModel
{
    public class OfertaViewModel
    {
        public OfertaViewModel()
        {
            // Presentacion starts as an empty list so it can be enumerated before any images are
            // added; ImagenPrincipal and RestauranteOferta start null.
            Presentacion = new List<ImagenAppViewModel>();
        }

        public int Identificador { get; set; }
        public IList<ImagenAppViewModel> Presentacion { get; set; }
        public ImagenAppViewModel ImagenPrincipal { get; set; }
        public string Cabecera { get; set; }
        public string Descripcion { get; set; }


        /// <summary>
        /// Porntaje o valor
        /// </summary>
        /// <returns>The tipo oferta.</returns>
        public int Tipo { get; set; }
        /// <summary>
        /// Valor de la oferta a dexcuento
        /// </summary>
        /// <returns>The oferta economica.</returns>
        public string OfertaEconomica { get; set; }
        public RestauranteViewModel RestauranteOferta { get; set; }
        public DateTime FechaOferta { get; set; }
        /// <summary>
        /// Duracion en horas
        /// </summary>
        /// <returns>The duracion.</returns>
        public int Duracion { get; set; }
        public string ComoParticipar { get; set; }
        public string Condiciones { get; set; }


        public int Id { get; set; }
        public bool DeleteMark { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        public double Distancia { get; set; }
        /// <summary>
        /// A separate number; nothing here keeps it in step with the OfertaEconomica string, which
        /// CustomMapCell splits on "&lt;br&gt;" for display.
        /// </summary>
        public double OfertaEconomicaValor { get; set; }

        /// <summary>
        /// Builds a new two-element array on every read: [0] is FechaOferta and [1] is
        /// TiempoLimite.
        /// </summary>
        public DateTime[] TiempoOferta
        {
            get
            {
                return new DateTime[]{ FechaOferta,TiempoLimite};
            }
        }
        /// <summary>
        /// Computed, not stored: FechaOferta 10:00 with Duracion 3 gives 13:00, and a negative
        /// Duracion gives a time before FechaOferta.
        /// </summary>
        public DateTime TiempoLimite
        {
            get
            {
                return FechaOferta.AddHours(Duracion);
            }

        }
        /// <summary>
        /// Only Tipo 1 gives Porcentaje; every other value, including 0 and unknown codes, gives
        /// Valor.
        /// </summary>
        public TipoOferta  TipoOferta
        {
            get
            {
                if (Tipo == 1)
                {
                    return TipoOferta.Porcentaje;

                }
                else 
                {
                    return TipoOferta.Valor;
                }
            }
        }

    }
}
