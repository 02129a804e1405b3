// Part of the phone stand-in (see Phone.cs): what Xamarin.Forms asks of the platform, and the UI
// thread.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Net.Http;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Acquisition.PhoneHost;

/// <summary>The phone's main looper: one UI thread running posted callbacks in order.</summary>
public sealed class UiLoop : SynchronizationContext, IDisposable
{
    readonly BlockingCollection<(Action run, bool counts)> queue = new BlockingCollection<(Action, bool)>();
    readonly Thread thread;
    readonly Stopwatch clock = Stopwatch.StartNew();
    long lastWork;
    volatile bool busy;
    /// <summary>Runs on the UI thread when the queue is empty, and every 50 ms while idle.</summary>
    public Action Idle;
    public Action<Exception> Error;

    public UiLoop()
    {
        thread = new Thread(Loop) { IsBackground = true, Name = "main" };
        thread.Start();
    }

    public bool IsUiThread => Thread.CurrentThread == thread;
    public TimeSpan QuietFor => queue.Count > 0 || busy ? TimeSpan.Zero : clock.Elapsed - TimeSpan.FromTicks(Interlocked.Read(ref lastWork));
    public void Touch() => Interlocked.Exchange(ref lastWork, clock.Elapsed.Ticks);
    public override void Post(SendOrPostCallback d, object state) => Post(() => d(state));
    public override void Send(SendOrPostCallback d, object state) => Invoke(() => d(state));
    public override SynchronizationContext CreateCopy() => this;

    /// <summary>Queues work; work that doesn't count (animation ticks) doesn't keep the phone busy.</summary>
    public void Post(Action run, bool counts = true)
    {
        if (counts) Touch();
        try { queue.Add((run, counts)); } catch (InvalidOperationException) { }
    }

    public T Invoke<T>(Func<T> f)
    {
        if (IsUiThread) return f();
        var done = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        Post(() => { try { done.SetResult(f()); } catch (Exception e) { done.SetException(e); } });
        return done.Task.GetAwaiter().GetResult();
    }

    public void Invoke(Action a) => Invoke(() => { a(); return 0; });

    void Loop()
    {
        SetSynchronizationContext(this);
        while (!queue.IsCompleted)
        {
            if (queue.TryTake(out var item, 50))
            {
                busy = true;
                try { item.run(); } catch (Exception e) { Error?.Invoke(e); }
                busy = false;
                if (item.counts) Touch();
            }
            if (queue.Count == 0)
                try { Idle?.Invoke(); } catch (Exception e) { Error?.Invoke(e); }
        }
    }

    public void Dispose() => queue.CompleteAdding();
}

/// <summary>Counts the HTTP requests in flight in this process (the app's and the web views').</summary>
sealed class HttpWatch : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>
{
    static int inFlight;
    static readonly Lazy<IDisposable> installed = new Lazy<IDisposable>(() => DiagnosticListener.AllListeners.Subscribe(new HttpWatch()));
    public static int InFlight => Volatile.Read(ref inFlight);
    public static void Install() => _ = installed.Value;

    public void OnNext(DiagnosticListener l)
    {
        if (l.Name == "HttpHandlerDiagnosticListener") l.Subscribe(this);
    }

    public void OnNext(KeyValuePair<string, object> e)
    {
        if (e.Key == "System.Net.Http.HttpRequestOut.Start") Interlocked.Increment(ref inFlight);
        else if (e.Key == "System.Net.Http.HttpRequestOut.Stop") Interlocked.Decrement(ref inFlight);
    }

    public void OnCompleted() { }
    public void OnError(Exception error) { }
}

/// <summary>What Xamarin.Forms.Platform.Android gives Forms as Device.PlatformServices.</summary>
sealed class PlatformServices : IPlatformServices
{
    static readonly HttpClient http = new HttpClient();
    readonly UiLoop ui;
    readonly Action<string> say;
    readonly List<Timer> timers = new List<Timer>();

    public PlatformServices(UiLoop ui, Action<string> say) { this.ui = ui; this.say = say; }

