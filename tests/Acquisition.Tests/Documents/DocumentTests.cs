/*
 * Exercises the purchase and sales lists and the document page on the phone host against the
 * shared server store: grouping and paging, search and date filter, share, delete, recognition
 * state, editing and saving. Every test starts signed in to Martin Bakery with the menu open.
 * Documents a test needs are added straight into the store by Mine, recorded in mine and removed
 * again on dispose. Stored reads the store back to check what the app saved. Run waits for the
 * loads a command starts, so asserts see the settled screen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using System.Threading;
using Acquisition.ApiStandIn;
using Acquisition.Modules.Documents;
using Acquisition.Modules.Suppliers;
using Acquisition.PhoneHost;
using Acquisition.Tests.Host;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Acr.UserDialogs;
using Xunit;
using R = Acquisition.Resources.Resources;

namespace Acquisition.Tests.Documents
{
    /// <summary>The document lists and the document page on the phone host.</summary>
    [Collection("server")]
    public sealed class DocumentTests : PhoneTest
    {
        /// <summary>
        /// Ids of the documents this test added, removed from the shared store on dispose so other
        /// tests in the server collection see only the seed data.
        /// </summary>
        readonly List<int> mine = new List<int>();
        /// <summary>
        /// File code under which Mine adds documents and Stored reads them back; added documents
        /// show in the lists only if it is the file the constructor signs into.
        /// </summary>
        const string Me = ServerFixture.DossierCode;

        public DocumentTests(ServerFixture fixture) : base(fixture)
        {
            // Reset runs before signing in and again on dispose, so static state in the three
            // managers starts fresh for each test.
            Reset();
            fixture.SignedIn("Martin Bakery");
            phone.Start();
            // The menu is left open, so the first list tap in a test chooses from it.
            Run("menu");
        }

        public override void Dispose()
        {
            base.Dispose();
            Reset();
            // Removing by id under the store's lock leaves the seed documents and other tests'
            // documents in place.
            lock (fixture.Store.Sync) fixture.Store.Documents.RemoveAll(d => mine.Contains(d.Id));
        }

        static void Reset() { PurchasesDocumentManager.Reset(); SalesDocumentManager.Reset(); SuppliersManager.Reset(); }

        /// <summary>A purchase of this test's own, found by searching its name.</summary>
        DocRecord Mine(string name, int status = 3, int daysAgo = 0)
        {
            lock (fixture.Store.Sync)
            {
                // The upload is stored with the page image as a purchase named name.pdf. Only
                // status 3 runs recognition, so another status leaves it processing, as the
                // t7-timer test does with 0.
                var d = fixture.Store.AddUpload(Me, "purchases", name + ".pdf", null, ApiServer.PageImage);
                if (status == 3) fixture.Store.Recognize(d);
                // Name replaces the file name shown, and ImportDate moves back daysAgo days, which
                // decides the list group: daysAgo 400 puts it under today minus 400.
                d.Name = name; d.ImportDate = d.ImportDate.AddDays(-daysAgo);
                mine.Add(d.Id);
                return d;
            }
        }

        /// <summary>
        /// Gives null once the document is gone from the store, which the delete test relies on.
        /// </summary>
        DocRecord Stored(int id) { lock (fixture.Store.Sync) return fixture.Store.Document(Me, id); }

        string Purchases(string search = null)
        {
            // Taps Purchases in the menu the constructor opened, so it is used once per test; the
            // list starts on the current month and All documents widens it.
            Run("tap Purchases");
            var screen = Run("pick All documents");
            return search == null ? screen : Run("search " + search);
        }

        /// <summary>Runs a command and waits for the loads it started: the host settles on an idle UI thread,
        /// as it is while a pool thread reads an answer.</summary>
        string Run(string command)
        {
            var screen = phone.Run(command);
            // Polls at most 100 times at 50 ms, about five seconds, then returns whatever the
            // screen shows.
            for (var i = 0; i < 100 && Busy(screen); i++)
            {
                Thread.Sleep(50);
                // Keeps the part of the first reply before its '# ' page heading and appends a
                // fresh show of the page, so lines printed only with the command's reply are not
                // lost.
                screen = screen.Substring(0, screen.IndexOf("# ")) + phone.Run("show");
            }
            return screen;
        }

        /// <summary>
        /// Busy while the loading dialog shows or the page's view model is busy. For a document
        /// list it is also busy while its manager loads or the rows drawn differ from the documents
        /// loaded, as when a page of 20 has arrived but is not yet drawn.
        /// </summary>
        bool Busy(string screen) => UserDialogs.IsLoading || phone.CurrentPage.BindingContext switch
        {
            InvoicesViewModel v => v.IsBusy || v.DocMgr.IsLoading || Rows(screen) != v.DocMgr.Data.Count,
            BaseViewModel v => v.IsBusy,
            _ => false
        };

        static string Day(DateTime d) => d.ToString("dd/MM/yyyy");
        /// <summary>
        /// Group headers hold import days as dd/MM/yyyy, parsed so tests can compare them with
        /// offsets from today.
        /// </summary>
        static List<DateTime> Groups(string screen) => Regex.Matches(screen, @"\[Group\] (\S+)").Select(m => DateTime.ParseExact(m.Groups[1].Value, "dd/MM/yyyy", null)).ToList();
        /// <summary>
        /// Counts drawn rows by their [Row n] markers, leaving group headers out.
        /// </summary>
        static int Rows(string screen) => Regex.Matches(screen, @"\[Row \d+\]").Count;

        [Fact]
        public void ListGroupsByImportDayNewestFirstPagesIntoTheGroupsAndRefreshes()
        {
            // Seed rows: an upload still in recognition shows its file name and the processing
            // text, a failed one the unknown invoice text with icon E, and a recognised one its
            // supplier, date, icon, number and amount.
            var screen = Purchases();
            Assert.Contains("] scan-1001.pdf | " + R.ProcessingDocument, screen);
            Assert.Contains("] " + R.UnknownInvoice + " | iconE\n", screen);
            Assert.Contains($"] Papeterie Moderne | {Day(DateTime.Today.AddDays(-3))} | iconT | FA-7507 | EUR 45.50", screen);
            // 22 matching documents: the first two imported 400 days ago, the other 20 a day
            // earlier; d is the first of them.
            var d = Enumerable.Range(0, 22).Select(i => Mine("t7-page", 3, i < 2 ? 400 : 401)).ToList()[0];
            screen = Run("search t7-page");
            // The first page holds 20 rows: both 400-day documents and 18 of the 401-day ones. The
            // row shows today's date although d sits in the group 400 days back, so rows and
            // groups use different dates.
            Assert.Equal(20, Rows(screen));
            Assert.Contains($"] {d.Supplier.Name} | {Day(DateTime.Today)} | icon0 | OCR-{d.Id} | EUR {d.Ttc:0.00}", screen);
            // More loads the remaining 2, giving two groups, newest first.
            screen = Run("more");
            Assert.Equal(22, Rows(screen));
            Assert.Equal(new[] { DateTime.Today.AddDays(-400), DateTime.Today.AddDays(-401) }, Groups(screen));
            // A later import, 399 days back, appears after refresh, which returns to one page of
            // 20 with its group on top.
            var late = Mine("t7-page", 3, 399);
            screen = Run("refresh");
            Assert.Equal(20, Rows(screen));
            Assert.Contains($"OCR-{late.Id} |", screen);
            Assert.Equal(DateTime.Today.AddDays(-399), Groups(screen)[0]);
        }

        [Fact]
        public void SearchShowsTheMatchesAndClearingItShowsAllAgain()
        {
            // At least two rows match, and every row of the result must be a Moulins du Beaujolais
            // row.
            var screen = Purchases("Moulins");
            Assert.True(Rows(screen) >= 2);
            Assert.Equal(Rows(screen), Regex.Matches(screen, @"\[Row \d+\] Moulins du Beaujolais \|").Count);
            // Searching for an empty text clears the filter, and the seed upload is listed again.
            Assert.Contains("] scan-1001.pdf", Run("search "));
        }

        [Fact]
        public void DateFilterStartsOnTheCurrentMonthAndPreviousYearShowsThatYearOnly()
        {
            // Opening the list alone shows the date picker on the current month with its five
            // choices.
            Assert.Contains($"[Picker]  = {R.CurrentMonth} (of: {R.AllInvoices} | {R.CurrentMonth} | {R.PreviousMonth} | {R.CurrentYear} | {R.PreviousYear})", Run("tap Purchases"));
            var screen = Run("pick " + R.PreviousYear);
            // NotEmpty keeps the year check below from passing on an empty list.
            Assert.NotEmpty(Groups(screen));
            Assert.All(Groups(screen), g => Assert.Equal(DateTime.Today.Year - 1, g.Year));
        }

        [Fact]
        public void AddOpensTheCameraWithTheListsType()
        {
            // The photo is written to the test's data folder and handed to the camera page by the
            // photo command.
            var photo = Path.Combine(data, "p.png");
            File.WriteAllBytes(photo, ApiServer.PageImage);
            Run("tap Sales");
            Assert.Contains("[Camera]", Run("tap plus"));
            // The add page opened from the Sales list gets the Sales category.
            Assert.Contains("[Picker] Category = " + R.Sales, Run("photo " + photo));
        }

        [Fact]
        public void ShareConfirmedTransmitsAndTheRowBecomesShared()
        {
            var d = Mine("t7-share");
            Purchases("t7-share");
            // Holding a row and choosing Share asks for confirmation naming the document; yes sets
            // the S icon on the row and status 5 in the store.
            Assert.Contains("[Confirm] " + string.Format(R.InvoicePageConfirmShare, "t7-share"), Run($"hold OCR-{d.Id} Share"));
            Assert.Contains($"| iconS | OCR-{d.Id}", Run("yes"));
            Assert.Equal(5, Stored(d.Id).DocStatus);
        }

        [Fact]
        public void DeleteConfirmedRemovesTheRowAndItsEmptyGroup()
        {
            // Imported 4 and 5 days back, the two documents sit in separate groups; deleting the
            // newer one removes its group too, and the store no longer holds it.
            var gone = Mine("t7-delete", 3, 4);
            Mine("t7-delete", 3, 5);
            Assert.Equal(2, Groups(Purchases("t7-delete")).Count);
            Run($"hold OCR-{gone.Id} Delete");
            Assert.Equal(new[] { DateTime.Today.AddDays(-5) }, Groups(Run("yes")));
            Assert.Null(Stored(gone.Id));
        }

        [Fact]
        public void ShareAndDeleteAreRefusedForTransmittedDocumentsAndShareForDuplicates()
        {
            // FA-7234 is refused both actions with the blocking alerts; FA-7156, document 1009, is
            // refused share with the transmit error and no confirmation, and its status stays 3.
            Purchases("FA-7234");
            Assert.Contains("[Alert] " + R.InvoicePageBlockShare, Run("hold FA-7234 Share"));
            Assert.Contains("[Alert] " + R.InvoicePageBlockDelete, Run("hold FA-7234 Delete"));
            Run("search FA-7156");
            var screen = Run("hold FA-7156 Share");
            Assert.Contains("[Alert] " + R.TransmitError, screen);
            Assert.DoesNotContain("[Confirm]", screen);
            Assert.Equal(3, Stored(1009).DocStatus);
        }

        [Fact]
        public void TappingARowFollowsItsRecognitionState()
        {
            Purchases();
            // Both uploads still in recognition give the in-progress alert and the failed one the
            // OCR-failed alert, and none of them leaves the list.
            Assert.Contains("[Alert] " + R.RecognitionInProgress, Run("tap scan-1001.pdf"));
            Assert.Contains("[Alert] " + R.RecognitionInProgress, Run("tap scan-1004.pdf"));
            Assert.Contains("[Alert] " + R.OCRFailed, Run($"tap {R.UnknownInvoice} | iconE"));
            Assert.IsType<InvoicesPage>(phone.CurrentPage);
            Run("search FA-7234");
            // FA-7234, refused share and delete above, opens on the document page with Save
            // disabled.
            Assert.Contains("[Toolbar] Save (disabled)", Run("tap FA-7234"));
            Assert.IsType<InvoicePage>(phone.CurrentPage);
        }

        [Fact]
        public void RecognitionFinishedMeanwhileReplacesTheProcessingRow()
        {
            // Status 0 leaves the upload unrecognised, so the current-month list shows it as
            // processing; recognising it in the store must replace the row without any tap.
            var d = Mine("t7-timer", 0);
            Assert.Contains("] t7-timer.pdf | " + R.ProcessingDocument, Run("tap Purchases"));
            lock (fixture.Store.Sync) fixture.Store.Recognize(d);
            var screen = "";
            // Polls show every 250 ms, up to 60 times, about 15 seconds, until the recognised
            // number appears.
            for (var i = 0; i < 60 && !screen.Contains($"OCR-{d.Id}"); i++, Thread.Sleep(250)) screen = Run("show");
            Assert.Contains($"] {d.Supplier.Name} | {Day(DateTime.Today)} | icon0 | OCR-{d.Id} |", screen);
            Assert.DoesNotContain("t7-timer.pdf", screen);
        }

        [Fact]
        public void OpeningADocumentShowsItsPagesAndFieldsAndZoomsAPage()
        {
            Purchases("FA-7169");
            var screen = Run("tap FA-7169");
            Assert.IsType<InvoicePage>(phone.CurrentPage);
            // The document page lists both page thumbnails of document 1010 and its recognised
            // fields.
            foreach (var part in new[] { "# Invoice", "[Toolbar] Save\n", "/d1010/1/Doc1-thumb.jpg", "/d1010/2/Doc1-thumb.jpg", "[Entry] Name = Electricity",
                "[Entry] Number = FA-7169", "[Label] Électricité Confluence", "[Picker] Currency = EUR", "[Entry] Total = 1250", "[Picker] Date = " + R.Invoice })
                Assert.Contains(part, screen);
            // Tapping a thumbnail opens the zoom page on the larger web image of that page.
            Assert.Contains("/d1010/2/Doc1-web.jpg", Run("tap d1010/2/Doc1-thumb"));
            Assert.IsType<ZoomImagePage>(phone.CurrentPage);
            Run("back");
            // The first back leaves the zoom page; the second leaves the unchanged document
            // without asking to save.
            Assert.DoesNotContain("[Confirm]", Run("back"));
            Assert.IsType<InvoicesPage>(phone.CurrentPage);
        }

        [Fact]
        public void ADocumentInACurrencyOutsideTheListOpensAndKeepsIt()
        {
            var d = Mine("t7-currency");
            // XYZ is outside the app's currency list; the page must open without an error, and
            // saving must keep XYZ on the server.
            lock (fixture.Store.Sync) d.CurrencyCode = "XYZ";
            Purchases("t7-currency");
            var screen = Run($"tap OCR-{d.Id}");
            Assert.DoesNotContain("[Error]", screen);
            Assert.Contains($"[Entry] Number = OCR-{d.Id}", screen);
            Assert.Contains("[Toast] " + R.InvoicePageSaved, Run("tap Save"));
            Assert.Equal("XYZ", Stored(d.Id).CurrencyCode);
        }

        [Fact]
        public void ChangedFieldsAreSavedAndTheRowUpdated()
        {
            var d = Mine("t7-save");
            Purchases("t7-save");
            Run($"tap OCR-{d.Id}");
            // The total is typed with a comma decimal and stored as 99.5; the credit note stores
            // invoice type '-' and shows the amount as -99.50 in the row.
            Run("type Comments saved by test");
            Run("type Total 99,5");
            Run("pick Currency USD");
            Run("pick " + R.CreditNote);
            // The page has one Net entry more than it has VAT lines, so after Add VAT three
            // matches mean two VAT lines, matching the two VATs saved.
            Assert.Equal(2, Regex.Matches(Run("tap " + R.AddVat), @"\[Entry\] Net = ").Count - 1);
            Assert.Contains("[Toast] " + R.InvoicePageSaved, Run("tap Save"));
            var s = Stored(d.Id);
            Assert.Equal(("saved by test", 99.5, "USD", "-", 2), (s.Comments, s.Ttc, s.CurrencyCode, s.InvoiceType, s.Vats.Count));
            var screen = Run("back");
            // After saving, going back asks nothing, and the row shows the new currency and signed
            // amount.
            Assert.DoesNotContain("[Confirm]", screen);
            Assert.Contains($"OCR-{d.Id} | USD -99.50", screen);
        }

        [Fact]
        public void ChosenSupplierIsSetOnTheDocumentWithoutAskingToSave()
        {
            var d = Mine("t7-supplier");
            Purchases("t7-supplier");
            Run($"tap OCR-{d.Id}");
            Run("type Comments kept");
            // Leaving for the supplier list with an unsaved comment does not ask to save, and the
            // comment survives the round trip.
            Assert.DoesNotContain("[Confirm]", Run("tap " + R.SelectSupplier));
            Assert.IsType<SuppliersPage>(phone.CurrentPage);
            SupplierRecord other;
            // Any supplier of the file other than the current one, read from the store.
            lock (fixture.Store.Sync) other = fixture.Store.SupplierList(Me, SupplierRecord.SupplierType, null).First(s => s.Id != d.SupplierId);
            Assert.Contains("[Label] " + other.Name, Run("tap " + other.Name));
            Run("tap Save");
            Assert.Equal((other.Id, "kept"), (Stored(d.Id).SupplierId.Value, Stored(d.Id).Comments));
        }

        [Fact]
        public void LeavingWithChangesAsksAndNoKeepsTheServerCopy()
        {
            Purchases("FA-7169");
            Run("tap FA-7169");
            Run("type Comments not kept");
            // Back with an unsaved change asks to save or discard, naming the document
            // Electricity; no leaves without saving, so the store's comment stays null.
            Assert.Contains("[Confirm] " + string.Format(R.ConfirmSaveOrDiscard, "Electricity"), Run("back"));
            Run("no");
            Assert.IsType<InvoicesPage>(phone.CurrentPage);
            Assert.Null(Stored(1010).Comments);
        }

        [Fact]
        public void ADocumentGoneFromTheServerIsReportedAndLeftWithoutAsking()
        {
            var d = Mine("t7-gone");
            Purchases("t7-gone");
            // The document is removed after the list has loaded it, so the missing document shows
            // only when it is opened.
            lock (fixture.Store.Sync) fixture.Store.Documents.Remove(d);
            var screen = Run($"tap OCR-{d.Id}");
            // The load failure is reported by an alert, and the app returns to the list without
            // the save prompt.
            Assert.Contains("[Alert] " + R.InvoicePageUnableToLoad, screen);
            Assert.DoesNotContain("[Confirm]", screen);
            Assert.IsType<InvoicesPage>(phone.CurrentPage);
        }
    }
}
