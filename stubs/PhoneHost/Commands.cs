// Part of the phone stand-in (see Phone.cs): the user's commands (tap, type, pick, back...).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;
using Acr.UserDialogs;
using Plugin.Media;
using Rg.Plugins.Popup.Services;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZXing.Net.Mobile.Forms;

namespace Acquisition.PhoneHost;

/// <summary>A command the screen can't take (nothing of that name, no confirm open...).</summary>
public sealed class HostException : Exception
{
    public HostException(string message) : base(message) { }
}

public sealed partial class Phone
{
    public const string Help = "commands: tap <text>, hold <row> <action>, type <field> <text>, pick <picker> <item>, search <text>, refresh, more, back, menu, yes, no, photo <file>, cancel, scan <text>, open <url>, sleep, resume, network on|off, show, quit";

    void Execute(string line)
    {
        var verb = line.Split(' ')[0].ToLowerInvariant();
        var rest = line.Substring(verb.Length).Trim();
        switch (verb)
        {
            case "show": return;
            case "quit": Quit = true; return;
            case "tap":
                var hit = Find(rest, "tap", "row") ?? throw new HostException($"nothing named '{rest}' to tap");
                // A disabled control or toolbar item makes the command fail with a message, where
                // a phone would silently ignore the tap.
                if (hit.Element is VisualElement v && !v.IsEnabled || hit.Element is MenuItem m && !m.IsEnabled) throw new HostException($"'{rest}' is disabled");
                hit.Tap();
                return;
            case "hold":
                var action = Find(rest, "row", (row, name) => row.Cell.ContextActions.FirstOrDefault(a => Is(a.Text, name))) ?? throw new HostException("no row with that action: " + rest);
                ((IMenuItemController)action).Activate();
                return;
            case "type":
                var field = Find(rest, "field", (f, text) => (f, text));
                if (field.f == null) throw new HostException("no field for: " + rest);
                SetText(field.f.Element, field.text);
                return;
            case "pick":
                var pick = Find(rest, "picker", (p, item) => (p: (Picker)p.Element, i: ((Picker)p.Element).Items.ToList().FindIndex(x => Is(x, item))), x => x.i >= 0);
                if (pick.p == null) throw new HostException("no picker with that item: " + rest);
                ((IElementController)pick.p).SetValueFromRenderer(Picker.SelectedIndexProperty, pick.i);
                return;
            case "search":
                var bar = Hits("field").Select(h => h.Element).OfType<SearchBar>().FirstOrDefault() ?? throw new HostException("no search bar on screen");
                SetText(bar, rest);
                // Clearing the box is enough: a phone's keyboard has no search key for empty text.
                if (rest != "")
                    ((ISearchBarController)bar).OnSearchButtonPressed();
                return;
            case "refresh":
                var list = Descendants(CurrentPage).OfType<ListView>().FirstOrDefault(l => l.IsVisible && l.IsPullToRefreshEnabled) ?? throw new HostException("no list to pull on screen");
                ((IElementController)list).SetValueFromRenderer(ListView.IsRefreshingProperty, true);
                ((IListViewController)list).SendRefreshing();
                return;
            case "more":
                var rows = Hits("row").ToList();
                if (rows.Count == 0) throw new HostException("no list rows on screen");
                // Every row on screen gets its appearing event at once, where a phone's list
                // raises it only as each row scrolls into view.
                rows.ForEach(r => r.List.SendCellAppearing(r.Cell));
                return;
            case "back": Back(); return;
            case "menu": (Chain().OfType<FlyoutPage>().FirstOrDefault() ?? throw new HostException("no menu on this screen")).IsPresented = true; return;
            case "yes": case "no":
                if (!UserDialogs.Answer(verb == "yes")) throw new HostException("no confirm is open");
                return;
            // The photo is a file on this machine, its path made absolute, in place of a picture
            // from the camera or gallery.
            case "photo": Media().Complete(Path.GetFullPath(rest)); return;
            case "cancel": Media().Cancel(); return;
            case "scan":
                var scanner = Visible() as ZXingScannerPage ?? throw new HostException("no QR scanner is open");
                if (!scanner.RaiseScanResult(rest)) throw new HostException("the scanner is not scanning");
                return;
            case "open":
                var web = Descendants(CurrentPage).OfType<WebView>().FirstOrDefault(w => w.IsVisible) ?? throw new HostException("no web view on screen");
                var here = browser.Address(web);
                browser.Go(web, Regex.IsMatch(rest, "^[a-zA-Z][a-zA-Z0-9+.-]*:") || here == null ? rest : new Uri(new Uri(here), rest).AbsoluteUri);
                return;
            case "sleep": App.SendSleep(); return;
            case "resume": App.SendResume(); return;
            case "network":
                Connectivity.NetworkAccess = rest == "off" ? NetworkAccess.None : rest == "on" ? NetworkAccess.Internet : throw new HostException("network on|off");
                return;
            default: throw new HostException(Help);
        }
    }

