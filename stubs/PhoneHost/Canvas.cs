// Part of the phone stand-in (see Phone.cs): the screen, drawn as text.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Microcharts.Forms;
using Xamarin.Forms;
using Xamarin.Forms.Internals;

namespace Acquisition.PhoneHost;

/// <summary>Something on screen a command can reach (kind tap, row, field or picker): its names and what tapping does.</summary>
public sealed class Hit
{
    public string Kind;
    public List<string> Names = new List<string>();
    public Element Element;
    public Action Tap;
    public ListView List;
    public Cell Cell;
}

/// <summary>Draws a page as text, one line per visible thing, and collects what can be reached.</summary>
sealed class Canvas
{
    readonly StringBuilder text = new StringBuilder();
    readonly Browser browser;
    public readonly List<Hit> Hits = new List<Hit>();
    public bool Collect = true;
    string lastLabel;

    public Canvas(Browser browser) { this.browser = browser; }

    public override string ToString() => text.ToString();

    public void Line(string s) => text.Append(s).Append('\n');

    Hit Add(string kind, Element e, Action tap, params string[] names)
    {
        var hit = new Hit { Kind = kind, Element = e, Tap = tap };
        hit.Names.AddRange(names.Where(n => !string.IsNullOrWhiteSpace(n)).Select(n => n.Trim())
            .SelectMany(n => n.Contains(' ') ? new[] { n } : new[] { n, Path.GetFileNameWithoutExtension(n) }));
        if (Collect) Hits.Add(hit);
        return hit;
    }

    public static string ImageName(ImageSource s) => s switch
    {
        null => null,
        FileImageSource f => Path.IsPathRooted(f.File) ? Path.GetFileName(f.File) : f.File,
        UriImageSource u => u.Uri?.ToString(),
        _ => "(" + s.GetType().Name + ")",
    };

    public void Toolbar(ToolbarItem item)
    {
        var name = string.IsNullOrEmpty(item.Text) ? ImageName(item.IconImageSource) : item.Text;
        Line("[Toolbar] " + name + (item.IsEnabled ? "" : " (disabled)"));
        Add("tap", item, ((IMenuItemController)item).Activate, name);
    }

