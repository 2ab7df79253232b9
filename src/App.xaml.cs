/*
 * Starts the app behind a splash page with a spinner, then registers or recognizes this device's
 * user on a REST endpoint before swapping in a navigation page rooted at HomePage. The constructor
 * fires GetUsuario without awaiting it, and GetUsuario runs GenerateGUID. On the first run,
 * GenerateGUID creates a GUID, posts a new user record, reads the server id back and persists it
 * in Settings; later runs reuse the stored id. SaveToken is static and independent: it keeps a
 * token and, when a GUID is stored, rewrites the matching server user's token. Public static
 * fields expose state such as offer collections, filter, price range and coordinates.
 */
using System;
using System.Collections.Generic;

using Rentatia.Data;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Newtonsoft.Json;
using System.Threading.Tasks;

namespace Rentatia
{
    public partial class App : Application
    {
        private const string USUARIOMETHOD = "api/v1/usuario";
        public static Dictionary<int, int> ofertaFavList;
        public static Dictionary<int, int> ofertaRestList;
        public static List<int> ofertaNotifica;
        public static double precioMin = 0;
        public static double precioMax = 0;
        public static int countFiltro = 0;
        public static int UsuarioId = -1;
        public static double lat = 0;
        public static double lng = 0;
        public static FiltroBusqueda filtro;
        public static string Token = string.Empty;
        public static IExternalShareService ExternalShareService { get; set; }

        public App(bool vieneDeNotific = false)
        {
            InitializeComponent();

         
            ContentPage loadingPage = new ContentPage();
            loadingPage.BackgroundImage = "bg_splash.jpg";
            ActivityIndicator loadingIndicator = new ActivityIndicator
            {
                Color = Color.FromHex("#ffffff"),
                VerticalOptions = LayoutOptions.CenterAndExpand,
                HorizontalOptions = LayoutOptions.CenterAndExpand,
                IsRunning = true,
                IsEnabled = true
            };
            loadingPage.Content = loadingIndicator;
            MainPage = loadingPage;
        

            // When vieneDeNotific is true, the three collections are not recreated, so any
            // existing contents survive; if they were never created they remain null.
            if (!vieneDeNotific)
            {
                ofertaFavList = new Dictionary<int, int>();
                ofertaRestList = new Dictionary<int, int>();
                ofertaNotifica = new List<int>();
            }

                // Fire-and-forget: the constructor returns with the splash page showing, and the
                // home page replaces it only later, when registration succeeds.
                GetUsuario();
        }

        async void GetUsuario()
        {
            // On false the loading page stays as MainPage, and nothing here retries.
            if (await GenerateGUID())
            {
                MainPage = new NavigationPage(new HomePage())
                {
                    BarBackgroundColor = Color.FromHex("#3f4253"),
                    BarTextColor = Color.FromHex("#ffffff")
                };
            }
        }

        public static async Task<bool> SaveToken(string token, bool reset = false)
        {
            try
            {
                Token = token;
                System.Console.WriteLine("TOKEN RECEIVED");
                if (Settings.Guid != string.Empty)
                {
                    System.Console.WriteLine("GUID : " + Settings.Guid);
                    // Looks the user up by GUID; the response is read as a list and only its first
                    // entry is updated.
                    var response = await RestService.CallRest(USUARIOMETHOD, "Guid=" + Settings.Guid, true);
                    var users = JsonConvert.DeserializeObject<List<UsuarioViewModel>>(response);

                    if (users.Count > 0)
                    {
                        System.Console.WriteLine("SAVE TOKEN");
                        // With reset, the server record's token is cleared, while the static Token
                        // still holds the value passed in.
                        users[0].Token = reset ? string.Empty : token;
                        response = JsonConvert.SerializeObject(users[0]);
                        await RestService.CallRest(USUARIOMETHOD, response, false);
                    }
                }
                else
                {
                    System.Console.WriteLine("GUID NOT FOUND");
                }

                // Also returns true when no GUID is stored or no user matched; only an exception
                // yields false.
                return true;
            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }


        private async Task<bool> GenerateGUID()
        {
            try
            {
                // A stored id of -1 means no server id has been saved yet, so a new user must be
                // created.
                if (Settings.UsuarioId == -1)
                {
                    Guid guid = Guid.NewGuid();
                    Settings.Guid = guid.ToString();

                    UsuarioViewModel user = new UsuarioViewModel();
                    user.Guid = guid.ToString();
                    user.DeleteMark = false;
                    user.Identificador = 0;
                    user.Os = Device.RuntimePlatform;
                    // Token is empty here unless SaveToken ran earlier in this process.
                    user.Token = Token;
                    System.Console.WriteLine("Create User");
                    var request = JsonConvert.SerializeObject(user);

                    var result = await RestService.CallRest(USUARIOMETHOD, request, false);

                    // An empty reply is treated as a successful create; the new id is then fetched
                    // by GUID. An empty lookup list makes the [0] index throw, which the catch
                    // turns into false.
                    if (result == string.Empty)
                    {
                        var response = await RestService.CallRest(USUARIOMETHOD, "Guid=" + guid.ToString(), true);
                        UsuarioViewModel usuario = JsonConvert.DeserializeObject<List<UsuarioViewModel>>(response)[0];
                        Settings.UsuarioId = usuario.Id;
                        UsuarioId = Settings.UsuarioId;
                        return true;
                    }
                    else
                    {
                        // Any non-empty reply counts as failure, so both stored values are reset
                        // and the next launch starts registration over.
                        Settings.UsuarioId = -1;
                        Settings.Guid = string.Empty;
                        return false;
                    }
                }
                else
                {
                    UsuarioId = Settings.UsuarioId;
                    return true;
                }

            }
            catch (Exception ex)
            {
                Console.WriteLine(ex.Message);
                return false;
            }
        }
        protected override void OnStart()
        {
            // Handle when your app starts
        }

        protected override void OnSleep()
        {
            // Handle when your app sleeps
        }

        protected override void OnResume()
        {
            // Handle when your app resumes
        }
    }
}
