/*
 * Carries a subset of Document's fields under the same JSON keys: the descriptive fields, amounts,
 * supplier id and VAT lines. It has no status, color code, pages, due dates, coordinates or
 * supplier object. SupplierId is nullable and stays null when unset, while an unset Id is 0.
 */
using Ixriren.Api.CashManager.Suppliers.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Ixriren.Api.CashManager.Documents.Models
{
    public class DocumentUpdater
    {
        [JsonProperty("comments")]
		public string Comments { get; set; }

		[JsonProperty("currencyCode")]
		public string CurrencyCode { get; set; }

		[JsonProperty("freight")]
		public double Freight { get; set; }

		[JsonProperty("ht")]
		public double Ht { get; set; }


		[JsonProperty("id")]
		public int Id { get; set; }

		[JsonProperty("invoiceDate")]
		public DateTime? InvoiceDate { get; set; }

		[JsonProperty("invoiceNumber")]
		public string InvoiceNumber { get; set; }

		[JsonProperty("invoiceType")]
		public string InvoiceType { get; set; }

		[JsonProperty("language")]
		public string Language { get; set; }

		[JsonProperty("name")]
		public string Name { get; set; }

		[JsonProperty("nationality")]
		public string Nationality { get; set; }

		[JsonProperty("supplierId")]
		public int? SupplierId { get; set; }

		[JsonProperty("ttc")]
		public double Ttc { get; set; }

		[JsonProperty("tva")]
		public double Tva { get; set; }

		[JsonProperty("vats")]
		public IList<Vat> Vats { get; set; }
    }
}
