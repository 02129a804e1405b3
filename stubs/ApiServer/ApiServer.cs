// Stand-in for the cash-management web service behind ApplicationParameters.BaseCashManagerApiUrl,
// which can't be had here. It serves what the clients in 003 call: token and QR sign-in, the web
// sign-in pages the login web views walk, company files, the account, document lists and details,
// uploads with a delayed recognition, transmission, dashboard sums, suppliers and customers, page
// images and the help page. ASP.NET Core on the SDK's shared framework, bound to 127.0.0.1, with the
// data in memory (Store, seeded from seed.json beside it).
//   In-process: using (var server = ApiServerHost.Start()) { ... server.BaseUrl ... }
//   Alone:      dotnet run --project stubs/ApiServer -- --port 5080 [--recognition-ms 4000] [--seed file]
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Microsoft.AspNetCore.Builder;
using Microsoft.AspNetCore.Hosting;
using Microsoft.AspNetCore.Http;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;

namespace Acquisition.ApiStandIn;

public static class ApiServerHost
{
    /// <summary>Starts the server on 127.0.0.1:port (0: a free port), seeded from seedPath
    /// (default: seed.json beside this assembly).</summary>
    public static ApiServer Start(int port = 0, string seedPath = null) => new ApiServer(port, seedPath);

    public static int Main(string[] args)
    {
        int port = 5080, recognitionMs = 4000;
        string seed = null;
        for (int i = 0; i + 1 < args.Length; i++)
        {
            if (args[i] == "--port") port = int.Parse(args[++i]);
            else if (args[i] == "--recognition-ms") recognitionMs = int.Parse(args[++i]);
            else if (args[i] == "--seed") seed = args[++i];
        }
        using (var server = Start(port, seed))
        {
            server.RecognitionDelay = TimeSpan.FromMilliseconds(recognitionMs);
            server.Log = Console.WriteLine;
            var user = server.Store.Users[0];
            Console.WriteLine("API server stand-in listening on " + server.BaseUrl);
            Console.WriteLine($"user {user.Email}, password {user.Password}, QR code {user.Qr}, company files {string.Join(", ", user.Dossiers.Select(d => d.Code))}");
            Console.WriteLine("Ctrl+C stops it.");
            var stop = new ManualResetEventSlim();
            Console.CancelKeyPress += (s, e) => { e.Cancel = true; stop.Set(); };
            stop.Wait();
        }
        return 0;
    }
}

public sealed class ApiServer : IDisposable
{
    /// <summary>The app's sign-in callback; the token follows as "#t=&lt;token&gt;".</summary>
    public const string Callback = "acquisition://host/login";
    const string WebCookie = "websession";
    readonly WebApplication _app;
    readonly CancellationTokenSource _stop = new CancellationTokenSource();

    /// <summary>"http://127.0.0.1:PORT/", with the trailing slash the clients expect.</summary>
    public string BaseUrl { get; }
    public Store Store { get; }
    /// <summary>Time from upload to recognition (status 0, then 1 halfway, then 3).</summary>
    public TimeSpan RecognitionDelay { get; set; } = TimeSpan.FromSeconds(4);
    public TimeSpan TokenLifetime { get; set; } = TimeSpan.FromDays(14);
    /// <summary>Gets one line per request when set.</summary>
    public Action<string> Log { get; set; }
    /// <summary>The page image of seeded documents: a small grey-scale PNG of an invoice page.</summary>
    public static readonly byte[] PageImage = MakePageImage(124, 175);

    public ApiServer(int port = 0, string seedPath = null)
    {
        var dir = Path.GetDirectoryName(typeof(ApiServer).Assembly.Location);
        Store = Store.Load(seedPath ?? Path.Combine(dir, "seed.json"));
        var builder = WebApplication.CreateSlimBuilder(new WebApplicationOptions { ContentRootPath = dir, Args = new string[0] });
        builder.Logging.ClearProviders();
        builder.Services.AddSingleton<IHostLifetime, QuietLifetime>();
        builder.WebHost.ConfigureKestrel(k => { k.Limits.MaxRequestBodySize = 200_000_000; k.Listen(IPAddress.Loopback, port); });
        _app = builder.Build();
        ((IApplicationBuilder)_app).Run(Handle);
        _app.StartAsync().GetAwaiter().GetResult();
        BaseUrl = _app.Urls.First().TrimEnd('/') + "/";
    }

