// Stand-in for the phone: what Android and Xamarin.Forms' Android renderers do for the app, which
// can't run here. It sets Device.PlatformServices (Android), registers what the Android head
// registers (ILocalize, the Wibci image commands), points the app at the API server stand-in
// (started in-process unless a URL is given), keeps the app's storage in a data folder, runs the
// app on one UI thread (a message loop with its SynchronizationContext), raises Appearing and
// Disappearing as pages come and go, plays the user through text commands (Commands.cs) and
// shows the screen as text (Canvas.cs). Tests drive the same class in-process:
//   using (var phone = new Phone(dataDir, serverUrl)) { phone.Start(); var screen = phone.Run("tap Reload"); }
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using Acquisition.ApiStandIn;
using Acr.UserDialogs;
using Ixriren.Common.Singleton;
using Plugin.LocalNotifications;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Wibci.Xamarin.Images;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Acquisition.PhoneHost;

public sealed partial class Phone : IDisposable
{
    readonly UiLoop ui = new UiLoop();
    readonly List<string> events = new List<string>();
    readonly List<Page> shown = new List<Page>();
    readonly Browser browser;
    readonly bool ownsData;
    PlatformServices platform;

    /// <summary>The server stand-in when the phone started it (null when given a URL).</summary>
    public ApiServer Server { get; }
    public string ServerUrl { get; }
    public string DataDir { get; }
    public Application App { get; private set; }
    /// <summary>How long the UI must stay idle (no posted work, no HTTP in flight) before the screen is read.</summary>
    public TimeSpan Quiet { get; set; } = TimeSpan.FromMilliseconds(300);
    public TimeSpan Timeout { get; set; } = TimeSpan.FromSeconds(20);
    public bool Quit { get; private set; }

    /// <param name="dataDir">the app's storage; null: a new temp folder, deleted on Dispose</param>
    /// <param name="serverUrl">the API server; null: a server stand-in started here, stopped on Dispose</param>
    public Phone(string dataDir = null, string serverUrl = null)
    {
        ownsData = dataDir == null;
        // A test thread waiting in Settle holds a pool thread; on a machine of few cores the app's
        // background work (loads, HTTP answers) would then wait for the pool to grow.
        ThreadPool.SetMinThreads(Math.Max(32, Environment.ProcessorCount), Math.Max(32, Environment.ProcessorCount));
        DataDir = Path.GetFullPath(dataDir ?? Path.Combine(Path.GetTempPath(), "phone-" + Guid.NewGuid().ToString("N")));
        Directory.CreateDirectory(DataDir);
        if (serverUrl == null) serverUrl = (Server = ApiServerHost.Start()).BaseUrl;
        ServerUrl = serverUrl.TrimEnd('/') + "/";
        ApplicationParameters.BaseCashManagerApiUrl = ServerUrl;
        ApplicationParameters.BaseCashManagerHelpUrl = ServerUrl + "home/helppage?d=cashmobile&m=mobile";
        FileSystem.Root = DataDir;
        MediaStorage.Root = null;
        Connectivity.NetworkAccess = NetworkAccess.Internet;
        browser = new Browser(ui);
        HttpWatch.Install();
        ui.Error = e => Say("[Error] " + (e is System.Reflection.TargetInvocationException t ? t.InnerException : e).Message);
        ui.Idle = SyncPages;
        UserDialogs.Shown += OnDialog;
        CrossLocalNotifications.Shown += OnNotification;
        Xamarin.Essentials.Browser.Opened += OnOpened;
    }

    /// <summary>Sets up Forms as the Android head does, creates the app, sends start; returns the first screen.</summary>
    public string Start()
    {
        ui.Invoke(() =>
        {
            Device.PlatformServices = platform = new PlatformServices(ui, Say);
            Device.Info = new PhoneInfo();
            Device.SetIdiom(TargetIdiom.Phone);
            DependencyService.RegisterSingleton<ISystemResourcesProvider>(new SystemResources());
            DependencyService.RegisterSingleton<ILocalize>(new Localize());
            DependencyService.RegisterSingleton<IAnalyseImageCommand>(new AnalyseImageCommand());
            DependencyService.RegisterSingleton<IResizeImageCommand>(new ResizeImageCommand());
            // What an earlier phone in this process left on screen.
            PopupNavigation.Instance.PopAllAsync(false);
            while (UserDialogs.Answer(false)) { }
            UserDialogs.Instance.HideLoading();
            App = new App();
            App.SendStart();
        });
        return Settle();
    }

    /// <summary>Runs one command on the UI thread, lets the app settle, and returns what happened
    /// meanwhile (dialogs, notifications, errors) followed by the screen.</summary>
    public string Run(string command)
    {
        try { if (!string.IsNullOrWhiteSpace(command)) ui.Invoke(() => Execute(command.Trim())); }
        catch (HostException e) { Say("[Host] " + e.Message); }
        catch (Exception e) { Say("[Error] " + e.Message); }
        return Settle();
    }

    /// <summary>The screen now, without the events.</summary>
    public string Screen => ui.Invoke(() => Draw().ToString());

    /// <summary>The page on screen: the popup on top, the menu when shown, or the current page.</summary>
    public Page CurrentPage => ui.Invoke(() => (Page)PopupNavigation.Instance.PopupStack.LastOrDefault() ?? Visible());

