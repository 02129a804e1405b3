/*
 * Runs the sign-in screen: password sign-in opens a separate page, and QR sign-in asks for camera
 * permission, scans one QR code and sends its text to AccountManager as a login token. The
 * constructor also starts a token refresh when the user is logged in and the stored expiry in
 * Settings.UserExpires is less than 14 days away. The QR and refresh paths store the returned
 * account through App.SetCurrentUserAccount and then go to the main page. A failed refresh logs
 * the user out instead. IsBusy is shared by these paths and keeps a second QR result from starting
 * a login while one is running.
 */
using Acquisition.Modules.Account;
using Acquisition.Resources;
using Acquisition.Views;
using Ixriren.Api.CashManager.Authentication.Models;
using Rg.Plugins.Popup.Services;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows.Input;
using Wibci.LogicCommand;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing;
using ZXing.Mobile;
using ZXing.Net.Mobile.Forms;

namespace Acquisition
{
    public class LoginViewModel : BaseViewModel
    {
        #region Attributs

        /// <summary>
        /// Read only by TryLoginAsync, which sends them as a password grant.
        /// </summary>
        public string UserName { get; set; }
        public string Password { get; set; }

        #endregion 

        #region Commands

        public ICommand SignInCommand { get; }
        public ICommand QrSignInCommand { get; }
        public ICommand InfoCommand { get; }
        public ICommand RefreshTokenCommand { get; }

        #endregion


        public LoginViewModel()
        {
            SignInCommand = new Command(SignIn);
            QrSignInCommand = new Command(QrSignIn);
            InfoCommand = new Command(InfoWindow);
            RefreshTokenCommand = new Command(async () => await RefreshTokenForUser());

            // An empty string means no expiry is stored, so no refresh is tried; any other value
            // must parse as a date.
            if (Settings.UserExpires != "")
            {
                var expires = DateTime.Parse(Settings.UserExpires) - DateTime.Now;
                // For example, an expiry 10 days ahead gives 10 < 14 and triggers a refresh. An
                // expiry already passed gives a negative number, which also triggers one.
                var timeToExpireToken = expires.TotalDays < 14;

                if (Settings.IsLoggedIn && timeToExpireToken)
                {
                    // The command runs an async lambda that is not awaited, so the constructor
                    // returns before the refresh finishes.
                    RefreshTokenCommand.Execute(null);
                }
            }
        }

        #region Methods

        void SignIn()
        {
            Application.Current.MainPage.Navigation.PushAsync(new LoginPassportPage { Title = "Login: CashManager" });
        }
        

        [Obsolete]
        async void InfoWindow()
        {
            var passportInfoPage = new IxrirenPasseportInfoPage();
            await PopupNavigation.Instance.PushAsync(passportInfoPage);
        }

        /// <summary>
        /// Returns without any message if camera permission is refused; the scanner accepts QR
        /// codes only.
        /// </summary>
        public async void QrSignIn()
        {
            if (await CheckAndRequestPermissionAsync(new Permissions.Camera()) != PermissionStatus.Granted)
                return;

            MobileBarcodeScanningOptions options = new MobileBarcodeScanningOptions
            {
                PossibleFormats = new List<ZXing.BarcodeFormat>() { ZXing.BarcodeFormat.QR_CODE }
            };

            var scanPage = new ZXingScannerPage(options) {Title = Resources.Resources.LoginPageQrScan };
            scanPage.OnScanResult += (result) =>
            {
                // Stop analysis until we navigate away, so we don't keep reading barcodes
                scanPage.IsScanning = false;

                // Page navigation and the login run on the main thread, whichever thread raised
                // the scan event.
                Device.BeginInvokeOnMainThread(() =>
                {
                    // A null result becomes an empty string, which CheckQRToken ignores.
                    var text = result?.Text ?? string.Empty;

                    // Not awaited, so the login starts while the scanner page is still closing.
                    Application.Current.MainPage.Navigation.PopAsync();

                    CheckQRToken(text);
                });
            };

            Application.Current.MainPage.Navigation.PushAsync(scanPage);
        }



        /// <summary>
        /// Used by RefreshTokenCommand. The return inside the try still runs the finally block,
        /// which goes to the main page only when the refresh reported success. After a failed
        /// refresh, LogOut has already run.
        /// </summary>
        async Task RefreshTokenForUser()
        {
            // Starts false so an exception from the refresh does not lead to the main page in the
            // finally block; it logs out instead.
            var isOk = false;
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resources.Resources.LoginPageSignIn);
                IsBusy = true;
                isOk = await RefreshTokenAsync();
                if (!isOk)
                {
                    App.LogOut();
                }
                return;
            }
            catch (Exception)
            {
                App.LogOut();
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                IsBusy = false;
                if (isOk)
                {
                    App.GoToMainPage();
                }

            }
        }

        /// <summary>
        /// Skips the call if another login is in progress. An empty token only clears IsBusy. The
        /// finally block decides on navigation from Settings.IsLoggedIn, not from this call's
        /// result.
        /// </summary>
        public async void CheckQRToken(string token)
        {
            if (IsBusy)
                return;

            IsBusy = true;

            if (string.IsNullOrEmpty(token))
            {
                IsBusy = false;
                return;
            }
            try
            {
                Acr.UserDialogs.UserDialogs.Instance.ShowLoading(Resources.Resources.Loading);
                IsBusy = true;

                var res = await AccountManager.Instance.LoginUser(token);

                if (!res.HaveError)
                {
                    App.SetCurrentUserAccount(res.Data);
                    // The company file list asks for the signed-in email at the next start.
                    Settings.UserEmail = res.Data.userName;
                    return;
                }

                Acr.UserDialogs.UserDialogs.Instance.Alert(Resources.Resources.LoginPageInvalidCode, Resources.Resources.LoginPageSignIn);
                return;
            }
            finally
            {
                Acr.UserDialogs.UserDialogs.Instance.HideLoading();
                IsBusy = false;

                if (Settings.IsLoggedIn)
                {
                    App.GoToMainPage();
                }

            }
        }

        /// <summary>
        /// Returns true when the API reports no error and stores the account in that case; it does
        /// not navigate.
        /// </summary>
        public async Task<bool> TryLoginAsync()
        {
            var apiData = await AccountManager.Instance.LoginUser(new SignIn
            {
                grant_type = "password",
                password = Password,
                username = UserName
            });

            if(!apiData.HaveError)
            {
                App.SetCurrentUserAccount(apiData.Data);
            }

            return !apiData.HaveError;
        }

        /// <summary>
        /// Uses the refresh token kept in Settings. On success, SetCurrentUserAccount replaces the
        /// stored account data.
        /// </summary>
        public async Task<bool> RefreshTokenAsync()
        {
            var apiData = await AccountManager.Instance.RefreshUserToken(new RefreshToken
            {
                grant_type = "refresh_token",
                refresh_token = Settings.AuthRefreshToken
            });

            if (!apiData.HaveError)
            { 
                App.SetCurrentUserAccount(apiData.Data);
            }

            return !apiData.HaveError;
        }


        /// <summary>
        /// Prompts the user only when the permission is not already granted, and returns the status
        /// after any prompt.
        /// </summary>
        public async Task<PermissionStatus> CheckAndRequestPermissionAsync<T>(T permission)
 where T : Xamarin.Essentials.Permissions.BasePermission
        {
            var status = await permission.CheckStatusAsync();
            if (status != PermissionStatus.Granted)
            {
                status = await permission.RequestAsync();
            }

            return status;
        }

        #endregion
    }
}
