// Data of the API server stand-in: users with their settings and company files, and per company
// file its account, suppliers and customers, purchase and sales documents; and sessions. It is
// seeded from seed.json (dates there are relative to today), kept in memory, and every answer of
// ApiServer is computed from it. Callers lock Sync around every read or change.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Acquisition.ApiStandIn;

public sealed class UserRecord
{
    public string Email, Password, Qr, Guid;
    /// <summary>As the service sends them: UserAccount, AccountParameter.</summary>
    public JsonObject Profile, Parameter;
    public List<DossierRecord> Dossiers = new List<DossierRecord>();
}

/// <summary>A company file (MultiDossiers); its code opens it through mobileredirect?p=.</summary>
public sealed class DossierRecord
{
    public int Id { get; set; }
    public string EwsIdent { get; set; }
    public DateTime? CreationDate { get; set; }
    public string Portail { get; set; }
    public string Name { get; set; }
    public DateTime? GdprAccept { get; set; }
    public DateTime? MailToBoxAccept { get; set; }
    public DateTime? AccessDate { get; set; }
    public string Code { get; set; }
    [JsonIgnore] public string Owner { get; set; }
    /// <summary>The company account (CashManagerAccount) of the file.</summary>
    [JsonIgnore] public JsonObject Account { get; set; }
}

/// <summary>A supplier (Type 1) or a customer (Type 2).</summary>
public sealed class SupplierRecord
{
    public const int SupplierType = 1, CustomerType = 2;
    public bool HasModel { get; set; }
    public int Id { get; set; }
    public string Name { get; set; }
    public string Siren { get; set; }
    public string Siret { get; set; }
    public string Telephone { get; set; }
    public string Email { get; set; }
    public string Website { get; set; }
    public string Country { get; set; } = "FR";
    public string NoTva { get; set; }
    public bool NoTvaChecked { get; set; }
    public string NameCheck { get; set; }
    public string AddressCheck { get; set; }
    public string Others { get; set; }
    public int CmCompany_Id { get; set; }
    public int Type { get; set; }
    public int TypeRegelement { get; set; }
    public int DateEcheance { get; set; }
    public string ClientNameFound { get; set; }
    public string CodeClient { get; set; }
    public string PostCode { get; set; }
    public string City { get; set; }
    public string Address { get; set; }
    public string Regroupement { get; set; }
    /// <summary>The code of the company file that holds it.</summary>
    [JsonIgnore] public string Owner { get; set; }
}

public sealed class PageRecord
{
    public int Id { get; set; }
    public int Number { get; set; }
    public int Width { get; set; }
    public int Height { get; set; }
    public bool IsBlank { get; set; }
    public bool IsCgv { get; set; }
}

public sealed class DueRecord
{
    public int Id { get; set; }
    public double Amount { get; set; }
    public string Type { get; set; }
    public DateTime? Date { get; set; }
}

public sealed class VatRecord
{
    public int Id { get; set; }
    public double Ht { get; set; }
    public double Tva { get; set; }
}

