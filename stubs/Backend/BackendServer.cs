// Stand-in for the company's backend API, which can't be had here: a small HttpListener server on a
// loopback URL that answers the routes GestIpg calls from a data file of applications, users,
// permissions and database connection settings, and checks updates against a release folder.
using System.IdentityModel.Tokens.Jwt;
using System.Net;
using System.Security.Claims;
using System.Text;
using System.Text.Json.Nodes;
using GallaTor.Cryptography;
using Lordaren.Core.Security;
using Microsoft.IdentityModel.Tokens;

namespace Backend;

public sealed class BackendServer : IDisposable
{
    private readonly HttpListener _listener = new();
    private readonly string _prefixPath;
    private readonly JsonNode _data;
    private readonly string? _releaseFolder;
    private readonly SymmetricSecurityKey _signingKey = new([.. Guid.NewGuid().ToByteArray(), .. Guid.NewGuid().ToByteArray()]);

    /// <param name="url">The loopback URL to listen on, ending with '/', such as http://localhost:5080/api/.</param>
    /// <param name="releaseFolder">The files of the latest release; none or empty: no update is needed.</param>
    public BackendServer(string url, string dataFile, string? releaseFolder = null)
    {
        _listener.Prefixes.Add(url);
        _prefixPath = new Uri(url).AbsolutePath;
        _data = JsonNode.Parse(File.ReadAllText(dataFile))!;
        _releaseFolder = releaseFolder;
    }

    /// <summary>Arguments: the URL, the data file and, optionally, the release folder.</summary>
    public static void Main(string[] args)
    {
        using BackendServer server = new(args[0], args[1], args.Length > 2 ? args[2] : null);
        server.Start();
        Console.WriteLine($"Backend stand-in listening on {args[0]}");
        Thread.Sleep(Timeout.Infinite);
    }

    public void Start()
    {
        _listener.Start();
        Task.Run(ServeAsync);
    }

    public void Dispose() => _listener.Close();

    private async Task ServeAsync()
    {
        while (_listener.IsListening)
        {
            try
            {
                Answer(await _listener.GetContextAsync());
            }
            catch (Exception) when (!_listener.IsListening)
            {
                return;
            }
        }
    }

    private void Answer(HttpListenerContext context)
    {
        HttpListenerRequest request = context.Request;
        string[] route = request.Url.AbsolutePath.Substring(_prefixPath.Length).Split('/');
        int status = 200;
        string contentType = "application/json";
        JsonNode body;
        try
        {
            body = new JsonObject { ["data"] = Route(request, route) };
        }
        catch (Exception ex)
        {
            Problem problem = ex as Problem ?? new Problem(500, "Internal Server Error", ex.Message);
            (status, contentType) = (problem.Status, "application/problem+json");
            body = new JsonObject { ["type"] = "about:blank", ["title"] = problem.Title, ["status"] = problem.Status, ["detail"] = problem.Message };
        }

        byte[] bytes = Encoding.UTF8.GetBytes(body.ToJsonString());
        context.Response.StatusCode = status;
        context.Response.ContentType = contentType;
        context.Response.ContentLength64 = bytes.Length;
        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
        context.Response.Close();
    }

    private JsonNode? Route(HttpListenerRequest request, string[] route) => (request.HttpMethod, route) switch
    {
        ("GET", ["health"]) => "Healthy",
        ("POST", ["update", "check"]) => CheckUpdate(ReadBody(request)),
        ("POST", ["auth", "login"]) => LogIn(ReadBody(request)),
        _ when !IsAuthorized(request) => throw new Problem(401, "Unauthorized", "A valid bearer token is required."),
        ("GET", ["auth", "users", var id]) => Find("users", u => u["id"]!.ToString() == id, $"No user has the id {id}."),
        ("GET", ["auth", "permissions", "user", var userId, "app", var appId])
            => new JsonArray(Items("permissions").Where(p => p["userId"]!.ToString() == userId && p["applicationId"]!.ToString() == appId).Select(p => p.DeepClone()).ToArray()),
        ("GET", ["admin", "databases", var dbId, "connection"])
            => _data["databases"]![Uri.UnescapeDataString(dbId)]?.DeepClone() ?? throw new Problem(404, "Not Found", $"No connection settings for the database {dbId}."),
        _ => throw new Problem(404, "Not Found", $"No route {request.HttpMethod} {string.Join("/", route)}."),
    };

