/*
 * Holds the signed-in session as one lazily created shared instance. Each login variant and the
 * token refresh call the login API, store the returned token, and report either the result or the
 * caught exception in an ApiDataHolder instead of throwing. Setting Token keeps the shared
 * IxrirenApiParameters.UserAccessToken in step with it. The account loaders cache what they fetch
 * in Account and UserAccount, and LogOut resets all three to null.
 */
using System;
using System.Threading.Tasks;
using Ixriren.Api.CashManager;
using Ixriren.Api.CashManager.Account.Models;
using Ixriren.Api.CashManager.Account.WebServices;
using Ixriren.Api.CashManager.Authentication.Models;
using Ixriren.Api.CashManager.WebServices;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;

namespace Acquisition.Modules.Account
{
    public class AccountManager
    {
        private static AccountManager _instance;
        public static AccountManager Instance
        {
            get
            {
                // Created on first read; later reads return the same object, so the token and
                // cached accounts are shared by every caller.
                AccountManager._instance = AccountManager._instance ?? new AccountManager();
                return AccountManager._instance;
            }
        }

        AuthToken _token;
        public AuthToken Token
        {
            get { return this._token; }
            set
            {
                this._token = value;
                // Cleared first so that assigning null, as LogOut does, leaves no stale access
                // token in the shared parameters.
                IxrirenApiParameters.UserAccessToken = null;
                if (this._token != null)
                {
                    IxrirenApiParameters.UserAccessToken = this._token.access_token;
                }
            }
        }
        /// <summary>
        /// Filled from the Data of LoadCashManagerAccount and SaveCashManagerAccount results; the
        /// private setter means only those methods and LogOut change it.
        /// </summary>
        public CashManagerAccount Account { get; private set; }
        public CashManagerUserAccount UserAccount { get; private set; }

        /// <summary>
        /// Obtient le Token d'authentification  à l'API Acquisition.
        /// </summary>
        /// <param name="data">Contient lembail</param>
        /// <returns>Retourne un <see cref="AuthToken"/>contenant le <see cref="AuthToken.access_token"/></returns>
        public async Task<ApiDataHolder<AuthToken>> LoginUser(SignIn data)
        {
            var api = new LoginApi();

            var apiResult = new ApiDataHolder<AuthToken>();
            try
            {
                AuthToken result = await api.Login(data);
                // Token changes only when Login returns; if it throws, the previous token and the
                // shared access token stay as they were.
                this.Token = result;
                
                apiResult.Data = result;
            }
            catch (Exception e)
            {
                // Errors come back in the holder rather than as exceptions: Ex holds the cause,
                // HaveError is true, and Data is left unassigned.
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        /// <summary>
        /// Obtient le Token d'authentification  à l'API Acquisition.
        /// </summary>
        /// <param name="qr">Contient le code transmis par l'Url </param>
        /// <returns>Retourne un <see cref="AuthToken"/> contenant le <see cref="AuthToken.access_token"/></returns>
        public async Task<ApiDataHolder<AuthToken>> LoginUser(string qr)
        {
            var api = new LoginApi();

            var apiResult = new ApiDataHolder<AuthToken>();
            try
            {
                AuthToken result = await api.Login(qr);
                this.Token = result;
                apiResult.Data = result;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        /// <summary>
        /// Uses the Login overload that takes a RefreshToken; success replaces Token exactly as a
        /// login does, and failure keeps the old one.
        /// </summary>
        public async Task<ApiDataHolder<AuthToken>> RefreshUserToken(RefreshToken data)
        {
            var api = new LoginApi();

            var apiResult = new ApiDataHolder<AuthToken>();
            try
            {
                AuthToken result = await api.Login(data);
                this.Token = result;

                apiResult.Data = result;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        public async Task<ApiDataHolder<EncapsulatedData<CashManagerAccount>>> LoadCashManagerAccount()
        {
            var api = new CashManagerAccountApi();

            var apiResult = new ApiDataHolder<EncapsulatedData<CashManagerAccount>>();
            try
            {
                var result = await api.FetchEncapsulated(0);
                apiResult.Data = result;
                // The holder gets the whole wrapper while Account keeps only its Data; on failure
                // Account keeps its previous value.
                this.Account = result.Data;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        public async Task<ApiDataHolder<EncapsulatedData<CashManagerAccount>>> SaveCashManagerAccount(CashManagerAccount account)
        {
            var api = new CashManagerAccountApi();

            var apiResult = new ApiDataHolder<EncapsulatedData<CashManagerAccount>>();
            try
            {
                var result = await api.PutEncapsulated(0, account);
                apiResult.Data = result;
                // Account becomes the Data returned by PutEncapsulated, not the account passed in.
                this.Account = result.Data;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        public async Task<ApiDataHolder<CashManagerUserAccount>> LoadCashManagerUserAccount()
        {
            var api = new CashManagerUserAccountApi();

            var apiResult = new ApiDataHolder<CashManagerUserAccount>();
            try
            {
                var result = await api.Fetch();
                apiResult.Data = result;
                this.UserAccount = result;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }

        public void LogOut()
        {
            // Goes through the Token setter, which also clears the shared access token.
            this.Token = null;
            this.Account = null;
            this.UserAccount = null;
        }

        public async Task<ApiDataHolder<AuthToken>> LoginMultiDossier(string code)
        {
            var api = new LoginApi();

            var apiResult = new ApiDataHolder<AuthToken>();
            try
            {
                // Same flow as LoginUser, but through LoginMD with the given code.
                AuthToken result = await api.LoginMD(code);
                this.Token = result;

                apiResult.Data = result;
            }
            catch (Exception e)
            {
                apiResult.Ex = e;
                apiResult.HaveError = true;
            }

            return apiResult;
        }
    }
}
