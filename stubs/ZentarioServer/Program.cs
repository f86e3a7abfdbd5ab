// Stand-in for the OBRORIO store API server (sign-in, store feed, purchase library, billing and
// file downloads), answering every URL that Intel.OBRORIO.DAL.ZentarioAPI calls. It is seeded from
// seed.json beside it and keeps what later calls change in memory. Login is a sign-in stand-in
// for the seeded users; checkout is a billing stand-in that answers unpaid unless a caller has
// set it to pay through POST /stub/billing?pay=true (only tests do).
// Start: dotnet ZentarioServer.dll --urls http://127.0.0.1:5080
using System.Text.Json;
using System.Text.Json.Nodes;

var app = WebApplication.Create(args);
var seed = JsonNode.Parse(File.ReadAllText(Path.Combine(AppContext.BaseDirectory, "seed.json")));
var users = seed["users"].AsArray().Select(u => u.AsObject()).ToDictionary(u => (string)u["msisdn"]);
var items = seed["items"].AsArray().Select(i => i.AsObject()).ToList();
var library = seed["library"].AsArray().Select(l => l.AsObject()).ToList();
var sessions = new Dictionary<string, string>();
var downloads = new Dictionary<string, int>();
var checkouts = new Dictionary<string, JsonObject>();
var actions = new List<string>();
var pay = false;
var gate = new object();
var json = new JsonSerializerOptions { PropertyNamingPolicy = null };

// Parameters arrive as the query of a GET or the form of a POST, under the DTO property names.
async Task<Func<string, string>> Read(HttpRequest r)
{
    var form = r.HasFormContentType ? await r.ReadFormAsync() : null;
    return n => (form != null && form.ContainsKey(n) ? form[n] : r.Query[n]).FirstOrDefault();
}
IResult Json(object o) => Results.Json(o, json);
IResult Failed() => Results.Json(new { status = 0, message = "Authentication Failed" }, json, statusCode: 401);
string Digits(string msisdn) => (msisdn ?? "").Replace("+", "").Trim();
JsonObject Item(long id) => items.FirstOrDefault(i => (long)i["id"] == id);
string FileUrl(HttpRequest r, string file) => $"{r.Scheme}://{r.Host}/files/{file}";
int Int(string v, int fallback) => int.TryParse(v, out var n) ? n : fallback;
bool Owns(string msisdn, JsonObject i) => library.Any(l => (string)l["msisdn"] == msisdn && (long)l["itemId"] == (long)i["id"]);
int Bytes(JsonObject i) => (int)new FileInfo(Path.Combine(AppContext.BaseDirectory, "files", (string)i["file"])).Length;
string Size(JsonObject i) => $"{Bytes(i) / 1024.0:0.#} KB";
object Feed(JsonObject i, string msisdn, int rank) => new
{
    id = i["id"].ToString(), author = (string)i["owner"], title = (string)i["name"],
    desc = (string)i["description"], price = (double)i["price"], file_size = Bytes(i),
    image = (string)i["thumbnail"], type = (string)i["category"], item_type = (string)i["mime"],
    currency = (string)i["currency"], ranking = rank, purchased = Owns(msisdn, i)
};
IEnumerable<JsonObject> Store(string storeId) =>
    items.Where(i => string.IsNullOrEmpty(storeId) || storeId == "0" || i["storeId"].ToString() == storeId);

app.MapPost("/rendezvous.Api/signUp", async (HttpRequest r) =>
{
    var p = await Read(r);
    var msisdn = Digits(p("msisdn"));
    lock (gate)
    {
        if (msisdn.Length == 0 || string.IsNullOrEmpty(p("password")) || users.ContainsKey(msisdn))
            return Json(new { msisdn, response = false, state = "recent" });
        users[msisdn] = new JsonObject { ["msisdn"] = msisdn, ["name"] = p("name"), ["email"] = p("email"),
            ["password"] = p("password"), ["mobileNetwork"] = "" };
        return Json(new { msisdn, response = true, state = "new" });
    }
});

app.MapPost("/v1/payments/account/login", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        if (!users.TryGetValue(Digits(p("msisdn")), out var u) || (string)u["password"] != p("password"))
            return Failed();
        var token = Guid.NewGuid().ToString("N");
        sessions[token] = (string)u["msisdn"];
        return Json(new { msisdn = (string)u["msisdn"], sessionToken = token, status = 1, email = (string)u["email"],
            avatarUrl = FileUrl(r, "avatar.png"), mobileNetwork = (string)u["mobileNetwork"], isExistingUser = true });
    }
});

app.MapGet("/rendezvous.Api/getCurrentUser", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        var token = p("session_token") ?? "";
        if (!sessions.TryGetValue(token, out var msisdn) || msisdn != Digits(p("msisdn")))
            return Json(new { response = "false" });
        var u = users[msisdn];
        // Each refresh renews the session under a new token; the old one stays valid.
        token = Guid.NewGuid().ToString("N");
        sessions[token] = msisdn;
        return Json(new { msisdn, sessionToken = token, email = (string)u["email"], avatarUrl = FileUrl(r, "avatar.png"),
            mobileNetwork = (string)u["mobileNetwork"], fullname = (string)u["name"], response = "true" });
    }
});

