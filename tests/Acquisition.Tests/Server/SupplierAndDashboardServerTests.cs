using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading.Tasks;
using Acquisition.ApiStandIn;
using Acquisition.Modules.Dashboard;
using Acquisition.Modules.Suppliers;
using Ixriren.Api.CashManager.Dashboard.Models;
using Ixriren.Api.CashManager.Suppliers.Models;
using Ixriren.Api.Common.Models;
using Xunit;

namespace Acquisition.Tests.Server
{
    /// <summary>
    /// The collection shares one ServerFixture, so suppliers saved here stay in its Store for later
    /// tests unless they are deleted.
    /// </summary>
    [Collection("server")]
    public class SupplierAndDashboardServerTests
    {
        readonly ServerFixture fx;
        public SupplierAndDashboardServerTests(ServerFixture fx) { this.fx = fx; }

        [Fact]
        public async Task SuppliersLoadPagesAndFilterByTypeAndSearch()
        {
            fx.Use();
            int all, customers;
            lock (fx.Store.Sync)
            {
                all = fx.Store.Suppliers.Count(s => s.Owner == ServerFixture.DossierCode);
                customers = fx.Store.Suppliers.Count(s => s.Owner == ServerFixture.DossierCode && s.Type == SupplierRecord.CustomerType);
            }
            var m = new SuppliersManager();
            // The flagged load starts over, and its Total must be the dossier's full supplier
            // count rather than the page size. The plain load after it adds the next page, and
            // Math.Min covers a dossier with fewer than 40 suppliers.
            Assert.Equal(all, (await fx.Load(m, () => m.LoadAsync(true))).Total);
            await fx.Load(m, () => m.LoadAsync());
            Assert.Equal(Math.Min(all, 40), m.Data.Count);

            // Filter values go out as strings, and "2" must pick exactly the suppliers the Store
            // marks with CustomerType.
            m.DataFilter.Filters.Add(new FilterProperty { property = "type", value = "2" });
            // Search returns nothing to await, so the lambda hands back a completed task and Load
            // waits for OnLoaded instead.
            await fx.Load(m, () => { m.Search(); return Task.CompletedTask; });
            Assert.Equal(customers, m.Data.Count);
            Assert.All(m.Data, s => Assert.Equal(2, s.Type));
            // The search filter is added beside the type filter, so both narrow the list;
            // lower-case "hôtel" still finds "Hôtel Bellecour".
            m.DataFilter.Filters.Add(new FilterProperty { property = "search", value = "hôtel" });
            await fx.Load(m, () => { m.Search(); return Task.CompletedTask; });
            Assert.Equal("Hôtel Bellecour", Assert.Single(m.Data).Name);
        }

        [Fact]
        public async Task SupplierSaveNewThenExistingThenDelete()
        {
            fx.Use();
            var m = new SuppliersManager();
            // The random suffix keeps the name unique in the shared Store. A supplier with no Id
            // is created and gets a positive one.
            var created = (await m.Save(new Supplier { Name = "Test Supplies " + Guid.NewGuid().ToString("N"), City = "Lyon", Type = 1 })).Data;
            Assert.True(created.Id > 0);
            created.City = "Bron";
            // Saving an object that already carries an Id updates that supplier instead of adding
            // another.
            var updated = (await m.Save(created)).Data;
            Assert.Equal((created.Id, "Bron"), (updated.Id, updated.City));
            lock (fx.Store.Sync) Assert.Equal("Bron", fx.Store.Supplier(ServerFixture.DossierCode, created.Id).City);

            Assert.True((await m.Delete(updated)).Data);
            // Deleting the same supplier a second time answers 404, which is reported in the
            // result's Ex rather than thrown.
            Assert.Equal(HttpStatusCode.NotFound, ServerFixture.Status((await m.Delete(updated)).Ex));
            var inUse = await m.Delete(new Supplier { Id = 1 });
            // A refusal comes back as Data false with HaveError false, unlike the 404 above.
            Assert.False(inUse.HaveError || inUse.Data); // still used by documents
        }

