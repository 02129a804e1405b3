using System;
using System.Collections.Concurrent;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Acquisition.ApiStandIn;
using Acquisition.Modules.Common;
using Acquisition.Modules.Documents;
using Ixriren.Api.CashManager;
using Ixriren.Api.Common.Models;
using Ixriren.Common.Singleton;
using Xunit;

// The API clients read process-wide statics (base URL, access token), so no two tests run at once.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Acquisition.Tests.Server
{
    [CollectionDefinition("server")]
    public sealed class ServerCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>One API server stand-in for the server tests, on a free loopback port, with a short
    /// recognition, and a UI thread to run the managers on.</summary>
    public sealed class ServerFixture : IDisposable
    {
        public const string Email = "demo@acquisition.test", Password = "demo1234", Qr = "QR-7F3A-DEMO";
        public const string OtherEmail = "other@acquisition.test";
        /// <summary>The main user's first company file, which holds the seed's documents.</summary>
        public const string DossierCode = "MD-1001";
        public ApiServer Server { get; } = ApiServerHost.Start();
        public Store Store => Server.Store;
        public UiThread Ui { get; } = new UiThread();
        public string Token { get; }
        public string OtherToken { get; }

        public ServerFixture()
        {
            Server.RecognitionDelay = TimeSpan.FromMilliseconds(300);
            lock (Store.Sync)
            {
                Token = Store.Issue(Store.User(Email), null, TimeSpan.FromHours(1)).Access;
                OtherToken = Store.Issue(Store.User(OtherEmail), null, TimeSpan.FromHours(1)).Access;
            }
        }

        /// <summary>Points the app's clients at the server, signed in as the main user.</summary>
        public void Use() => UseToken(Token, Email);

        public void UseToken(string token, string email = Email)
        {
            ApplicationParameters.BaseCashManagerApiUrl = Server.BaseUrl;
            IxrirenApiParameters.UserAccessToken = token;
            IxrirenApiParameters.UserEmail = email;
        }

        /// <summary>Runs start (which makes the manager load) on the UI thread and waits for
        /// OnLoaded, giving the page received; OnLoadingError throws its exception.</summary>
        public async Task<IDataList<T>> Load<T>(BaseDataListManager<T> m, Func<Task> start)
        {
            var done = new TaskCompletionSource<IDataList<T>>(TaskCreationOptions.RunContinuationsAsynchronously);
            EventHandler<DataListManagerEventArgs<T>> ok = (s, e) => done.TrySetResult(e.Data);
            EventHandler<DataListManagerEventArgs<T>> fail = (s, e) => done.TrySetException(e.Ex ?? new Exception("load failed"));
            EventHandler<DataListManagerEventArgs<T>> cancel = (s, e) => done.TrySetException(new Exception("load canceled"));
            m.OnLoaded += ok; m.OnLoadingError += fail; m.OnLoadCanceled += cancel;
            try
            {
                await Ui.Run(start);
                return await done.Task.WaitAsync(TimeSpan.FromSeconds(20));
            }
            finally { m.OnLoaded -= ok; m.OnLoadingError -= fail; m.OnLoadCanceled -= cancel; }
        }

        /// <summary>Loads an empty list, which stops the manager's refresh timer of documents still
        /// in recognition, so that it sends no requests after the test.</summary>
        public Task Quiet(DocumentsManager m) => Load(m, () => m.Search("no document matches this"));

        /// <summary>Keeps a session of the user in the phone's preferences, as a sign-in does; call
        /// after creating the Phone, before Start.</summary>
        public void SignedIn(string dossier, string email = Email)
        {
            Session s;
            lock (Store.Sync) s = Store.Issue(Store.User(email), null, Server.TokenLifetime);
            Settings.UserId = Settings.UserEmail = email;
            Settings.AuthToken = s.Access;
            Settings.AuthRefreshToken = s.Refresh;
            Settings.UserExpires = s.Expires.ToString("R");
            Settings.Dossier = dossier;
        }

        public static HttpStatusCode Status(Exception ex) => ((HttpWebResponse)((WebException)ex).Response).StatusCode;

        public void Dispose()
        {
            Ui.Dispose();
            Server.Dispose();
        }
    }

    /// <summary>A single-threaded SynchronizationContext, as a phone's main looper.</summary>
    public sealed class UiThread : SynchronizationContext, IDisposable
    {
        readonly BlockingCollection<(SendOrPostCallback Callback, object State)> _queue = new BlockingCollection<(SendOrPostCallback, object)>();

        public UiThread()
        {
            new Thread(() =>
            {
                SetSynchronizationContext(this);
                foreach (var work in _queue.GetConsumingEnumerable())
                    try { work.Callback(work.State); } catch (Exception) { }
            }) { IsBackground = true, Name = "ui" }.Start();
        }

        public override void Post(SendOrPostCallback d, object state) => _queue.Add((d, state));
        public override void Send(SendOrPostCallback d, object state) => Run(() => { d(state); return Task.CompletedTask; }).Wait();
        public override SynchronizationContext CreateCopy() => this;

        public Task Run(Func<Task> work)
        {
            var done = new TaskCompletionSource<bool>(TaskCreationOptions.RunContinuationsAsynchronously);
            Post(async _ =>
            {
                try { await work(); done.SetResult(true); }
                catch (Exception e) { done.SetException(e); }
            }, null);
            return done.Task;
        }

        public void Dispose() => _queue.CompleteAdding();
    }
}
