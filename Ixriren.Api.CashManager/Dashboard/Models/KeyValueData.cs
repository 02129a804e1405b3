/*
 * One labelled data point from the dashboard endpoints, carrying a name, a key, a color and up to
 * three values.
 */
using Newtonsoft.Json;
using System;

namespace Ixriren.Api.CashManager.Dashboard.Models
{
   public class KeyValueData
   {
      [JsonProperty("hexColor")]
      public string HexColor { get; set; }

      [JsonProperty("name")]
      public string Name { get; set; }

      /// <summary>
      /// Nullable, so a value that is missing or null in the JSON stays null instead of becoming 0.
      /// </summary>
      [JsonProperty("value")]
      public Single? Value { get; set; }

      [JsonProperty("value1")]
      public Single? Value1 { get; set; }

      [JsonProperty("value2")]
      public Single? Value2 { get; set; }

      [JsonProperty("key")]
      public string Key { get; set; }

      [JsonProperty("pk")]
      public int Pk { get; set; }
   }
}
