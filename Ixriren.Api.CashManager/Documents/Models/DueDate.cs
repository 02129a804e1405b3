/*
 * One due-date entry of a Document; UpdateDueAmounts rewrites Amount so the entries add up to the
 * document's Ttc.
 */
using Newtonsoft.Json;
using System;

namespace Ixriren.Api.CashManager.Documents.Models
{
    public class DueDate
    {
        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("amount")]
        public double Amount { get; set; }

        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("date")]
        public DateTime? Date { get; set; }
    }
}
