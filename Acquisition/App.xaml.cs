/*
 * Decides which page the app shows and keeps the login token stored in Settings in step with the
 * static API parameters. The constructor sets the culture, then checks connectivity; with
 * internet, SetMainPage picks the login page, the dossier list or the main master-detail page from
 * the stored values. Sign-in and token refresh copy an AuthToken into both stores, while LogOut
 * and ResetAll clear both and reset the document and supplier managers. Picked or captured photos
 * go to ShowImagePreview, which needs the page created by GoToMainPage. OnSleep and OnResume share
 * notification id 1 and restart queued uploads once the token has been checked.
 */
using System;
using System.Linq;
using Acquisition.Helpers;
using Acquisition.Modules.Suppliers;
using Acquisition.Resources;
using Acquisition.Views;
using Ixriren.Api.CashManager;
using Ixriren.Api.CashManager.Authentication.Models;
using Ixriren.Api.Common;
using Plugin.LocalNotifications;
using Plugin.Media.Abstractions;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace Acquisition
{
    public partial class App : Application
    {
        [Obsolete]
        public static MasterDetailPage MasterDetailPage
        {
            // Only GoToMainPage assigns this, so it stays null until the main page has been shown
            // once.
            get;
            private set;
        }

        public App()
        {
            // Only iOS and Android read the device culture; other platforms keep the default
            // resource culture. An ILocalize implementation must be registered there, because
            // DependencyService.Get returns null otherwise and the call would throw.
            if (Device.RuntimePlatform == Device.iOS || Device.RuntimePlatform == Device.Android)
            {
                var deviceCulture = DependencyService.Get<ILocalize>().GetCurrentCultureInfo();

                Acquisition.Resources.Resources.Culture =
                    deviceCulture; // set the RESX for resource localization

                DependencyService.Get<ILocalize>().SetLocale(deviceCulture); // set the Thread for locale-aware methods
            }

            InitializeComponent();

            // Runs after InitializeComponent, so the XAML-declared resources are loaded before any
            // page is built.
            CheckConnection();
        }

        public static void SetMainPage()
        {
            if (!Settings.IsLoggedIn)
            {
                GoToLoginPage();
            }
            else
            {
                // Copies the stored tokens back into the API parameters, so API calls made after a
                // restart carry the saved session before any page loads.
                IxrirenApiParameters.UserAccessToken = Settings.AuthToken;
                IxrirenApiParameters.UserRefreshToken = Settings.AuthRefreshToken;
                IxrirenApiParameters.UserExpires = Settings.UserExpires;
                IxrirenApiParameters.UserEmail = Settings.UserEmail;

                // A null or empty dossier, for example after LogOut clears it, sends the user to
                // the dossier list instead of the main page.
                if (string.IsNullOrEmpty(Settings.Dossier))
                {
                    GoToMultiDossierPage();
                }
                else
                {
                    GoToMainPage();
                }
            }
        }

        private void CheckConnection()
        {
            if (Connectivity.NetworkAccess == NetworkAccess.Internet)
            {
                SetMainPage();
            }
            else
            {
                GoToNoConnectionPage();
            }
        }

        public static void GoToMultiDossierPage()
        {
            Current.MainPage = new NavigationPage(new MultiDossierListPage());
        }

        [Obsolete]
        public static void GoToMainPage()
        {
            // Assigned before MainPage; ShowImagePreview uses this property, so it only works
            // after this method has run.
            MasterDetailPage = new MainPage();
            Current.MainPage = MasterDetailPage;

            // Runs each time the main page is entered, so queued uploads resume and temporary
            // photo files are cleared after every login or dossier choice.
            PhotoManagerHelper.RestartUploadingQueued();
            PhotoManagerHelper.ClearTemp();
        }

        public static void GoToLoginPage()
        {
            Current.MainPage = new NavigationPage(new LoginPage());
        }
        
        public static void GoToLoginPassportPage()
        {
            Current.MainPage = new NavigationPage(new LoginPassportPage());
        }

        public static void GoToNoConnectionPage()
        {
            Current.MainPage = new NavigationPage(new NoConnectionPage());
        }

        /// <summary>
        /// Writes the token to Settings, which persist, and to the API parameters, which later
        /// calls read. Unlike SetCurrentUserAccountToken, it leaves the API parameters' UserEmail
        /// unchanged.
        /// </summary>
        public static void SetCurrentUserAccount(AuthToken token)
        {
            Settings.UserId = token.userName;
            Settings.AuthToken = token.access_token;
            Settings.AuthRefreshToken = token.refresh_token;
            Settings.UserExpires = token.expires;

            IxrirenApiParameters.UserAccessToken = token.access_token;
            IxrirenApiParameters.UserRefreshToken = token.refresh_token;
            IxrirenApiParameters.UserExpires = token.expires;
        }

        public static void SetCurrentUserAccountToken(AuthToken token)
        {
            Settings.UserId = token.userName;
            Settings.AuthToken = token.access_token;
            Settings.AuthRefreshToken = token.refresh_token;
            Settings.UserExpires = token.expires;

            IxrirenApiParameters.UserAccessToken = token.access_token;
            IxrirenApiParameters.UserRefreshToken = token.refresh_token;
            IxrirenApiParameters.UserExpires = token.expires;

            // Unlike SetCurrentUserAccount, this also copies the stored email into the API
            // parameters.
            IxrirenApiParameters.UserEmail = Settings.UserEmail;
        }

        public static void LogOut()
        {
            Settings.UserId = null;
            Settings.AuthToken = null;
            Settings.AuthRefreshToken = null;
            Settings.UserExpires = null;
            // Clearing the dossier here, and not in ResetAll, means the next login asks for a
            // dossier again.
            Settings.Dossier = null;
            Settings.MultiDossier = false;

            Modules.Account.AccountManager.Instance.LogOut();

            IxrirenApiParameters.UserAccessToken = null;
            IxrirenApiParameters.UserRefreshToken = null;
            IxrirenApiParameters.UserExpires = null;

            Modules.Documents.PurchasesDocumentManager.Reset();
            Modules.Documents.SalesDocumentManager.Reset();
            SuppliersManager.Reset();
            Modules.MultiDossier.MultiDossierManager.Reset();

            // Chooses the page again from the settings that were just cleared.
            SetMainPage();
        }

        /// <summary>
        /// Being async void, callers cannot await it. A null photo, such as a cancelled picker,
        /// shows nothing.
        /// </summary>
        public static async void ImportPhoto(string type = null)
        {
            var photo = await PhotoManagerHelper.PickPhoto();

            if (photo != null)
            {
                ShowImagePreview(photo, type);
            }
        }

        public static async void CapturePhoto(string type = null)
        {
            var photo = await PhotoManagerHelper.TakePhoto();

            if (photo != null)
            {
                ShowImagePreview(photo, type);
            }
        }

        [Obsolete]
        public static void ShowImagePreview(MediaFile photo, string type = null)
        {
            // Replaces only the Detail pane, so the master menu stays. This throws if GoToMainPage
            // has not yet set MasterDetailPage.
            MasterDetailPage.Detail = new NavigationPage(new ImagePreviewPage(new ImagePreviewViewModel(photo, type)));
        }

        protected override void OnSleep()
        {
            if (Modules.Documents.UploadsManager.Instance.Data.Any())
            {
                // Schedules a reminder five seconds after sleep, but only while uploads are
                // pending. It uses id 1, which OnResume cancels.
                CrossLocalNotifications.Current.Show(Acquisition.Resources.Resources.PendingUploads, Acquisition.Resources.Resources.PendingUploadsMsg, 1, System.DateTime.Now.AddSeconds(5));
            }
        }

        protected override void OnResume()
        {
            // Cancels the sleep reminder by the same id, whether or not it has fired.
            CrossLocalNotifications.Current.Cancel(1);

            System.Threading.Tasks.Task.Run(() =>
            {
                System.Threading.Tasks.Task.Delay(1000);
                System.Threading.Tasks.Task.Run(async () =>
                {
                    // Waits one second before the token check and runs off the UI thread, so
                    // resuming is not blocked.
                    await System.Threading.Tasks.Task.Delay(1000);

                    // on vérifier la validité du token enregistré
                    if (Settings.UserExpires != "")
                    {
                        // The token is refreshed when it expires within two days. An expiry 1.5
                        // days away is refreshed, while one 3 days away goes straight to
                        // restarting uploads. DateTime.Parse throws if the stored text is not a
                        // date.
                        if ((DateTime.Parse(Settings.UserExpires) - DateTime.Now).TotalDays < 2)
                        {
                            if (!await RefreshTokenAsync())
                            {
                                // LogOut replaces MainPage, so it is marshalled to the main thread
                                // from this background task.
                                Device.BeginInvokeOnMainThread(LogOut);
                            }
                            else
                            {
                                // Uploads restart only after a successful refresh, so they use the
                                // new token.
                                PhotoManagerHelper.RestartUploadingQueued();
                            }
                        }
                        else
                        {
                            PhotoManagerHelper.RestartUploadingQueued();
                        }
                    }
                    else
                    {
                        PhotoManagerHelper.RestartUploadingQueued();
                    }
                });
            });
        }

        public async System.Threading.Tasks.Task<bool> RefreshTokenAsync()
        {
            // Sends a refresh_token grant with the stored refresh token. On success,
            // SetCurrentUserAccount saves the new token pair. The returned flag is the inverse of
            // HaveError.
            var result = await Modules.Account.AccountManager.Instance.RefreshUserToken(new RefreshToken()
            {
                grant_type = "refresh_token",
                refresh_token = Settings.AuthRefreshToken
            });

            if (!result.HaveError)
            {
                SetCurrentUserAccount(result.Data);
            }

            return !result.HaveError;
        }

        /// <summary>
        /// Clears the same tokens and managers as LogOut, but keeps Dossier and MultiDossier,
        /// leaves MultiDossierManager untouched and does not change the page.
        /// </summary>
        public static void ResetAll()
        {
            Settings.UserId = null;
            Settings.AuthToken = null;
            Settings.AuthRefreshToken = null;
            Settings.UserExpires = null;

            Modules.Account.AccountManager.Instance.LogOut();

            IxrirenApiParameters.UserAccessToken = null;
            IxrirenApiParameters.UserRefreshToken = null;
            IxrirenApiParameters.UserExpires = null;

            Modules.Documents.PurchasesDocumentManager.Reset();
            Modules.Documents.SalesDocumentManager.Reset();
            SuppliersManager.Reset();

        }
    }
}
