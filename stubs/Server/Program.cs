// Stand-in for the outside HTTP services the Mac client calls (data server, version service, licence activation,
// cloud sign-in). Not a real server: in memory, seeded from a JSON file; licences and sign-in always refuse.
// Usage: Server <port> <seed.json>
using System.Text;
using System.Text.Json;

if (args.Length < 2 || !int.TryParse(args[0], out var port))
{
    Console.Error.WriteLine("usage: Server <port> <seed.json>");
    return 2;
}
var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(args[1]), JsonSerializerOptions.Web) ?? new Seed();
var envs = seed.Environments;

var builder = WebApplication.CreateSlimBuilder();
builder.Logging.ClearProviders();
builder.WebHost.UseUrls($"http://127.0.0.1:{port}");
var app = builder.Build();

// Data server: HTTP Basic on every call.
var server = app.MapGroup("/server/api").AddEndpointFilter(async (ctx, next) =>
{
    var user = Authenticate(ctx.HttpContext.Request);
    if (user == null)
    {
        ctx.HttpContext.Response.Headers.WWWAuthenticate = "Basic realm=\"server\"";
        return Results.Unauthorized();
    }
    ctx.HttpContext.Items["user"] = user;
    return await next(ctx);
});
server.MapGet("/me", (HttpContext c) =>
{
    var u = (User)c.Items["user"]!;
    return Results.Ok(new { u.UserName, u.DisplayName });
});
server.MapGet("/environments", () =>
{
    lock (envs)
    {
        return Results.Ok(envs.ToList());
    }
});
server.MapGet("/timelines", () => Results.Ok(seed.Timelines.Select(t => new { SchemaName = t })));
server.MapPost("/environments/{environmentId}/sync", (string environmentId, SyncRequest? body) =>
{
    lock (envs)
    {
        var env = envs.FirstOrDefault(e => e.EnvironmentId == environmentId);
        if (env == null)
        {
            envs.Add(env = new Env { EnvironmentId = environmentId, DisplayName = body?.DeviceName ?? environmentId });
        }
        env.LastUpdateTime = DateTimeOffset.UtcNow;
        return Results.Ok(new { env.EnvironmentId, env.LastUpdateTime });
    }
});
server.MapGet("/license", () => Results.Ok(new { Valid = false, Message = "The server has no valid license." }));

// Version service: newest release for the application name and beta flag.
app.MapGet("/version/latest", (string application, bool? beta) =>
{
    var newest = seed.Versions
        .Where(v => v.Application == application && v.Beta == (beta ?? false) && Version.TryParse(v.Version, out _))
        .MaxBy(v => Version.Parse(v.Version));
    return newest == null ? Results.NotFound() : Results.Ok(new { newest.Version, newest.DownloadUrl });
});

// Licence activation: no key is ever accepted.
app.MapPost("/license/activate", () => Results.Ok(new { Activated = false, Message = "Invalid license key or name." }));

// Cloud OIDC: the issuer is the authority address the request came to; sign-in always refused.
app.MapGet("/cloud/.well-known/openid-configuration", (HttpRequest r) =>
{
    var a = $"{r.Scheme}://{r.Host}{r.PathBase}/cloud";
    return Results.Json(new Dictionary<string, object>
    {
        ["issuer"] = a,
        ["authorization_endpoint"] = a + "/connect/authorize",
        ["token_endpoint"] = a + "/connect/token",
        ["jwks_uri"] = a + "/.well-known/jwks",
        ["response_types_supported"] = new[] { "code" },
        ["subject_types_supported"] = new[] { "public" },
        ["id_token_signing_alg_values_supported"] = new[] { "RS256" },
        ["scopes_supported"] = new[] { "openid", "profile", "offline_access" },
        ["grant_types_supported"] = new[] { "authorization_code", "refresh_token" },
        ["code_challenge_methods_supported"] = new[] { "S256" },
    });
});
// No signing keys are published, so no RS256 ID token could be verified against this issuer.
app.MapGet("/cloud/.well-known/jwks", () => Results.Json(new { keys = Array.Empty<object>() }));
// No sign-in page is shown. Each request goes straight back to the redirect address with the OAuth
// 2.0 access_denied error, appended after any query the address already had.
app.MapGet("/cloud/connect/authorize", (string? redirect_uri, string? state) =>
{
    if (!Uri.TryCreate(redirect_uri, UriKind.Absolute, out var uri))
    {
        return Results.BadRequest(new { error = "invalid_request" });
    }
    var sep = string.IsNullOrEmpty(uri.Query) ? "?" : "&";
    return Results.Redirect($"{uri}{sep}error=access_denied&state={Uri.EscapeDataString(state ?? "")}");
});
// Every code or refresh-token exchange fails with invalid_grant, so no token is ever issued.
app.MapPost("/cloud/connect/token", () => Results.BadRequest(new { error = "invalid_grant" }));
app.MapGet("/cloud/api/subscription", () => Results.StatusCode(403));

app.Lifetime.ApplicationStarted.Register(() => Console.WriteLine($"Stand-in server listening on http://127.0.0.1:{port}"));
app.Run();
return 0;

User? Authenticate(HttpRequest r)
{
    var h = r.Headers.Authorization.ToString();
    if (!h.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
    {
        return null;
    }
    try
    {
        var parts = Encoding.UTF8.GetString(Convert.FromBase64String(h[6..].Trim())).Split(':', 2);
        return seed.Users.FirstOrDefault(u => parts.Length == 2 && u.UserName == parts[0] && u.Password == parts[1]);
    }
    catch (FormatException)
    {
        return null;
    }
}

class Seed
{
    public List<User> Users { get; set; } = [];
    public List<Env> Environments { get; set; } = [];
    public List<string> Timelines { get; set; } = [];
    public List<Release> Versions { get; set; } = [];
}
record User(string UserName, string Password, string DisplayName);
class Env
{
    public string EnvironmentId { get; set; }
    public string DisplayName { get; set; }
    public DateTimeOffset? LastUpdateTime { get; set; }
}
record Release(string Application, bool Beta, string Version, string DownloadUrl);
record SyncRequest(string? DeviceName);
