using System;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPage : ContentPage
    {
        public LoginPage()
        {
            // The XAML creates the LoginViewModel, whose constructor may refresh a stored token.
            InitializeComponent();
        }

        async void SignIn_Clicked(object sender, EventArgs e)
        {
            var viewModel = (LoginViewModel)BindingContext;

            UserDialogs.Instance.ShowLoading(Acquisition.Resources.Resources.Loading);
            var signedIn = await viewModel.TryLoginAsync();
            UserDialogs.Instance.HideLoading();

            if (signedIn)
            {
                // The company file list asks for the signed-in email.
                Settings.UserEmail = viewModel.UserName;
                App.SetMainPage();
            }
            else
                UserDialogs.Instance.Alert(Acquisition.Resources.Resources.LoginPageError, Acquisition.Resources.Resources.LoginPageSignIn);
        }
    }
}
