/*
 * Signs the user in to a chosen company file through an embedded web page and then opens the app.
 * The constructor points the web view at a logout address when no one is signed in, or at a
 * redirect carrying the file's code otherwise. The Navigating and Navigated handlers both read
 * each address through ExtractTokenFromUrl. Once an address carries a token, the app's state is
 * reset, the token is stored and the account loaded, and the outcome picks the main or login page.
 */
using System;
using System.Threading.Tasks;
using Acquisition.Modules.Account;
using Ixriren.Api.CashManager.Authentication.Models;
using Ixriren.Api.CashManager.MultiDossier.Models;
using Ixriren.Api.Common;
using Ixriren.Common.Singleton;
using Acr.UserDialogs;
using Plugin.Settings;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class MultiDossierLoginPage : ContentPage
    {
        /// <summary>
        /// Holds the saved user email, or an empty string when none is stored.
        /// </summary>
        public string login_hint { get; set; }

        [Obsolete]
        public MultiDossierLoginPage(MultiDossiers multiDossiers)
        {
            InitializeComponent();

			NavigationPage.SetHasNavigationBar(this, false);

			login_hint = string.Empty;
			if (!string.IsNullOrEmpty(Settings.UserEmail))
			{
				login_hint = Settings.UserEmail;
			}

			string url = ApplicationParameters.BaseCashManagerApiUrl;

            // A signed-out user starts from the logout address so the web form asks for
            // credentials again; a signed-in user goes straight to the redirect for the selected
            // file.
            if (!Settings.IsLoggedIn)
            {
                url += "account/logout";
                WebViewIxrirenPassport.IsVisible = true;
            }
            else
            {
                url = url + "mobileredirect?p=" + multiDossiers.Code;
            }

            WebViewIxrirenPassport.Source = url;
            WebViewIxrirenPassport.Navigated += WebViewOnNavigated;

            CompanyLoading.Text = Acquisition.Resources.Resources.MDLoading;
            CompanyLoadingName.Text = Settings.Dossier;
        }

        [Obsolete]
        private async void WebViewOnNavigated(Object sender, WebNavigatedEventArgs e)
        {
            // Navigated fires for every page the web view loads, so this runs many times; only an
            // address that carries a token moves the screen on. The overlay Navigating shows for
            // the sent form ends here.
            UserDialogs.Instance.HideLoading();
            var token = ExtractTokenFromUrl(e.Url);

            if (token != "")
            {
                var accessToken = new AuthToken
                {
                    access_token  = token,
                };

                try
                {
                    // The lists kept so far belong to the company file that was open before.
                    App.ResetAll();
                    App.SetCurrentUserAccountToken(accessToken);
                }
                finally
                {
                    WebViewIxrirenPassport.IsVisible = false;

                    // Runs even if resetting or storing the token throws, so the page always
                    // leaves for the main or the login page.
                    if (await this.LoadAccount() == true)
                    {
                        App.GoToMainPage();
                    }
                    else
                    {
                        App.GoToLoginPage();
                    }
                }
            }
        }

        /// <summary>
        /// Reports true unless the account load returns an error.
        /// </summary>
        public async Task<bool> LoadAccount()
        {
            bool valid = true;

            var result = await AccountManager.Instance.LoadCashManagerUserAccount();

            if (result.HaveError)
            {
                valid = false;
            }

            return valid;
        }

        private string ExtractTokenFromUrl(string url)
        {
            // For example "…#t=abc/x" gives parts[1] "t=abc/x", which splits into "t", "abc" and
            // "x", so "abc" is returned.
            if (url.Contains("#t="))
            {
                var parts = url.Split('#');
                var tokenPart = parts[1];
                string[] vals = tokenPart.Split('=', '/');
                return vals[1];
            }
            else if (url.Contains("username="))
            {
                // Saving the email is a side effect, and it happens on Navigating as well as
                // Navigated because both handlers call this method; an empty string is still
                // returned.
                var uri = new Uri(url);

                Settings.UserEmail = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("username");
            }
            return String.Empty;
        }
        
        private void WebViewIxrirenPassport_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // A token address is hidden before it loads, and Navigated then completes the sign-in.
            if (ExtractTokenFromUrl(e.Url) != "")
                WebViewIxrirenPassport.IsVisible = false;
            else
            {
                if (e.Url.Contains("username="))
                    UserDialogs.Instance.ShowLoading(Acquisition.Resources.Resources.InitialEmail, MaskType.Black);

                WebViewIxrirenPassport.IsVisible = true;
            }
        }

        /// <summary>
        /// Returning true marks the back press as handled, so the user can't leave this page with
        /// the back button.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return true;
        }
    }
}