app.MapPost("/v1/user/account/profile/reset.json", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        var msisdn = Digits(p("msisdn"));
        if (!users.TryGetValue(msisdn, out var u))
            return Json(new { user_msisdn = msisdn, status_code = "404", Event = "failed" });
        if (p("fullName") != null) u["name"] = p("fullName");
        if (p("email") != null) u["email"] = p("email");
        return Json(new { user_msisdn = msisdn, user_email = (string)u["email"], request_id = Guid.NewGuid().ToString("N"),
            Event = "success", status_code = "000" });
    }
});

app.MapPost("/v1/user/account/password/reset.json", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        var msisdn = Digits(p("msisdn"));
        string code = !users.TryGetValue(msisdn, out var u) ? "404"
            : (string)u["password"] != p("oldPassword") ? "401"
            : string.IsNullOrEmpty(p("newPassword")) || p("newPassword") != p("confirmPassword") ? "400" : "000";
        if (code == "000") u["password"] = p("newPassword");
        return Json(new { user_msisdn = msisdn, request_id = Guid.NewGuid().ToString("N"),
            Event = code == "000" ? "success" : "failed", status_code = code });
    }
});

app.MapPost("/rendezvous.Api/forgotPass", async (HttpRequest r) =>
{
    var msisdn = Digits((await Read(r))("msisdn"));
    lock (gate) return Json(new { msisdn, response = users.ContainsKey(msisdn) });
});

// Recommendations are the store's items the user does not own yet; the popular feed orders the
// store by downloads; the mock feed is the store as it is.
app.MapGet("/rendezvous.Rendezvous/feed", async (HttpRequest r) =>
{
    var p = await Read(r);
    var msisdn = Digits(p("msisdn"));
    lock (gate)
        return Json(Store(p("storeId")).Where(i => !Owns(msisdn, i)).Select((i, n) => Feed(i, msisdn, n + 1))
            .Take(Int(p("max"), 10)).ToList());
});

app.MapGet("/rendezvous.Rendezvous/popularFeed", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
        return Json(Store(p("storeId"))
            .OrderByDescending(i => downloads.Where(d => d.Key.EndsWith("/" + i["id"])).Sum(d => d.Value))
            .Select((i, n) => Feed(i, Digits(p("msisdn")), n + 1)).Take(Int(p("max"), 10)).ToList());
});

app.MapGet("/rendezvous.Rendezvous/mockfeed", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
        return Json(Store(p("storeId")).Select((i, n) => Feed(i, Digits(p("msisdn")), n + 1)).Take(Int(p("max"), 10)).ToList());
});

app.MapGet("/rendezvous.rendezvous/search", async (HttpRequest r) =>
{
    var p = await Read(r);
    var q = (p("query") ?? "").ToLowerInvariant();
    int? minage = int.TryParse(p("minage"), out var mn) ? mn : null, maxage = int.TryParse(p("maxage"), out var mx) ? mx : null;
    lock (gate)
        return Json(Store(p("storeId"))
            .Where(i => $"{i["name"]} {i["description"]} {i["tags"]}".ToLowerInvariant().Contains(q))
            .Where(i => minage == null || !int.TryParse(((string)i["ageRange"]).Split('-')[1], out var max) || max >= minage)
            .Where(i => maxage == null || int.Parse(((string)i["ageRange"]).Split('-')[0]) <= maxage)
            .Select((i, n) => Feed(i, Digits(p("msisdn")), n + 1)).Take(Int(p("max"), 50)).ToList());
});

app.MapGet("/v1/api/rmcs/transaction/history", async (HttpRequest r) =>
{
    var p = await Read(r);
    var msisdn = Digits(p("msisdn"));
    int limit = Int(p("limit"), 100), page = Math.Max(1, Int(p("page"), 1));
    lock (gate)
    {
        var owned = library.Where(l => (string)l["msisdn"] == msisdn)
            .Select(l => (l, i: Item((long)l["itemId"])))
            .Where(x => string.IsNullOrEmpty(p("searchBy")) || ((string)x.i["mime"]).Contains(p("searchBy")) || ((string)x.i["file"]).Contains(p("searchBy")))
            .ToList();
        return Json(new
        {
            item_count = owned.Count,
            items = owned.Skip((page - 1) * limit).Take(limit).Select(x => new
            {
                item_id = (long)x.i["id"], item_category = (string)x.i["category"], item_category_id = (int)x.i["categoryId"],
                name = (string)x.i["name"], description = (string)x.i["description"], msisdn,
                transaction_reference = (string)x.l["claimCode"], currency = (string)x.i["currency"], price = (double)x.i["price"],
                log_date = (string)x.l["date"], billed = true, complete = true, date_completed = (string)x.l["date"],
                owner = (string)x.i["owner"], url = FileUrl(r, (string)x.i["file"]), store = "OBRORIO",
                claim_code = (string)x.l["claimCode"], item_type = (int)x.i["type"], item_mime_type = (string)x.i["mime"],
                file_size = Size(x.i), item_tags = (string)x.i["tags"], age_range = (string)x.i["ageRange"],
                is_new = false,
                image = new { thumbnail = FileUrl(r, (string)x.i["thumbnail"]), big = FileUrl(r, (string)x.i["thumbnail"]),
                    thumbnail_mime_type = "image/png" }
            }).ToList()
        });
    }
});

