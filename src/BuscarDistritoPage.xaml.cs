/*
 * Loads districts once from the API, lists them, and filters them as the user types. The
 * constructor starts GetDistritos, and its continuation stores the result in listaDatos, which
 * Search_TextChanged then filters. Picking a row passes the district name to the search page's
 * static instance and pops this page. A filter typed before the data arrives runs over the empty
 * initial list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Rentatia.Data;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rentatia
{
    public partial class BuscarDistritoPage : CustomBasePage
    {
        /// <summary>
        /// Empty, not null, at first, so Search_TextChanged can run before the fetch ends; the
        /// continuation swaps in the fetched list.
        /// </summary>
        IList<DistritoViewModel> listaDatos = new List<DistritoViewModel>();
        public BuscarDistritoPage()
        {
            InitializeComponent();
            lblTitulo.Text = "Distritos";

            listSearch.RowHeight = 50;
            listSearch.ItemTemplate = new DataTemplate(typeof(TextCell));
            listSearch.ItemTemplate.SetBinding(TextCell.TextProperty, "Nombre");
            listSearch.ItemTemplate.SetBinding(TextCell.TextColorProperty, "TextColor");
            listSearch.ItemSelected += ListSearch_ItemSelected;
            TapGestureRecognizer backGesture = new TapGestureRecognizer();
            backGesture.Tapped += delegate { Navigation.PopAsync(); };
            imgBack.GestureRecognizers.Add(backGesture);
            // The continuation runs off the UI thread, so the list is assigned and shown through
            // BeginInvokeOnMainThread. It runs only when the request succeeded; after a failed one
            // the list stays empty.
            GetDistritos().ContinueWith(p =>
            {
                Device.BeginInvokeOnMainThread(() =>
                {
                    listaDatos = p.Result;
                    listSearch.ItemsSource = null;
                    listSearch.ItemsSource = listaDatos;
                });

            }, TaskContinuationOptions.OnlyOnRanToCompletion);

            entrySearch.TextChanged += Search_TextChanged;
        }

        async void ListSearch_ItemSelected(object sender, SelectedItemChangedEventArgs e)
        {
            // Throws if the static page reference is unset or the selected item is not a
            // DistritoViewModel.
            BusquedaPorOfertaPage.busquedaPorOfertaPage.AsignarParametroDistrito(((DistritoViewModel)e.SelectedItem).Nombre);
            await Navigation.PopAsync();


        }



        void Search_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Clearing the box restores every district, as a fresh list built by ToList.
            if (e.NewTextValue.Length == 0)
            {
                listSearch.ItemsSource = null;
                listSearch.ItemsSource = listaDatos.ToList();
            }
            else
            {
                listSearch.ItemsSource = null;
                // Both the name and the typed text are lowercased, so "san" matches "San Isidro";
                // each keystroke rebuilds the list from the full listaDatos.
                listSearch.ItemsSource = listaDatos.Where(v => v.Nombre.ToLower().Contains(e.NewTextValue.ToLower())).ToList();
            }
        }

        private const string GETDISTRITOMETHOD = "api/v1/distrito";
        /// <summary>
        /// Sends an empty body with flag true to the district endpoint and parses the reply as an
        /// array; an exception here leaves the page's list empty.
        /// </summary>
        async Task<List<DistritoViewModel>> GetDistritos()
        {
            string lsJsonResult = await RestService.CallRest(GETDISTRITOMETHOD, string.Empty, true);
            return JsonConvert.DeserializeObject<List<DistritoViewModel>>(lsJsonResult);
        }
    }
}
