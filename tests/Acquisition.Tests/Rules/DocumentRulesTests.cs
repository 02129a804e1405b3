/*
 * Pins the document rules that list screens rely on: invoice versus credit type, status
 * permissions, colour code to colour and icon, local sharing, signed amount text and due-date
 * balancing. It also checks how the list managers load. The loading tests start managers on a
 * UiThread and fix the order in which answers arrive, either by handing out a TaskCompletionSource
 * for each LoadData call or by a CaptureServer whose Answer holds one reply back.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Acquisition.Modules.Common;
using Acquisition.Modules.Documents;
using Acquisition.Tests.Server;
using Ixriren.Api.CashManager.Documents.Models;
using Ixriren.Api.Common;
using Ixriren.Api.Common.Models;
using Ixriren.Common.Singleton;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Acquisition.Tests.Rules
{
    [Collection("api address")]
    public class DocumentRulesTests
    {
        /// <summary>
        /// Null, + and f count as invoices; - and A do not. The index setter writes only + or -, so
        /// setting index 0 leaves + even where the type started as f.
        /// </summary>
        [Theory]
        [InlineData(null, true)]
        [InlineData("+", true)]
        [InlineData("f", true)]
        [InlineData("-", false)]
        [InlineData("A", false)]
        public void InvoiceTypeTellsInvoicesFromCredits(string type, bool invoice)
        {
            var doc = new Document { InvoiceType = type };

            Assert.Equal(invoice, doc.IsInvoice);
            Assert.Equal(invoice ? 0 : 1, doc.InvoiceTypeIndex);
            doc.InvoiceTypeIndex = 1;
            Assert.Equal("-", doc.InvoiceType);
            doc.InvoiceTypeIndex = 0;
            Assert.Equal("+", doc.InvoiceType);
        }

        /// <summary>
        /// Statuses 0 and 2 are waiting. Statuses 3 and 4 may be transmitted, deleted and modified.
        /// Status 5 allows nothing, and -1 allows only deleting. Processed is expected to be the
        /// inverse of waiting on every row.
        /// </summary>
        [Theory]
        [InlineData(-1, false, false, true, false)]
        [InlineData(0, true, false, true, false)]
        [InlineData(2, true, false, true, false)]
        [InlineData(3, false, true, true, true)]
        [InlineData(4, false, true, true, true)]
        [InlineData(5, false, false, false, false)]
        public void StatusDecidesWhatTheListMayDo(int status, bool waiting, bool transmittable, bool deleteable, bool modifiable)
        {
            var doc = new Document { DocStatus = status };

            Assert.Equal(waiting, doc.IsWaiting);
            Assert.Equal(!waiting, doc.IsProcessed);
            Assert.Equal(transmittable, doc.IsTransmittable);
            Assert.Equal(deleteable, doc.IsDeleteable);
            Assert.Equal(modifiable, doc.IsModifiable);
        }

        /// <summary>
        /// The first letter alone picks the hex colour: every G row agrees whatever follows, and Z
        /// falls back to the null colour. With N second, the icon depends on the first letter, and
        /// B and Z share one. With S or A second, the icon follows that letter, and a one-letter
        /// code gets the same icon as null.
        /// </summary>
        [Theory]
        [InlineData(null, "#D9DADA", "iconW")]
        [InlineData("GN", "#20B51C", "iconT")]
        [InlineData("yn", "#EBE563", "icon0")]
        [InlineData("RN", "#E62E13", "iconE")]
        [InlineData("BN", "#666768", "iconQ")]
        [InlineData("OS", "#E8AA13", "iconS")]
        [InlineData("GA", "#20B51C", "iconA")]
        [InlineData("G", "#20B51C", "iconW")]
        [InlineData("ZN", "#D9DADA", "iconQ")]
        public void ColorCodeGivesColourAndIcon(string code, string hex, string icon)
        {
            var doc = new Document { ColorCode = code };

            Assert.Equal(hex, doc.HexColor);
            Assert.Equal(icon, doc.StatusIconUrl);
        }

        [Fact]
        public void SetLocalSharedMarksTheDocumentShared()
        {
            // Sharing moves the status to 5 and replaces the code's second letter with S, which
            // ends transmittability. A whitespace-only code becomes empty rather than gaining an
            // S.
            var doc = new Document { DocStatus = 3, ColorCode = "GN" };
            doc.SetLocalShared();
            Assert.Equal(5, doc.DocStatus);
            Assert.Equal("GS", doc.ColorCode);
            Assert.False(doc.IsTransmittable);

            var blank = new Document { ColorCode = " " };
            blank.SetLocalShared();
            Assert.Equal("", blank.ColorCode);
        }

        [Fact]
        public void CurrencyTtcShowsSignedAmountsOnly()
        {
            var culture = CultureInfo.CurrentCulture;
            // The amount text follows the current culture, so the test pins it to the invariant
            // culture and restores the caller's culture in finally.
            CultureInfo.CurrentCulture = CultureInfo.InvariantCulture;
            try
            {
                // Amounts show grouping and two decimals, a credit (type -) shows a negative
                // amount, and a zero total shows nothing at all.
                Assert.Equal("EUR 1,234.50", new Document { CurrencyCode = "EUR", Ttc = 1234.5 }.CurrencyTTC);
                Assert.Equal("EUR -10.00", new Document { CurrencyCode = "EUR", Ttc = 10, InvoiceType = "-" }.CurrencyTTC);
                Assert.Equal("", new Document { CurrencyCode = "EUR", Ttc = 0 }.CurrencyTTC);
            }
            finally
            {
                CultureInfo.CurrentCulture = culture;
            }
        }

        [Fact]
        public void UpdateDueAmountsKeepsMatchingDuesAndOtherwisePutsTheTotalOnTheFirst()
        {
            // Dues that add up to Ttc are kept. A mismatch puts the whole Ttc on the first due and
            // zeroes the rest (120 then 0). With no dues, one due of type Au is created for the
            // full amount.
            var matching = new Document { Ttc = 100, DueDates = new List<DueDate> { new DueDate { Amount = 60 }, new DueDate { Amount = 40 } } };
            matching.UpdateDueAmounts();
            Assert.Equal(new[] { 60.0, 40.0 }, matching.DueDates.Select(d => d.Amount));

            var wrong = new Document { Ttc = 120, DueDates = new List<DueDate> { new DueDate { Amount = 60 }, new DueDate { Amount = 40 } } };
            wrong.UpdateDueAmounts();
            Assert.Equal(new[] { 120.0, 0.0 }, wrong.DueDates.Select(d => d.Amount));

            var none = new Document { Ttc = 80 };
            none.UpdateDueAmounts();
            Assert.Equal("Au", Assert.Single(none.DueDates).Type);
            Assert.Equal(80, none.DueDates[0].Amount);
        }

        /// <summary>
        /// Exposes the protected LoadData so the test can load one page with a default pager and
        /// then inspect the request address.
        /// </summary>
        class FilterProbe : DocumentsManager
        {
            public Task<ApiDataHolder<IDataList<Document>>> Load() { return LoadData(new PagerInfo()); }
        }

        [Fact]
        public async Task DocumentsManagerSendsTheChosenImportDateRange()
        {
            using var server = new CaptureServer { Body = "{\"Data\":[]}" };
            ApplicationParameters.BaseCashManagerApiUrl = server.BaseUrl;
            // A device whose dates read 01.02.2024 (the culture set here ends with the test): the
            // filter keeps its slashes.
            var dotted = (CultureInfo)CultureInfo.InvariantCulture.Clone();
            dotted.DateTimeFormat.DateSeparator = ".";
            CultureInfo.CurrentCulture = dotted;
            var now = DateTime.Now;
            var month = new DateTime(now.Year, now.Month, 1);
            var previous = month.AddMonths(-1);
            // Index 0 sends no filter. Indexes 1 to 4 are this month, last month, this year and
            // last year, each from its first day to its last day inclusive.
            var expected = new[]
            {
                null,
                Range(month, month.AddMonths(1).AddDays(-1)),
                Range(previous, month.AddDays(-1)),
                Range(new DateTime(now.Year, 1, 1), new DateTime(now.Year, 12, 31)),
                Range(new DateTime(now.Year - 1, 1, 1), new DateTime(now.Year - 1, 12, 31)),
            };

            for (int idx = 0; idx < expected.Length; idx++)
            {
                var probe = new FilterProbe { DateFilterIdx = idx };
                await probe.Load();
                // Only the latest purchases request is read. Splitting on &filter= leaves a single
                // part when no filter was sent.
                var query = server.Urls.Last(u => u.StartsWith("/api/v2/documents/purchases")).Split("&filter=");
                if (expected[idx] == null)
                {
                    Assert.Single(query);
                    continue;
                }
                // The filter is a JSON array whose first entry has Key docDate and a Value of the
                // form import,from,to.
                var filter = JArray.Parse(query[1]);
                Assert.Equal("docDate", (string)filter[0]["Key"]);
                Assert.Equal(expected[idx], (string)filter[0]["Value"]);
            }
        }

        /// <summary>
        /// Formats with the invariant culture, so the expected dates keep their slashes whatever
        /// separator the current culture uses.
        /// </summary>
        static string Range(DateTime from, DateTime to)
        {
            return "import," + from.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture) + "," + to.ToString("dd/MM/yyyy", CultureInfo.InvariantCulture);
        }

        /// <summary>A list whose pages the test hands over, one LoadData call at a time.</summary>
        class GatedList : BaseDataListManager<int>
        {
            /// <summary>
            /// The BlockingCollection lets the test thread Take each pending call in the order
            /// LoadData reached it, and then answer that call whenever the test chooses.
            /// </summary>
            public readonly BlockingCollection<TaskCompletionSource<ApiDataHolder<IDataList<int>>>> Calls = new BlockingCollection<TaskCompletionSource<ApiDataHolder<IDataList<int>>>>();

            protected override Task<ApiDataHolder<IDataList<int>>> LoadData(IPagerInfo page)
            {
                var call = new TaskCompletionSource<ApiDataHolder<IDataList<int>>>();
                Calls.Add(call);
                return call.Task;
            }
        }

        [Fact]
        public async Task AReloadStartedMeanwhileWinsOverTheEarlierLoad()
        {
            using var ui = new UiThread();
            var list = new GatedList();
            Task first = null, second = null;
            // The first call is taken before the second load starts, so earlier and later cannot
            // be swapped.
            await ui.Run(() => { first = list.LoadAsync(true); return Task.CompletedTask; });
            var earlier = list.Calls.Take();
            await ui.Run(() => { second = list.LoadAsync(true); return Task.CompletedTask; });
            var later = list.Calls.Take();

            // The newer load is answered first and the older one last. The list must still hold 2,
            // so the overtaken load's page does not overwrite the newer result.
            later.SetResult(new ApiDataHolder<IDataList<int>> { Data = new DataList<int> { Data = new List<int> { 2 }, Total = 1 } });
            await second;
            earlier.SetResult(new ApiDataHolder<IDataList<int>> { Data = new DataList<int> { Data = new List<int> { 1 }, Total = 1 } });
            await first;
            Assert.Equal(new[] { 2 }, list.Data);
        }

        [Fact]
        public async Task PollingAnswerForADocumentNoLongerListedIsDropped()
        {
            // Every list request returns document 7 at status 1. Any request for document 7 itself
            // is the poll fetch, which Answer holds back.
            const string Listed = "{\"Data\":[{\"id\":7,\"docStatus\":1}],\"Total\":1}";
            // With RunContinuationsAsynchronously, code awaiting these tasks does not run inline
            // on the thread that sets them, such as the server's reply task or the UI thread.
            var fetching = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            var reloaded = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            using var server = new CaptureServer();
            // The fetch of the polled document is answered only once the list has been reloaded.
            server.Answer = async url =>
            {
                if (!url.StartsWith("/api/v2/documents/7")) return Listed;
                fetching.TrySetResult(true);
                await reloaded.Task;
                return "{\"id\":7,\"docStatus\":3}";
            };
            ApplicationParameters.BaseCashManagerApiUrl = server.BaseUrl;
            using var ui = new UiThread();
            var list = new PurchasesDocumentManager();
            var refreshed = new TaskCompletionSource<Document>(TaskCreationOptions.RunContinuationsAsynchronously);
            list.OnDataRefreshed += (s, e) => refreshed.TrySetResult(e.Values.Single());

            // First load, then wait until the poll fetch reaches the server, then reload the list.
            // Only then is the fetch released, so its answer belongs to a row from the earlier
            // load.
            await ui.Run(() => list.LoadAsync(true));
            await fetching.Task.WaitAsync(TimeSpan.FromSeconds(15));
            await ui.Run(() => list.LoadAsync(true));
            reloaded.SetResult(true);
            // The next poll replaces the reloaded row.
            Assert.Equal(3, (await refreshed.Task.WaitAsync(TimeSpan.FromSeconds(15))).DocStatus);
            // Data still holds one row at status 3, so the dropped answer added no duplicate.
            Assert.Equal(3, Assert.Single(list.Data).DocStatus);
        }
    }
}