/// <summary>
/// A document as the client's Document reads it. DocStatus: -1 recognition failed, 0 imported,
/// 1 recognition running, 2 waiting, 3 recognized (to check), 4 validated, 5 transmitted.
/// ColorCode: first letter the state (W waiting, Y to check, R error, G good), second the
/// payment (N not paid, S transmitted, A paid).
/// </summary>
public sealed class DocRecord
{
    public string Comments { get; set; }
    public string CurrencyCode { get; set; }
    public string Doc { get; set; }
    public int DocStatus { get; set; }
    public int? DueDateDetected { get; set; }
    public int DocType { get; set; }
    public int? DuplicateId { get; set; }
    public bool? FailedOcr { get; set; }
    public string Filename { get; set; }
    public string OriginalName { get; set; }
    public double Freight { get; set; }
    public string Guid { get; set; }
    public double Ht { get; set; }
    public int Id { get; set; }
    public DateTime? InvoiceDate { get; set; }
    public bool InvoiceDateDetected { get; set; }
    public string InvoiceNumber { get; set; }
    public string InvoiceType { get; set; }
    public string Language { get; set; }
    public string Name { get; set; }
    public string Nationality { get; set; }
    public int Progress { get; set; }
    public int? SupplierId { get; set; }
    public DateTime? TransferDateTime { get; set; }
    public double Ttc { get; set; }
    public double TtcConverted { get; set; }
    public double ConvertedRate { get; set; }
    public double Tva { get; set; }
    public DateTime ImportDate { get; set; }
    public DateTime? OcrDate { get; set; }
    public string ColorCode { get; set; }
    public DateTime? ValidatedDate { get; set; }
    public SupplierRecord Supplier { get; set; }
    public List<PageRecord> Pages { get; set; } = new List<PageRecord>();
    public List<DueRecord> DueDates { get; set; } = new List<DueRecord>();
    public List<VatRecord> Vats { get; set; } = new List<VatRecord>();
    public List<JsonObject> Coordinates { get; set; } = new List<JsonObject>();
    /// <summary>The category given at upload (not a field of the client's Document).</summary>
    public string Category { get; set; }
    /// <summary>The code of the company file that holds it.</summary>
    [JsonIgnore] public string Owner { get; set; }
    /// <summary>"purchases", "sales" or "others".</summary>
    [JsonIgnore] public string Kind { get; set; }
    /// <summary>Uploaded page images by page number; seeded pages use the generated image.</summary>
    [JsonIgnore] public Dictionary<int, byte[]> Images { get; set; } = new Dictionary<int, byte[]>();
    [JsonIgnore] public bool IsCredit => InvoiceType != null && InvoiceType.ToUpperInvariant() != "+" && InvoiceType.ToUpperInvariant() != "F";
    [JsonIgnore] public bool IsPaid => ColorCode != null && ColorCode.Length > 1 && char.ToUpperInvariant(ColorCode[1]) == 'A';
}

/// <summary>One chart point, as the client's KeyValueData reads it.</summary>
public sealed class KeyValue
{
    public string HexColor { get; set; }
    public string Name { get; set; }
    public double? Value { get; set; }
    public double? Value1 { get; set; }
    public double? Value2 { get; set; }
    public string Key { get; set; }
    public int Pk { get; set; }
}

public sealed class Session
{
    public string Access, Refresh, Email, Dossier;
    public DateTime Issued, Expires; // UTC
}

public sealed class Store
{
    public readonly object Sync = new object();
    public List<UserRecord> Users { get; } = new List<UserRecord>();
    public List<SupplierRecord> Suppliers { get; } = new List<SupplierRecord>();
    public List<DocRecord> Documents { get; } = new List<DocRecord>();
    readonly Dictionary<string, Session> _access = new Dictionary<string, Session>();
    readonly Dictionary<string, Session> _refresh = new Dictionary<string, Session>();
    readonly Dictionary<string, string> _web = new Dictionary<string, string>();   // web session cookie -> email
    readonly Dictionary<string, string> _once = new Dictionary<string, string>();  // one-time sign-in code -> email

