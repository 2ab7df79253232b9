/*
 * Shows a popup of condition text as a bulleted list. The constructor splits the text it is given
 * on "<br>" markers. Each piece becomes a horizontal row holding a small purple square bullet and
 * a wrapped CustomLabel, and each row is appended to layoutCondiciones. Tapping imgClose pops the
 * popup off PopupNavigation with animation.
 */
using System;
using Rg.Plugins.Popup.Pages;
using Rg.Plugins.Popup.Services;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rentatia
{
    public partial class CondicionesPage : PopupPage
    {
        public CondicionesPage(string texto)
        {
            InitializeComponent();
            var tap = new TapGestureRecognizer();
            tap.Tapped += delegate
            {
                PopupNavigation.PopAsync(true);
            };
            imgClose.GestureRecognizers.Add(tap);

            // RemoveEmptyEntries drops the empty pieces left by consecutive or trailing markers,
            // so "A<br><br>B<br>" gives exactly two rows, "A" and "B". Text with no marker gives
            // one row.
            string[] strArray = texto.Split(new string[] { "<br>" }, StringSplitOptions.RemoveEmptyEntries) ;


            foreach (string str in strArray) {
                var stackBullet = new StackLayout();
                stackBullet.Spacing = 5;
                stackBullet.Orientation = StackOrientation.Horizontal;
                stackBullet.HorizontalOptions = LayoutOptions.FillAndExpand;
                stackBullet.Padding = new Thickness(0, 5, 0, 5);
                var lblBullet = new Label();
                // The 7-unit top margin sits the 5-point bullet level with the first line of the
                // 13-point text instead of at the row's top edge.
                lblBullet.Margin = new Thickness(0, 7, 10, 0);
                lblBullet.Text = "■";
                lblBullet.FontSize = 5;
                lblBullet.VerticalTextAlignment = TextAlignment.Start;
                lblBullet.TextColor = Color.FromHex("784dc3");
                var lblLegalText = new CustomLabel();
                lblLegalText.Text = str;
                lblLegalText.LineSpacing = true;
                lblLegalText.VerticalTextAlignment = TextAlignment.Start;
                lblLegalText.FontSize = 13;
                lblLegalText.FontFamily = "Montserrat-Light";
                lblLegalText.TextColor = Color.FromHex("#000000");

                stackBullet.Children.Add(lblBullet);
                stackBullet.Children.Add(lblLegalText);

                layoutCondiciones.Children.Add(stackBullet);
            }
        }
    }
}
