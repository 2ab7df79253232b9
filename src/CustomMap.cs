/*
 * Data holders for a map. CustomPin pairs a map Pin with an id, url, offer list and icon flag, and
 * CustomMap extends Map with those pins and display settings.
 */
using System;
using System.Collections.Generic;
using Xamarin.Forms.Maps;

namespace Rentatia
{
	public class CustomPin
	{
		public Pin Pin { get; set; }

        public string Id { get; set; }

        public string Url { get; set; }

		public List<ViewModel.OfertaViewModel> Ofertas { get; set; }

		public Boolean PinIcon { get; set; }
    }

	public class CustomMap : Map
	{
		public List<CustomPin> CustomPins { get; set; }

		public bool Readonly { get; set; }

		public bool PurplePin { get; set; }

		public String SelectedPin { get; set; }

		public String UnselectedPin { get; set; }

		public Dictionary<int, int> MultiplePin { get; set; }

		public CustomMap()
		{
            // Both constructors create MultiplePin, so it is never null after construction.
            MultiplePin = new Dictionary<int, int>();
        }

		public CustomMap(MapSpan region) : base(region)
		{
            MultiplePin = new Dictionary<int, int>();
        }
	}
}
