/*
 * Runs sign-in in a web view against the cash manager portal and watches each navigation for a
 * token in the URL fragment. The constructor seeds the login hint from the stored email and, when
 * the user is not logged in, first loads the portal's logout endpoint. When a navigation carries a
 * token, it is stored and the app moves to the dossier choice, the main page or back to login,
 * depending on whether a dossier is set and whether the account loads. Without a token, the login
 * form may be reopened with the stored email as a hint. Loading dialogs are shown on navigation
 * start and hidden on the completion paths.
 */
using System;
using System.Threading.Tasks;
using Acquisition.Modules.Account;
using Ixriren.Api.CashManager.Authentication.Models;
using Acr.UserDialogs;
using Ixriren.Common.Singleton;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Settings = Acquisition.Settings;
using AppResources = Acquisition.Resources.Resources;


namespace Acquisition.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class LoginPassportPage : ContentPage
    {
        public string login_hint { get; set; }
        public LoginPassportPage()
        {
            InitializeComponent();

            // Never null after construction; empty means no stored email, which
            // AutomaticLoginWithEmail treats as having no hint.
            login_hint = string.Empty;
            if (!String.IsNullOrEmpty(Settings.UserEmail))
            {
                login_hint = Settings.UserEmail;
            }

            var host = ApplicationParameters.BaseCashManagerApiUrl;
            // When logged in, the base URL is loaded and the web view keeps the visibility it
            // already has.
            if (!Settings.IsLoggedIn)
            {
                host += "account/logout";
                WebViewIxrirenPassport.IsVisible = true;
            }

            WebViewIxrirenPassport.Source = host;
            WebViewIxrirenPassport.Navigated += WebViewOnNavigated;
        }

        private async void WebViewOnNavigated(object sender, WebNavigatedEventArgs e)
        {
            // After logout finishes, go back to the portal root so a new sign-in starts. The
            // handler is removed before it is added again, so it stays subscribed once.
            if (e.Url.Contains("logout") && e.Result == WebNavigationResult.Success)
            {
                WebViewIxrirenPassport.Source = ApplicationParameters.BaseCashManagerApiUrl;
                WebViewIxrirenPassport.Navigated -= WebViewOnNavigated;
                WebViewIxrirenPassport.Navigated += WebViewOnNavigated;
            }

            // This call may also overwrite the stored email from a u query value, even when it
            // returns no token.
            var token = ExtractTokenFromUrl(e.Url);
            if (token != "")
            {
                var authToken = new AuthToken { access_token = token };

                // Because of the finally block, the web view is hidden and navigation goes ahead
                // even if storing the token throws.
                try
                {
                    App.SetCurrentUserAccountToken(authToken);
                }
                finally
                {
                    WebViewIxrirenPassport.IsVisible = false;
                    // With no dossier chosen, the user picks one; otherwise the account must load
                    // before the main page is shown.
                    if (String.IsNullOrEmpty(Settings.Dossier))
                    {
                        App.GoToMultiDossierPage();
                        UserDialogs.Instance.HideLoading();
                    }
                    else
                    {
                        // LoadAccount hides its own loading dialog on both outcomes, so the
                        // failure branch goes to login with no dialog left open.
                        var valid = await LoadAccount();

                        if (valid)
                        {
                            UserDialogs.Instance.HideLoading();
                            App.GoToMainPage();
                        }
                        else
                        {
                            App.GoToLoginPage();
                        }
                    }
                }
            }
            else
            {
                AutomaticLoginWithEmail(e.Url);
            }
        }

        public async Task<Boolean> LoadAccount()
        {
            // The result stays true unless the loaded account data reports an error.
            Boolean valid = true;
            UserDialogs.Instance.ShowLoading();

            var accountData = await AccountManager.Instance.LoadCashManagerUserAccount();

            if (!accountData.HaveError)
            {
                UserDialogs.Instance.HideLoading();
            }
            else
            {
                UserDialogs.Instance.HideLoading();
                valid = false;
            }

            return valid;
        }

        /// <summary>
        /// Extract the token from the Url after a successful SignUp/SignIn
        /// format : 
        /// redirect_uri://host/login#t=xxxxxx
        /// </summary>
        private string ExtractTokenFromUrl(string url)
        {
            if (url.Contains("#t="))
            {
                var urlSplitted = url.Split('#');
                char[] delimiters = { '=', '/' };
                var parts = urlSplitted[1].Split(delimiters);
                return parts[1];
            }
            else if (url.Contains("u="))
            {
                Uri uri = new Uri(url);
                // Only reached when there is no "#t=". Get returns null when the query has no u
                // key, and that null is then stored.
                Settings.UserEmail = System.Web.HttpUtility.ParseQueryString(uri.Query).Get("u");
            }

            return string.Empty;
        }

        /// <summary>
        ///     Automatically logs the user in if the email address has been found and the url does not contain the login_hint query
        /// </summary>
        /// <param name="url">
        ///     Browser url to check for current redirects
        /// </param>
        private void AutomaticLoginWithEmail(string url)
        {
            if (!string.IsNullOrEmpty(login_hint))
            {
                if (url.Contains("redirect_uri=") && url.Contains("response_mode=") &&
                    !url.Contains("login_hint="))
                {
                    // Open the login page again but this time appends the login_hint in ur query
                    var responseMode = System.Web.HttpUtility.ParseQueryString(new Uri(url).Query).Get("response_mode");

                    // Only form_post triggers the reload with a hint. Any other mode falls through
                    // to the final HideLoading.
                    if (responseMode == "form_post")
                    {
                        var urlWithHint = ApplicationParameters.BaseCashManagerApiUrl + "Account/Login";
                        // EscapeDataString keeps characters such as '@' and '+' in the email from
                        // breaking the query string.
                        urlWithHint += "?returnUrl=&login_hint=" + Uri.EscapeDataString(login_hint);

                        WebViewIxrirenPassport.Source = urlWithHint;
                        WebViewIxrirenPassport.Navigated -= WebViewOnNavigated;
                        WebViewIxrirenPassport.Navigated += WebViewOnNavigated;
                        
                        // Stays up until the page with the hint has loaded.
                        UserDialogs.Instance.ShowLoading(AppResources.InitialEmail, MaskType.Black);
                        return;
                    }
                }
            }
            else
            {
                UserDialogs.Instance.ShowLoading(AppResources.InitialEmail, MaskType.Black);
            }

            // This runs on every other path, so the loading dialog shown just above is hidden
            // straight away.
            UserDialogs.Instance.HideLoading();
        }

        private void WebViewIxrirenPassport_Navigating(object sender, WebNavigatingEventArgs e)
        {
            // Shown at the start of every navigation, and hidden again by the paths the Navigated
            // handler takes.
            UserDialogs.Instance.ShowLoading(AppResources.Loading, MaskType.Black);

            var token = ExtractTokenFromUrl(e.Url);
            if (token != "")
            {
                // The redirect page that carries the token is never shown. The token itself is
                // handled later, in WebViewOnNavigated.
                WebViewIxrirenPassport.IsVisible = false;
                return;
            }

            // A URL that already carries login_hint is the reload started by
            // AutomaticLoginWithEmail, so the email message replaces the generic one.
            if (e.Url.Contains("redirect_uri=") && e.Url.Contains("response_mode=") &&
                e.Url.Contains("login_hint="))
            {
                UserDialogs.Instance.ShowLoading(AppResources.InitialEmail, MaskType.Black);
            }

            WebViewIxrirenPassport.IsVisible = true;
        }
    }
}
