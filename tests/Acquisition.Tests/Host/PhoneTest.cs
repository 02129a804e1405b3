using System;
using System.IO;
using System.Threading;
using Acquisition.Modules.MultiDossier;
using Acquisition.PhoneHost;
using Acquisition.Tests.Server;

namespace Acquisition.Tests.Host
{
    /// <summary>A fresh phone and data folder per test, on the shared server; the company file list
    /// starts empty, as in a new app process.</summary>
    public abstract class PhoneTest : IDisposable
    {
        protected readonly ServerFixture fixture;
        protected readonly string data = Path.Combine(Path.GetTempPath(), "phone-test-" + Guid.NewGuid().ToString("N"));
        protected readonly Phone phone;

        // Enough pool threads that the app's background work starts at once and the phone does
        // not settle before it (the pool otherwise adds threads slowly on a small machine).
        static PhoneTest() => ThreadPool.SetMinThreads(32, 32);

        protected PhoneTest(ServerFixture fixture)
        {
            this.fixture = fixture;
            MultiDossierManager.Reset();
            phone = new Phone(data, fixture.Server.BaseUrl);
        }

        public void Dispose()
        {
            phone.Dispose();
            Directory.Delete(data, true);
        }
    }
}