app.MapGet("/v1/api/rmcs/store/categories", () =>
    Json(new { categories = seed["categories"].AsArray().Select(c => new { category = new { id = (int)c["id"],
        title = (string)c["title"], genres = c["genres"].AsArray().Select(g => new { genre = new { id = (int)g["id"], title = (string)g["title"] } }).ToList() } }).ToList() }));

app.MapGet("/v1/api/rmcs/transaction/count", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        downloads.TryGetValue(Digits(p("msisdn")) + "/" + p("itemId"), out var count);
        return Json(new { status = true, downloadCount = count, itemId = p("itemId") });
    }
});

app.MapGet("/rndvu/logaction", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        if (!users.ContainsKey(Digits(p("msisdn")))) return Failed();
        actions.Add($"{Digits(p("msisdn"))} {p("itemId")} {p("action")}");
    }
    return Json(new { });
});

app.MapGet("/v1/api/rmcs/item", async (HttpRequest r) =>
{
    var p = await Read(r);
    var i = long.TryParse(p("itemId"), out var id) ? Item(id) : null;
    if (i == null) return Results.Json(new { message = "Item not found" }, json, statusCode: 404);
    return Json(new
    {
        item_id = id, item_category = (string)i["category"], item_category_id = i["categoryId"].ToString(),
        name = (string)i["name"], description = (string)i["description"], currency = (string)i["currency"],
        price = (double)i["price"], owner = (string)i["owner"], url = FileUrl(r, (string)i["file"]), store = "OBRORIO",
        item_mime_type = (string)i["mime"], file_size = Size(i), size = Size(i),
        image = new { thumbnail = FileUrl(r, (string)i["thumbnail"]), big = FileUrl(r, (string)i["thumbnail"]) },
        added_date = "2026-01-01", featured = "false", item_category_code = i["categoryId"].ToString(),
        merchant_id = "1", merchant_name = (string)i["owner"], previews = "", rating = "0", weight = "0"
    });
});

// A checkout opens a transaction under its own token; validating it adds the item to the buyer's
// library only while billing is set to pay, and otherwise answers unpaid.
app.MapPost("/v1/payments/new/checkout/buy", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        var msisdn = Digits(p("msisdn"));
        if (!sessions.TryGetValue(p("sessionToken") ?? "", out var owner) || owner != msisdn) return Failed();
        var token = Guid.NewGuid().ToString("N");
        checkouts[token] = new JsonObject { ["msisdn"] = msisdn, ["itemId"] = long.Parse(p("referenceId") ?? "0") };
        return Json(new { sessionToken = token });
    }
});

app.MapPost("/v1/payments/new/checkout/validate", async (HttpRequest r) =>
{
    var p = await Read(r);
    lock (gate)
    {
        if (!checkouts.TryGetValue(p("sessionToken") ?? "", out var c) || (string)c["msisdn"] != Digits(p("msisdn")))
            return Results.Json(new { status = "unknown" }, json, statusCode: 404);
        if (!pay) return Results.Json(new { status = "unpaid" }, json, statusCode: 402);
        checkouts.Remove(p("sessionToken"));
        library.Add(new JsonObject { ["msisdn"] = c["msisdn"].ToString(), ["itemId"] = (long)c["itemId"],
            ["claimCode"] = "CLM-" + Guid.NewGuid().ToString("N")[..8].ToUpperInvariant(), ["date"] = DateTime.UtcNow.ToString("yyyy-MM-dd") });
        return Json(new { status = "paid" });
    }
});

app.MapPost("/stub/billing", (HttpRequest r) => { pay = r.Query["pay"] == "true"; return Json(new { pay }); });

// Item files and thumbnails; a request that names the user's msisdn counts as that user's download.
app.MapGet("/files/{name}", (HttpRequest r, string name) =>
{
    var path = Path.Combine(AppContext.BaseDirectory, "files", Path.GetFileName(name));
    if (!File.Exists(path)) return Results.NotFound();
    var i = items.FirstOrDefault(x => (string)x["file"] == name);
    var msisdn = Digits(r.Query["msisdn"]);
    if (i != null && msisdn.Length > 0)
        lock (gate) downloads[msisdn + "/" + i["id"]] = downloads.GetValueOrDefault(msisdn + "/" + i["id"]) + 1;
    return Results.File(File.ReadAllBytes(path), i != null ? (string)i["mime"] : "image/png");
});

app.Run();