    /// <summary>An update is needed when a file of the release is missing from the request or differs in size.</summary>
    private JsonNode CheckUpdate(JsonNode request)
    {
        string appCode = request["appCode"]!.ToString();
        JsonNode app = Find("applications", a => a["code"]!.ToString() == appCode, $"The application {appCode} is unknown.");
        JsonArray files = request["files"]!.AsArray();
        bool needsUpdate = Directory.Exists(_releaseFolder)
            && new DirectoryInfo(_releaseFolder).GetFiles().Any(f => !files.Any(x => x!["name"]!.ToString() == f.Name && x["length"]!.ToString() == f.Length.ToString()));
        JsonObject startToken = new() { ["ApplicationId"] = app["id"]!.DeepClone(), ["GenericPassword"] = app["password"]!.DeepClone() };
        return new JsonObject
        {
            ["needsUpdate"] = needsUpdate,
            ["startToken"] = CryptoHelper.Encrypt(startToken.ToJsonString(), appCode, Guid.Parse(request["requestId"]!.ToString())),
        };
    }

    /// <summary>A known user, with the application's password, gets a signed token that carries the user's id.</summary>
    private JsonNode LogIn(JsonNode request)
    {
        string appCode = request["appCode"]!.ToString();
        string login = request["login"]!.ToString();
        JsonNode? app = Items("applications").FirstOrDefault(a => a["code"]!.ToString() == appCode);
        JsonNode? user = Items("users").FirstOrDefault(u => string.Equals(u["login"]!.ToString(), login, StringComparison.OrdinalIgnoreCase));
        if (app is null || user is null || app["password"]!.ToString() != request["password"]?.ToString())
        {
            throw new Problem(401, "Unauthorized", $"Unknown user {login} or wrong password for the application {appCode}.");
        }

        JwtSecurityToken token = new("backend", appCode, [new Claim(LordarenClaimTypes.IdUser, user["id"]!.ToString())],
                                     expires: DateTime.UtcNow.AddHours(8), signingCredentials: new SigningCredentials(_signingKey, SecurityAlgorithms.HmacSha256));
        return new JwtSecurityTokenHandler().WriteToken(token);
    }

    private bool IsAuthorized(HttpListenerRequest request)
    {
        try
        {
            TokenValidationParameters parameters = new() { IssuerSigningKey = _signingKey, ValidateIssuer = false, ValidateAudience = false };
            new JwtSecurityTokenHandler().ValidateToken(request.Headers["Authorization"]?.Replace("Bearer ", ""), parameters, out _);
            return true;
        }
        catch (Exception ex) when (ex is ArgumentException or SecurityTokenException)
        {
            return false;
        }
    }

    private static JsonNode ReadBody(HttpListenerRequest request)
    {
        using StreamReader reader = new(request.InputStream, Encoding.UTF8);
        return JsonNode.Parse(reader.ReadToEnd())!;
    }

    private JsonNode Find(string collection, Func<JsonNode, bool> match, string detail)
        => Items(collection).FirstOrDefault(match)?.DeepClone() ?? throw new Problem(404, "Not Found", detail);

    private IEnumerable<JsonNode> Items(string collection) => _data[collection]!.AsArray().Select(n => n!);

    private sealed class Problem(int status, string title, string detail) : Exception(detail)
    {
        public int Status => status;

        public string Title => title;
    }
}
