/*
 * Describes the user part of a user account payload. ModuleAccess is bound as a nested object
 * under "moduleAccess". Absent keys leave references null, so Rights and ModuleAccess can both be
 * null.
 */
using Newtonsoft.Json;
using System.Collections.Generic;

namespace Ixriren.Api.CashManager.Account.Models
{
    public class UserAccount
    {
        [JsonProperty("firstname")]
        public string Firstname { get; set; }

        [JsonProperty("lastname")]
        public string Lastname { get; set; }

        [JsonProperty("company")]
        public string Company { get; set; }

        [JsonProperty("companyId")]
        public int CompanyId { get; set; }

        /// <summary>
        /// Rights is null, not an empty list, when the key is absent.
        /// </summary>
        [JsonProperty("rights")]
        public IList<string> Rights { get; set; }

        [JsonProperty("moduleAccess")]
        public ModuleAccess ModuleAccess { get; set; }

        [JsonProperty("isIxrirenBox")]
        public bool IsIxrirenBox { get; set; }
    }
    public class ModuleAccess
    {
        /// <summary>
        /// dateQR stays a string, so no date parsing or format checking happens during
        /// deserialization.
        /// </summary>
        [JsonProperty("dateQR")]
        public string dateQR { get; set; }
        [JsonProperty("mobileQR")]
        public bool mobileQR { get; set; }
    }
}
