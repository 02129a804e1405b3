/*
 * Supplier record exchanged with the suppliers API. Its field check returns the lowercase names of
 * failing fields, and IsValid reruns that check on each read.
 */
using Newtonsoft.Json;
using System.Collections.Generic;
using System.Linq;

namespace Ixriren.Api.CashManager.Suppliers.Models
{
   public class Supplier
   {
      [JsonProperty("hasModel")]
      public bool HasModel { get; set; }

      [JsonProperty("id")]
      public int Id { get; set; }

      [JsonProperty("name")]
      public string Name { get; set; }

      [JsonProperty("siren")]
      public string Siren { get; set; }

      [JsonProperty("siret")]
      public string Siret { get; set; }

      [JsonProperty("telephone")]
      public string Telephone { get; set; }

      [JsonProperty("email")]
      public string Email { get; set; }

      [JsonProperty("website")]
      public string Website { get; set; }

      [JsonProperty("country")]
      public string Country { get; set; }

      [JsonProperty("noTva")]
      public string NoTva { get; set; }

      [JsonProperty("noTvaChecked")]
      public bool NoTvaChecked { get; set; }

      [JsonProperty("nameCheck")]
      public string NameCheck { get; set; }

      [JsonProperty("addressCheck")]
      public string AddressCheck { get; set; }

      [JsonProperty("others")]
      public string Others { get; set; }

      [JsonProperty("cmCompany_Id")]
      public int CmCompanyId { get; set; }

      [JsonProperty("type")]
      public int Type { get; set; }

      [JsonProperty("typeRegelement")]
      public int TypeRegelement { get; set; }

      [JsonProperty("dateEcheance")]
      public int DateEcheance { get; set; }

      [JsonProperty("clientNameFound")]
      public string ClientNameFound { get; set; }

      [JsonProperty("codeClient")]
      public string CodeClient { get; set; }

      [JsonProperty("postCode")]
      public string PostCode { get; set; }

      [JsonProperty("city")]
      public string City { get; set; }

      [JsonProperty("address")]
      public string Address { get; set; }

      [JsonProperty("regroupement")]
      public string Regroupement { get; set; }

      public override string ToString() { return this.Name; }

      /// <summary>
      /// Country starts as "FR", so a new supplier gets the French identifier checks. Json.NET runs
      /// this constructor before filling properties, so JSON without a country key keeps "FR",
      /// while an explicit null clears it.
      /// </summary>
      public Supplier()
      {
         Country = "FR";
      }

      /// <summary>
      /// Name and Country are required, and a blank value counts as missing.
      /// </summary>
      public List<string> Validate()
      {
         var validate = new List<string>();
         if (string.IsNullOrWhiteSpace(Name))
         {
            validate.Add(nameof(Name).ToLower());
         }
         if (string.IsNullOrWhiteSpace(Country))
         {
            validate.Add(nameof(Country).ToLower());
         }
         // These checks apply only when Country is France, compared without regard to case. A
         // present Siren must be 9 characters, Siret 14 and NoTva 11, counted as given with no
         // trimming; blank values pass. A null Country is reported and skips these checks.
         // Example: Country "fr" with Siren "12345" gives ["siren"], and Country "BE" skips the
         // checks entirely.
         if (Country != null && Country.ToUpper().Equals("FR"))
         {
            if (!string.IsNullOrWhiteSpace(Siren) && Siren.Length != 9)
            {
               validate.Add(nameof(Siren).ToLower());
            }
            if (!string.IsNullOrWhiteSpace(Siret) && Siret.Length != 14)
            {
               validate.Add(nameof(Siret).ToLower());
            }
            if (!string.IsNullOrWhiteSpace(NoTva) && NoTva.Length != 11)
            {
               validate.Add(nameof(NoTva).ToLower());
            }
         }
         return validate;
      }
      /// <summary>
      /// Builds a new list each time it is read.
      /// </summary>
      public bool IsValid
      {
         get
         {
            return !Validate().Any();
         }
      }
   }
}
