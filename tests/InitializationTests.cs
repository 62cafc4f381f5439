/*
 * Runs the program's start-up initializer end to end. Each test writes a JSON data set, starts a
 * local backend on a free loopback port that serves it, builds the program's host pointed at that
 * port, and checks what InitializeAsync stores or the message it fails with. Every server and host
 * started is kept in one list and disposed when xUnit disposes the test class instance, which it
 * creates anew for each test. Passing no data set starts no backend, so the host points at a port
 * where nothing answers.
 */
using System.Net;
using System.Net.Sockets;
using System.Security.Principal;
using System.Text.Json.Nodes;
using Backend;
using GallaTor.Application;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Domain.Authorization.StrongIds;
using Lordaren.Apps.GestIpg.Startup;
using Lordaren.Authentication.Entities;
using Lordaren.Core.Data;
using Lordaren.GestIpg.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging.Abstractions;
using Xunit;

namespace GestIpg.Tests;

/// <summary>The start-up sequence against the backend stand-in, started with data written here.</summary>
public sealed class InitializationTests : IDisposable
{
    private const string AppCode = "app-test";
    /// <summary>
    /// The backend's only user carries this login, so sign-in succeeds only for the account running
    /// the tests; the failing case swaps in another login.
    /// </summary>
    private static readonly string Login = WindowsIdentity.GetCurrent().Name;
    /// <summary>
    /// Reads every public static DBId field of LordarenDatabases, so the data set names each
    /// database the program declares. The first test finds 8 stored, and taking only 7 makes
    /// configuration fail.
    /// </summary>
    private static readonly string[] Databases = typeof(LordarenDatabases).GetFields().Select(f => ((DBId)f.GetValue(null)!).Id).ToArray();
    private readonly List<IDisposable> _started = [];

    public void Dispose() => _started.ForEach(d => d.Dispose());

    /// <summary>
    /// The second permission belongs to application 13, not the signed-in application 12, so the
    /// first test's single ACCES permission shows it is left out. Each database maps to server sql
    /// and a database named after its own id.
    /// </summary>
    private static JsonObject Data(string login, IEnumerable<string> databases) => new()
    {
        ["applications"] = new JsonArray(new JsonObject { ["code"] = AppCode, ["id"] = 12, ["password"] = "generic" }),
        ["users"] = new JsonArray(new JsonObject { ["id"] = 7, ["login"] = login, ["name"] = "Testeur" }),
        ["permissions"] = new JsonArray(new JsonObject { ["userId"] = 7, ["applicationId"] = 12, ["code"] = "ACCES" },
                                        new JsonObject { ["userId"] = 7, ["applicationId"] = 13, ["code"] = "AUTRE" }),
        ["databases"] = new JsonObject(databases.Select(d => new KeyValuePair<string, JsonNode?>(d, new JsonObject { ["server"] = "sql", ["database"] = d }))),
    };

    /// <summary>Starts the backend when data is given, and the program's host pointed at it.</summary>
    private IHost Start(JsonObject? data, string? releaseFolder = null, object? appTesteurOverrides = null)
    {
        // Binding port 0 lets the system pick a free port, and the listener is stopped straight
        // away so the backend can take that port, or nothing does, as the health test needs.
        TcpListener probe = new(IPAddress.Loopback, 0);
        probe.Start();
        string url = $"http://localhost:{((IPEndPoint)probe.LocalEndpoint).Port}/";
        probe.Stop();
        if (data is not null)
        {
            string dataFile = Path.GetTempFileName();
            File.WriteAllText(dataFile, data.ToJsonString());
            // The backend answers under api/ of this URL, while the host is given only the root in
            // HttpClients:0:BaseUri.
            BackendServer server = new(url + "api/", dataFile, releaseFolder);
            server.Start();
            _started.Add(server);
        }

        // These in-memory settings are added after the program's configuration files and so
        // override them, pointing the first HTTP client at this port and making the application
        // code app-test, which the data's application row matches.
        IHost host = StartupTests.NewHost(appTesteurOverrides, ("GestIpg:Uid", AppCode), ("HttpClients:0:BaseUri", url));
        _started.Add(host);
        return host;
    }

    private static Task Initialize(IHost host) => new GestIpgInitializer(host.Services, NullLogger.Instance).InitializeAsync();

    private static GestIpgRuntimeSettings Settings(IHost host) => host.Services.GetRequiredService<GestIpgRuntimeSettings>();

    [Fact]
    public async Task InitializeAsync_SignsTheUserInAndStoresTheDatabases()
    {
        IHost host = Start(Data(Login, Databases));

        await Initialize(host);

        GestIpgRuntimeSettings settings = Settings(host);
        Assert.Equal(new AppId(12), settings.Application.Id);
        Assert.Equal(new User(7, Login, "Testeur"), settings.User);
        Assert.True(settings.IsRealUser);
        Assert.Equal(new Permission("ACCES"), Assert.Single(settings.Permissions!));
        IReadOnlyDictionary<DBId, object> stored = host.Services.GetRequiredService<IDbSettingsStore>().DbSettings;
        Assert.Equal(8, stored.Count);
        Assert.Equal(new SqlServerDBSettings("sql", "EdeNew"), stored[LordarenDatabases.EdeNew]);
    }

    [Fact]
    public async Task InitializeAsync_StopsOnAnUnknownUserOrDatabase()
    {
        var error = await Assert.ThrowsAsync<ApplicationInitException>(() => Initialize(Start(Data("INCONNU", Databases))));
        // The backend refuses the unknown login, and that 401 surfaces as the initializer's own
        // exception.
        Assert.StartsWith("User Login : 401 Unauthorized", error.Message);

        error = await Assert.ThrowsAsync<ApplicationInitException>(() => Initialize(Start(Data(Login, Databases.Take(7)))));
        Assert.Equal("Échec de la configuration de DbSettingsStore", error.Message);
    }

    [Fact]
    public async Task InitializeAsync_PendingUpdate_StopsBeforeSignInOutsideTesterMode()
    {
        string release = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString())).FullName;
        // The backend is given this folder holding a program file, which the initializer treats as
        // a pending update.
        File.WriteAllText(Path.Combine(release, "Lordaren.Apps.GestIpg.exe"), "new release");

        IHost host = Start(Data(Login, Databases), release);
        var error = await Assert.ThrowsAsync<ApplicationInitException>(() => Initialize(host));
        Assert.Equal($"Une mise à jour de l'application <{AppCode}> est nécessaire.", error.Message);
        // No generic password was set, so initialization stopped before the sign-in that reads it
        // from the application row.
        Assert.Null(Settings(host).AdGenericPassword);

        // Any non-null overrides object puts the host in tester mode, where the same pending
        // update no longer stops initialization.
        IHost tester = Start(Data(Login, Databases), release, appTesteurOverrides: new object());
        await Initialize(tester);
        Assert.Equal("generic", Settings(tester).AdGenericPassword);
    }

    [Fact]
    public async Task InitializeAsync_ApiNeverHealthy_FailsAfterTheRetries()
    {
        IHost host = Start(null);
        // The client named backend carries the free port chosen in Start, where nothing listens.
        string server = host.Services.GetRequiredService<IHttpClientFactory>().CreateClient("backend").BaseAddress!.ToString();

        var error = await Assert.ThrowsAsync<ApplicationInitException>(() => Initialize(host));

        // The message names the client and base address the way JwtApiClient.ServerInformation
        // formats them, plus the 5 tries made before giving up.
        Assert.Equal($"Le service d'API est indisponible <backend {server}> (tentatives : 5)", error.Message);
    }
}
