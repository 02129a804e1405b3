using System;
using System.IO;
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
        protected Phone phone;

        protected PhoneTest(ServerFixture fixture)
        {
            this.fixture = fixture;
            MultiDossierManager.Reset();
            phone = new Phone(data, fixture.Server.BaseUrl);
        }

        public virtual void Dispose()
        {
            phone.Dispose();
            Directory.Delete(data, true);
        }
    }
}
