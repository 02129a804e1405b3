/*
 * Drives the supplier list, the supplier editor, deletion, choosing a supplier for a document and
 * the company account page on the phone host. The constructor resets the process-wide suppliers
 * manager, writes a session for Martin Bakery and starts the phone, so each test begins signed in
 * on that company file. Suppliers a test creates carry the instance's random name, which lets
 * Dispose remove them from the shared Store. Tests that change other server data restore it
 * themselves, always under Store.Sync.
 */
using System;
using System.IO;
using System.Linq;
using System.Text.Json.Nodes;
using Acquisition.ApiStandIn;
using Acquisition.Modules.Suppliers;
using Acquisition.PhoneHost;
using Acquisition.Tests.Host;
using Acquisition.Tests.Rules;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Ixriren.Common.Singleton;
using Xamarin.Forms;
using Xunit;

namespace Acquisition.Tests.Suppliers
{
    /// <summary>Suppliers and the company account, driven on the phone host.</summary>
    [Collection("server")]
    public sealed class SuppliersTests : PhoneTest
    {
        /// <summary>
        /// The random suffix keeps this test's supplier distinct in the shared Store, and Dispose
        /// removes exactly the rows with this name.
        /// </summary>
        readonly string name = "Aaa Test " + Guid.NewGuid().ToString("N").Substring(0, 8);

        public SuppliersTests(ServerFixture fixture) : base(fixture)
        {
            SuppliersManager.Reset(); // kept by the process, as by a phone's
            fixture.SignedIn("Martin Bakery");
            phone.Start();
        }

        /// <summary>
        /// The phone is disposed first, then the manager is reset and this test's suppliers are
        /// removed, leaving the shared state as the next test expects.
        /// </summary>
        public override void Dispose()
        {
            base.Dispose();
            SuppliersManager.Reset();
            lock (fixture.Store.Sync) fixture.Store.Suppliers.RemoveAll(s => s.Name == name);
        }

        /// <summary>
        /// Opens a menu item and returns the screen text it shows.
        /// </summary>
        string Open(string item)
        {
            phone.Run("menu");
            return phone.Run("tap " + item);
        }

        /// <summary>
        /// Counts list rows by their "[Row " line prefix.
        /// </summary>
        static int Rows(string screen) => screen.Split('\n').Count(l => l.StartsWith("[Row "));

        /// <summary>
        /// Returns null once the supplier is gone, which the delete test checks.
        /// </summary>
        SupplierRecord Stored() { lock (fixture.Store.Sync) return fixture.Store.Suppliers.FirstOrDefault(s => s.Name == name); }

        /// <summary>
        /// Writes a supplier straight into the main company file's Store, without going through the
        /// app.
        /// </summary>
        void Add(JsonObject supplier) { lock (fixture.Store.Sync) fixture.Store.SaveSupplier(ServerFixture.DossierCode, null, supplier); }

        [Fact]
        public void ListShowsAPageLoadsMoreOnScrollAndRefreshes()
        {
            int all;
            // The server's full count for the dossier, to compare with the rows after scrolling.
            lock (fixture.Store.Sync) all = fixture.Store.SupplierList(ServerFixture.DossierCode, 0, null).Count;
            // The first page shows 20 rows.
            Assert.Equal(20, Rows(Open("Suppliers")));
            Assert.IsType<SuppliersPage>(phone.CurrentPage);
            // One scroll must load every remaining supplier.
            Assert.Equal(all, Rows(phone.Run("more")));
            var screen = phone.Run("refresh");
            // Refresh starts over at the first page, and the refreshing indicator must be gone
            // afterwards.
            Assert.Equal(20, Rows(screen));
            Assert.DoesNotContain("[Refreshing]", screen);
        }

        [Fact]
        public void SearchAndTypeFilterNarrowTheListAndClearingSearchesAgain()
        {
            Open("Suppliers");
            var opened = false;
            ((Page)phone.CurrentPage).FindByName<Picker>("typeFilterPicker").FocusChangeRequested += (s, e) => opened = e.Focus;
            phone.Run("tap filter");
            Assert.True(opened);
            // Customers alone give 10 rows.
            Assert.Equal(10, Rows(phone.Run("pick Customers")));
            // The search narrows the list within the chosen type.
            var screen = phone.Run("search hôtel");
            Assert.Equal(1, Rows(screen));
            Assert.Contains("] Hôtel Bellecour |", screen);
            // Typing a blank into Search clears it and searches again, which returns the 10
            // customers with the type filter kept.
            Assert.Equal(10, Rows(phone.Run("type \"Search\" ")));
            // Switching the type to Suppliers gives 16 rows.
            Assert.Equal(16, Rows(phone.Run("pick Suppliers")));
        }