    public void Dispose()
    {
        _stop.Cancel();
        _app.StopAsync().GetAwaiter().GetResult();
        _app.DisposeAsync().AsTask().GetAwaiter().GetResult();
    }

    #region Dispatch
    async Task Handle(HttpContext c)
    {
        // Empty segments are dropped, so "//doc/..." (as the app builds page images) works.
        var raw = c.Request.Path.Value.Split('/', StringSplitOptions.RemoveEmptyEntries).Select(Uri.UnescapeDataString).ToArray();
        try { await Route(c, raw, raw.Select(x => x.ToLowerInvariant()).ToArray()); }
        catch (Exception ex) when (!c.Response.HasStarted) { await Send(c, 400, new { success = false, message = ex.Message }); }
        Log?.Invoke($"{c.Request.Method} {c.Request.Path}{c.Request.QueryString} -> {c.Response.StatusCode}");
    }

    Task Route(HttpContext c, string[] raw, string[] s)
    {
        var m = c.Request.Method.ToUpperInvariant();
        switch (string.Join("/", s))
        {
            case "": return Portal(c, true);
            case "token": return m == "POST" ? TokenGrant(c) : Send(c, 405, new { message = "POST only" });
            case "connect/authorize": return Portal(c, false);
            case "account/login": return SignIn(c);
            case "account/signedin": return SignedIn(c);
            case "account/logout": return SignOut(c);
            case "home/helppage": return Html(c, 200, "Help", "<p>Photograph or import your invoices, check what recognition found, then transmit them.</p><p>Questions: support@service.example</p>");
            case "mobileredirect": return MobileRedirect(c);
        }
        if (s[0] == "doc" && s.Length == 5) return PageImageOf(c, raw);
        if (s[0] == "api") return Api(c, m, raw, s);
        return Send(c, 404, new { message = "No such address" });
    }

    static bool Is(string[] s, params string[] start) => s.Length >= start.Length && start.Select((x, i) => x == null || x == s[i]).All(b => b);

