using System;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text.Json;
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

        /// <summary>Keeps a password sign-in's token in the preferences, as the login page does.</summary>
        void SignedIn(string dossier)
        {
            using (var http = new HttpClient())
            {
                var form = new FormUrlEncodedContent(new Dictionary<string, string>
                {
                    ["grant_type"] = "password", ["username"] = ServerFixture.Email, ["password"] = ServerFixture.Password,
                });
                var token = JsonDocument.Parse(http.PostAsync(fixture.Server.BaseUrl + "token", form).Result.Content.ReadAsStringAsync().Result).RootElement;
                Settings.UserId = token.GetProperty("userName").GetString();
                Settings.AuthToken = token.GetProperty("access_token").GetString();
                Settings.AuthRefreshToken = token.GetProperty("refresh_token").GetString();
                Settings.UserExpires = token.GetProperty(".expires").GetString();
            }
            Settings.UserEmail = ServerFixture.Email;
            Settings.Dossier = dossier;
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
            SignedIn(null);
            var screen = phone.Start();
            Assert.IsType<MultiDossierListPage>(phone.CurrentPage);
            Assert.Contains("] Martin Bakery", screen);
            Assert.Contains("] Saint-Paul Pastry Shop", screen);
        }

        [Fact]
        public void SignedInWithCompanyFileShowsTheMenuAndDashboard()
        {
            SignedIn("Martin Bakery");
            var screen = phone.Start();
            Assert.IsType<HomePage>(phone.CurrentPage);
            Assert.Contains("[Chart] ", screen);
            Assert.Contains("[Toolbar] menu", screen);
            Assert.Contains("[Button] Sign out", phone.Run("menu"));
        }
    }
}