        [Fact]
        public void NewSupplierIsCheckedBySupplierValidateThenSaved()
        {
            Open("Suppliers");
            phone.Run("tap plus");
            phone.Run("type Siren 123");
            // Both checks fail here: the name is empty and a three-digit Siren is refused, while
            // the nine digits below pass. The app stays on the editor.
            Assert.Contains("[Alert] Check these fields: name, siren", phone.Run("tap Save"));
            Assert.IsType<SupplierPage>(phone.CurrentPage);
            phone.Run("type Name " + name);
            phone.Run("type Siren 123456789");
            // After saving, the list shows the new supplier.
            Assert.Contains("] " + name + " |", phone.Run("tap Save"));
            Assert.IsType<SuppliersPage>(phone.CurrentPage);
            Assert.Equal("123456789", Stored().Siren);
        }

        [Fact]
        public void EditedSupplierIsSavedAndShownInTheList()
        {
            // The keys are the API's lower-case JSON names.
            Add(new JsonObject { ["name"] = name, ["city"] = "Lyon" });
            Open("Suppliers");
            Assert.Contains("[Entry] City = Lyon", phone.Run("tap " + name));
            phone.Run("type City Bron");
            phone.Run("tap Save");
            Assert.IsType<SuppliersPage>(phone.CurrentPage);
            Assert.Equal("Bron", Stored().City);
            // Reopening the supplier shows the saved city.
            Assert.Contains("[Entry] City = Bron", phone.Run("tap " + name));
        }

        [Fact]
        public void DeleteAsksThenRemovesTheRowOrTellsWhenRefused()
        {
            Add(new JsonObject { ["name"] = name });
            Open("Suppliers");
            // Holding a row and choosing Delete asks first; answering yes removes both the row and
            // the stored supplier.
            Assert.Contains("[Confirm] Delete " + name, phone.Run("hold " + name + " Delete"));
            Assert.DoesNotContain(name, phone.Run("yes"));
            Assert.Null(Stored());

            // This supplier is refused, so an alert reports it and the row stays.
            phone.Run("hold Brasserie du Quai Delete");
            var screen = phone.Run("yes");
            Assert.Contains("[Alert] The supplier could not be deleted.", screen);
            Assert.Contains("] Brasserie du Quai |", screen);
        }

        [Fact]
        public void ChoosingASupplierForADocumentHandsItBackWithTheListsFilter()
        {
            Open("Suppliers");
            // The list's search is held by the process-wide manager, so the chooser opened from a
            // document starts with it.
            phone.Run("search Emballages");
            Open("Purchases");
            phone.Run("tap Station Rhône Carburants");
            var screen = phone.Run("tap Choose");
            Assert.Contains("[Search] Search = Emballages", screen);
            Assert.Equal(1, Rows(screen));
            screen = phone.Run("tap Emballages Perrin");
            // Picking a row returns to the invoice, with that supplier shown.
            Assert.IsType<InvoicePage>(phone.CurrentPage);
            Assert.Contains("[Label] Emballages Perrin", screen);
        }

        [Fact]
        public void AccountLoadsOnAppearingAndSavesItsCountry()
        {
            JsonObject account, saved;
            // TickCount makes the fax unique to this run, so seeing it proves the page loaded the
            // account when it appeared.
            var fax = "+33 " + Environment.TickCount;
            // The account is changed in place in the Store, so the country and fax are saved to be
            // restored in the finally.
            lock (fixture.Store.Sync) { account = fixture.Store.Dossier(ServerFixture.DossierCode).Account; saved = (JsonObject)account.DeepClone(); account["fax"] = fax; }
            try
            {
                Assert.Contains("[Entry] Fax = " + fax, Open("My account"));
                // Picking Germany must store the country code "DE".
                phone.Run("pick Country Germany");
                Assert.Contains("[Toast] Account saved", phone.Run("tap Save"));
                lock (fixture.Store.Sync) Assert.Equal("DE", (string)account["country"]);
            }
            finally { lock (fixture.Store.Sync) { account["country"] = saved["country"]?.DeepClone(); account["fax"] = saved["fax"]?.DeepClone(); } }
        }

        [Fact]
        public void ServerErrorsAreTold()
        {
            Open("Suppliers");
            Open("My account");
            // The server does not serve this path, so the account calls fail.
            ApplicationParameters.BaseCashManagerApiUrl = phone.ServerUrl + "gone/";
            try
            {
                Assert.Contains("[Alert] The account could not be saved.", phone.Run("tap Save"));
                Assert.Contains("[Alert] The account could not be loaded.", Open("My account"));
                // This server answers every call with success false.
                using (var refusing = new CaptureServer { Body = "{\"success\":false,\"message\":\"refused\"}" })
                {
                    ApplicationParameters.BaseCashManagerApiUrl = refusing.BaseUrl;
                    var screen = Open("My account");
                    Assert.Contains("[Alert] The account could not be loaded.", screen);
                    // The page still shows the name even though the load failed.
                    Assert.Contains("[Entry] Name = Martin Bakery", screen);
                }
                ApplicationParameters.BaseCashManagerApiUrl = phone.ServerUrl + "gone/";
                Open("Suppliers");
                // A failed refresh of the list is reported with a toast.
                Assert.Contains("[Toast] Loading failed", phone.Run("refresh"));
            }
            finally { ApplicationParameters.BaseCashManagerApiUrl = phone.ServerUrl; }
        }
    }
}
