/*
 * Drives the app on the phone host against the shared test server through text commands (tap,
 * search, pick, open, menu) and checks the text screens they return. It covers choosing and
 * switching company files, the dashboard's figures, the side menu, the help page and the info
 * popup. Each test signs in through the server fixture with the company file it needs, or with
 * none, before starting the phone. The Open helper reaches any page through the side menu.
 */
using System;
using Acquisition.Tests.Host;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Acr.UserDialogs;
using Xunit;

namespace Acquisition.Tests.CompanyFiles
{
    /// <summary>Company files, dashboard, menu, help and the info popup, on the phone host.</summary>
    [Collection("server")]
    public sealed class CompanyFileTests : PhoneTest
    {
        public CompanyFileTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public void ListLoadsSearchesAndOpensTheChosenFile()
        {
            // Signing in with no file chosen makes Start land on the list of company files, shown
            // as rows.
            fixture.SignedIn(null);
            Assert.Contains("] Saint-Paul Pastry Shop", phone.Start());
            // Searching narrows the list to matching names: martin keeps Martin Catering and drops
            // Saint-Paul, and an empty search brings the full list back.
            var found = phone.Run("search martin");
            Assert.Contains("] Martin Catering", found);
            Assert.DoesNotContain("Saint-Paul", found);
            Assert.Contains("] Saint-Paul Pastry Shop", phone.Run("search"));
            // Tapping a file opens the multi-file login page rather than the dashboard.
            phone.Run("tap Martin Bakery");
            Assert.IsType<MultiDossierLoginPage>(phone.CurrentPage);
            // No web session yet: the web view asks to sign in on the way to the file.
            phone.Run("open /Account/Login?returnUrl=mobileredirect%3Fp%3DMD-1001&username=demo%40acquisition.test&password=demo1234");
            // Submitting that login with the demo credentials follows its return address for
            // MD-1001 to the dashboard, with the loading dialog gone and the multi-file flag set.
            Assert.IsType<HomePage>(phone.CurrentPage);
            Assert.False(UserDialogs.IsLoading);
            Assert.True(Settings.MultiDossier);
        }

        [Fact]
        public void SwitchingFilesShowsEachFilesAccountAndDocuments()
        {
            // Setting the multi-file flag by hand puts Company files in the menu, which the menu
            // test shows is absent otherwise.
            fixture.SignedIn("Martin Bakery");
            Settings.MultiDossier = true;
            phone.Start();
            // Martin Bakery's account name and its purchase FA-7507 are the baseline before
            // switching.
            Assert.Contains("[Entry] Name = Martin Bakery\n", Open("My account"));
            Assert.Contains("FA-7507", Open("Purchases"));
            Open("Company files");
            phone.Run("tap Martin Catering");
            // Switching to another file goes through the web sign-in again, here for MD-1002.
            phone.Run("open /Account/Login?returnUrl=mobileredirect%3Fp%3DMD-1002&username=demo%40acquisition.test&password=demo1234");
            Assert.Contains("[Entry] Name = Martin Catering\n", Open("My account"));
            // The Bakery's SIREN must not linger on the Catering account screen, nor its FA-
            // numbers among Catering's purchases, whose own document is LV-0412.
            Assert.DoesNotContain("832456789", phone.Run("show"));
            var purchases = Open("Purchases");
            Assert.Contains("LV-0412", purchases);
            Assert.DoesNotContain("FA-", purchases);
            Open("Company files");
            // Going back to Martin Bakery takes no login step, and both pages show the Bakery's
            // data again, with the Catering document gone.
            phone.Run("tap Martin Bakery");
            Assert.Contains("[Entry] SIREN = 832456789\n", Open("My account"));
            purchases = Open("Purchases");
            Assert.Contains("FA-7507", purchases);
            Assert.DoesNotContain("LV-0412", purchases);
        }

        /// <summary>Opens a page from the menu; lists show all their documents.</summary>
        string Open(string page)
        {
            phone.Run("menu");
            var screen = phone.Run("tap " + page);
            // The purchase list opens filtered to the current month, so All documents is picked
            // for the seed documents to appear; other pages return the screen from the tap.
            return page == "Purchases" ? phone.Run("pick All documents") : screen;
        }

        [Fact]
        public void DashboardShowsTheSeedSumsOfTheFile()
        {
            // The other user's two documents: a purchase of 99.00 invoiced 6 days ago, due in 20
            // days, to check; a sale of 180.00 invoiced 12 days ago, due in 15, validated.
            fixture.SignedIn("Durand Garage", ServerFixture.OtherEmail);
            // Status chart: one document to check and one validated. Due buckets: the purchase due
            // in 20 days puts 99 in 0-30, shown as 99.00 for the next 30 days and 0.00 for 30 to
            // 60, and the sale due in 15 days puts 180 in its own 0-30 bucket.
            var screen = phone.Start();
            Assert.Contains("[Label] Durand Garage\n[Label] Documents by status\n[Chart] To check=1\n[Chart] Validated=1\n", screen);
            Assert.Contains("[Chart] 0-30=99\n[Chart] 30-60=0\n[Chart] 60-90=0\n[Label] 99.00\n[Label] Next 30 days\n[Label] 0.00\n[Label] 30 to 60 days\n[Label] 0.00\n", screen);
            Assert.Contains("[Chart] 0-30=180\n[Chart] 30-60=0\n[Chart] 60-90=0\n[Label] 180.00\n", screen);
            // Month bars are keyed by the invoice month as MM/yyyy; asserting each separately
            // still holds when 6 and 12 days ago fall in different months.
            Assert.Contains($"[Chart] {DateTime.Today.AddDays(-6):MM/yyyy}=99\n", screen);
            Assert.Contains($"[Chart] {DateTime.Today.AddDays(-12):MM/yyyy}=180\n", screen);
        }

        [Fact]
        public void MenuOpensSettingsAndHelpWhoseHomeButtonReturnsToTheDashboard()
        {
            fixture.SignedIn("Martin Bakery");
            phone.Start();
            // Without the multi-file flag the menu has no Company files entry, and Settings shows
            // the signed-in email.
            Assert.DoesNotContain("Company files", phone.Run("menu"));
            Assert.Contains("[Label] demo@acquisition.test", phone.Run("tap Settings"));
            phone.Run("menu");
            // Help is a web view on the server's home/helppage, and its home button goes back to
            // the dashboard page.
            Assert.Contains("[Web] " + phone.ServerUrl + "home/helppage", phone.Run("tap Help"));
            Assert.IsType<HelpPage>(phone.CurrentPage);
            phone.Run("tap home");
            Assert.IsType<HomePage>(phone.CurrentPage);
        }

        [Fact]
        public void InfoPopupOpensTheTrainingSiteAndCloses()
        {
            fixture.SignedIn("Martin Bakery");
            phone.Start();
            phone.Run("menu");
            Assert.Contains($"[Label] © Ixriren {DateTime.Now.Year}", phone.Run("tap Acquisition"));
            // Help and training goes to the system browser, not a web view, at the same help
            // address; OK closes the popup and the dashboard stays current.
            Assert.Contains("[Browser] " + phone.ServerUrl + "home/helppage", phone.Run("tap Help and training"));
            phone.Run("tap OK");
            Assert.IsType<HomePage>(phone.CurrentPage);
        }
    }
}