    async Task Api(HttpContext c, string m, string[] raw, string[] s)
    {
        if (s.Length == 6 && Is(s, "api", "v2", "account", "validate", "qr"))
        {
            Session q = null;
            lock (Store.Sync) { var u = Store.UserByQr(raw[5]); if (u != null) q = Store.Issue(u, null, TokenLifetime); }
            await (q == null ? Send(c, 400, Error("unknown QR code")) : Send(c, 200, AuthToken(q)));
            return;
        }
        var session = Authenticate(c);
        if (session == null) { await Send(c, 401, new { message = "Authorization has been denied for this request." }); return; }
        // The data are the session's company file's; the user account and the file list the user's.
        var owner = session.Dossier;
        int code = 200;
        string json = null;
        void Reply(object o, int status = 200) { json = JsonSerializer.Serialize(o, Store.Json); code = status; }
        object Wrapped(object data, bool ok = true, string message = null) => new { data, success = ok, message, metaData = (object)null };
        bool isId = s.Length > 0 && int.TryParse(s[s.Length - 1], out _);
        int id = isId ? int.Parse(s[s.Length - 1]) : 0;

        if (s.Length == 3 && Is(s, "api", "account") && (m == "GET" || m == "PUT"))
        {
            var body = m == "PUT" ? await Body(c) as JsonObject : null;
            lock (Store.Sync)
            {
                var acc = Store.Dossier(owner).Account;
                foreach (var p in body?.ToList() ?? new List<KeyValuePair<string, JsonNode>>())
                    if (!string.Equals(p.Key, "id", StringComparison.OrdinalIgnoreCase)) SetProp(acc, p.Key, p.Value?.DeepClone());
                Reply(Wrapped(acc));
            }
        }
        else if (s.Length == 2 && Is(s, "api", "useraccount") && m == "GET")
        {
            lock (Store.Sync)
            {
                var u = Store.User(session.Email);
                var profile = (JsonObject)u.Profile.DeepClone();
                var dossier = u.Dossiers.FirstOrDefault(d => d.Code == session.Dossier);
                if (dossier != null) profile["company"] = dossier.Name;
                Reply(new JsonObject { ["account"] = profile, ["parameter"] = u.Parameter.DeepClone() });
            }
        }
        else if (s.Length == 4 && Is(s, "api", "service", null, "multidossier"))
        {
            // Filter properties: "search" (or "query", "name", "code", "ewsIdent"): in name, ewsIdent, code.
            var email = Prop(await Body(c) as JsonObject, "EmailUser");
            if (email != null && !string.Equals(email, session.Email, StringComparison.OrdinalIgnoreCase)) Reply(new { message = "Not this user's company files" }, 403);
            else lock (Store.Sync) Reply(PageOf(Store.DossierList(session.Email, FilterValue(c, "search", "query", "name", "code", "ewsIdent")), c));
        }
        else if (s.Length == 4 && Is(s, "api", "v2", "documents") && !isId && m == "GET")
        {
            if (s[3] != "purchases" && s[3] != "sales" && s[3] != "others") Reply(new { message = "Unknown document type" }, 404);
            else
            {
                // Filter keys: "searchText"; "docDate" = "import,dd/MM/yyyy,dd/MM/yyyy", whole days.
                var range = (FilterValue(c, "docDate") ?? "").Split(',');
                DateTime? from = range.Length >= 3 ? Day(range[1]) : null, to = range.Length >= 3 ? Day(range[2]) : null;
                lock (Store.Sync) Reply(PageOf(Store.DocumentList(owner, s[3], FilterValue(c, "searchText", "search", "query"), from, to), c));
            }
        }
        else if (s.Length == 4 && Is(s, "api", "v2", "documents") && isId)
        {
            var body = m == "PUT" ? await Body(c) as JsonObject : null;
            lock (Store.Sync)
            {
                var d = Store.Document(owner, id);
                if (d == null) Reply(new { message = "Unknown document" }, 404);
                else if (m == "GET") Reply(d);
                else if (body != null) Reply(Store.UpdateDocument(d, body));
                else if (m == "DELETE" && d.DocStatus >= 5) Reply(new { message = "A transmitted document cannot be deleted" }, 400);
                else if (m == "DELETE") { Store.Documents.Remove(d); Reply(d); }
                else Reply(new { message = "Expected a document" }, 400);
            }
        }
        else if (s.Length == 4 && Is(s, "api", "box", "upload") && m == "POST")
        {
            var kind = s[3];
            var form = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : null;
            var file = form?.Files.GetFile("file") ?? form?.Files.FirstOrDefault();
            if (kind != "purchases" && kind != "sales" && kind != "others") Reply(new { message = "Unknown document type" }, 400);
            else if (file == null || file.Length == 0) Reply(new { message = "No file" }, 400);
            else
            {
                var bytes = new MemoryStream();
                await file.CopyToAsync(bytes);
                DocRecord d;
                lock (Store.Sync) Reply(d = Store.AddUpload(owner, kind, Path.GetFileName(file.FileName ?? "image.jpg"), form["category"], bytes.ToArray()));
                _ = RecognizeLater(d.Id);
            }
        }
        else if (s.Length == 4 && Is(s, "api", "documents", "transmit") && m == "POST")
        {
            var ids = (await Body(c) as JsonArray)?.Select(x => int.Parse(x.ToString())).ToList();
            if (ids == null) Reply(new { message = "Expected a list of document ids" }, 400);
            else lock (Store.Sync)
            {
                var error = Store.Transmit(owner, ids);
                if (error == null) Reply("OK"); else Reply(new { message = error }, 400);
            }
        }
        else if (Is(s, "api", "v2", "dashboard") && m == "GET")
        {
            var what = string.Join("/", s.Skip(3));
            var kind = what == "amountdue/supplier" || what == "turnover/purchases" ? "purchases"
                : what == "amountdue/customer" || what == "turnover/sales" ? "sales" : null;
            lock (Store.Sync)
            {
                if (what == "documentsbystatus") Reply(Wrapped(Store.DocumentsByStatus(owner)));
                else if (kind != null && s[3] == "amountdue") Reply(Wrapped(Store.AmountDue(owner, kind)));
                else if (kind != null) Reply(Wrapped(Store.Turnover(owner, kind)));
                else Reply(new { message = "Unknown summary" }, 404);
            }
        }
        else if (s.Length == 2 && Is(s, "api", "suppliers") && m == "GET")
        {
            // Filter properties: "type" ("1" suppliers, "2" customers, "0" or none both) and
            // "search" (or "query", "name"): in name, city, SIREN, email, customer code.
            int.TryParse(FilterValue(c, "type"), out var type);
            lock (Store.Sync) Reply(PageOf(Store.SupplierList(owner, type, FilterValue(c, "search", "query", "name")), c));
        }
        else if (Is(s, "api", "suppliers") && (s.Length == 2 || isId && s.Length == 3) && (m == "PUT" || m == "POST"))
        {
            var body = await Body(c) as JsonObject;
            lock (Store.Sync)
            {
                var sup = body == null ? null : Store.SaveSupplier(owner, s.Length == 3 ? id : (int?)null, body);
                if (body == null) Reply(new { message = "Expected a supplier" }, 400);
                else if (sup == null) Reply(new { message = "Unknown supplier" }, 404);
                else if (string.IsNullOrWhiteSpace(sup.Name)) { Store.Suppliers.Remove(sup); Reply(new { message = "The name is required" }, 400); }
                else Reply(sup);
            }
        }
        else if (s.Length == 3 && Is(s, "api", "suppliers") && isId && m == "DELETE")
        {
            lock (Store.Sync)
            {
                var sup = Store.Supplier(owner, id);
                var used = Store.Documents.Count(d => d.Owner == owner && d.SupplierId == id);
                if (sup == null) Reply(Wrapped(null, false, "Unknown supplier"), 404);
                else if (used > 0) Reply(Wrapped(sup, false, $"Used by {used} documents"));
                else { Store.Suppliers.Remove(sup); Reply(Wrapped(sup)); }
            }
        }
        else Reply(new { message = "No such address" }, 404);
        await SendJson(c, code, json);
    }
    #endregion

