/*
 * Holds a user's Identificador, an OAuthSettingsViewModel, a FiltroViewModel as UltimoFiltro, and
 * Guid, Token and Os strings, besides Id and DeleteMark; the constructor sets none of them.
 */
using System;
namespace Rentatia.ViewModel
{
    public class UsuarioViewModel
    {
        public UsuarioViewModel()
        {
        }

        public int Identificador { get; set; }
        public OAuthSettingsViewModel OAuth { get; set; }
        public FiltroViewModel UltimoFiltro { get; set; }

        public int Id { get; set; }
        public bool DeleteMark { get; set; }
        public string Guid { get; set; }
        public string Token { get; set; }
        public string Os { get; set; }
    }
}
