// Stands in for the vendor's back-end server: a small loopback HTTP server that answers the
// requests of the program's web client, account manager, analytics sender and headset list
// manager, and serves the files they download (headset lists, update packages); it also stands in
// for the S3 bucket that problem reports are uploaded to. It keeps what it is sent in memory
// (installations, session tokens, users, analytics events, reports) and answers from that
// state and from the files in data/. Accounts start on the free (unpaid) plan; only a test's call
// to POST /test/plan changes a plan. Paths are those of the program's requests (src/BackEnd).
//
// Start: dotnet run --project stubs/Backend -- --urls http://127.0.0.1:<port>
//
// Headers read:
//   X-Installation-Id, X-Installation-Secret  every /api/v1 request except POST /api/v1/installations
//   Authorization: Bearer <session token>     the /api/v1 requests that need a signed-in user
//   Authorization: <stoken>, User-Agent       POST /store (analytics), stored with each event
// Every /api/v1 and /store reply is the envelope
//   { "code": 0|1, "error_code": "...", "message": "...", "http_code": <int>, "req_id": "...", "data": ... }

using System.Net;
using System.Net.Mail;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Nodes;

var builder = WebApplication.CreateBuilder(args);
var app = builder.Build();

var dataDir = Path.Combine(AppContext.BaseDirectory, "data");
JsonNode Load(string name) => JsonNode.Parse(File.ReadAllText(Path.Combine(dataDir, name)));
var profileTemplate = Load("profile.json");
var plans = Load("plans.json");
// The releases offered now; a test may replace them (POST /test/releases).
var releases = Load("versions.json")["releases"].AsArray();
var adminLists = Load("admin_lists.json");
var notifications = Load("notifications.json")["notifications"].AsArray();
var onboardingHtml = File.ReadAllText(Path.Combine(dataDir, "onboarding.html"));
onboardingHtml = onboardingHtml.Substring(onboardingHtml.IndexOf("-->") + 3).TrimStart();
var headsetListsPath = Path.Combine(dataDir, "headset_vc_lists.json");
// The system headset lists file served now; a test may replace it (POST /test/headset-lists).
var headsetLists = File.ReadAllBytes(headsetListsPath);

// Update packages: small files this server writes itself, one per release and architecture.
// They are not installers and carry no signature.
var packageDir = Directory.CreateTempSubdirectory("brirelor-backend-packages-").FullName;
app.Lifetime.ApplicationStopped.Register(() => Directory.Delete(packageDir, true));
string PackageName(string version, string arch) => $"Brirelor-{version}-{arch}.msi";
void WritePackages()
{
    foreach (var release in releases)
    {
        foreach (var arch in new[] { "x64", "x86" })
        {
            var version = (string)release["version"];
            File.WriteAllText(Path.Combine(packageDir, PackageName(version, arch)),
                $"Stand-in update package of Brirelor {version} ({arch}), written by the back-end stand-in. Not an installer.\n");
        }
    }
}
WritePackages();

var state = new ServerState();

#region Helpers

string NewId(int bytes) => Convert.ToHexStringLower(RandomNumberGenerator.GetBytes(bytes));
string BaseUrl(HttpRequest req) => $"{req.Scheme}://{req.Host}";

JsonObject Envelope(int code, string errorCode, string message, int httpCode, JsonNode data) => new()
{
    ["code"] = code, ["error_code"] = errorCode, ["message"] = message,
    ["http_code"] = httpCode, ["req_id"] = Guid.NewGuid().ToString("N"), ["data"] = data
};
IResult Ok(JsonNode data) => Results.Json(Envelope(0, null, "ok", 200, data), statusCode: 200);
IResult Fail(int httpCode, string errorCode, string message) =>
    Results.Json(Envelope(1, errorCode, message, httpCode, null), statusCode: httpCode);
IResult Html(string body, int status = 200) =>
    Results.Content($"<!doctype html><html><head><meta charset=\"utf-8\"><title>Brirelor</title></head><body>{body}</body></html>",
        "text/html", Encoding.UTF8, status);

async Task<JsonNode> ReadJson(HttpRequest req)
{
    var text = await new StreamReader(req.Body).ReadToEndAsync();
    try { return string.IsNullOrWhiteSpace(text) ? null : JsonNode.Parse(text); }
    catch (JsonException) { return null; }
}
string Str(JsonNode node, string key) => node is JsonObject o && o[key] is JsonValue v && v.TryGetValue<string>(out var s) ? s : null;

