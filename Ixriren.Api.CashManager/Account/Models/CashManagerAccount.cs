/*
 * Describes a company account as a flat JSON object with English camelCase keys. Each key is
 * pinned by a JsonProperty attribute, and no logic runs during binding. Several fields carry the
 * same kind of data as AccountParameter but under different keys, for example "siret" here versus
 * "numSiret", and "codeNaf" here versus "code_naf". No conversion between the two classes is
 * shown, so copying values across has to be done field by field.
 */
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Account.Models
{
    public class CashManagerAccount
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("name")]
        public string Name { get; set; }

        [JsonProperty("siret")]
        public string Siret { get; set; }

        [JsonProperty("siren")]
        public string Siren { get; set; }

        [JsonProperty("tvaIntraCom")]
        public string TvaIntraCom { get; set; }

        [JsonProperty("postCode")]
        public string PostCode { get; set; }

        [JsonProperty("address")]
        public string Address { get; set; }

        [JsonProperty("city")]
        public string City { get; set; }

        [JsonProperty("country")]
        public string Country { get; set; }

        [JsonProperty("phone")]
        public string Phone { get; set; }

        [JsonProperty("fax")]
        public string Fax { get; set; }

        [JsonProperty("website")]
        public string Website { get; set; }

        [JsonProperty("email")]
        public string Email { get; set; }

        [JsonProperty("otherIdent")]
        public string OtherIdent { get; set; }

        [JsonProperty("codeNaf")]
        public string CodeNaf { get; set; }

        /// <summary>
        /// Absent keys leave strings null and MobileCategory false.
        /// </summary>
        [JsonProperty("mobileCategory")]
        public bool MobileCategory { get; set; }
    }
}
