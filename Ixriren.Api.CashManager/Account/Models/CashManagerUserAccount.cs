/*
 * Pairs a UserAccount with its AccountParameter under the "account" and "parameter" keys.
 */
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Account.Models
{
    public class CashManagerUserAccount
    {
        [JsonProperty("account")]
        public UserAccount Account { get; set; }

        [JsonProperty("parameter")]
        public AccountParameter Parameter { get; set; }
    }
}