// Runs the handler for a known installation (id and secret headers), or answers 401.
IResult WithInstallation(HttpRequest req, Func<Installation, IResult> handler)
{
    Installation inst;
    lock (state)
    {
        state.Installations.TryGetValue(req.Headers["X-Installation-Id"].ToString(), out inst);
    }
    if (inst == null || inst.Secret != req.Headers["X-Installation-Secret"].ToString())
    {
        return Fail(401, "invalid_installation", "Unknown installation id or wrong secret.");
    }
    return handler(inst);
}

// Runs the handler for the user whose session token (issued to this installation) is sent, or answers 401.
IResult WithUser(HttpRequest req, Func<User, string, IResult> handler) => WithInstallation(req, inst =>
{
    var auth = req.Headers.Authorization.ToString();
    var token = auth.StartsWith("Bearer ", StringComparison.Ordinal) ? auth.Substring(7).Trim() : "";
    User user = null;
    lock (state)
    {
        if (state.Sessions.TryGetValue(token, out var session) && session.InstallationId == inst.Id)
        {
            user = state.Users[session.Email];
        }
    }
    return user == null ? Fail(401, "invalid_session", "Not signed in or the session has ended.") : handler(user, token);
});

// Caller holds the state lock.
void SetPlan(User user, string plan)
{
    user.Plan = plan;
    user.PlanSinceUtc = DateTime.UtcNow;
    user.MinutesBalance = (int?)plans["plans"][plan]["minutes_balance"];
}

// Caller holds the state lock.
User GetOrCreateUser(string email)
{
    if (state.Users.TryGetValue(email, out var user))
    {
        return user;
    }
    var domain = email.Substring(email.IndexOf('@') + 1);
    if (!state.Teams.TryGetValue(domain, out var teamId))
    {
        state.Teams[domain] = teamId = (uint)state.Teams.Count + 1;
    }
    user = new User { Id = state.NextUserId++, Email = email, RefString = NewId(6), TeamId = teamId, TeamName = domain };
    SetPlan(user, (string)plans["default_plan"]);
    state.Users[email] = user;
    return user;
}

// ref_string is the user's share link, a page of this server.
JsonObject BuildProfile(User user, string baseUrl)
{
    lock (state)
    {
        var plan = plans["plans"][user.Plan];
        var mode = plan["mode"].DeepClone().AsObject();
        if (plan["trial_days"] is JsonNode days)
        {
            var left = user.PlanSinceUtc.AddDays((int)days) - DateTime.UtcNow;
            mode["expires_in"] = (uint)Math.Max(0, left.TotalSeconds);
        }
        var settings = profileTemplate["settings"].DeepClone().AsObject();
        var ncOut = settings["nc_out"].AsObject();
        ncOut["minutes_settings"] = user.MinutesBalance is int balance ? new JsonObject { ["balance"] = balance } : null;
        ncOut["headset_vc"]["team_devices"] = new JsonObject { ["last_updated"] = adminLists["last_updated"].DeepClone() };
        return new JsonObject
        {
            ["id"] = user.Id, ["email"] = user.Email, ["ref_string"] = $"{baseUrl}/r/{user.RefString}",
            ["team"] = new JsonObject { ["id"] = user.TeamId, ["name"] = user.TeamName },
            ["mode"] = mode, ["settings"] = settings
        };
    }
}

string SignInPage(string installationId, string message) =>
    $"<h1>Sign in to Brirelor</h1><p>{WebUtility.HtmlEncode(message)}</p>" +
    "<form method=\"post\" action=\"/signin\">" +
    $"<input type=\"hidden\" name=\"installation_id\" value=\"{WebUtility.HtmlEncode(installationId)}\">" +
    "<label>Email <input type=\"email\" name=\"email\" required autofocus></label> " +
    "<button type=\"submit\">Sign in</button></form>";

// A test's POST /test/proxy-challenge makes the next /api/v1 request get 407, as from a proxy
// that asks for credentials.
app.Use(async (context, next) =>
{
    bool challenge;
    lock (state)
    {
        challenge = context.Request.Path.StartsWithSegments("/api/v1") && state.ProxyChallenges > 0;
        if (challenge)
        {
            state.ProxyChallenges--;
        }
    }
    if (!challenge)
    {
        await next(context);
        return;
    }
    context.Response.Headers.ProxyAuthenticate = "Basic realm=\"Brirelor\"";
    await Fail(407, "proxy_authentication_required", "Proxy credentials required.").ExecuteAsync(context);
});

#endregion

