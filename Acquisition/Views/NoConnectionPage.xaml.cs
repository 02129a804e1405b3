/*
 * Lets the user retry after losing network access: the refresh button shows a loading indicator,
 * then moves to the main page if internet is reachable or reopens this page otherwise, hiding the
 * indicator either way.
 */
using System;

using Acr.UserDialogs;

using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class NoConnectionPage : ContentPage
    {
        public NoConnectionPage()
        {
            InitializeComponent();

            NavigationPage.SetHasNavigationBar(this, false);
        }

        void BtnRefresh_Clicked(object sender, EventArgs e)
        {
            UserDialogs.Instance.ShowLoading();
            CheckConnection();
        }

        void CheckConnection()
        {
            // Only full internet access counts, so constrained, local-only or unknown access is
            // treated as no connection.
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                App.SetMainPage();
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                App.GoToNoConnectionPage();
                UserDialogs.Instance.HideLoading();
            }
        }
    }
}
