// Part of the phone stand-in (see Phone.cs): the web view's browser, fetching pages from the API
// server stand-in.
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace Acquisition.PhoneHost;

/// <summary>The Android WebView under each Forms WebView: fetches addresses with the app's cookies
/// (one store for every web view, as on a phone), follows redirects itself and raises Navigating before each request and Navigated after each
/// response; an address that is not http(s) (the app's callback) is announced, not fetched.</summary>
sealed class Browser
{
    sealed class State
    {
        public string Url, Form;
        public int Generation;
    }

    readonly HttpClient http = new HttpClient(new HttpClientHandler { AllowAutoRedirect = false, CookieContainer = new CookieContainer() });
    readonly ConditionalWeakTable<WebView, State> states = new ConditionalWeakTable<WebView, State>();
    readonly UiLoop ui;

    public Browser(UiLoop ui) { this.ui = ui; }

    public string Address(WebView view) => states.TryGetValue(view, out var s) && s.Url != null ? s.Url : (view.Source as UrlWebViewSource)?.Url;

    /// <summary>The page's GET form as an address with its filled fields, then the names of all its fields.</summary>
    public string Form(WebView view) => states.TryGetValue(view, out var s) ? s.Form : null;

    static string ReadForm(string html, string url)
    {
        var form = Regex.Match(html, "<form[^>]*action=\"([^\"]*)\"[^>]*>(.*?)</form>", RegexOptions.Singleline | RegexOptions.IgnoreCase);
        if (!form.Success) return null;
        var inputs = Regex.Matches(form.Groups[2].Value, "<input[^>]*name=\"([^\"]*)\"(?:[^>]*value=\"([^\"]*)\")?", RegexOptions.IgnoreCase);
        var filled = inputs.Where(i => i.Groups[2].Value != "").Select(i => i.Groups[1].Value + "=" + Uri.EscapeDataString(WebUtility.HtmlDecode(i.Groups[2].Value)));
        var action = new Uri(new Uri(url), WebUtility.HtmlDecode(form.Groups[1].Value)).AbsoluteUri;
        return action + "?" + string.Join("&", filled) + " fields: " + string.Join(", ", inputs.Select(i => i.Groups[1].Value));
    }

    /// <summary>Starts following a web view: from now on each Source the app sets is loaded.</summary>
    public void Watch(WebView view)
    {
        if (states.TryGetValue(view, out _)) return;
        states.Add(view, new State());
        view.PropertyChanged += (o, e) => { if (e.PropertyName == WebView.SourceProperty.PropertyName) LoadSource(view); };
        LoadSource(view);
    }

    void LoadSource(WebView view)
    {
        if (view.Source is UrlWebViewSource u && !string.IsNullOrEmpty(u.Url))
            ui.Post(() => Go(view, u.Url));
    }

    public async void Go(WebView view, string url)
    {
        Watch(view);
        var state = states.GetOrCreateValue(view);
        var generation = ++state.Generation;
        var controller = (IWebViewController)view;
        for (var hop = 0; hop < 20 && generation == state.Generation; hop++)
        {
            var source = new UrlWebViewSource { Url = url };
            var navigating = new WebNavigatingEventArgs(WebNavigationEvent.NewPage, source, url);
            controller.SendNavigating(navigating);
            if (navigating.Cancel || generation != state.Generation) return;
            state.Url = url;
            state.Form = null;
            var result = WebNavigationResult.Success;
            Uri next = null;
            if (url.StartsWith("http://", StringComparison.OrdinalIgnoreCase) || url.StartsWith("https://", StringComparison.OrdinalIgnoreCase))
            {
                try
                {
                    var request = new HttpRequestMessage(HttpMethod.Get, url);
                    request.Headers.Accept.ParseAdd("text/html");
                    using (var response = await http.SendAsync(request))
                    {
                        state.Form = ReadForm(await response.Content.ReadAsStringAsync(), url);
                        var code = (int)response.StatusCode;
                        if (code >= 300 && code < 400 && response.Headers.Location != null)
                            next = response.Headers.Location.IsAbsoluteUri ? response.Headers.Location : new Uri(new Uri(url), response.Headers.Location);
                    }
                }
                catch (HttpRequestException) { result = WebNavigationResult.Failure; }
                if (generation != state.Generation) return;
            }
            controller.SendNavigated(new WebNavigatedEventArgs(WebNavigationEvent.NewPage, source, url, result));
            if (next == null) return;
            url = next.IsAbsoluteUri && next.Scheme.StartsWith("http") ? next.AbsoluteUri : next.OriginalString;
        }
    }
}