#region Installation and sign-in

app.MapPost("/api/v1/installations", async (HttpRequest req) =>
{
    var body = await ReadJson(req);
    var scheme = Str(body, "link_scheme");
    if (string.IsNullOrEmpty(scheme) || !Uri.CheckSchemeName(scheme))
    {
        return Fail(400, "bad_request", "Body must be a JSON object with link_scheme, the program's link scheme.");
    }
    var inst = new Installation { Id = NewId(16), Secret = NewId(32), LinkScheme = scheme };
    lock (state)
    {
        state.Installations[inst.Id] = inst;
    }
    return Ok(new JsonObject { ["id"] = inst.Id, ["secret"] = inst.Secret });
});

app.MapGet("/signin", (HttpRequest req) =>
{
    var installationId = req.Query["installation_id"].ToString();
    lock (state)
    {
        if (!state.Installations.ContainsKey(installationId))
        {
            return Html("<p>Unknown installation. Start the sign-in from the program.</p>", 400);
        }
    }
    return Html(SignInPage(installationId, "Type your email address."));
});

app.MapPost("/signin", async (HttpRequest req) =>
{
    var form = await req.ReadFormAsync();
    var installationId = form["installation_id"].ToString();
    var email = form["email"].ToString().Trim().ToLowerInvariant();
    Installation inst;
    string token;
    lock (state)
    {
        if (!state.Installations.TryGetValue(installationId, out inst))
        {
            return Html("<p>Unknown installation. Start the sign-in from the program.</p>", 400);
        }
        if (!MailAddress.TryCreate(email, out var address) || address.Address != email)
        {
            return Html(SignInPage(installationId, "That is not an email address. Type your email address."), 400);
        }
        GetOrCreateUser(email);
        token = NewId(32);
        state.Sessions[token] = new Session { Email = email, InstallationId = inst.Id };
    }
    // Back to the program through its link scheme: <scheme>://login?token=<session token>
    // (host and query key as in BrirelorSchemeConstants.Login and .Token).
    return Results.Redirect($"{inst.LinkScheme}://login?token={Uri.EscapeDataString(token)}");
});

app.MapPost("/api/v1/signout", (HttpRequest req) => WithUser(req, (user, token) =>
{
    lock (state)
    {
        state.Sessions.Remove(token);
    }
    return Ok(null);
}));

#endregion

#region Account data

app.MapGet("/api/v1/profile", (HttpRequest req) => WithUser(req, (user, _) => Ok(BuildProfile(user, BaseUrl(req)))));

// The share link of a profile: the page it leads to.
app.MapGet("/r/{refString}", (string refString) =>
{
    lock (state)
    {
        return state.Users.Values.Any(u => u.RefString == refString)
            ? Html("<h1>Brirelor</h1><p>A colleague invites you to try Brirelor.</p>")
            : Results.NotFound();
    }
});

app.MapGet("/api/v1/admin-lists", (HttpRequest req) => WithUser(req, (user, _) => Ok(new JsonObject
{
    ["allow_list"] = adminLists["allow_list"].DeepClone(),
    ["block_list"] = adminLists["block_list"].DeepClone(),
    ["manual_list"] = adminLists["manual_list"].DeepClone()
})));

app.MapGet("/api/v1/notifications", (HttpRequest req) => WithUser(req, (user, _) =>
{
    string plan;
    lock (state)
    {
        plan = user.Plan;
    }
    var list = new JsonArray();
    foreach (var entry in notifications)
    {
        var forPlan = entry["plans"] is not JsonArray plansOf || plansOf.Any(p => (string)p == plan);
        var data = entry["data"].DeepClone().AsObject();
        data["content"] = Convert.ToBase64String(Encoding.UTF8.GetBytes((string)data["content_html"] ?? ""));
        data.Remove("content_html");
        list.Add(new JsonObject { ["type"] = (string)entry["type"], ["available"] = (bool)entry["available"] && forPlan, ["data"] = data });
    }
    return Ok(list);
}));

app.MapGet("/api/v1/onboarding", (HttpRequest req) => WithUser(req, (user, _) =>
{
    var culture = req.Query["culture"].ToString();
    string content;
    lock (state)
    {
        content = onboardingHtml.Replace("{{email}}", WebUtility.HtmlEncode(user.Email))
            .Replace("{{plan}}", WebUtility.HtmlEncode(user.Plan))
            .Replace("{{culture}}", WebUtility.HtmlEncode(culture.Length > 0 ? culture : "en-US"));
    }
    return Ok(new JsonObject { ["content"] = content });
}));