    IEnumerable<Hit> Hits(params string[] kinds) => Draw().Hits.Where(h => kinds.Contains(h.Kind));

    static MediaRequest Media() => CrossMedia.PendingRequest ?? throw new HostException("no camera or gallery is open");

    static bool Is(string name, string wanted) => string.Equals(name?.Trim(), wanted.Trim(), StringComparison.OrdinalIgnoreCase);
    static bool Has(string name, string wanted) => name != null && name.IndexOf(wanted.Trim(), StringComparison.OrdinalIgnoreCase) >= 0;

    /// <summary>The first hit named exactly so, else the first whose name contains it.</summary>
    Hit Find(string name, params string[] kinds)
    {
        var hits = Hits(kinds).ToList();
        return hits.FirstOrDefault(h => h.Names.Any(n => Is(n, name))) ?? hits.FirstOrDefault(h => h.Names.Any(n => Has(n, name)));
    }

    /// <summary>Splits "name value" (a quoted name, else the longest name first) and gives the first
    /// result that take(hit named so, value) makes and that ok accepts; exact names before partial ones.</summary>
    T Find<T>(string rest, string kind, Func<Hit, string, T> take, Func<T, bool> ok = null)
    {
        var splits = new List<(string name, string value)>();
        var words = rest.Split(' ', StringSplitOptions.RemoveEmptyEntries);
        if (rest.StartsWith("\"") && rest.IndexOf('"', 1) is int end && end > 0) splits.Add((rest.Substring(1, end - 1), rest.Substring(end + 1).Trim()));
        else for (var k = words.Length - 1; k >= 1; k--) splits.Add((string.Join(" ", words.Take(k)), string.Join(" ", words.Skip(k))));
        var hits = Hits(kind).ToList();
        if (kind == "picker") splits.Add((null, rest));
        foreach (var match in new Func<string, string, bool>[] { Is, Has })
            foreach (var (name, value) in splits)
                foreach (var hit in hits.Where(h => name == null || h.Names.Any(n => match(n, name))))
                    if (take(hit, value) is T found && found != null && (ok?.Invoke(found) ?? true)) return found;
        return default;
    }

    static void SetText(Element field, string value) =>
        ((IElementController)field).SetValueFromRenderer(field is DatePicker ? DatePicker.DateProperty : InputView.TextProperty, field is DatePicker ? DateTime.Parse(value) : (object)value);

    void Back()
    {
        var root = App.MainPage;
        if (PopupNavigation.Instance.PopupStack.Count > 0) PopupNavigation.Instance.PopAsync();
        else if (Chain().OfType<FlyoutPage>().FirstOrDefault(f => f.IsPresented) is FlyoutPage flyout) flyout.IsPresented = false;
        else if (root.Navigation.ModalStack.LastOrDefault() is Page modal) { if (!modal.SendBackButtonPressed()) root.Navigation.PopModalAsync(); }
        else if (!root.SendBackButtonPressed()) Say("[Home] back on the first page: the app would close");
    }
}
