/*
 * Holds the ClientId, Scope, AuthorizeUrl and RedirectUrl strings of an OAuth setup;
 * UsuarioViewModel references one as OAuth.
 */
namespace Rentatia.ViewModel
{
    public class OAuthSettingsViewModel
    {
        public OAuthSettingsViewModel()
        {
        }
        public string ClientId { get; set; }
        public string Scope { get; set; }
        public string AuthorizeUrl { get; set; }
        public string RedirectUrl { get; set; }
        public int Id { get; set; }
        public bool DeleteMark { get; set; }
    }
}
