/*
 * Data holder for a point: Name, Address, and the Lat and Lng coordinates as doubles.
 */
namespace Rentatia.ViewModel
{
    public class MapPointViewModel
    {
        public string Name { get; set; }
        public double Lat { get; set; }
        public double Lng { get; set; }
        public string Address { get; set; }
    }
}