    string Settle()
    {
        var clock = Stopwatch.StartNew();
        while (clock.Elapsed < Timeout && (ui.QuietFor < Quiet || HttpWatch.InFlight > 0))
            Thread.Sleep(20);
        return ui.Invoke(() =>
        {
            SyncPages();
            lock (events)
            {
                var text = string.Concat(events.Select(e => e + "\n")) + Draw();
                events.Clear();
                return text;
            }
        });
    }

    void Say(string line)
    {
        lock (events) if (!line.StartsWith("[Loading]") || !events.Contains(line)) events.Add(line);
        ui.Touch();
    }

    void OnOpened(string address) => Say("[Browser] " + address);

    void OnDialog(DialogEntry d)
    {
        var title = string.IsNullOrEmpty(d.Title) ? "" : d.Title + ": ";
        if (d.Kind == DialogKind.Loading) Say("[Loading] " + d.Text);
        else if (d.Kind == DialogKind.Alert) Say("[Alert] " + title + d.Text);
        else if (d.Kind == DialogKind.Toast) Say("[Toast] " + d.Text);
    }

    /// <summary>Shows a notification when its time comes, unless cancelled by then.</summary>
    void OnNotification(LocalNotification n)
    {
        Func<bool> show = () => { if (CrossLocalNotifications.Notifications.Contains(n)) Say($"[Notification] {n.Title}: {n.Body}"); return false; };
        var due = n.NotifyTime - DateTime.Now;
        if (due <= TimeSpan.Zero || platform == null) show();
        else platform.StartTimer(due, show);
    }

    /// <summary>The pages shown from the root down (modal on top, flyout then detail, navigation's
    /// current); on screen only: the flyout while the menu is presented, else the detail.</summary>
    List<Page> Chain(bool onScreen = false)
    {
        var chain = new List<Page>();
        for (var page = App?.MainPage?.Navigation.ModalStack.LastOrDefault() ?? App?.MainPage; page != null;)
        {
            chain.Add(page);
            if (page is FlyoutPage f)
            {
                if (!onScreen && f.Flyout != null) chain.Add(f.Flyout);
                page = onScreen && f.IsPresented ? f.Flyout : f.Detail;
            }
            else page = (page as NavigationPage)?.CurrentPage;
        }
        return chain;
    }

    Page Visible() => Chain(true).LastOrDefault();

    /// <summary>Sends Disappearing to the pages that left and Appearing to those that came, one at
    /// a time from the root, since an appearing page may change what is shown (MainPage sets its
    /// detail). Then follows the web views shown.</summary>
    void SyncPages()
    {
        for (var round = 0; round < 50; round++)
        {
            var now = Chain();
            var same = 0;
            while (same < shown.Count && same < now.Count && shown[same] == now[same]) same++;
            if (same == shown.Count && same == now.Count) break;
            foreach (var gone in shown.Skip(same).Reverse().ToList())
            {
                shown.Remove(gone);
                if (!now.Contains(gone)) gone.SendDisappearing();
            }
            if (same < now.Count) { shown.Add(now[same]); now[same].SendAppearing(); }
        }
        foreach (var web in shown.Concat(PopupNavigation.Instance.PopupStack).SelectMany(Descendants).OfType<WebView>())
            browser.Watch(web);
    }

    static IEnumerable<Element> Descendants(Element e) =>
        new[] { e }.Concat(((IElementController)e).LogicalChildren.ToList().SelectMany(Descendants));

    /// <summary>Draws the screen; its Hits are what the user can reach now (the popup on top, else the page).</summary>
    Canvas Draw()
    {
        var screen = new Canvas(browser);
        var page = Visible();
        var popups = PopupNavigation.Instance.PopupStack;
        screen.Collect = popups.Count == 0;
        screen.Line("# " + page?.Title);
        foreach (var p in Chain(true))
        {
            if (p is FlyoutPage f && !f.IsPresented && f.Flyout != null && f.Detail?.Navigation.NavigationStack.Count < 2)
            {
                var icon = Canvas.ImageName(f.Flyout.IconImageSource) ?? "menu";
                screen.Line("[Toolbar] " + icon);
                if (screen.Collect) screen.Hits.Add(new Hit { Kind = "tap", Names = { icon, Path.GetFileNameWithoutExtension(icon) }, Tap = () => f.IsPresented = true });
            }
            foreach (var item in p.ToolbarItems) screen.Toolbar(item);
        }
        if (page != null) screen.Walk(page);
        foreach (var popup in popups)
        {
            screen.Collect = popup == popups.Last();
            screen.Line("## Popup " + popup.Title);
            screen.Walk(popup);
        }
        if (UserDialogs.IsLoading) screen.Line("[Loading] " + UserDialogs.LoadingText);
        if (UserDialogs.PendingConfirm is ConfirmRequest c) screen.Line($"[Confirm] {c.Message} ({c.OkText ?? "yes"}/{c.CancelText ?? "no"})");
        if (page is ZXing.Net.Mobile.Forms.ZXingScannerPage) screen.Line("[Scanner] (scan <text>)");
        if (CrossMedia.PendingRequest is MediaRequest media) screen.Line((media.IsCamera ? "[Camera]" : "[Gallery]") + " (photo <file>/cancel)");
        return screen;
    }

    public void Dispose()
    {
        UserDialogs.Shown -= OnDialog;
        CrossLocalNotifications.Shown -= OnNotification;
        Xamarin.Essentials.Browser.Opened -= OnOpened;
        platform?.StopTimers();
        ui.Dispose();
        Server?.Dispose();
        if (ownsData) try { Directory.Delete(DataDir, true); } catch (IOException) { }
    }
}
