/*
 * Drives each way into and out of a session on the phone host: password, web passport, QR code, a
 * token refresh on resume or on the sign-in screen, and sign-out. Tests type commands into the
 * phone and check the screen text it returns, which holds tagged lines such as [Alert] or
 * [Confirm], and the page it shows. Settings are process-wide, so a session is written with
 * fixture.SignedIn or Settings before phone.Start.
 */
using System;
using Acquisition.Tests.Host;
using Acquisition.Tests.Rules;
using Acquisition.Tests.Server;
using Acquisition.Views;
using Ixriren.Common.Singleton;
using Xamarin.Forms;
using Xunit;

namespace Acquisition.Tests.Sessions
{
    /// <summary>The ways into and out of a session, on the phone host. The offline page is
    /// FirstScreenTests'.</summary>
    [Collection("server")]
    public sealed class SignInTests : PhoneTest
    {
        /// <summary>
        /// The base class holds the phone and fixture fields that every test here uses.
        /// </summary>
        public SignInTests(ServerFixture fixture) : base(fixture) { }

        [Fact]
        public void PasswordOpensTheCompanyFilesAndAWrongOneAlerts()
        {
            phone.Start();
            phone.Run("type Email " + ServerFixture.Email);
            phone.Run("type Password wrong");
            // A wrong password raises an alert and leaves the app on LoginPage.
            Assert.Contains("[Alert] Sign in: Wrong email or password.", phone.Run("tap Sign in"));
            Assert.IsType<LoginPage>(phone.CurrentPage);
            phone.Run("type Password " + ServerFixture.Password);
            // The "] " prefix matches the end of a row's tag, so this finds a company file row.
            Assert.Contains("] Martin Bakery - EWS-1001", phone.Run("tap Sign in"));
        }

        [Fact]
        public void PassportHintsTheSavedEmailAndOpensTheCompanyFiles()
        {
            // The saved email, set before Start, is what the passport link hints, URL-encoded with
            // "@" as "%40".
            Settings.UserEmail = ServerFixture.Email;
            phone.Start();
            Assert.Contains("login_hint=demo%40acquisition.test", phone.Run("tap Sign in with the web passport"));
            var switches = 0;
            // Counts each change of the app's MainPage for the check below.
            phone.App.PropertyChanged += (s, e) => switches += e.PropertyName == "MainPage" ? 1 : 0;
            var screen = phone.Run("open /Account/Login?username=demo%40acquisition.test&password=demo1234");
            Assert.IsType<MultiDossierListPage>(phone.CurrentPage);
            Assert.Contains("] Saint-Paul Pastry Shop", screen);
            // The token is handled once, though the logout and the hint each reloaded the page.
            Assert.Equal(1, switches);
        }

        [Fact]
        public void QrCodeSignsInOnlyWhenValid()
        {
            phone.Start();
            phone.Run("tap Sign in with a QR code");
            // An unknown code raises an alert.
            Assert.Contains("[Alert] Sign in: This code is not valid.", phone.Run("scan QR-0000-NONE"));
            phone.Run("tap Sign in with a QR code");
            // A scan with no code acts as a cancel: there is no alert and the sign-in page stays.
            Assert.DoesNotContain("[Alert]", phone.Run("scan"));
            Assert.IsType<LoginPage>(phone.CurrentPage);
            phone.Run("tap Sign in with a QR code");
            phone.Run("scan " + ServerFixture.Qr);
            // A valid code goes straight to HomePage, without the company file list.
            Assert.IsType<HomePage>(phone.CurrentPage);
            // The company file list of the next start asks for it.
            Assert.Equal(ServerFixture.Email, Settings.UserEmail);
        }

        [Fact]
        public void ResumeNearExpiryWithAFailedRefreshLogsOutOnTheUiThread()
        {
            fixture.SignedIn("Martin Bakery");
            // Long enough for MainViewModel's own check after start to pass first.
            phone.Quiet = TimeSpan.FromSeconds(1.5);
            phone.Start();
            var offUi = false;
            // Flags any MainPage change that is raised off the UI thread.
            phone.App.PropertyChanged += (s, e) => offUi |= e.PropertyName == "MainPage" && Device.IsInvokeRequired;
            // An expiry less than a day away makes the resume try a refresh. The refresh token is
            // one the server never issued, so the refresh fails.
            Settings.UserExpires = DateTime.UtcNow.AddDays(1).ToString("R");
            Settings.AuthRefreshToken = "used-up";
            phone.Run("sleep");
            // Sleep followed by resume is what starts the session check.
            phone.Run("resume");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            Assert.False(offUi);
        }

        [Fact]
        public void ARefreshOnTheSignInScreenThatThrowsLogsOut()
        {
            // The phone starts with no session, so it opens on the sign-in screen; the session is
            // written afterwards.
            phone.Start();
            // The token answer holds no token.
            using var empty = new CaptureServer { Body = "" };
            fixture.SignedIn("Martin Bakery");
            Settings.UserExpires = DateTime.UtcNow.AddDays(3).ToString("R");
            // Every call, including the refresh, now reaches the server whose body is empty.
            ApplicationParameters.BaseCashManagerApiUrl = empty.BaseUrl;
            // The finally restores the URL so that later tests in the collection reach the server
            // again.
            try
            {
                // Queued on the main thread; the refresh that throws must log out without an error
                // screen.
                Device.BeginInvokeOnMainThread(App.GoToLoginPage);
                Assert.DoesNotContain("[Error]", phone.Run("show"));
                Assert.IsType<LoginPage>(phone.CurrentPage);
                Assert.False(Settings.IsLoggedIn);
            }
            finally { ApplicationParameters.BaseCashManagerApiUrl = phone.ServerUrl; }
        }

        [Fact]
        public void SignOutAsksThenForgetsTheSessionAndItsCompanyFiles()
        {
            fixture.SignedIn("Martin Bakery");
            Settings.MultiDossier = true;
            phone.Start();
            phone.Run("menu");
            // Another company file of the same user shows in the list.
            Assert.Contains("] Martin Catering", phone.Run("tap Company files"));
            phone.Run("menu");
            Assert.Contains("[Confirm] Do you want to sign out?", phone.Run("tap Sign out"));
            phone.Run("no");
            // Answering no keeps the session.
            Assert.True(Settings.IsLoggedIn);
            phone.Run("menu");
            phone.Run("tap Sign out");
            phone.Run("yes");
            Assert.IsType<LoginPage>(phone.CurrentPage);
            // Signing out also forgets the chosen company file.
            Assert.Equal("", Settings.Dossier);
            phone.Run("type Email " + ServerFixture.OtherEmail);
            phone.Run("type Password other1234");
            var screen = phone.Run("tap Sign in");
            Assert.Contains("] Durand Garage", screen);
            // The other user's list holds only that user's files, with none of the previous
            // user's.
            Assert.DoesNotContain("Martin", screen);
        }
    }
}
