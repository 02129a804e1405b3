/*
 * Models an uploaded document as returned by the documents API: its amounts, dates, pages, due
 * dates, VAT lines, supplier and the page coordinates of detected values, plus JSON-ignored
 * helpers for display and workflow. Most helpers derive from two fields. DocStatus ranges 0–2, 3–4
 * and 5 decide the waiting, modifiable or transmittable, and deletable states. The first letter of
 * ColorCode picks a status color and the second letter a payment icon. SetLocalShared writes both
 * fields at once, and UpdateDueAmounts rewrites DueDates so they add up to Ttc.
 */
using Ixriren.Api.CashManager.Suppliers.Models;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Ixriren.Api.CashManager.Documents.Models
{
    /// <summary>
    /// Position of one detected value on a page; the plain, z-prefixed and r-prefixed integers are
    /// kept exactly as the server sends them.
    /// </summary>
    public class Coordinate
    {
        [JsonProperty("ident")]
        public string Ident { get; set; }

        [JsonProperty("model")]
        public bool Model { get; set; }

        [JsonProperty("page")]
        public int Page { get; set; }

        [JsonProperty("value")]
        public string Value { get; set; }

        [JsonProperty("visible")]
        public bool Visible { get; set; }

        [JsonProperty("x1")]
        public int X1 { get; set; }

        [JsonProperty("x2")]
        public int X2 { get; set; }

        [JsonProperty("y1")]
        public int Y1 { get; set; }
        [JsonProperty("y2")]

        public int Y2 { get; set; }
        [JsonProperty("zx1")]
        public int Zx1 { get; set; }

        [JsonProperty("zx2")]
        public int Zx2 { get; set; }

        [JsonProperty("zy1")]
        public int Zy1 { get; set; }

        [JsonProperty("zy2")]
        public int Zy2 { get; set; }

        [JsonProperty("rw")]
        public int Rw { get; set; }

        [JsonProperty("rh")]
        public int Rh { get; set; }

        [JsonProperty("manual")]
        public bool Manual { get; set; }
    }

    public class Document
    {
        [JsonProperty("comments")]
        public string Comments { get; set; }

        [JsonProperty("currencyCode")]
        public string CurrencyCode { get; set; }
        [JsonProperty("doc")]
        public string Doc { get; set; }

        [JsonProperty("docStatus")]
        public int DocStatus { get; set; }

        [JsonProperty("dueDateDetected")]
        public int? DueDateDetected { get; set; }

        [JsonProperty("docType")]
        public int DocType { get; set; }

        [JsonProperty("duplicateId")]
        public int? DuplicateId { get; set; }

        [JsonProperty("failedOcr")]
        public bool? FailedOcr { get; set; }

        [JsonProperty("filename")]
        public string Filename { get; set; }

        [JsonProperty("originalName")]
        public string OriginalName { get; set; }

        [JsonProperty("freight")]
        public double Freight { get; set; }

        [JsonProperty("guid")]
        public string Guid { get; set; }

        [JsonProperty("ht")]
        public double Ht { get; set; }

        [JsonProperty("id")]
        public int Id { get; set; }

        [JsonProperty("invoiceDate")]
        public DateTime? InvoiceDate { get; set; }

        [JsonProperty("invoiceDateDetected")]
        public bool InvoiceDateDetected { get; set; }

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

        [JsonProperty("progress")]
        public int Progress { get; set; }

        [JsonProperty("supplierId")]
        public int? SupplierId { get; set; }
        [JsonProperty("transferDateTime")]
        public DateTime? TransferDateTime { get; set; }

        [JsonProperty("ttc")]
        public double Ttc { get; set; }

        [JsonProperty("ttcConverted")]
        public double TtcConverted { get; set; }

        [JsonProperty("convertedRate")]
        public double ConvertedRate { get; set; }

        [JsonProperty("tva")]
        public double Tva { get; set; }

        [JsonProperty("importDate")]
        public DateTime ImportDate { get; set; }

        [JsonProperty("ocrDate")]
        public DateTime? OcrDate { get; set; }

        [JsonProperty("colorCode")]
        public string ColorCode { get; set; }

        [JsonProperty("validatedDate")]
        public DateTime? ValidatedDate { get; set; }

        [JsonProperty("supplier")]
        public Supplier Supplier { get; set; }

        [JsonProperty("pages")]
        public IList<Page> Pages { get; set; }

        [JsonProperty("dueDates")]
        public IList<DueDate> DueDates { get; set; }

        [JsonProperty("vats")]
        public IList<Vat> Vats { get; set; }
        [JsonProperty("coordinates")]
        public IList<Coordinate> Coordinates { get; set; }

        #region Extra
        /// <summary>
        /// True when InvoiceType is null or, ignoring case, "+" or "F". Any other value, such as
        /// "-", makes the document a non-invoice, which adds a minus sign in CurrencyTTC and gives
        /// index 1 in InvoiceTypeIndex.
        /// </summary>
        [JsonIgnore]
        public bool IsInvoice
        {
            get
            {
                if (InvoiceType == null)
                {
                    return true;
                }
                var it = InvoiceType.ToUpper();
                return it == "+" || it == "F";
            }
        }

        /// <summary>
        /// Statuses 0, 1 and 2 count as waiting; negative statuses do not.
        /// </summary>
        [JsonIgnore]
        public bool IsWaiting
        {
            get
            {
                return DocStatus >= 0 && DocStatus <= 2;
            }
        }

        /// <summary>
        /// This is a plain negation, so negative statuses and statuses of 3 and above all count as
        /// processed.
        /// </summary>
        [JsonIgnore]
        public bool IsProcessed
        {
            get
            {
                return !IsWaiting;
            }
        }

        /// <summary>
        /// Valid if !HasSupplier
        /// </summary>
        [JsonIgnore]
        public bool MissingSupplier
        {
            // Looks only at SupplierId, so a filled Supplier object with a null SupplierId still
            // counts as missing.
            get
            {
                return !SupplierId.HasValue;
            }
        }

        [JsonIgnore]
        public bool HasSupplier
        {
            get
            {
                return !MissingSupplier;
            }
        }

        /// <summary>
        /// Reads 0 for an invoice and 1 otherwise.
        /// </summary>
        [JsonIgnore]
        public int InvoiceTypeIndex
        {
            get
            {
                return IsInvoice ? 0 : 1;
            }
            set
            {
                // Any value other than 0 writes "-", so setting 5 reads back as 1. Setting 0
                // writes "+", which IsInvoice accepts, so the value round-trips.
                InvoiceType = value == 0 ? "+" : "-";
            }
        }

        /// <summary>
        /// Covers statuses 3 and 4 only, the same range as IsModifiable.
        /// </summary>
        [JsonIgnore]
        public bool IsTransmittable
        {
            get
            {
                return DocStatus > 2 && DocStatus < 5;
            }
        }

        /// <summary>
        /// Moves the document to status 5, which makes it neither transmittable, modifiable nor
        /// deletable. It keeps the first ColorCode letter and replaces the rest with "S", so "GN"
        /// becomes "GS" and StatusIconUrl then returns "iconS".
        /// </summary>
        public void SetLocalShared()
        {
            DocStatus = 5;
            // A blank code becomes empty rather than "S", so StatusIconUrl falls back to "iconW"
            // instead.
            ColorCode = !string.IsNullOrWhiteSpace(ColorCode) ? ColorCode.Substring(0, 1) + "S" : "";
        }

        /// <summary>
        /// Covers every status below 5, including negative ones.
        /// </summary>
        [JsonIgnore]
        public bool IsDeleteable
        {
            get
            {
                return DocStatus < 5;
            }
        }

        /// <summary>
        /// Only the first ColorCode letter matters, compared in upper case.
        /// </summary>
        [JsonIgnore]
        public string HexColor
        {
            get
            {
                if (string.IsNullOrWhiteSpace(ColorCode))
                {
                    return "#D9DADA";
                }
                var hexcolor = "#D9DADA";
                // Letters outside W, B, R, G, Y and O keep the same grey as W and as a blank code.
                switch (ColorCode.Substring(0, 1).ToUpper())
                {
                    case "W":
                        hexcolor = "#D9DADA"; break;
                    case "B":
                        hexcolor = "#666768"; break;
                    case "R":
                        hexcolor = "#E62E13"; break;
                    case "G":
                        hexcolor = "#20B51C"; break;
                    case "Y":
                        hexcolor = "#EBE563"; break;
                    case "O":
                        hexcolor = "#E8AA13"; break;
                }
                return hexcolor;
            }
        }

        /// <summary>
        /// Empty unless Ttc is positive, so zero and negative totals show nothing. Example:
        /// CurrencyCode "EUR", Ttc 1234.5 and InvoiceType "-" give "EUR -1,234.50" under a culture
        /// with comma grouping, since N2 follows the current culture.
        /// </summary>
        [JsonIgnore]
        public string CurrencyTTC
        {
            get
            {
                var str = "";
                if (Ttc > 0)
                {
                    str = CurrencyCode + " " + (IsInvoice ? "" : "-") + string.Format("{0:N2}", Ttc);
                }
                return str;
            }
        }



        /// <summary>
        /// Combines two ColorCode letters, the first as the status and the second as the payment,
        /// each upper-cased and defaulting to "W" when absent.
        /// </summary>
        [JsonIgnore]
        public string StatusIconUrl
        {
            get
            {
                string status = (!string.IsNullOrWhiteSpace(ColorCode)) ? ColorCode.Substring(0, 1).ToUpper() : "W";
                string payment = (!string.IsNullOrWhiteSpace(ColorCode) && ColorCode.Length > 1) ? ColorCode.Substring(1, 1).ToUpper() : "W";

                var iconUrl = "iconT";

                // Payment "N" defers to the status letter: G gives iconT, Y gives icon0, R gives
                // iconE and any other letter gives iconQ. "S" and "A" map directly. Anything else,
                // including a one-letter code, gives iconW. Example: "rn" yields iconE.
                switch (payment)
                {
                    case "N":
                        switch (status)
                        {
                            case "G":
                                iconUrl = "iconT";
                                break;
                            case "Y":
                                iconUrl = "icon0";
                                break;
                            case "R":
                                iconUrl = "iconE";
                                break;
                            default:
                                iconUrl = "iconQ";
                                break;
                        }
                        break;

                    case "S":
                        iconUrl = "iconS";
                        break;

                    case "A":
                        iconUrl = "iconA";
                        break;

                    default:
                        iconUrl = "iconW";
                        break;
                }
                return iconUrl;
            }
        }


        /// <summary>
        /// Empty when there is no date; in dd/MM/yyyy the slash is replaced by the current
        /// culture's date separator.
        /// </summary>
        [JsonIgnore]
        public string FormattedInvoiceDate
        {
            get
            {
                if (!InvoiceDate.HasValue) { return ""; }
                return InvoiceDate.Value.ToString("dd/MM/yyyy");
            }
        }

        /// <summary>
        /// Covers statuses 3 and 4, so a shared document with status 5 is excluded.
        /// </summary>
        [JsonIgnore]
        public bool IsModifiable { get { return DocStatus >= 3 && DocStatus <= 4; } }


        /// <summary>
        /// Keeps DueDates consistent with Ttc. When their total already matches, it leaves them
        /// alone; otherwise it puts the whole Ttc on the first entry and zeroes the rest.
        /// </summary>
        public void UpdateDueAmounts()
        {
            if (DueDates != null && DueDates.Any())
            {
                // Both sides are rounded to two decimals and compared with a 0.01 tolerance, so
                // 99.996 against 100 counts as matching. Example: Ttc 100 with dues of 60 and 30
                // sums to 90, so the dues become 100 and 0.
                if (Math.Abs(Math.Round(DueDates.Sum(d => d.Amount), 2) - Math.Round(Ttc, 2)) < 0.01)
                {
                    return;
                }
                DueDates[0].Amount = Ttc;
                foreach (var l in DueDates)
                {
                    l.Amount = 0;
                }
                DueDates[0].Amount = Ttc;
            }
            else
            {
                // With no due dates at all, this creates one entry dated now for the full Ttc,
                // with type "Au".
                DueDates = new List<DueDate>() { new DueDate() { Date = DateTime.Now, Amount = Ttc, Type = "Au" } };
            }
        }
        #endregion
    }
}
