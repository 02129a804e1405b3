/*
 * One VAT line of a Document or DocumentUpdater, pairing an ht amount with its tva amount.
 */
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Documents.Models
{
   public class Vat
   {
      [JsonProperty("id")]
      public int Id { get; set; }

      [JsonProperty("ht")]
      public double Ht { get; set; }

      [JsonProperty("tva")]
      public double Tva { get; set; }

   }
}
