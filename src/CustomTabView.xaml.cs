/*
 * Two-tab header. Tapping a tab's layout makes its bar and label active, sets the other tab to
 * inactive colours, then raises Tab1_Tapped or Tab2_Tapped through OnTapped. SetActiveTab sets the
 * same colours from code without raising any event. The title properties forward their value
 * straight to the labels.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Rentatia
{
    public partial class CustomTabView : ContentView
    {
        const string bgcolor_active         = "#ffffff";
        const string bgcolor_inactive       = "#784dc3";
        const string textcolor_active       = "#ffffff";
        const string textcolor_inactive     = "#907DCE";

        public event EventHandler Tab1_Tapped;
        public event EventHandler Tab2_Tapped;

        /// <summary>
        /// Write-only: there is no getter, so the title can be set but not read back.
        /// </summary>
        public string Tab1_Titulo
        {
            set { lblTab1.Text = value; }
        }

        public string Tab2_Titulo
        {
            set { lblTab2.Text = value; }
        }

        public CustomTabView()
        {
            InitializeComponent();

            var tgr = new TapGestureRecognizer();
            // Colours change before the event is raised, so handlers already see the new active
            // tab.
            tgr.Tapped += (s, e) => 
            {
                barTab1.Color   = Color.FromHex(bgcolor_active);
                barTab2.Color   = Color.FromHex(bgcolor_inactive);
                lblTab1.TextColor       = Color.FromHex(textcolor_active);
                lblTab2.TextColor       = Color.FromHex(textcolor_inactive);
                OnTapped(1);
            };
            layoutTab1.GestureRecognizers.Add(tgr);

            var tgr2 = new TapGestureRecognizer();
            tgr2.Tapped += (s, e) => 
            {
                barTab1.Color   = Color.FromHex(bgcolor_inactive);
                barTab2.Color   = Color.FromHex(bgcolor_active);
                lblTab1.TextColor       = Color.FromHex(textcolor_inactive);
                lblTab2.TextColor       = Color.FromHex(textcolor_active);
                OnTapped(2);
            };
            layoutTab2.GestureRecognizers.Add(tgr2);
        }

        public void SetActiveTab(int tab)
        {
            switch (tab)
            {
                // Case 0 dims both bars but leaves the label colours as they were. Any value other
                // than 0 or 1, such as 2 or -1, selects tab 2.
                case 0:
                    barTab1.Color       = Color.FromHex(bgcolor_inactive);
                    barTab2.Color       = Color.FromHex(bgcolor_inactive);
                    break;
                case 1:
                    barTab1.Color       = Color.FromHex(bgcolor_active);
                    barTab2.Color       = Color.FromHex(bgcolor_inactive);
                    lblTab1.TextColor   = Color.FromHex(textcolor_active);
                    lblTab2.TextColor   = Color.FromHex(textcolor_inactive);
                    break;
                default:
                    barTab1.Color       = Color.FromHex(bgcolor_inactive);
                    barTab2.Color       = Color.FromHex(bgcolor_active);
                    lblTab1.TextColor   = Color.FromHex(textcolor_inactive);
                    lblTab2.TextColor   = Color.FromHex(textcolor_active);
                    break;
            }
        }

        /// <summary>
        /// Any id other than 1 raises Tab2_Tapped, and both events pass null as their EventArgs.
        /// </summary>
        protected virtual void OnTapped(int id)
        {
            if(id == 1)
                Tab1_Tapped?.Invoke(this, null);
            else
                Tab2_Tapped?.Invoke(this, null);
        }
    }
}
