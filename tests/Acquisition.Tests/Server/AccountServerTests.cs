/*
 * Exercises the shared AccountManager.Instance against the shared test server: password and QR
 * sign-in, token refresh, account load and save, the user profile, switching company files, and
 * listing those files per user. Each test first picks its identity through the fixture, using
 * UseToken(null) for no token, Use for the default user, or UseToken with another token for the
 * second user, because the manager and the API access token it sets are static.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Threading.Tasks;
using Acquisition.Modules.Account;
using Acquisition.Modules.MultiDossier;
using Ixriren.Api.CashManager;
using Ixriren.Api.CashManager.Authentication.Models;
using Ixriren.Api.Common.Models;
using Xunit;

namespace Acquisition.Tests.Server
{
    /// <summary>
    /// Tests in the server collection share one ServerFixture and do not run in parallel with the
    /// other server-backed classes.
    /// </summary>
    [Collection("server")]
    public class AccountServerTests
    {
        readonly ServerFixture fx;
        public AccountServerTests(ServerFixture fx) { this.fx = fx; }
        static AccountManager Mgr => AccountManager.Instance;

        [Fact]
        public async Task PasswordLoginRefreshAndBadPassword()
        {
            fx.UseToken(null);
            var login = await Mgr.LoginUser(new SignIn { username = ServerFixture.Email, password = ServerFixture.Password, grant_type = "password" });
            Assert.False(login.HaveError);
            // A successful login stores its access token as the static API token that later calls
            // use.
            Assert.Equal(login.Data.access_token, IxrirenApiParameters.UserAccessToken);
            Assert.Equal(ServerFixture.Email, login.Data.userName);
            Assert.Matches("^[0-9a-f]+$", login.Data.access_token);
            // The test checks only that the expiry lies more than two days ahead.
            Assert.True(DateTime.Parse(login.Data.expires) > DateTime.Now.AddDays(2));

            var refreshed = await Mgr.RefreshUserToken(new RefreshToken { grant_type = "refresh_token", refresh_token = login.Data.refresh_token });
            Assert.False(refreshed.HaveError);
            Assert.NotEqual(login.Data.access_token, refreshed.Data.access_token);
            // Presenting the first refresh token a second time is refused with 400 Bad Request, so
            // each refresh token works once.
            var reused = await Mgr.RefreshUserToken(new RefreshToken { grant_type = "refresh_token", refresh_token = login.Data.refresh_token });
            Assert.Equal(HttpStatusCode.BadRequest, ServerFixture.Status(reused.Ex));

            var bad = await Mgr.LoginUser(new SignIn { username = ServerFixture.Email, password = "wrong", grant_type = "password" });
            Assert.True(bad.HaveError);
            Assert.Equal(HttpStatusCode.BadRequest, ServerFixture.Status(bad.Ex));
        }

        [Fact]
        public async Task QrLogin()
        {
            fx.UseToken(null);
            var login = await Mgr.LoginUser(ServerFixture.Qr);
            Assert.False(login.HaveError);
            Assert.False((await Mgr.LoadCashManagerUserAccount()).HaveError);
            // An unknown QR code is refused with 400, just like a wrong password.
            Assert.Equal(HttpStatusCode.BadRequest, ServerFixture.Status((await Mgr.LoginUser("QR-UNKNOWN")).Ex));
        }

        [Fact]
        public async Task AccountLoadAndSave()
        {
            fx.Use();
            var loaded = await Mgr.LoadCashManagerAccount();
            Assert.True(loaded.Data.success);
            Assert.Equal("Martin Bakery", Mgr.Account.Name);
            var account = loaded.Data.Data;
            var city = account.City;
            // The city is changed, saved and read back on a fresh load. The old value is then
            // saved again so later tests see the seeded account.
            account.City = "Villeurbanne";
            var saved = await Mgr.SaveCashManagerAccount(account);
            Assert.True(saved.Data.success);
            Assert.Equal("Villeurbanne", saved.Data.Data.City);
            Assert.Equal("Villeurbanne", (await Mgr.LoadCashManagerAccount()).Data.Data.City);
            account.City = city;
            await Mgr.SaveCashManagerAccount(account);
        }

        [Fact]
        public async Task UserAccountLoad()
        {
            fx.Use();
            var user = (await Mgr.LoadCashManagerUserAccount()).Data;
            Assert.Equal("Claire", user.Account.Firstname);
            Assert.True(user.Account.ModuleAccess.mobileQR);
            Assert.True(user.Parameter.MobileCategory);
            Assert.Contains("Fuel", user.Parameter.Categories.Split(';'));
        }

        [Fact]
        public async Task LoginMultiDossier()
        {
            fx.Use();
            // Switching to another file of the same user changes the company the profile reports.
            // Use() then returns to the default identity before the refused cases: another user's
            // file and an unknown code.
            var login = await Mgr.LoginMultiDossier("MD-1002");
            Assert.False(login.HaveError);
            Assert.Equal("Martin Catering", (await Mgr.LoadCashManagerUserAccount()).Data.Account.Company);
            fx.Use();
            Assert.True((await Mgr.LoginMultiDossier("MD-2001")).HaveError); // another user's file
            Assert.True((await Mgr.LoginMultiDossier("MD-0000")).HaveError);
        }

        [Fact]
        public async Task MultiDossierListsTheUsersFilesAndSearches()
        {
            fx.Use();
            var m = new MultiDossierManager();
            // fx.Load runs the start call and waits for its page. The codes are sorted before
            // comparing because the list order is not what is being checked.
            await fx.Load(m, () => m.LoadAsync(true));
            Assert.Equal(new[] { "MD-1001", "MD-1002", "MD-1003", "MD-1004" }, m.Data.Select(d => d.Code).OrderBy(c => c));
            // The search value goes into DataFilter and takes effect on Search, narrowing the list
            // to a single file.
            m.DataFilter.Filters.Add(new FilterProperty { property = "search", value = "FLOUR" });
            await fx.Load(m, () => { m.Search(); return Task.CompletedTask; });
            Assert.Equal("MD-1003", Assert.Single(m.Data).Code);

            // With the second user's token, a new manager lists only that user's one file.
            fx.UseToken(fx.OtherToken, ServerFixture.OtherEmail);
            var other = new MultiDossierManager();
            await fx.Load(other, () => other.LoadAsync(true));
            Assert.Equal("MD-2001", Assert.Single(other.Data).Code);
        }
    }
}