app.MapGet("/api/v1/boost-free-minutes-url", (HttpRequest req) => WithUser(req, (user, _) =>
    Ok(new JsonObject { ["url"] = $"{BaseUrl(req)}/boost-free-minutes?culture={Uri.EscapeDataString(req.Query["culture"].ToString())}&user_id={user.Id}" })));

app.MapGet("/boost-free-minutes", () => Html("<h1>More free minutes</h1><p>Invite a colleague to get more free minutes.</p>"));

#endregion

#region Updates

app.MapGet("/api/v1/version", (HttpRequest req) => WithUser(req, (user, _) =>
{
    // latest=true (a check the user asked for) also sees releases not yet offered to everyone.
    var latest = bool.TryParse(req.Query["latest"], out var l) && l;
    var os = req.Query["os"].ToString();
    var release = releases.Where(r => latest || (bool)r["is_update"])
        .OrderByDescending(r => Version.Parse((string)r["version"])).FirstOrDefault();
    if (release == null)
    {
        return Fail(404, "not_found", "No release.");
    }
    var version = (string)release["version"];
    var baseUrl = BaseUrl(req);
    return Ok(new JsonObject
    {
        ["version"] = version,
        ["os"] = os.Length > 0 ? os : "win",
        ["package_64"] = $"{baseUrl}/packages/{PackageName(version, "x64")}",
        ["package_86"] = $"{baseUrl}/packages/{PackageName(version, "x86")}",
        ["release_notes"] = new JsonObject { ["url"] = $"{baseUrl}/release-notes/{version}" },
        ["update_strategy"] = new JsonObject { ["name"] = (string)release["strategy"], ["remind_count"] = (uint)release["remind_count"] },
        ["is_update"] = (bool)release["is_update"],
        ["release_channel"] = (string)release["release_channel"]
    });
}));

app.MapGet("/packages/{file}", (string file) =>
{
    var path = Path.Combine(packageDir, file);
    return Path.GetFileName(file) == file && File.Exists(path)
        ? Results.File(path, "application/octet-stream", file)
        : Results.NotFound();
});

app.MapGet("/release-notes/{version}", (string version) =>
{
    var release = releases.FirstOrDefault(r => (string)r["version"] == version);
    return release == null
        ? Results.NotFound()
        : Html($"<h1>Brirelor {WebUtility.HtmlEncode(version)}</h1><p>{WebUtility.HtmlEncode((string)release["notes"])}</p>");
});

#endregion

#region Headset lists

app.MapGet("/api/v1/headset_vc/lists_info", (HttpRequest req) => WithInstallation(req, _ => Ok(new JsonObject
{
    ["url"] = $"{BaseUrl(req)}/files/headset_vc_lists.json",
    ["info"] = new JsonObject { ["sha256_checksum"] = Convert.ToHexStringLower(SHA256.HashData(headsetLists)) }
})));

app.MapGet("/files/headset_vc_lists.json", () => Results.File(headsetLists, "application/json"));

#endregion

#region Analytics

app.MapPost("/store", async (HttpRequest req) =>
{
    var authorization = req.Headers.Authorization.ToString();
    if (authorization.Length == 0)
    {
        return Fail(401, "unauthorized", "Authorization header missing.");
    }
    if (await ReadJson(req) is not JsonArray events || events.Any(e => Str(e, "name") == null))
    {
        return Fail(400, "bad_request", "Body must be a JSON array of events, each with a name.");
    }
    var receivedAt = DateTime.UtcNow.ToString("o");
    lock (state)
    {
        foreach (var e in events)
        {
            state.Events.Add(new JsonObject
            {
                ["received_at"] = receivedAt, ["authorization"] = authorization,
                ["user_agent"] = req.Headers.UserAgent.ToString(), ["event"] = e.DeepClone()
            });
        }
    }
    return Ok(new JsonObject { ["stored"] = events.Count });
});

#endregion

#region Reports

// Stands in for the S3 bucket of problem reports as well: PUT /<bucket>/<key> is S3's PutObject in
// path style, which the program's S3 client sends here when its setting ReportsServiceUrl names this
// server. The request signature is not checked (the program's access keys are placeholders); a body
// in aws-chunked encoding (signed chunks) is decoded. Reports are kept in memory.
app.MapPut("/{bucket}/{**key}", async (string bucket, string key, HttpRequest req) =>
{
    using var body = new MemoryStream();
    await req.Body.CopyToAsync(body);
    var bytes = body.ToArray();
    if (req.Headers["x-amz-content-sha256"].ToString().StartsWith("STREAMING-", StringComparison.Ordinal))
    {
        bytes = DecodeAwsChunked(bytes);
    }
    lock (state)
    {
        state.Reports[bucket + "/" + key] = bytes;
    }
    req.HttpContext.Response.Headers.ETag = "\"" + Convert.ToHexStringLower(MD5.HashData(bytes)) + "\"";
    return Results.Ok();
});