    /// <summary>camelCase names, as the client's [JsonProperty] names; dates without zone.</summary>
    public static readonly JsonSerializerOptions Json = new JsonSerializerOptions
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        PropertyNameCaseInsensitive = true,
        NumberHandling = JsonNumberHandling.AllowReadingFromString,
        Converters = { new PlainDateConverter() }
    };

    public static DateTime Now => DateTime.SpecifyKind(DateTime.Now, DateTimeKind.Unspecified);
    public static DateTime Today => Now.Date;
    public static string NewToken() => RandomNumberGenerator.GetHexString(48, true);

    #region Seed
    public static Store Load(string path)
    {
        var root = JsonNode.Parse(File.ReadAllText(path)).AsObject();
        var store = new Store();
        var today = Today;
        foreach (JsonObject u in root["users"].AsArray())
        {
            var user = new UserRecord
            {
                Email = (string)u["email"], Password = (string)u["password"], Qr = (string)u["qr"], Guid = (string)u["guid"],
                Profile = (JsonObject)u["profile"].DeepClone(), Parameter = (JsonObject)u["parameter"].DeepClone()
            };
            foreach (JsonObject d in u["dossiers"].AsArray())
            {
                var created = today.AddDays(-(int)d["createdDaysAgo"]);
                user.Dossiers.Add(new DossierRecord
                {
                    Id = (int)d["id"], Code = (string)d["code"], Name = (string)d["name"], EwsIdent = (string)d["ewsIdent"],
                    Portail = (string)d["portail"], CreationDate = created, GdprAccept = created,
                    AccessDate = today.AddDays(-(int)d["accessDaysAgo"]).AddHours(9), Owner = user.Email,
                    // The user's account is the first file's; each other file's is named after it.
                    Account = user.Dossiers.Count == 0 ? (JsonObject)u["account"].DeepClone() : new JsonObject { ["id"] = (int)d["id"], ["name"] = (string)d["name"] }
                });
            }
            store.Users.Add(user);
        }
        foreach (JsonObject s in root["suppliers"].AsArray())
        {
            var rec = s.Deserialize<SupplierRecord>(Json);
            rec.Owner = (string)s["dossier"] ?? store.Users[0].Dossiers[0].Code;
            rec.CmCompany_Id = store.CompanyId(rec.Owner);
            store.Suppliers.Add(rec);
        }
        // Compact form: dossier (the first file when none), kind, status, color, supplier (id),
        // number, name, imported and invoiced (days ago), ttc, vat (rate %), due (days from today,
        // the amount split evenly), pages.
        foreach (JsonObject j in root["documents"].AsArray())
        {
            int id = (int)j["id"], status = (int)j["status"], imported = (int)j["imported"];
            var owner = (string)j["dossier"] ?? store.Users[0].Dossiers[0].Code;
            var kind = (string)j["kind"] ?? "purchases";
            var at = today.AddDays(-imported).AddHours(8).AddMinutes(id * 7 % 600);
            if (at > Now) at = Now.AddSeconds(-id % 60);
            if (at < today.AddDays(-imported)) at = today.AddDays(-imported);
            var d = new DocRecord
            {
                Id = id, Owner = owner, Kind = kind, DocType = DocTypeOf(kind), DocStatus = status,
                ColorCode = (string)j["color"] ?? "WN", Guid = store.UserOf(owner).Guid, Doc = "d" + id,
                Filename = "scan-" + id + ".pdf", OriginalName = "scan-" + id + ".pdf", ImportDate = at,
                InvoiceNumber = (string)j["number"], Name = (string)j["name"], InvoiceType = (string)j["invoiceType"] ?? "F",
                CurrencyCode = "EUR", Language = "fr", Nationality = "FR", Comments = (string)j["comments"],
                FailedOcr = (bool?)j["failedOcr"], DuplicateId = (int?)j["duplicateOf"],
                Progress = status >= 3 || status < 0 ? 100 : status * 30,
                OcrDate = status >= 3 ? at.AddMinutes(2) : (DateTime?)null,
                ValidatedDate = status >= 4 ? at.AddDays(1) : (DateTime?)null,
                TransferDateTime = status == 5 ? at.AddDays(2) : (DateTime?)null
            };
            if (j["invoiced"] != null) { d.InvoiceDate = today.AddDays(-(int)j["invoiced"]); d.InvoiceDateDetected = true; }
            for (int p = 1; p <= ((int?)j["pages"] ?? 1); p++)
                d.Pages.Add(new PageRecord { Id = id * 10 + p, Number = p, Width = 1240, Height = 1754 });
            store.SetSupplier(d, (int?)j["supplier"]);
            SetAmounts(d, (double?)j["ttc"] ?? 0, (double?)j["vat"] ?? 20);
            if (j["due"] is JsonArray due && due.Count > 0)
            {
                double share = Math.Round(d.Ttc / due.Count, 2), left = d.Ttc;
                for (int k = 0; k < due.Count; k++)
                {
                    var amount = k == due.Count - 1 ? Math.Round(left, 2) : share;
                    left -= amount;
                    d.DueDates.Add(new DueRecord { Id = id * 10 + k, Amount = amount, Type = "Au", Date = today.AddDays((int)due[k]) });
                }
                d.DueDateDetected = 1;
            }
            store.Documents.Add(d);
        }
        return store;
    }

    int CompanyId(string dossier) => (int?)Dossier(dossier)?.Account["id"] ?? 0;
    public static int DocTypeOf(string kind) => kind == "sales" ? 2 : kind == "others" ? 3 : 1;

    public static void SetAmounts(DocRecord d, double ttc, double rate)
    {
        d.Ttc = Math.Round(ttc, 2);
        d.Ht = Math.Round(d.Ttc / (1 + rate / 100), 2);
        d.Tva = Math.Round(d.Ttc - d.Ht, 2);
        d.TtcConverted = d.Ttc;
        d.ConvertedRate = 1;
        d.Vats = d.Ttc > 0 ? new List<VatRecord> { new VatRecord { Id = d.Id * 10 + 1, Ht = d.Ht, Tva = d.Tva } } : new List<VatRecord>();
    }

    public void SetSupplier(DocRecord d, int? supplierId)
    {
        var s = supplierId.HasValue ? Supplier(d.Owner, supplierId.Value) : null;
        d.SupplierId = s?.Id;
        d.Supplier = s;
    }
    #endregion

    #region Lookups and sessions
    public UserRecord User(string email) => Users.FirstOrDefault(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    public UserRecord UserByQr(string qr) => Users.FirstOrDefault(u => string.Equals(u.Qr, qr, StringComparison.OrdinalIgnoreCase));
    public UserRecord UserOf(string dossier) => User(Dossier(dossier)?.Owner);
    public DossierRecord Dossier(string code) => Users.SelectMany(u => u.Dossiers).FirstOrDefault(d => string.Equals(d.Code, code, StringComparison.OrdinalIgnoreCase));
    public DocRecord Document(string owner, int id) => Documents.FirstOrDefault(d => d.Id == id && d.Owner == owner);
    public SupplierRecord Supplier(string owner, int id) => Suppliers.FirstOrDefault(s => s.Id == id && s.Owner == owner);

    public Session Issue(UserRecord user, DossierRecord dossier, TimeSpan life)
    {
        var now = DateTime.UtcNow;
        var s = new Session
        {
            Access = NewToken(), Refresh = NewToken(), Email = user.Email,
            Dossier = (dossier ?? user.Dossiers.FirstOrDefault())?.Code,
            Issued = now.AddTicks(-(now.Ticks % TimeSpan.TicksPerSecond)), Expires = now.Add(life)
        };
        _access[s.Access] = s;
        _refresh[s.Refresh] = s;
        return s;
    }

    /// <summary>The session of a valid, unexpired access token, else null.</summary>
    public Session ByAccess(string token) =>
        token != null && _access.TryGetValue(token, out var s) && s.Expires > DateTime.UtcNow ? s : null;

    /// <summary>Takes (and so ends) a refresh token; null when unknown.</summary>
    public Session TakeRefresh(string token)
    {
        if (token == null || !_refresh.TryGetValue(token, out var s)) return null;
        _refresh.Remove(token);
        return s;
    }

    public string OpenWebSession(string email) { var k = NewToken(); _web[k] = email; return k; }
    public string WebUser(string cookie) => cookie != null && _web.TryGetValue(cookie, out var e) ? e : null;
    public void CloseWebSession(string cookie) { if (cookie != null) _web.Remove(cookie); }
    public string OneTimeCode(string email) { var k = NewToken(); _once[k] = email; return k; }
    public string TakeOneTimeCode(string code)
    {
        if (code == null || !_once.TryGetValue(code, out var e)) return null;
        _once.Remove(code);
        return e;
    }
    #endregion

    #region Lists
    /// <summary>No search, or one of the fields contains it (without case).</summary>
    static bool Match(string search, params string[] fields) =>
        string.IsNullOrWhiteSpace(search) || fields.Any(f => f != null && f.IndexOf(search.Trim(), StringComparison.OrdinalIgnoreCase) >= 0);

    /// <summary>Newest import first; search in supplier name, invoice number and name; the
    /// import date within [from, to] whole days.</summary>
    public List<DocRecord> DocumentList(string owner, string kind, string search, DateTime? from, DateTime? to)
    {
        return Documents.Where(d => d.Owner == owner && d.Kind == kind)
            .Where(d => Match(search, d.Supplier?.Name, d.InvoiceNumber, d.Name))
            .Where(d => (from == null || d.ImportDate >= from.Value.Date) && (to == null || d.ImportDate < to.Value.Date.AddDays(1)))
            .OrderByDescending(d => d.ImportDate).ThenByDescending(d => d.Id).ToList();
    }

    /// <summary>By name; type 0 means both suppliers and customers; search in name, city,
    /// SIREN, email and customer code.</summary>
    public List<SupplierRecord> SupplierList(string owner, int type, string search)
    {
        return Suppliers.Where(s => s.Owner == owner && (type == 0 || s.Type == type))
            .Where(s => Match(search, s.Name, s.City, s.Siren, s.Email, s.CodeClient))
            .OrderBy(s => s.Name, StringComparer.OrdinalIgnoreCase).ThenBy(s => s.Id).ToList();
    }

    /// <summary>The user's company files by name; search in name, ewsIdent and code.</summary>
    public List<DossierRecord> DossierList(string owner, string search)
    {
        return User(owner).Dossiers.Where(d => Match(search, d.Name, d.EwsIdent, d.Code))
            .OrderBy(d => d.Name, StringComparer.OrdinalIgnoreCase).ToList();
    }
    #endregion

    #region Dashboard
    public static readonly (int Status, string Name, string Color)[] Statuses =
    {
        (-1, "Recognition failed", "#E62E13"), (0, "Imported", "#D9DADA"), (1, "Recognition running", "#666768"),
        (2, "Waiting", "#E8AA13"), (3, "To check", "#EBE563"), (4, "Validated", "#20B51C"), (5, "Transmitted", "#1C7FB5")
    };

    /// <summary>All the file's documents (purchases, sales, others), one entry per status present:
    /// Key and Pk the status, Name its label, Value the count.</summary>
    public List<KeyValue> DocumentsByStatus(string owner)
    {
        return Documents.Where(d => d.Owner == owner).GroupBy(d => d.DocStatus).OrderBy(g => g.Key).Select(g =>
        {
            var st = Statuses.FirstOrDefault(x => x.Status == g.Key);
            return new KeyValue { Key = g.Key.ToString(), Pk = g.Key, Name = st.Name ?? ("Status " + g.Key), HexColor = st.Color ?? "#D9DADA", Value = g.Count() };
        }).ToList();
    }

    /// <summary>
    /// Amounts due, from the due dates of the unpaid documents (payment letter not "A") of the kind
    /// (supplier: purchases, customer: sales), credit notes counting negative. Each due date falls
    /// in a period by its number of days from today, days = (date - today): key "30" (name "0-30")
    /// for days &lt;= 30, overdue ones included; "60" ("30-60") for 31..60; "90" ("60-90") for
    /// 61..90; later dues are left out. Value is the sum, Value1 the number of due dates. The
    /// three entries are always present.
    /// </summary>
    public List<KeyValue> AmountDue(string owner, string kind)
    {
        (string Key, string Name, int Min, int Max, string Color)[] buckets = { ("30", "0-30", int.MinValue, 30, "#E62E13"), ("60", "30-60", 31, 60, "#E8AA13"), ("90", "60-90", 61, 90, "#20B51C") };
        var dues = Documents.Where(d => d.Owner == owner && d.Kind == kind && !d.IsPaid)
            .SelectMany(d => d.DueDates.Where(x => x.Date.HasValue).Select(x => (Days: (x.Date.Value.Date - Today).Days, Amount: d.IsCredit ? -x.Amount : x.Amount)))
            .ToList();
        return buckets.Select((b, i) =>
        {
            var these = dues.Where(x => x.Days >= b.Min && x.Days <= b.Max).ToList();
            return new KeyValue { Key = b.Key, Name = b.Name, Pk = i + 1, HexColor = b.Color, Value = Math.Round(these.Sum(x => x.Amount), 2), Value1 = these.Count };
        }).ToList();
    }

    /// <summary>
    /// TTC by month of invoice date (import date when none) over the last 12 months, oldest first,
    /// the current month last, months without documents at 0: Key "yyyy-MM", Name "MM/yyyy",
    /// Value the TTC sum (credit notes negative), Value1 the number of documents.
    /// </summary>
    public List<KeyValue> Turnover(string owner, string kind)
    {
        var first = new DateTime(Today.Year, Today.Month, 1).AddMonths(-11);
        var docs = Documents.Where(d => d.Owner == owner && d.Kind == kind).ToList();
        return Enumerable.Range(0, 12).Select(i =>
        {
            var m = first.AddMonths(i);
            var these = docs.Where(d => { var t = d.InvoiceDate ?? d.ImportDate; return t.Year == m.Year && t.Month == m.Month; }).ToList();
            return new KeyValue
            {
                Key = m.ToString("yyyy-MM"), Name = m.ToString("MM/yyyy"), Pk = i + 1, HexColor = kind == "sales" ? "#20B51C" : "#E8AA13",
                Value = Math.Round(these.Sum(d => d.IsCredit ? -d.Ttc : d.Ttc), 2), Value1 = these.Count
            };
        }).ToList();
    }
    #endregion

    #region Changes
    /// <summary>Copies the body's fields onto a JSON copy of current (names matched without case),
    /// except the kept ones, and reads it back.</summary>
    public static T Merge<T>(T current, JsonObject body, params string[] keep)
    {
        var cur = JsonSerializer.SerializeToNode(current, Json).AsObject();
        foreach (var p in body)
        {
            var key = cur.Select(k => k.Key).FirstOrDefault(k => string.Equals(k, p.Key, StringComparison.OrdinalIgnoreCase));
            if (key != null && !keep.Contains(key)) cur[key] = p.Value?.DeepClone();
        }
        return cur.Deserialize<T>(Json);
    }

    /// <summary>Applies a DocumentUpdater or Document body; the server keeps the workflow fields
    /// (status, colour, dates, pages) and sets Supplier from supplierId. Dues that no longer add up
    /// to TTC are set the way the client's UpdateDueAmounts does.</summary>
    public DocRecord UpdateDocument(DocRecord d, JsonObject body)
    {
        var u = Merge(d, body, "id", "guid", "doc", "docType", "docStatus", "colorCode", "importDate", "ocrDate",
            "validatedDate", "transferDateTime", "pages", "supplier", "filename", "originalName", "progress", "category");
        u.Owner = d.Owner; u.Kind = d.Kind; u.Images = d.Images;
        SetSupplier(u, u.SupplierId);
        if (u.DueDates.Count == 0 && u.Ttc > 0)
            u.DueDates.Add(new DueRecord { Id = u.Id * 10, Amount = u.Ttc, Type = "Au", Date = Today.AddDays(30) });
        else if (u.DueDates.Count > 0 && Math.Abs(Math.Round(u.DueDates.Sum(x => x.Amount), 2) - u.Ttc) >= 0.01)
        {
            foreach (var x in u.DueDates) x.Amount = 0;
            u.DueDates[0].Amount = u.Ttc;
        }
        Documents[Documents.IndexOf(d)] = u;
        return u;
    }

    /// <summary>What recognition finds on an upload: status 3 "YN", a supplier (customer for sales)
    /// of the file, a number, today's date, an amount with 20 % VAT due in 30 days.</summary>
    public void Recognize(DocRecord d)
    {
        var parties = SupplierList(d.Owner, d.Kind == "sales" ? SupplierRecord.CustomerType : SupplierRecord.SupplierType, null);
        SetSupplier(d, parties.Count > 0 ? parties[d.Id % parties.Count].Id : (int?)null);
        d.DocStatus = 3; d.ColorCode = "YN"; d.Progress = 100; d.FailedOcr = false;
        d.OcrDate = Now; d.InvoiceNumber = "OCR-" + d.Id; d.InvoiceDate = Today; d.InvoiceDateDetected = true;
        d.Name = string.IsNullOrWhiteSpace(d.Category) ? d.Supplier?.Name : d.Category;
        SetAmounts(d, 20 + d.Id * 37 % 400 + 0.9, 20);
        d.DueDates = new List<DueRecord> { new DueRecord { Id = d.Id * 10, Amount = d.Ttc, Type = "Au", Date = Today.AddDays(30) } };
        d.DueDateDetected = 1;
    }

    /// <summary>Transmits documents in status 3 or 4: status 5, payment letter "S". Nothing
    /// changes and the reason is returned when one is unknown or not transmittable.</summary>
    public string Transmit(string owner, IList<int> ids)
    {
        var docs = ids.Select(id => Document(owner, id)).ToList();
        if (ids.Count == 0) return "no document";
        for (int i = 0; i < ids.Count; i++)
        {
            if (docs[i] == null) return "unknown document " + ids[i];
            if (docs[i].DocStatus < 3 || docs[i].DocStatus > 4) return "document " + ids[i] + " cannot be transmitted";
        }
        foreach (var d in docs)
        {
            d.DocStatus = 5;
            d.ColorCode = (string.IsNullOrEmpty(d.ColorCode) ? "G" : d.ColorCode.Substring(0, 1)) + "S";
            d.TransferDateTime = Now;
        }
        return null;
    }

    /// <summary>Creates (id 0) or updates a supplier; a type of 0 becomes 1 (supplier).</summary>
    public SupplierRecord SaveSupplier(string owner, int? id, JsonObject body)
    {
        var old = id.HasValue ? Supplier(owner, id.Value) : null;
        if (id.HasValue && old == null) return null;
        var s = Merge(old ?? new SupplierRecord(), body, "id", "cmCompany_Id");
        s.Owner = owner;
        s.CmCompany_Id = CompanyId(owner);
        if (s.Type == 0) s.Type = SupplierRecord.SupplierType;
        if (old == null)
        {
            s.Id = Suppliers.Count == 0 ? 1 : Suppliers.Max(x => x.Id) + 1;
            Suppliers.Add(s);
        }
        else
        {
            s.Id = old.Id;
            Suppliers[Suppliers.IndexOf(old)] = s;
            foreach (var d in Documents.Where(d => d.SupplierId == s.Id && d.Owner == owner)) d.Supplier = s;
        }
        return s;
    }

    /// <summary>A new upload: status 0 "WN", imported now, one page holding the file.</summary>
    public DocRecord AddUpload(string owner, string kind, string filename, string category, byte[] file)
    {
        var u = UserOf(owner);
        var id = Documents.Count == 0 ? 1 : Documents.Max(d => d.Id) + 1;
        var d = new DocRecord
        {
            Id = id, Owner = owner, Kind = kind, DocType = DocTypeOf(kind), DocStatus = 0, ColorCode = "WN", ImportDate = Now,
            Filename = filename, OriginalName = filename, Guid = u.Guid, Doc = "d" + id, CurrencyCode = (string)u.Parameter["devise"] ?? "EUR",
            Language = "fr", Nationality = "FR", InvoiceType = "F", Category = string.IsNullOrWhiteSpace(category) ? null : category,
            Pages = new List<PageRecord> { new PageRecord { Id = id * 10 + 1, Number = 1, Width = 1240, Height = 1754 } }
        };
        d.Images[1] = file;
        Documents.Add(d);
        return d;
    }
    #endregion
}

/// <summary>Writes dates without a zone ("2026-05-01T09:30:00"), reads any ISO form as local time.</summary>
sealed class PlainDateConverter : JsonConverter<DateTime>
{
    public override DateTime Read(ref Utf8JsonReader reader, Type typeToConvert, JsonSerializerOptions options)
    {
        var d = reader.GetDateTime();
        return DateTime.SpecifyKind(d.Kind == DateTimeKind.Utc ? d.ToLocalTime() : d, DateTimeKind.Unspecified);
    }

    public override void Write(Utf8JsonWriter writer, DateTime value, JsonSerializerOptions options)
        => writer.WriteStringValue(value.ToString("yyyy-MM-dd'T'HH:mm:ss.FFFFFFF", System.Globalization.CultureInfo.InvariantCulture));
}
