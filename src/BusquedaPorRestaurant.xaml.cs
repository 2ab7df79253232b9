/*
 * Loads the restaurant list from the REST API, shows it sorted by distance, and filters it by name
 * as the user types. OnAppearing subscribes to the "favorito" message and starts the load, and
 * OnDisappearing drops the subscription. listaDatos holds the last full result, and every filter
 * reads from it. CustomCellBusRest builds each row in code with a heart icon that adds or removes
 * a restaurant favourite on the server and then sends "favorito", which makes the page refresh its
 * favourites counter.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http.Headers;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Newtonsoft.Json;
using Rentatia.Data;
using Rentatia.Utils;
using Rentatia.ViewModel;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rentatia
{
	public partial class BusquedaPorRestaurant : CustomBasePage
	{
		/// <summary>
		/// Endpoint path passed to RestService.CallRest by GetRestaurantes.
		/// </summary>
		private const string GETRESTAURANTEMETHOD = "api/v1/restaurante";

		/// <summary>
		/// Unfiltered result of the last load. The search handlers filter this list, not the one on
		/// screen, so clearing the search brings back every row. It starts empty, so a search
		/// before the first load shows nothing.
		/// </summary>
		IList<RestauranteViewModel> listaDatos = new List<RestauranteViewModel>();

		public BusquedaPorRestaurant ()
		{
			InitializeComponent ();
			lblTitulo.Text = "Restaurantes encontrados";
			Helper.ConfigurarBotonera(new string[] { "imgNews", "imgOffer", "imgMap", "", "imgFav" }, this);
			listSearch.RowHeight = 75;
			// Rows are built in code by CustomCellBusRest, defined below.
			listSearch.ItemTemplate = new DataTemplate (typeof (CustomCellBusRest));
			// Filters on every keystroke.
			entrySearch.TextChanged += Search_TextChanged;
			listSearch.ItemSelected += ListSearch_ItemSelected;
		}

		async Task RefreshList()
		{
			// RefreshFavoritos shows and hides the loading dialog itself, so this one comes after it.
			await RefreshFavoritos();
			UserDialogs.Instance.ShowLoading("Cargando...");
			try
			{
				// If the call or deserialization throws, listaDatos keeps its previous contents,
				// and the list below is rebuilt from them.
				listaDatos = await GetRestaurantes();
			}
			catch (Exception ex)
			{
				await DisplayAlert("Errores", ex.Message, "OK");
			}
			listSearch.ItemsSource = null;
			// Ascending by Distancia, so the nearest restaurant comes first.
			listSearch.ItemsSource = listaDatos.OrderBy(r => r.Distancia).ToList();
			UserDialogs.Instance.HideLoading();
		}

		async Task RefreshFavoritos()
		{
			await Helper.ActualizarFavoritos();

			// The counter adds offer favourites and restaurant favourites, e.g. 2 + 3 shows "5". A
			// total of zero hides the label.
			if ((App.ofertaFavList.Count + App.ofertaRestList.Count) > 0)
			{
				lblContFav.IsVisible = true;
				lblContFav.Text = (App.ofertaFavList.Count + App.ofertaRestList.Count).ToString();
			}
			else
			{
				lblContFav.IsVisible = false;
			}
		}

		void Search_SearchButtonPressed(object sender, System.EventArgs e)
		{
			// Both sides are upper-cased, so "pizza" matches "La Pizzería".
			var keyWord = entrySearch.Text.ToUpperInvariant();
			listSearch.ItemsSource = null;
			listSearch.ItemsSource = listaDatos.Where(v => v.Nombre.ToUpperInvariant().Contains(keyWord)).OrderBy(r => r.Distancia).ToList();
		}

		void Search_TextChanged(object sender, Xamarin.Forms.TextChangedEventArgs e)
		{
			// Empty text shows the full list by distance. Otherwise rows whose Nombre contains the
			// text, ignoring case, are shown in the same order.
			if (e.NewTextValue.Length == 0)
			{
				listSearch.ItemsSource = null;
				listSearch.ItemsSource = listaDatos.OrderBy(r => r.Distancia).ToList();
			}
			else
			{
				listSearch.ItemsSource = null;
				listSearch.ItemsSource = listaDatos.Where(v => v.Nombre.ToLower().Contains(e.NewTextValue.ToLower())).OrderBy(r => r.Distancia).ToList();
			}
		}

		async void Tap_Tapped(object sender, System.EventArgs e)
		{
			await Navigation.PopModalAsync();
		}

		async Task<List<RestauranteViewModel>> GetRestaurantes()
		{
			// Exceptions from the call or the JSON parse propagate to RefreshList's catch.
			var result = await RestService.CallRest(GETRESTAURANTEMETHOD, String.Empty, true);
			return JsonConvert.DeserializeObject<List<RestauranteViewModel>>(result);
		}

		void ListSearch_ItemSelected(object sender, SelectedItemChangedEventArgs e)
		{
			// Clearing SelectedItem below raises ItemSelected again with no item. This guard keeps
			// that second event from navigating.
			if (((ListView)sender).SelectedItem == null) return;

			// Not awaited, so the row is deselected right away.
			Navigation.PushAsync(new FichaRestaurantePage(((RestauranteViewModel)e.SelectedItem).Id));

			// Deselect the item.
			((ListView)sender).SelectedItem = null;

		}

		protected override void OnAppearing()
		{
			base.OnAppearing();
			// The "favorito" message is sent by a cell after a favourite toggle. RefreshList is
			// not awaited, so OnAppearing returns before loading finishes.
			MessagingCenter.Subscribe<App>(this, "favorito", (sender) => { RefreshFavoritos(); });
			RefreshList();
		}

		protected override void OnDisappearing()
		{
			base.OnDisappearing();
			// Pairs with the Subscribe in OnAppearing, so repeated appearances do not stack
			// handlers.
			MessagingCenter.Unsubscribe<App>(this, "favorito");
		}
	}

	public class CustomCellBusRest : ViewCell
	{

		public CustomCellBusRest()
		{

			var stackLayout = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.FillAndExpand,
				Orientation = StackOrientation.Horizontal,
				Spacing = 20,
				Padding = new Thickness(10, 10, 20, 10)
			};

			var img = new ImageCircle.Forms.Plugin.Abstractions.CircleImage
			{
				WidthRequest = 40,
				HeightRequest = 40,
				Aspect = Aspect.Fill,
				Margin = new Thickness(5, 7, 5, 7)
			};

			img.SetBinding(Image.SourceProperty, new Binding("ImagenPrincipal.Url", BindingMode.Default, new StringToUriConverter(), null));

			var logoFav = new Image() { WidthRequest = 21, HorizontalOptions = LayoutOptions.End, VerticalOptions = LayoutOptions.CenterAndExpand };

			// The heart image comes from the row's Id through FavoritoToStringConverter, which
			// gets App.ofertaRestList as its parameter.
			logoFav.SetBinding(Image.SourceProperty, new Binding("Id", BindingMode.Default, new FavoritoToStringConverter(), App.ofertaRestList));


			var stack = new StackLayout()
			{
				Spacing = 0,
				VerticalOptions = LayoutOptions.FillAndExpand,
				WidthRequest = 25,
				HeightRequest = 25,
				Padding = new Thickness(1, 2, 3, 2)
			};

			stack.Children.Add(logoFav);

			var tapFavorito = new TapGestureRecognizer();
			// The row's Id becomes the tap parameter, which the handler reads back as an int.
			tapFavorito.SetBinding(TapGestureRecognizer.CommandParameterProperty, "Id");

			tapFavorito.Tapped += async (s, e) =>
			{
				// The current icon file decides the action: the "on" heart removes the favourite,
				// and any other icon adds one.
				if (((FileImageSource)logoFav.Source).File == "icon_heart_on.png")  //elimina favorito
				{
					var id = (int)((TappedEventArgs)e).Parameter;
					// An id missing from App.ofertaRestList changes nothing except the message
					// sent below.
					if (App.ofertaRestList.ContainsKey(id))
					{
						await Helper.DeleteFavorito(App.ofertaRestList[id]);  //borra del server favorito usuario
						logoFav.Source = "icon_heart_off.png";
						App.ofertaRestList.Remove((int)((TappedEventArgs)e).Parameter);
					}
				}
				else
				{
					//inserta favorito
					var fav = new FavoritosViewModel();
					fav.DeleteMark = false;
					fav.Restaurante = new RestauranteViewModel();
					fav.Restaurante.Id = (Int32)((TappedEventArgs)e).Parameter;
					fav.Usuario = new UsuarioViewModel();
					fav.Usuario.Id = App.UsuarioId;

					// The heart turns on before the post, so a tap while it runs does not post again.
					logoFav.Source = "icon_heart_on.png";
					await Helper.PostFavorito(fav);
					// vuelve a leer favoritos del server
					await Helper.ActualizarFavoritos();
				}

				// Sent after either branch, so an open page updates its counter.
				MessagingCenter.Send((App)Application.Current, "favorito");
			};

			logoFav.GestureRecognizers.Add(tapFavorito);
			// The recognizer is on both the icon and its padded container, so taps near the icon
			// also count.
			stack.GestureRecognizers.Add(tapFavorito);

			var lblTitulo = new CustomLabel
			{
				FontFamily = "Montserrat-Regular",
				FontAttributes = FontAttributes.Bold,
				TextColor = Color.FromHex("#000000"),
				FontSize = 18,
				LineBreakMode = LineBreakMode.TailTruncation
			};

			lblTitulo.SetBinding(Label.TextProperty, "Nombre");

			var lblResumen = new CustomLabel
			{
				FontFamily = "Montserrat-Regular",
				TextColor = Color.FromHex("#9AA9AF"),
				FontSize = 12
			};

			lblResumen.SetBinding(Label.TextProperty, "OfertasString");

			var stack2 = new StackLayout()
			{
				HorizontalOptions = LayoutOptions.FillAndExpand,
				VerticalOptions = LayoutOptions.CenterAndExpand,
				Orientation = StackOrientation.Vertical
			};

			stack2.Children.Add(lblTitulo);
			stack2.Children.Add(lblResumen);

			// Put everything together.
			stackLayout.Children.Add(img);
			stackLayout.Children.Add(stack2);
			stackLayout.Children.Add(stack);
			// Replaces the FillAndExpand set above and centres the row vertically.
			stackLayout.VerticalOptions = LayoutOptions.CenterAndExpand;
			View = stackLayout;

		}

	}

}