    public void Walk(Element e)
    {
        if (e is VisualElement ve && !ve.IsVisible) return;
        var taps = (e as View)?.GestureRecognizers.OfType<TapGestureRecognizer>().ToList();
        Action tapped = taps?.Count > 0 ? () => taps.ForEach(t => t.SendTapped((View)e)) : null;
        var link = tapped != null ? "[Link] " : null;
        switch (e)
        {
            case Label l:
                if (string.IsNullOrEmpty(lastLabel = l.FormattedText?.ToString() ?? l.Text)) return;
                Line((link ?? "[Label] ") + lastLabel);
                if (tapped != null) Add("tap", l, tapped, lastLabel);
                return;
            case Button _: case ImageButton _:
                var name = (e as Button)?.Text is string t && t != "" ? t : ImageName((e as Button)?.ImageSource ?? (e as ImageButton)?.Source);
                Line("[Button] " + name + (((VisualElement)e).IsEnabled ? "" : " (disabled)"));
                Add("tap", e, ((IButtonController)e).SendClicked, name);
                return;
            case InputView input:
                var hint = (input as Entry)?.Placeholder ?? (input as Editor)?.Placeholder ?? (input as SearchBar)?.Placeholder;
                var value = input is Entry en && en.IsPassword ? new string('*', en.Text?.Length ?? 0) : input.Text;
                Line($"[{(input is SearchBar ? "Search" : input.GetType().Name)}] {hint ?? lastLabel} = {value}");
                Add("field", input, null, hint, lastLabel);
                return;
            case Picker p:
                var chosen = p.SelectedIndex >= 0 && p.SelectedIndex < p.Items.Count ? p.Items[p.SelectedIndex] : "";
                // Unlike Android, where the back key on the first page closes the app, an
                // unhandled back press here only prints a note. Before that, an open popup is
                // popped, an open menu is closed, or the top modal page is offered the press.
                Line($"[Picker] {(string.IsNullOrEmpty(p.Title) ? lastLabel : p.Title)} = {chosen} (of: {string.Join(" | ", p.Items.Take(8))}{(p.Items.Count > 8 ? " | ..." : "")})");
                Add("picker", p, null, p.Title, lastLabel, chosen);
                return;
            case DatePicker dp:
                Line($"[Date] {lastLabel} = {dp.Date.ToString(dp.Format)}");
                Add("field", dp, null, lastLabel);
                return;
            case Switch sw:
                Line($"[Switch] {lastLabel} = {(sw.IsToggled ? "on" : "off")}");
                Add("tap", sw, () => ((IElementController)sw).SetValueFromRenderer(Switch.IsToggledProperty, !sw.IsToggled), lastLabel);
                return;
            case Image im:
                if (ImageName(im.Source) is string image) Line((link ?? "[Image] ") + image);
                if (tapped != null) Add("tap", im, tapped, ImageName(im.Source));
                return;
            case WebView wv:
                // A web view shows only its address and the page's first form as text, with
                // nothing of the page itself drawn, unlike a phone's web view, which renders the
                // page.
                Line("[Web] " + browser?.Address(wv));
                if (browser?.Form(wv) is string form) Line("[Web form] " + form);
                return;
            case ActivityIndicator ai:
                if (ai.IsRunning) Line("[Busy]");
                return;
            case ChartView cv:
                // Chart entries come out as one text line each, with the label and the value label
                // (or the value), where Microcharts would draw the chart.
                foreach (var entry in cv.Chart?.Entries ?? Enumerable.Empty<Microcharts.ChartEntry>())
                    Line($"[Chart] {entry.Label}={entry.ValueLabel ?? entry.Value.ToString()}");
                return;
            case ListView lv:
                List(lv);
                return;
        }
        if (tapped != null && Collect) Add("tap", e, tapped, Texts(e));
        IEnumerable<Element> children = ((IElementController)e).LogicalChildren.ToList();
        // Grid children are listed by row, then column, in reading order; their spans, sizes and
        // overlaps are not laid out as a phone would lay them out.
        if (e is Grid) children = children.OrderBy(Grid.GetRow).ThenBy(Grid.GetColumn);
        foreach (var child in children) Walk(child);
    }

    /// <summary>The visible texts and image names inside an element or cell, " | " between them.</summary>
    public static string Texts(Element e)
    {
        if (e is TextCell tc) return string.Join(" | ", new[] { tc.Text, tc.Detail }.Where(x => !string.IsNullOrEmpty(x)));
        var inner = new Canvas(null) { Collect = false };
        inner.Walk(e is ViewCell vc ? vc.View : e);
        return string.Join(" | ", inner.ToString().Split('\n', StringSplitOptions.RemoveEmptyEntries)
            .Where(x => x != "[Busy]").Select(x => x.Substring(x.IndexOf("] ") + 2)));
    }

    /// <summary>The header, then each row through the item template (group headers too), then the footer.</summary>
    void List(ListView lv)
    {
        if (lv.Header is View header) Walk(header);
        var items = ((ITemplatedItemsView<Cell>)lv).TemplatedItems;
        var n = 0;
        void Row(Cell cell, int group, int index)
        {
            var texts = Texts(cell);
            Line($"[Row {++n}] {texts}");
            var hit = Add("row", cell, group < 0 ? () => lv.NotifyRowTapped(index, cell) : (Action)(() => lv.NotifyRowTapped(group, index, cell)), texts);
            hit.List = lv;
            hit.Cell = cell;
        }
        for (var i = 0; i < items.Count; i++)
        {
            if (!lv.IsGroupingEnabled) { Row(items[i], -1, i); continue; }
            var group = items.GetGroup(i);
            Line("[Group] " + Texts(group.HeaderContent));
            for (var j = 0; j < group.Count; j++) Row(group[j], i, j);
        }
        if (lv.IsRefreshing) Line("[Refreshing]");
        if (lv.Footer is View footer) Walk(footer);
    }
}