// aws-chunked: "<hex size>;chunk-signature=<signature>\r\n<data>\r\n", repeated, ending with size 0.
static byte[] DecodeAwsChunked(byte[] body)
{
    using var data = new MemoryStream();
    var pos = 0;
    while (pos < body.Length)
    {
        var lineEnd = Array.IndexOf(body, (byte)'\n', pos);
        var header = Encoding.ASCII.GetString(body, pos, lineEnd - pos).TrimEnd('\r');
        var size = Convert.ToInt32(header.Split(';')[0], 16);
        if (size == 0)
        {
            break;
        }
        data.Write(body, lineEnd + 1, size);
        pos = lineEnd + 1 + size + 2;
    }
    return data.ToArray();
}

#endregion

#region Test endpoints (called by tests only, never by the program)

// The reports received: bucket/key and size of each.
app.MapGet("/test/reports", () =>
{
    lock (state)
    {
        return Ok(new JsonArray(state.Reports.Select(r => (JsonNode)new JsonObject { ["key"] = r.Key, ["size"] = r.Value.Length }).ToArray()));
    }
});

app.MapGet("/test/events", (HttpRequest req) =>
{
    var name = req.Query["name"].ToString();
    lock (state)
    {
        return Ok(new JsonArray(state.Events.Where(e => name.Length == 0 || Str(e["event"], "name") == name)
            .Select(e => e.DeepClone()).ToArray()));
    }
});

app.MapPost("/test/proxy-challenge", () =>
{
    lock (state)
    {
        state.ProxyChallenges++;
    }
    return Ok(null);
});

// The body becomes the system headset lists file served (as it is, unchecked); an empty body
// serves data/headset_vc_lists.json again.
app.MapPost("/test/headset-lists", async (HttpRequest req) =>
{
    using var body = new MemoryStream();
    await req.Body.CopyToAsync(body);
    headsetLists = body.Length > 0 ? body.ToArray() : File.ReadAllBytes(headsetListsPath);
    return Ok(null);
});

// The body ({"releases": [...]}, as in data/versions.json) becomes the releases offered, each with
// its package files; an empty body offers data/versions.json again.
app.MapPost("/test/releases", async (HttpRequest req) =>
{
    using var body = new MemoryStream();
    await req.Body.CopyToAsync(body);
    var offered = body.Length > 0 ? JsonNode.Parse(body.ToArray()) : Load("versions.json");
    lock (state)
    {
        releases = offered["releases"].AsArray();
        WritePackages();
    }
    return Ok(null);
});

app.MapPost("/test/plan", async (HttpRequest req) =>
{
    var body = await ReadJson(req);
    var email = Str(body, "email")?.Trim().ToLowerInvariant();
    var plan = Str(body, "plan");
    lock (state)
    {
        if (email == null || !state.Users.TryGetValue(email, out var user))
        {
            return Fail(404, "not_found", "No user with that email has signed in.");
        }
        if (plan == null || plans["plans"][plan] == null)
        {
            return Fail(400, "bad_request", "Unknown plan.");
        }
        SetPlan(user, plan);
        return Ok(BuildProfile(user, BaseUrl(req)));
    }
});

#endregion

app.Run();

class Installation
{
    public string Id;
    public string Secret;
    public string LinkScheme;
}

class Session
{
    public string Email;
    public string InstallationId;
}

class User
{
    public uint Id;
    public string Email;
    public string RefString;
    public uint TeamId;
    public string TeamName;
    public string Plan;
    public DateTime PlanSinceUtc;
    public int? MinutesBalance;
}

class ServerState
{
    public readonly Dictionary<string, Installation> Installations = new();
    public readonly Dictionary<string, Session> Sessions = new();
    public readonly Dictionary<string, User> Users = new();
    public readonly Dictionary<string, uint> Teams = new();
    public readonly List<JsonObject> Events = new();
    public readonly Dictionary<string, byte[]> Reports = new();
    public uint NextUserId = 1;
    public int ProxyChallenges;
}