        /// <summary>
        /// The keys must match in the dictionary's order, and each value must match within 0.01.
        /// </summary>
        static void AssertSums(IDictionary<string, double> expected, List<KeyValueData> entries)
        {
            Assert.Equal(expected.Keys, entries.Select(e => e.Key));
            foreach (var e in entries) Assert.Equal(expected[e.Key], e.Value.Value, 0.01);
        }

        [Fact]
        public async Task DashboardSummariesAddUpTheDocuments()
        {
            fx.Use();
            var m = new DashboardSummaryManager();
            var byStatus = (await m.LoadDocumentSummary()).Data;
            var dues = (await m.LoadSupplierDuesSummary()).Data;
            var customerDues = (await m.LoadClientDuesSummary()).Data;
            var purchases = (await m.LoadPurchasesTurnoverSummary()).Data;
            var sales = (await m.LoadSalesTurnoverSummary()).Data;

            List<DocRecord> docs;
            lock (fx.Store.Sync) docs = fx.Store.Documents.Where(d => d.Owner == ServerFixture.DossierCode).ToList();
            // There is one entry per status, keyed by the status number as text in ascending
            // order, and its value is the count of documents with that status.
            AssertSums(docs.GroupBy(d => d.DocStatus).OrderBy(g => g.Key).ToDictionary(g => g.Key.ToString(), g => (double)g.Count()), byStatus);
            Assert.Equal(7, byStatus.Count); // every status, -1 to 5

            // Documents whose InvoiceType is "-" count with the opposite sign, in both dues and
            // turnover.
            double Signed(DocRecord d, double amount) => d.InvoiceType == "-" ? -amount : amount;
            // The buckets run from any past date up to 30 days ahead, then 31 to 60, then 61 to
            // 90. Each due date counts on its own, documents whose ColorCode ends in "A" are left
            // out, and dates more than 90 days ahead count nowhere. For example, 100 due in 45
            // days on a "-" document takes 100 off the "60" bucket.
            Dictionary<string, double> Dues(string kind) => new[] { ("30", int.MinValue, 30), ("60", 31, 60), ("90", 61, 90) }.ToDictionary(b => b.Item1,
                b => docs.Where(d => d.Kind == kind && !d.ColorCode.EndsWith("A")).SelectMany(d => d.DueDates.Select(x => (d, x)))
                    .Where(p => (p.x.Date.Value - DateTime.Today).Days >= b.Item2 && (p.x.Date.Value - DateTime.Today).Days <= b.Item3).Sum(p => Signed(p.d, p.x.Amount)));
            AssertSums(Dues("purchases"), dues);
            AssertSums(Dues("sales"), customerDues);
            // In the seed data, each bucket's net sum must be positive for both kinds.
            Assert.All(dues.Concat(customerDues), e => Assert.True(e.Value > 0));

            // This is the first day of the month eleven months back, so the twelve months end with
            // the current one: in March, they run from April of last year through this March.
            var first = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1).AddMonths(-11);
            // Each month sums the signed Ttc of the documents dated in it. A document's date is
            // its InvoiceDate, or its ImportDate when it has none, and months with no documents
            // expect 0.
            Dictionary<string, double> Turnover(string kind) => Enumerable.Range(0, 12).Select(first.AddMonths).ToDictionary(mo => mo.ToString("yyyy-MM"),
                mo => docs.Where(d => d.Kind == kind && (d.InvoiceDate ?? d.ImportDate).ToString("yyyy-MM") == mo.ToString("yyyy-MM")).Sum(d => Signed(d, d.Ttc)));
            AssertSums(Turnover("purchases"), purchases);
            AssertSums(Turnover("sales"), sales);
            // Entry names use month/year, and the last entry is the current month.
            Assert.Equal(DateTime.Today.ToString("MM/yyyy"), sales.Last().Name);
        }
    }
}
