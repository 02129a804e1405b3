/*
 * Token response returned by LoginApi. Properties match the JSON keys by name, and the dotted keys
 * .issued and .expires are mapped through JsonProperty because a C# identifier cannot start with a
 * dot.
 */
using Ixriren.Api.Common.Models;
using Ixriren.Common.Singleton;
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Authentication.Models
{
    public class AuthToken
    {
        public string access_token { get; set; }
        public string refresh_token { get; set; }
        public string token_type { get; set; }
        public int expires_in { get; set; }
        public string userName { get; set; }
        [JsonProperty(".issued")]
        public string issued { get; set; }
        [JsonProperty(".expires")]
        public string expires { get; set; }
    }

}
