/*
 * Per-page metadata of a Document: id, number, width and height as integers, plus flags for blank
 * pages and for IsCgv.
 */
using Newtonsoft.Json;

namespace Ixriren.Api.CashManager.Documents.Models
{
   public class Page
   {
      [JsonProperty("id")]
      public int Id { get; set; }

      [JsonProperty("number")]
      public int Number { get; set; }

      [JsonProperty("width")]
      public int Width { get; set; }

      [JsonProperty("height")]
      public int Height { get; set; }

      [JsonProperty("isBlank")]
      public bool IsBlank { get; set; }

      [JsonProperty("isCgv")]
      public bool IsCgv { get; set; }
   }
}
