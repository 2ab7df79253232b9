/*
 * Holds search criteria and has no logic of its own: text fields, a numeric range bounded by
 * SliderMin and SliderMax, a proximity flag with a distance in metres, and integer id lists.
 */
using System;
using System.Collections.Generic;
using Rentatia.ViewModel;

public class FiltroBusqueda
{
    public String Ciudad { get; set; }

    public String Distrito { get; set; }

    public String TextoBusqueda { get; set; }

    public float SliderMax { get; set; }

    public float SliderMin { get; set; }

    public bool OfertaCerca { get; set; }

    public float DistanciaEnMts { get; set; }

    public TipoOferta TipoOferta { get; set; }

    public List<int> TipoComida { get; set; }

    public List<int> Servicio { get; set; }
}
