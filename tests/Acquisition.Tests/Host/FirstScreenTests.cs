using System;
using System.IO;
using Acquisition.PhoneHost;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Xunit;

namespace Acquisition.Tests.Host
{
    /// <summary>Issue 4: the app starts on the phone host to the right first screen for each state.</summary>
    [Collection("server")]
    public sealed class FirstScreenTests : IDisposable
    {
        readonly ServerFixture fixture;
        readonly string data = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        readonly Phone phone;

        public FirstScreenTests(ServerFixture fixture)
        {
            this.fixture = fixture;
            phone = new Phone(data, fixture.Server.BaseUrl);
        }

        public void Dispose()
        {
            phone.Dispose();
            Directory.Delete(data, true);
        }

        [Fact]
        public void NetworkOffShowsTheOfflinePageUntilReloadWithTheNetworkOn()
        {
            phone.Run("network off");
            Assert.Contains("[Button] Reload", phone.Start());
            Assert.IsType<NoConnectionPage>(phone.CurrentPage);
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
