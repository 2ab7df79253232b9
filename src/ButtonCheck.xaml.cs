/*
 * A tappable tile that holds a checked state for one integer id (TipoComidaID) and shows it with a
 * check image, an on/off icon URL and purple or silver colors. The constructor sets text and icon,
 * can start checked, and adds a tap handler that flips the state, restyles the tile and raises
 * Check_Tapped. SetChecked applies the same styling from code without raising the event. Both
 * paths cast the icon source to UriImageSource, and the icon only changes if its URL contains
 * "-off-" or "-on-".
 */
using System;
using Xamarin.Forms;

namespace Rentatia
{
    public partial class ButtonCheck : Xamarin.Forms.RelativeLayout
    {
        bool estado = false;
        int tipocomidaID;
        public event EventHandler Check_Tapped;

        public int TipoComidaID { get { return tipocomidaID; } }
        public bool Checked { get { return estado; } }

        public ButtonCheck(int id, string texto, string imagen, bool check = false)
        {
            InitializeComponent();
            frame.HasShadow = Device.RuntimePlatform == Device.Android;
            tipocomidaID = id;
            labelTipo.Text = texto;
            iconTipo.Source = imagen;
            
            if (check)
            {
                // Runs after iconTipo.Source is assigned, since SetChecked reads that URL to swap
                // it.
                SetChecked(true);
            }

            var tapGestureRecognizer = new Xamarin.Forms.TapGestureRecognizer();
            tapGestureRecognizer.Tapped += (s, e) =>
            {
                // The state flips before restyling and before the event, so handlers reading
                // Checked see the new value.
                estado = !estado;
                imgCheck.IsVisible = estado;

                var imageUri = ((Xamarin.Forms.UriImageSource)iconTipo.Source).Uri;

                if (estado)
                {
                    iconTipo.Source = imageUri.AbsoluteUri.Replace("-off-", "-on-");
                    labelTipo.TextColor = Color.FromHex("#794EC4");
                    frame.BorderColor = Color.FromHex("#794EC4");
                }
                else
                {
                    iconTipo.Source = imageUri.AbsoluteUri.Replace("-on-", "-off-");
                    labelTipo.TextColor = Color.Silver;
                    frame.BorderColor = Color.Silver;
                }

                OnTapped();
            };

            relLayout.GestureRecognizers.Add(tapGestureRecognizer);
        }

        public void SetChecked(bool valor)
        {
            estado = valor;
            imgCheck.IsVisible = valor;

            var imageUri = ((Xamarin.Forms.UriImageSource)iconTipo.Source).Uri;

            if (estado)
            {
                iconTipo.Source = imageUri.AbsoluteUri.Replace("-off-", "-on-");
                labelTipo.TextColor = Color.FromHex("#794EC4");
                frame.BorderColor = Color.FromHex("#794EC4");
            }
            else
            {
                iconTipo.Source = imageUri.AbsoluteUri.Replace("-on-", "-off-");
                labelTipo.TextColor = Color.Silver;
                frame.BorderColor = Color.Silver;
            }
        }

        protected virtual void OnTapped()
        {
            // EventArgs is null; handlers take the id and state from the sender instead.
            Check_Tapped?.Invoke(this, null);
        }
    }
}
