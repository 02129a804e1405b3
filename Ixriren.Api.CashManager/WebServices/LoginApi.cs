/*
 * Obtains an AuthToken in four ways: a form-encoded post of sign-in or refresh data to the token
 * path, or a Fetch after pointing Uri at a QR validation path or a mobile redirect path.
 */
using Ixriren.Api.CashManager.Authentication.Models;
using System.Threading.Tasks;

namespace Ixriren.Api.CashManager.WebServices
{
    public class LoginApi : AbstractWebServiceApi<AuthToken>
    {
        private const string loginUri = "token";

        public async Task<AuthToken> Login(SignIn data)
        {
            return await PostDataXForm<AuthToken>(loginUri, data);
        }
        public async Task<AuthToken> Login(RefreshToken data)
        {
            return await PostDataXForm<AuthToken>(loginUri, data);
        }

        /// <summary>
        /// qr and code are appended as given, and the new Uri stays on the instance after the call.
        /// </summary>
        public async Task<AuthToken> Login(string qr)
        {
            Uri = "api/v2/account/validate/qr/" + qr;
            return await Fetch();
        }

        public async Task<AuthToken> LoginMD(string code)
        {
            Uri = "mobileredirect?p=" + code;
            return await Fetch();
        }
    }
}