    #region Sign-in
    /// <summary>Bearer token, else the atkn query parameter.</summary>
    Session Authenticate(HttpContext c)
    {
        var h = c.Request.Headers.Authorization.ToString();
        var token = h.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase) ? h.Substring(7).Trim() : null;
        if (string.IsNullOrEmpty(token)) token = c.Request.Query["atkn"];
        lock (Store.Sync) return Store.ByAccess(token);
    }

    static object Error(string description) => new { error = "invalid_grant", error_description = description };

    static JsonObject AuthToken(Session s) => new JsonObject
    {
        ["access_token"] = s.Access, ["refresh_token"] = s.Refresh, ["token_type"] = "bearer",
        ["expires_in"] = (int)(s.Expires - s.Issued).TotalSeconds, ["userName"] = s.Email,
        [".issued"] = s.Issued.ToString("R"), [".expires"] = s.Expires.ToString("R")
    };

    /// <summary>grant_type=password (username, password) or refresh_token (refresh_token, which is
    /// used up); 400 otherwise. The session keeps its company file across a refresh.</summary>
    async Task TokenGrant(HttpContext c)
    {
        var f = c.Request.HasFormContentType ? await c.Request.ReadFormAsync() : FormCollection.Empty;
        string grant = f["grant_type"];
        Session s = null;
        lock (Store.Sync)
        {
            if (grant == "refresh_token")
            {
                var old = Store.TakeRefresh(f["refresh_token"]);
                if (old != null) s = Store.Issue(Store.User(old.Email), Store.Dossier(old.Dossier), TokenLifetime);
            }
            else if (grant == "password" || string.IsNullOrEmpty(grant))
            {
                var u = Store.User(f["username"]);
                if (u != null && u.Password == f["password"]) s = Store.Issue(u, null, TokenLifetime);
            }
        }
        await (s != null ? Send(c, 200, AuthToken(s))
            : Send(c, 400, Error(grant == "refresh_token" ? "The refresh token is invalid." : "The user name or password is incorrect.")));
    }

    /// <summary>
    /// Opens a company file. From AccountManager.LoginMultiDossier (JSON content type or a bearer
    /// header): the AuthToken for it. From a web view: a redirect to the callback with its token,
    /// the user known by atkn or the web session cookie, else a redirect to the sign-in form that
    /// comes back here. Unknown code, or not the user's: 400.
    /// </summary>
    async Task MobileRedirect(HttpContext c)
    {
        string code = c.Request.Query["p"];
        var api = (c.Request.ContentType ?? "").Contains("json") || c.Request.Headers.Authorization.ToString().StartsWith("Bearer", StringComparison.OrdinalIgnoreCase);
        var auth = Authenticate(c);
        DossierRecord d;
        string email;
        Session s = null;
        lock (Store.Sync)
        {
            d = Store.Dossier(code);
            email = auth?.Email ?? (api ? null : Store.WebUser(c.Request.Cookies[WebCookie]));
            if (d != null && email != null && string.Equals(d.Owner, email, StringComparison.OrdinalIgnoreCase))
                s = Store.Issue(Store.User(email), d, TokenLifetime);
        }
        if (email == null && d != null)
            await (api ? Send(c, 401, new { message = "Authorization has been denied for this request." }) : Redirect(c, SignInUrl(c, "mobileredirect?p=" + Uri.EscapeDataString(code))));
        else if (s == null)
            await (api ? Send(c, 400, Error("Unknown company file")) : Html(c, 400, "Unknown company file", "<p>This company file can't be opened.</p>"));
        else
            await (api ? Send(c, 200, AuthToken(s)) : Redirect(c, Callback + "#t=" + s.Access));
    }

    static string Base(HttpContext c) => c.Request.Scheme + "://" + c.Request.Host + "/";
    static string SignInUrl(HttpContext c, string ret) => Base(c) + "Account/Login?returnUrl=" + Uri.EscapeDataString(ret ?? "");
    string WebUser(HttpContext c) { lock (Store.Sync) return Store.WebUser(c.Request.Cookies[WebCookie]); }

    /// <summary>The portal root redirects to the authorize address, which shows the sign-in form;
    /// both go straight on to the token while the web session is open.</summary>
    Task Portal(HttpContext c, bool root)
    {
        var email = WebUser(c);
        if (email != null) return Redirect(c, SignedInUrl(c, email, null, null));
        return root ? Redirect(c, Base(c) + "connect/authorize?client_id=mobile&redirect_uri=" + Uri.EscapeDataString(Callback) + "&response_mode=form_post&response_type=code&scope=openid")
            : SignInForm(c, c.Request.Query["login_hint"], "", null);
    }

    /// <summary>Account/Login: the form (prefilled with login_hint), or, with username and password
    /// (the form is sent as a GET), a web session cookie and a redirect to account/signedin?u=.</summary>
    Task SignIn(HttpContext c)
    {
        var q = c.Request.Query;
        string user = q["username"], ret = q["returnUrl"];
        if (!q.ContainsKey("username")) return SignInForm(c, q["login_hint"], ret, null);
        string cookie = null, once = null, email = null;
        lock (Store.Sync)
        {
            var u = Store.User(user);
            if (u != null && u.Password == q["password"]) { email = u.Email; cookie = Store.OpenWebSession(email); once = Store.OneTimeCode(email); }
        }
        if (email == null) return SignInForm(c, user, ret, "The email or password is incorrect.");
        c.Response.Cookies.Append(WebCookie, cookie, new CookieOptions { HttpOnly = true, Path = "/" });
        return Redirect(c, SignedInUrl(c, email, once, ret));
    }

    /// <summary>The address carrying u=&lt;email&gt;; c= is a one-time code, so that a web view
    /// without cookies gets through too.</summary>
    static string SignedInUrl(HttpContext c, string email, string once, string ret) =>
        Base(c) + "account/signedin?u=" + Uri.EscapeDataString(email) + (once == null ? "" : "&c=" + once)
        + (string.IsNullOrEmpty(ret) ? "" : "&returnUrl=" + Uri.EscapeDataString(ret));

    /// <summary>Redirects to the callback with a new token (the user's first company file), or to
    /// the local returnUrl with atkn=&lt;token&gt; added.</summary>
    Task SignedIn(HttpContext c)
    {
        string ret = c.Request.Query["returnUrl"];
        Session s = null;
        lock (Store.Sync)
        {
            var email = Store.TakeOneTimeCode(c.Request.Query["c"]) ?? Store.WebUser(c.Request.Cookies[WebCookie]);
            if (email != null) s = Store.Issue(Store.User(email), null, TokenLifetime);
        }
        if (s == null) return Redirect(c, SignInUrl(c, ret));
        if (!string.IsNullOrEmpty(ret) && !ret.Contains("://") && !ret.StartsWith("//"))
            return Redirect(c, Base(c) + ret.TrimStart('/') + (ret.Contains("?") ? "&" : "?") + "atkn=" + s.Access);
        return Redirect(c, Callback + "#t=" + s.Access);
    }

    Task SignOut(HttpContext c)
    {
        lock (Store.Sync) Store.CloseWebSession(c.Request.Cookies[WebCookie]);
        c.Response.Cookies.Delete(WebCookie);
        return Html(c, 200, "Signed out", "<p>You are signed out.</p><p><a href=\"" + Base(c) + "\">Sign in</a></p>");
    }

    static Task SignInForm(HttpContext c, string email, string ret, string error) => Html(c, 200, "Sign in",
        (error == null ? "" : "<p class=\"error\">" + WebUtility.HtmlEncode(error) + "</p>")
        + "<form method=\"get\" action=\"" + Base(c) + "Account/Login\">"
        + "<input type=\"hidden\" name=\"returnUrl\" value=\"" + WebUtility.HtmlEncode(ret ?? "") + "\">"
        + "<p><label>Email <input type=\"email\" name=\"username\" value=\"" + WebUtility.HtmlEncode(email ?? "") + "\"></label></p>"
        + "<p><label>Password <input type=\"password\" name=\"password\"></label></p>"
        + "<p><button type=\"submit\">Sign in</button></p></form>");
    #endregion

    #region Helpers
    async Task RecognizeLater(int id)
    {
        try
        {
            var half = TimeSpan.FromTicks(RecognitionDelay.Ticks / 2);
            await Task.Delay(half, _stop.Token);
            lock (Store.Sync)
            {
                var d = Store.Documents.FirstOrDefault(x => x.Id == id);
                if (d == null || d.DocStatus != 0) return;
                d.DocStatus = 1; d.Progress = 50;
            }
            await Task.Delay(RecognitionDelay - half, _stop.Token);
            lock (Store.Sync)
            {
                var d = Store.Documents.FirstOrDefault(x => x.Id == id);
                if (d != null && d.DocStatus == 1) Store.Recognize(d);
            }
        }
        catch (OperationCanceledException) { }
    }

    Task PageImageOf(HttpContext c, string[] raw)
    {
        var auth = Authenticate(c);
        if (auth == null) return Send(c, 401, new { message = "Authorization has been denied for this request." });
        byte[] image = null;
        lock (Store.Sync)
        {
            var d = Store.Documents.FirstOrDefault(x => x.Owner == auth.Dossier && string.Equals(x.Guid, raw[1], StringComparison.OrdinalIgnoreCase) && x.Doc == raw[2]);
            if (d != null && int.TryParse(raw[3], out var n) && d.Pages.Any(p => p.Number == n))
                image = d.Images.TryGetValue(n, out var b) ? b : PageImage;
        }
        if (image == null) return Send(c, 404, new { message = "No such page" });
        c.Response.ContentType = image.Length > 3 && image[0] == 0x89 && image[1] == (byte)'P' ? "image/png" : "image/jpeg";
        return c.Response.Body.WriteAsync(image, 0, image.Length);
    }

    /// <summary>page (1 when absent), start (from page when absent), limit (20 when absent), total
    /// and the slice, as DataList reads them.</summary>
    static object PageOf<T>(List<T> all, HttpContext c)
    {
        var q = QueryBeforeFilter(c);
        int limit = Math.Clamp(Num(q, "limit") ?? 20, 1, 1000), page = Math.Max(Num(q, "page") ?? 1, 1);
        int start = Math.Max(Num(q, "start") ?? (page - 1) * limit, 0);
        return new { page, limit, start, total = all.Count, data = all.Skip(start).Take(limit).ToList() };
    }

    // The clients append the query unescaped, with filter=<JSON> last: it is read raw and
    // tolerantly (to the end of its JSON), the other parameters from what comes before it.
    static readonly Regex FilterStart = new Regex("(?:^|[?&])filter=", RegexOptions.IgnoreCase);
    static string QueryBeforeFilter(HttpContext c)
    {
        var raw = c.Request.QueryString.Value ?? "";
        var m = FilterStart.Match(raw);
        return m.Success ? raw.Substring(0, m.Index) : raw;
    }

    static int? Num(string query, string name)
    {
        var m = Regex.Match(query, "(?:^|[?&])" + name + "=(\\d+)", RegexOptions.IgnoreCase);
        return m.Success ? int.Parse(m.Groups[1].Value) : (int?)null;
    }

    /// <summary>The value of the first filter entry named (property/Key, without case) as one of
    /// names; entries are {"property":..,"value":..} or {"Key":..,"Value":..}.</summary>
    static string FilterValue(HttpContext c, params string[] names)
    {
        var raw = c.Request.QueryString.Value ?? "";
        var m = FilterStart.Match(raw);
        if (!m.Success) return null;
        var text = Uri.UnescapeDataString(raw.Substring(m.Index + m.Length));
        JsonArray list;
        try { list = JsonNode.Parse(text.Substring(0, JsonEnd(text))) as JsonArray; } catch (JsonException) { return null; }
        foreach (var name in names)
            foreach (var o in (list ?? new JsonArray()).OfType<JsonObject>())
                if (string.Equals(Prop(o, "property") ?? Prop(o, "key"), name, StringComparison.OrdinalIgnoreCase))
                    return Prop(o, "value");
        return null;
    }

    static int JsonEnd(string t)
    {
        int depth = 0;
        bool str = false;
        for (int i = 0; i < t.Length; i++)
        {
            char ch = t[i];
            if (str) { if (ch == '\\') i++; else if (ch == '"') str = false; }
            else if (ch == '"') str = true;
            else if (ch == '[' || ch == '{') depth++;
            else if ((ch == ']' || ch == '}') && --depth == 0) return i + 1;
        }
        return t.Length;
    }

    static string Prop(JsonObject o, string name) => o?.FirstOrDefault(p => string.Equals(p.Key, name, StringComparison.OrdinalIgnoreCase)).Value?.ToString();

    static void SetProp(JsonObject o, string name, JsonNode value)
    {
        var key = o.Select(p => p.Key).FirstOrDefault(k => string.Equals(k, name, StringComparison.OrdinalIgnoreCase)) ?? name;
        o[key] = value;
    }

    static DateTime? Day(string text) =>
        DateTime.TryParseExact(text.Trim().Replace('.', '/').Replace('-', '/'), new[] { "d/M/yyyy", "yyyy/M/d" },
            System.Globalization.CultureInfo.InvariantCulture, System.Globalization.DateTimeStyles.None, out var d) ? d : (DateTime?)null;

    static async Task<JsonNode> Body(HttpContext c)
    {
        var text = await new StreamReader(c.Request.Body, Encoding.UTF8).ReadToEndAsync();
        return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text);
    }

    static Task Send(HttpContext c, int code, object o) => SendJson(c, code, JsonSerializer.Serialize(o, Store.Json));

    static Task SendJson(HttpContext c, int code, string json)
    {
        c.Response.StatusCode = code;
        c.Response.ContentType = "application/json; charset=utf-8";
        return c.Response.WriteAsync(json);
    }

    static Task Html(HttpContext c, int code, string title, string body)
    {
        c.Response.StatusCode = code;
        c.Response.ContentType = "text/html; charset=utf-8";
        return c.Response.WriteAsync("<!DOCTYPE html><html><head><meta charset=\"utf-8\"><meta name=\"viewport\" content=\"width=device-width, initial-scale=1\"><title>"
            + title + "</title></head><body><h1>" + title + "</h1>" + body + "</body></html>");
    }

    static Task Redirect(HttpContext c, string url)
    {
        c.Response.StatusCode = 302;
        c.Response.Headers.Location = url;
        return Task.CompletedTask;
    }

    /// <summary>A grey-scale PNG of an invoice-like page: border, heading, text lines, total.</summary>
    static byte[] MakePageImage(int w, int h)
    {
        var rows = new byte[(w + 1) * h];
        for (int y = 0; y < h; y++)
            for (int x = 0; x < w; x++)
            {
                bool border = x == 0 || y == 0 || x == w - 1 || y == h - 1;
                bool dark = (y >= 10 && y < 22 && x >= 10 && x < w / 2) || (y >= h - 22 && y < h - 12 && x >= w - 50 && x < w - 10);
                bool line = y >= 34 && y < h - 30 && (y - 34) % 10 < 3 && x >= 10 && x < w - 10 - y * 7 % 40;
                rows[y * (w + 1) + 1 + x] = (byte)(border ? 120 : dark ? 40 : line ? 170 : 255);
            }
        var zipped = new MemoryStream();
        using (var z = new ZLibStream(zipped, CompressionLevel.Optimal, true)) z.Write(rows, 0, rows.Length);
        var header = new byte[13];
        BigEndian(header, 0, w); BigEndian(header, 4, h); header[8] = 8; // 8 bits, grey
        var png = new MemoryStream();
        png.Write(new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 });
        Chunk(png, "IHDR", header); Chunk(png, "IDAT", zipped.ToArray()); Chunk(png, "IEND", new byte[0]);
        return png.ToArray();
    }

    static void Chunk(Stream s, string type, byte[] data)
    {
        var buf = new byte[4];
        BigEndian(buf, 0, data.Length); s.Write(buf);
        var typed = Encoding.ASCII.GetBytes(type).Concat(data).ToArray();
        s.Write(typed);
        uint crc = 0xFFFFFFFF;
        foreach (var b in typed) { crc ^= b; for (int k = 0; k < 8; k++) crc = (crc & 1) != 0 ? 0xEDB88320 ^ (crc >> 1) : crc >> 1; }
        BigEndian(buf, 0, (int)~crc); s.Write(buf);
    }

    static void BigEndian(byte[] b, int at, int v) { b[at] = (byte)(v >> 24); b[at + 1] = (byte)(v >> 16); b[at + 2] = (byte)(v >> 8); b[at + 3] = (byte)v; }

    /// <summary>No console hooks in-process: the host program keeps its own Ctrl+C and SIGTERM.</summary>
    sealed class QuietLifetime : IHostLifetime
    {
        public Task WaitForStartAsync(CancellationToken cancellationToken) => Task.CompletedTask;
        public Task StopAsync(CancellationToken cancellationToken) => Task.CompletedTask;
    }
    #endregion
}
