/*
 * Runs the purchase and sales document managers and the upload manager against the shared test
 * server. Results are compared with the server's in-memory store, which is read directly under
 * Store.Sync. Tests that add or change records remove them afterwards, and tests that start list
 * loads call fx.Quiet on each manager they created before ending.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acquisition.ApiStandIn;
using Acquisition.Modules.Documents;
using Acquisition.Modules.Documents.Models;
using Ixriren.Api.CashManager.Documents.Models;
using Xunit;

namespace Acquisition.Tests.Server
{
    [Collection("server")]
    public class DocumentServerTests
    {
        readonly ServerFixture fx;
        public DocumentServerTests(ServerFixture fx) { this.fx = fx; }
        /// <summary>
        /// The same image bytes are uploaded and then expected back, byte for byte, from the
        /// thumbnail address.
        /// </summary>
        static readonly byte[] Photo = ApiServer.PageImage;

        /// <summary>
        /// Counts the store's purchase records of the fixture's company file that match the
        /// predicate, holding Store.Sync as every test does when touching the store.
        /// </summary>
        int Count(Func<DocRecord, bool> where)
        {
            lock (fx.Store.Sync) return fx.Store.Documents.Count(d => d.Owner == ServerFixture.DossierCode && d.Kind == "purchases" && where(d));
        }

        /// <summary>
        /// Fetches the document every 100 ms, up to 100 tries (about ten seconds plus request
        /// time), and returns the first copy at the wanted status. Otherwise it throws
        /// TimeoutException naming the id and status.
        /// </summary>
        async Task<Document> WaitForStatus(DocumentsManager m, int id, int status)
        {
            for (int i = 0; i < 100; i++)
            {
                var doc = (await m.GetDocument(id)).Data;
                if (doc.DocStatus == status) return doc;
                await Task.Delay(100);
            }
            throw new TimeoutException("document " + id + " never reached status " + status);
        }

        [Fact]
        public async Task FirstPageThenNextPageAccumulates()
        {
            fx.Use();
            var m = new PurchasesDocumentManager();
            // The first page reports page 1 and the store's full count as Total, holds 20 rows,
            // and lists import dates that never rise from one row to the next.
            var first = await fx.Load(m, () => m.LoadAsync(true));
            Assert.Equal(Count(d => true), first.Total);
            Assert.Equal(1, first.Page);
            Assert.Equal(20, m.Data.Count);
            Assert.True(m.Data.Zip(m.Data.Skip(1)).All(p => p.First.ImportDate >= p.Second.ImportDate), "newest import first");

            // LoadAsync without true appends the next page. The rows grow to at most 40 and their
            // ids stay unique across the two pages.
            var second = await fx.Load(m, () => m.LoadAsync());
            Assert.Equal(2, second.Page);
            Assert.Equal(Math.Min(first.Total, 40), m.Data.Count);
            Assert.Equal(m.Data.Count, m.Data.Select(d => d.Id).Distinct().Count());

            // A load's task ends once its page is in Data.
            var count = 0;
            // Data is read in the same UI callback right after the await. A reload starts over at
            // 20 rows rather than adding to the 40.
            await fx.Ui.Run(async () => { await m.LoadAsync(true); count = m.Data.Count; });
            Assert.Equal(20, count);
            await fx.Quiet(m);
        }

        [Fact]
        public async Task PollingReplacesADocumentThatLeftRecognitionForWaiting()
        {
            fx.Use();
            DocRecord d;
            lock (fx.Store.Sync)
            {
                // The record is added at status 1 under the lock before the manager exists, so the
                // first search lists it as waiting.
                d = fx.Store.AddUpload(ServerFixture.DossierCode, "purchases", "t-poll.pdf", null, Photo);
                d.Name = "t-poll"; d.DocStatus = 1;
            }
            var m = new PurchasesDocumentManager();
            var refreshed = new TaskCompletionSource<Document>(TaskCreationOptions.RunContinuationsAsynchronously);
            m.OnDataRefreshed += (s, e) => refreshed.TrySetResult(e.Values.Single());
            await fx.Load(m, () => m.Search("t-poll"));
            // The status is changed only in the store, so it can reach the list only through
            // polling. The event must carry status 2, and the single listed row must be replaced
            // in place.
            lock (fx.Store.Sync) d.DocStatus = 2;
            try
            {
                Assert.Equal(2, (await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(15))).DocStatus);
                Assert.Equal(2, Assert.Single(m.Data).DocStatus);
            }
            finally
            {
                // Cleanup sits in finally so the record is removed even when an assertion fails.
                lock (fx.Store.Sync) fx.Store.Documents.Remove(d);
                await fx.Quiet(m);
            }
        }

        [Fact]
        public async Task SearchAndEachDateFilter()
        {
            fx.Use();
            var m = new PurchasesDocumentManager();
            var found = await fx.Load(m, () => m.Search("flour"));
            // The expected total covers records whose supplier name, invoice number or name
            // contain flour in any case. The fields are joined with | so a match cannot span two
            // of them.
            Assert.Equal(Count(d => (d.Supplier?.Name + "|" + d.InvoiceNumber + "|" + d.Name).ToLower().Contains("flour")), found.Total);
            Assert.NotEmpty(m.Data);

            var month = new DateTime(DateTime.Today.Year, DateTime.Today.Month, 1);
            var year = new DateTime(DateTime.Today.Year, 1, 1);
            // Filters 1 to 4 map to this month, last month, this year and last year, each as a
            // range from its start up to the next one. Every range must hold seeded documents, and
            // every returned row must fall inside it.
            var ranges = new[] { (month, month.AddMonths(1)), (month.AddMonths(-1), month), (year, year.AddYears(1)), (year.AddYears(-1), year) };
            for (int idx = 1; idx <= 4; idx++)
            {
                var (from, to) = ranges[idx - 1];
                var dated = new PurchasesDocumentManager();
                var page = await fx.Load(dated, () => { dated.FilterImportDate(idx); return Task.CompletedTask; });
                Assert.Equal(Count(d => d.ImportDate >= from && d.ImportDate < to), page.Total);
                Assert.True(page.Total > 0, "seeded documents in date filter " + idx);
                Assert.All(dated.Data, d => Assert.InRange(d.ImportDate, from, to));
                await fx.Quiet(dated);
            }
            await fx.Quiet(m);
        }

        [Fact]
        public async Task GetAndSaveDocument()
        {
            fx.Use();
            var m = new PurchasesDocumentManager();
            // Document 1013 is saved with new values and then saved again from the copy fetched
            // first, so the seeded record gets back its name, supplier 7 and Ttc 318.20.
            var original = (await m.GetDocument(1013)).Data;
            Assert.Equal("Hotel", original.Name);
            Assert.Equal(7, original.Supplier.Id);

            var saved = (await m.SaveDocument(new DocumentUpdater
            {
                Id = 1013, Name = "Hotel Grenoble", InvoiceNumber = original.InvoiceNumber, InvoiceDate = original.InvoiceDate,
                InvoiceType = "F", CurrencyCode = "EUR", Ht = 275, Tva = 55, Ttc = 330, SupplierId = 8
            })).Data;
            Assert.Equal("Hotel Grenoble", saved.Name);
            Assert.Equal(8, saved.Supplier.Id);
            // The dues must add up to the new Ttc of 330 within two decimals, and the saved
            // document comes back at status 3.
            Assert.Equal(330, saved.DueDates.Sum(d => d.Amount), 2);
            Assert.Equal(3, saved.DocStatus);
            Assert.Equal("Hotel Grenoble", (await m.GetDocument(1013)).Data.Name);

            var restored = (await m.SaveDocument(original)).Data;
            Assert.Equal(("Hotel", 7, 318.20), (restored.Name, restored.Supplier.Id, restored.Ttc));
        }

        [Fact]
        public async Task UploadRecognizeTransmitAndDelete()
        {
            fx.Use();
            var m = new PurchasesDocumentManager();
            // A new purchase upload starts at status 0 with code WN and DocType 1. Its thumbnail
            // is fetched with the access token passed as atkn.
            var upload = (await m.UploadDocument(Photo, "receipt.png", "purchases", "Meals")).Data;
            Assert.Equal((0, "WN", "receipt.png", 1), (upload.DocStatus, upload.ColorCode, upload.Filename, upload.DocType));
            var image = await new HttpClient().GetByteArrayAsync(fx.Server.BaseUrl + "/doc/" + upload.Guid + "/" + upload.Doc + "/1/Doc1-thumb.jpg?atkn=" + fx.Token);
            Assert.Equal(Photo, image);

            // Recognition runs on the server. Once status 3 is reached, the document has a Ttc and
            // a supplier and may be transmitted.
            var doc = await WaitForStatus(m, upload.Id, 3);
            Assert.Equal("YN", doc.ColorCode);
            Assert.True(doc.Ttc > 0 && doc.HasSupplier && doc.IsTransmittable);
            Assert.Equal("OK", (await m.Transmit(doc)).Data);
            // Transmitting gives status 5 and code YS. A second transmit and a delete are then
            // both refused, so the record is removed straight from the store.
            var sent = (await m.GetDocument(doc.Id)).Data;
            Assert.Equal((5, "YS"), (sent.DocStatus, sent.ColorCode));
            Assert.True((await m.Transmit(sent)).HaveError);
            Assert.True((await m.Delete(sent)).HaveError);
            lock (fx.Store.Sync) fx.Store.Documents.RemoveAll(d => d.Id == doc.Id);

            // A sales upload gets DocType 2. It can still be deleted through the purchases
            // manager, and fetching it afterwards fails.
            var sale = (await new SalesDocumentManager().UploadDocument(Photo, "sale.png", "sales", "")).Data;
            Assert.Equal(2, sale.DocType);
            Assert.True((await m.Delete(sale)).Data);
            Assert.True((await m.GetDocument(sale.Id)).HaveError);
        }

        [Fact]
        public async Task UploadsManagerRaisesCompletedAndFailed()
        {
            fx.Use();
            var mgr = new UploadsManager();
            var completed = new TaskCompletionSource<UploadFile>();
            var failed = new TaskCompletionSource<UploadFile>();
            mgr.DidCompletedFileUpload += (s, f) => completed.TrySetResult(f);
            mgr.DidFailedFileUpload += (s, f) => failed.TrySetResult(f);
            var name = Guid.NewGuid().ToString("N") + ".png";

            // AddNewFile is posted to the fixture's UI context. The random file name lets the test
            // find the store record, check that it carries category Fuel, and remove it.
            fx.Ui.Post(_ => mgr.AddNewFile(new UploadFile { Bytes = Photo, Filename = name, Type = "purchases", Category = "Fuel" }), null);
            var ok = await completed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(ok.IsUploaded && !ok.HasError);
            lock (fx.Store.Sync)
            {
                Assert.Equal("Fuel", fx.Store.Documents.Single(d => d.Filename == name).Category);
                fx.Store.Documents.RemoveAll(d => d.Filename == name);
            }

            // Empty bytes must raise the failed event, leave the file marked with an error and not
            // uploaded, and keep nothing in the manager's Data.
            fx.Ui.Post(_ => mgr.AddNewFile(new UploadFile { Bytes = new byte[0], Filename = "empty.png", Type = "purchases" }), null);
            var bad = await failed.Task.WaitAsync(TimeSpan.FromSeconds(10));
            Assert.True(bad.HasError && !bad.IsUploaded);
            Assert.Empty(mgr.Data);
        }
    }
}
