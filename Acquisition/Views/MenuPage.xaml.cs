/*
 * Handles side-menu taps: the title opens an information popup, and the dossier entry shows a
 * fresh dossier list in the detail area; both close the menu.
 */
using Rg.Plugins.Popup.Services;
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MenuPage : ContentPage
    {
        public MenuPage()
        {
            InitializeComponent();
        }

        [Obsolete]
        async void AppTitle_Tapped(System.Object sender, System.EventArgs e)
        {
            var page = new InfoPopupPage();
            await PopupNavigation.Instance.PushAsync(page);
            // Runs only after the popup push is awaited.
            App.MasterDetailPage.IsPresented = false;
        }

        void Dossier_Tapped(object sender, EventArgs e)
        {
            // With the setting off, the tap does nothing and the menu stays open.
            if (Settings.MultiDossier)
            {
                App.MasterDetailPage.Detail = new NavigationPage(new MultiDossierListPage());
                App.MasterDetailPage.IsPresented = false;
            }
        }
    }
}
