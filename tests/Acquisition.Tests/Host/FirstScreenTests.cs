/*
 * Starts a fresh phone host in four states (network off, signed out, signed in without a chosen
 * company file, signed in with one) and checks both the current page type and the screen text that
 * Start and Run return.
 */
using Acquisition.Tests.Server;
using Acquisition.Views;
using Xunit;

namespace Acquisition.Tests.Host
{
    /// <summary>The app starts on the phone host to the right first screen for each state.</summary>
    [Collection("server")]
    public sealed class FirstScreenTests : PhoneTest
    {
        public FirstScreenTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public void NetworkOffShowsTheOfflinePageUntilReloadWithTheNetworkOn()
        {
            phone.Run("network off");
            Assert.Contains("[Button] Reload", phone.Start());
            Assert.IsType<NoConnectionPage>(phone.CurrentPage);
            // While the network is off, Reload keeps the offline page; once the network is back
            // on, the same tap moves on to the login page because nobody is signed in.
            phone.Run("tap Reload");
            Assert.IsType<NoConnectionPage>(phone.CurrentPage);
            phone.Run("network on");
            phone.Run("tap Reload");
            Assert.IsType<LoginPage>(phone.CurrentPage);
        }

        [Fact]
        public void NotSignedInShowsTheLoginPage()
        {
            var screen = phone.Start();
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.Contains("[Entry] Password = ", screen);
        }

        [Fact]
        public void SignedInWithoutCompanyFileShowsTheCompanyFileList()
        {
            // SignedIn(null) signs in without choosing a file, so start-up offers the list of the
            // user's files instead of the dashboard.
            fixture.SignedIn(null);
            var screen = phone.Start();
            Assert.IsType<MultiDossierListPage>(phone.CurrentPage);
            Assert.Contains("] Martin Bakery", screen);
            Assert.Contains("] Saint-Paul Pastry Shop", screen);
        }

        [Fact]
        public void SignedInWithCompanyFileShowsTheMenuAndDashboard()
        {
            fixture.SignedIn("Martin Bakery");
            var screen = phone.Start();
            Assert.IsType<HomePage>(phone.CurrentPage);
            Assert.Contains("[Chart] ", screen);
            Assert.Contains("[Toolbar] menu", screen);
            Assert.Contains("[Button] Sign out", phone.Run("menu"));
        }
    }
}
