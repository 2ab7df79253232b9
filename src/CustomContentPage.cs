using Xamarin.Forms;

namespace Rentatia
{
    /// <summary>
    /// Base page that hides the navigation bar unless ToolbarPage is set.
    /// </summary>
    public class CustomContentPage:ContentPage
    {
        /// <summary>
        /// Use custom toolbar will be false
        /// </summary>
        public bool ToolbarPage { get; set; }

        /// <summary>
        /// Remove Navigation bar while appearing
        /// </summary>
        protected override void OnAppearing()
        {
            base.OnAppearing();
            // The bar is hidden on every appearance, so ToolbarPage has to be set before the page
            // first appears.
            if (!ToolbarPage)
            {
                NavigationPage.SetHasNavigationBar(this, false);
            }
        }

    }
    public class CustomBasePage : CustomContentPage
    {
        public CustomBasePage()
        {
        }
    }
}
