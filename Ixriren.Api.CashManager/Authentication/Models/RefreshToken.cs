/*
 * Form body for the refresh-token overload of LoginApi.Login.
 */
namespace Ixriren.Api.CashManager.Authentication.Models
{
    public class RefreshToken
    {
        public string refresh_token { get; set; }
        public string grant_type { get; set; }
    }
}
