/*
 * Data holder for an image Url with Id and DeleteMark; OfertaViewModel and RestauranteViewModel
 * use it for ImagenPrincipal.
 */
namespace Rentatia.ViewModel
{
    public class ImagenAppViewModel
    {
        public ImagenAppViewModel()
        {
        }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
        public string Url { get; set; }
    }
}
