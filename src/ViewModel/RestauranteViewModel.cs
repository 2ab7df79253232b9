/*
 * Holds a restaurant's data and builds display strings from it. Distancia is recomputed on every
 * read by DistanceHelper with unit 'K', from App.lat and App.lng to Latitud and Longitud.
 * OfertasString and OfertasActivasString format the Ofertas count with singular or plural wording.
 * HorariosCollection starts as an empty list.
 */
using System.Collections.Generic;
using Rentatia.Utils;

namespace Rentatia.ViewModel
{
    public class RestauranteViewModel
    {
        public RestauranteViewModel()
        {
            HorariosCollection = new List<HorarioViewModel>();
        }
        public int Identificador { get; set; }
        public string Nombre { get; set; }
        public string Descripcion { get; set; }
        public string Calle { get; set; }
        public string Ciudad { get; set; }
        public string Distrito { get; set; }
        public string Telefono { get; set; }
        public string Web { get; set; }

        public int Ofertas { get; set; }
        public double Latitud { get; set; }
        public double Longitud { get; set; }
        /// <summary>
        /// Reads App.lat and App.lng on each call, so the value follows the latest stored position;
        /// nothing is cached.
        /// </summary>
        public double Distancia
        {
            get
            {
                return DistanceHelper.GetDistance(App.lat, App.lng, Latitud, Longitud, 'K');
            }
        }
        public string OfertasString
        {
            get
            {
                // Only exactly 1 takes the singular wording. With Ofertas 0 and Distancia 1.5, the
                // result is "0 ofertas activas - A 1.50 KM"; N2 gives two decimals with
                // culture-specific separators.
                if (Ofertas == 1)
                {
                    return string.Format("{0} oferta activa - A {1} KM",Ofertas,Distancia.ToString("N2"));
                }
                return string.Format("{0} ofertas activas - A {1} KM",Ofertas, Distancia.ToString("N2"));
            }
        }

        public string OfertasActivasString
        {
            get
            {
                if (Ofertas == 1)
                {
                    return string.Format("{0} oferta activa", Ofertas);
                }
                return string.Format("{0} ofertas activas", Ofertas);
            }
        }
        /// <summary>
        /// Returns the same icon file name on every read, whatever the data.
        /// </summary>
        public string Favorito
        {
            get
            {
                return "icon_heart_off.png";
            }
        }
        public IList<HorarioViewModel> HorariosCollection { get; set; }
        public ImagenAppViewModel ImagenPrincipal { get; set; }


        /// <summary>
        /// Joins Calle and Distrito with ", " and leaves Ciudad out: "Calle 5" and "Norte" give
        /// "Calle 5, Norte". A null part becomes empty text, as in ", Norte".
        /// </summary>
        public string Ciudad_Distrito
        {
            get
            {
                return Calle + ", " + Distrito;
            }
        }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