    public bool IsInvokeRequired => !ui.IsUiThread;
    public string RuntimePlatform => Device.Android;
    /// <summary>
    /// The theme is fixed at Light here, whereas the Android platform reports the device's current
    /// day or night setting.
    /// </summary>
    public OSAppTheme RequestedTheme => OSAppTheme.Light;
    public void BeginInvokeOnMainThread(Action action) => ui.Post(action);
    public Ticker CreateTicker() => new HostTicker(ui);
    public Assembly[] GetAssemblies() => AppDomain.CurrentDomain.GetAssemblies();
    public string GetHash(string input) => GetMD5Hash(input);
    public string GetMD5Hash(string input) => Convert.ToHexString(MD5.HashData(Encoding.UTF8.GetBytes(input))).ToLowerInvariant();
    public Color GetNamedColor(string name) => Color.Default;
    public Task<Stream> GetStreamAsync(Uri uri, CancellationToken cancellationToken) => http.GetStreamAsync(uri, cancellationToken);
    public IIsolatedStorageFile GetUserStoreForApplication() => new AppStore(Path.Combine(Xamarin.Essentials.FileSystem.CacheDirectory, "forms"));
    /// <summary>
    /// This only prints the address, whereas the Android platform hands the address to another app
    /// to open.
    /// </summary>
    public void OpenUriAction(Uri uri) => say("[Browser] " + uri);
    public void QuitApplication() => say("[Quit]");
    /// <summary>
    /// Every view measures 100 by 40 here, whatever the constraints, whereas Android measures the
    /// real native view.
    /// </summary>
    public SizeRequest GetNativeSize(VisualElement view, double widthConstraint, double heightConstraint) => new SizeRequest(new Size(100, 40));

    // Android's sizes in sp: Default, Micro, Small, Medium, Large, Body, Header, Title, Subtitle, Caption.
    public double GetNamedSize(NamedSize size, Type targetElementType, bool useOldSizes) => new double[] { 14, 10, 14, 17, 22, 16, 96, 24, 16, 12 }[(int)size];

    public void StartTimer(TimeSpan interval, Func<bool> callback)
    {
        Timer timer = null;
        timer = new Timer(_ => ui.Post(() =>
        {
            if (callback()) timer.Change(interval, Timeout.InfiniteTimeSpan);
            else lock (timers) { timers.Remove(timer); timer.Dispose(); }
        }));
        lock (timers) timers.Add(timer);
        timer.Change(interval, Timeout.InfiniteTimeSpan);
    }

    public void StopTimers()
    {
        lock (timers) { timers.ForEach(t => t.Dispose()); timers.Clear(); }
    }

    sealed class HostTicker : Ticker
    {
        readonly UiLoop ui;
        Timer timer;
        public HostTicker(UiLoop ui) { this.ui = ui; }
        protected override void EnableTimer() => timer = new Timer(_ => ui.Post(() => SendSignals(), false), null, 16, 16);
        protected override void DisableTimer() => timer?.Dispose();
    }
}

/// <summary>The app's private storage as Forms sees it (UriImageSource keeps its cache there).</summary>
sealed class AppStore : IIsolatedStorageFile
{
    readonly string root;
    public AppStore(string root) { this.root = root; Directory.CreateDirectory(root); }
    string At(string path) => Path.Combine(root, path.TrimStart('/'));
    public Task CreateDirectoryAsync(string path) => Task.FromResult(Directory.CreateDirectory(At(path)));
    public Task<bool> GetDirectoryExistsAsync(string path) => Task.FromResult(Directory.Exists(At(path)));
    public Task<bool> GetFileExistsAsync(string path) => Task.FromResult(File.Exists(At(path)));
    public Task<DateTimeOffset> GetLastWriteTimeAsync(string path) => Task.FromResult(new DateTimeOffset(File.GetLastWriteTimeUtc(At(path))));
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access) => OpenFileAsync(path, mode, access, FileShare.Read);
    public Task<Stream> OpenFileAsync(string path, FileMode mode, FileAccess access, FileShare share) => Task.FromResult<Stream>(new FileStream(At(path), mode, access, share));
}

sealed class PhoneInfo : DeviceInfo
{
    /// <summary>
    /// The screen is fixed at 1080 by 1920 pixels with scale 3, whereas on Android these values
    /// come from the device's display metrics.
    /// </summary>
    public override Size PixelScreenSize => new Size(1080, 1920);
    public override Size ScaledScreenSize => new Size(360, 640);
    public override double ScalingFactor => 3;
}

sealed class SystemResources : ISystemResourcesProvider
{
    public IResourceDictionary GetSystemResources() => new ResourceDictionary();
}

/// <summary>The Android head's ILocalize: the phone's language, English here.</summary>
sealed class Localize : Acquisition.ILocalize
{
    /// <summary>
    /// This always answers en-US, whereas on a phone the culture follows the language the user has
    /// set.
    /// </summary>
    public CultureInfo GetCurrentCultureInfo() => new CultureInfo("en-US");

    public void SetLocale(CultureInfo ci)
    {
        CultureInfo.DefaultThreadCurrentCulture = CultureInfo.DefaultThreadCurrentUICulture = ci;
        CultureInfo.CurrentCulture = CultureInfo.CurrentUICulture = ci;
    }
}
