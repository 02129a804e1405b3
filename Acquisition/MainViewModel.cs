/*
 * Shows the home page inside the master-detail layout each time the main page appears. It then
 * checks the stored token expiry in the background and refreshes the token when fewer than 2 days
 * remain. If the refresh fails, it logs out on the main thread.
 */
using Acquisition.Views;
using Ixriren.Api.CashManager.Authentication.Models;
using System;
using Xamarin.Forms;
using Acquisition.Modules.Account;
using System.Threading.Tasks;
using Ixriren.Api.Common;
using Ixriren.Api.CashManager.Account.Models;

namespace Acquisition
{
    public class MainViewModel : BaseViewModel
    {
        #region Constructeur

        public MainViewModel()
        {
            AppearingCommand = new Command(WillAppear);
        }

        #endregion

        #region "Properties"

        public Command AppearingCommand { get; set; }

        #endregion "Properties"

        #region Methodes

        void WillAppear()
        {
            var mds = App.MasterDetailPage;

            // Each call replaces the detail with a new HomePage inside a new navigation stack.
            mds.Detail = new NavigationPage(new HomePage());

            //Refresh Token 
            Task.Run(async () =>
            {
                // Waits one second after the page appears before checking the expiry.
                await Task.Delay(1000);

                if(Settings.UserExpires != "")
                {
                    var expires = DateTime.Parse(Settings.UserExpires) - DateTime.Now;
                    // For example, an expiry 36 hours ahead gives 1.5 < 2 and triggers a refresh.
                    // This threshold is narrower than the 14 days used by the login screen.
                    var timeToExpireToken = expires.TotalDays < 2;

                    if (timeToExpireToken)
                    {

                        if (!await RefreshTokenAsync())
                        {
                            // Task.Run runs this on a background thread; pages change on the main one.
                            Device.BeginInvokeOnMainThread(App.LogOut);
                        }
                    }
                }


                return;
            });

        
        }

        /// <summary>
        /// Same request as on the login screen: a refresh-token grant using
        /// Settings.AuthRefreshToken, storing the account on success.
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



        #endregion

    }
}
