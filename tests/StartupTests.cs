/*
 * Checks the program's host set-up outside the running application: the Serilog configuration, the
 * service registrations with their keyed workers, HTTP client and runtime settings, and the
 * configuration applied after build, including tester mode. NewHost, which InitializationTests
 * also uses, repeats the program's order of register, build, then configure, with chosen settings
 * layered over the configuration files. Tests in the assembly run one at a time because they
 * redirect Console.Out, write to one shared log folder and set the static
 * NewLordarenDataWorker.ServiceProvider.
 */
using GallaTor.Hosting;
using Lordaren.Apps.GestIpg.Startup;
using Lordaren.Core.Data;
using Lordaren.Core.UI;
using Lordaren.Elevage.UIWorkers;
using Lordaren.Facturation.Editions.Publipostages.GdsAlsace;
using Lordaren.Facturation.UIWorkers;
using Lordaren.GestIpg.Settings;
using Lordaren.InterServices.Objets;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Serilog;
using Serilog.Context;
using Serilog.Core;
using Serilog.Events;
using Xunit;
using static Lordaren.Elevage.AlsaceGlobals;
using static Lordaren.Elevage.RegionAlsaceGlobals;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace GestIpg.Tests;

public sealed class StartupTests
{
    /// <summary>Builds the host as the program does, with the settings given over appsettings.json.</summary>
    internal static IHost NewHost(object? appTesteurOverrides, params (string Key, string? Value)[] settings)
    {
        LoggedHostApplicationBuilder builder = new([], new LoggerConfiguration());
        builder.ApplicationBuilder.Configuration.AddInMemoryCollection(settings.Select(s => new KeyValuePair<string, string?>(s.Key, s.Value)));
        builder.RegisterServicesForGestIpg();
        // ConfigureGestIpg runs on the built host, and a non-null appTesteurOverrides turns on
        // tester mode, as the last test shows.
        return builder.ApplicationBuilder.Build().ConfigureGestIpg(appTesteurOverrides);
    }

    [Fact]
    public void SerilogConfigureForGestIpg_WritesConsoleAndFileFromTheMinimumLevel()
    {
        // A fresh GUID marks this run's lines, since the log files may already hold lines from
        // earlier runs.
        string marker = Guid.NewGuid().ToString();
        StringWriter console = new();
        TextWriter standardOutput = Console.Out;
        // Console output is captured in a StringWriter and restored in finally, so a failing step
        // still leaves the real console in place.
        Console.SetOut(console);
        try
        {
            LoggerConfiguration configuration = new();
            // Warning is the minimum level, so the Information line must appear in neither output.
            configuration.SerilogConfigureForGestIpg(LogEventLevel.Warning);
            using Logger logger = configuration.CreateLogger();
            logger.Information("below {Marker}", marker);
            // The pushed TaskInfo property is written before the message, giving "[Init GestIPG]
            // kept"; the Error line logged outside this scope has no prefix.
            using (LogContext.PushProperty("TaskInfo", "[Init GestIPG] "))
            {
                logger.Warning("kept {Marker}", marker);
            }

            logger.Error("plain {Marker}", marker);
        }
        finally
        {
            Console.SetOut(standardOutput);
        }

        // The logger is disposed at the end of the try block, so the file sink has written its
        // lines before the files are read here from the logs folder beside the assembly holding
        // RegisterSerilog.
        string logs = Path.Combine(Path.GetDirectoryName(typeof(RegisterSerilog).Assembly.Location)!, "logs");
        // FileShare.ReadWrite lets a file be read even while another handle keeps it open for
        // writing; all files matching log*.log are joined, since the marker may sit in any of
        // them.
        string file = string.Concat(Directory.GetFiles(logs, "log*.log").Select(f => new StreamReader(new FileStream(f, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)).ReadToEnd()));
        foreach (string output in new[] { console.ToString(), file })
        {
            Assert.Contains($"WRN] [Init GestIPG] kept {marker}", output);
            Assert.Contains($"ERR] plain {marker}", output);
            Assert.DoesNotContain($"below {marker}", output);
        }
    }

    [Fact]
    public void RegisterServicesForGestIpg_RegistersWorkersClientsAndSettings()
    {
        using IHost host = NewHost(null, ("GestIpg:Uid", "uid-42"));
        IServiceProvider services = host.Services;

        // Workers are registered by domain key, so one interface resolves to a different class per
        // domain, and a domain with nothing registered gives null, as FACTURE and COMMANDE do
        // below.
        Assert.IsType<EditionMasseElevageUIWorker>(services.GetKeyedService<IEditionMasseUIWorker>(LordarenDomainEnum.ELEVAGE));
        Assert.IsType<EditionMasseCotisationElevageUIWorker>(services.GetKeyedService<IEditionMasseUIWorker>(LordarenDomainEnum.COTISATION));
        Assert.IsType<EditionRelancesFactureUIWorker>(services.GetKeyedService<IEditionRelancesUIWorker>(LordarenDomainEnum.FACTURE));
        Assert.IsType<HistoriqueEditionsCommandeUIWorker>(services.GetKeyedService<IHistoriqueEditionsUIWorker>(LordarenDomainEnum.COMMANDE));
        Assert.Null(services.GetKeyedService<IEditionMasseUIWorker>(LordarenDomainEnum.FACTURE));
        Assert.Null(services.GetKeyedService<IEditionPonctuelleUIWorker>(LordarenDomainEnum.COMMANDE));

        var facture = Assert.IsType<EditionFactureUIWorker>(services.GetRequiredService<IEditionFactureUIWorker>());
        // The cheque return letters map each organisme to a letter type: 5 are registered,
        // GdsAlsace among them, while the title details leave GdsAlsace out.
        Assert.Equal(typeof(LettreRenvoiChequeGdsAlsace), facture.LettresRenvoiCheque[Organisme.GetOrganisme(GdsAlsace)]);
        Assert.Equal(5, facture.LettresRenvoiCheque.Count);
        Assert.False(facture.DetailsTitre.ContainsKey(Organisme.GetOrganisme(GdsAlsace)));
        var prelevement = Assert.IsType<AdhesionPrelAutoElevageUIWorker>(services.GetRequiredService<IAdhesionPrelevementAutomatiqueUIWorker>());
        Assert.Equal(3, prelevement.Adhesions.Count);
        Assert.Equal(typeof(Lordaren.Facturation.Editions.Publipostages.RegionAlsace.AvenantPrelevementAutoRegionAlsace),
                     prelevement.Avenants[Organisme.GetOrganisme(ServiceElevageCara)]);
        var boucles = Assert.IsType<BilanBoucBovinElecUIWorker>(services.GetRequiredService<IBilanBoucBovinElecUIWorker>());
        Assert.Equal(typeof(Lordaren.Elevage.Editions.Publipostages.InterDepAlsace.ListeBouclesElectroniques), boucles.ListeBouclesType);

        HttpClient client = services.GetRequiredService<IHttpClientFactory>().CreateClient("backend");
        // This test sets only GestIpg:Uid, so the backend base address and the user agent come
        // from the program's own configuration files; the Uid reaches the runtime settings as the
        // application code.
        Assert.Equal(new Uri("http://localhost:5080/api/"), client.BaseAddress);
        Assert.Equal("GestIpg", client.DefaultRequestHeaders.UserAgent.ToString());
        Assert.Equal("uid-42", services.GetRequiredService<GestIpgRuntimeSettings>().Application.Code);
    }

    [Fact]
    public void RegisterServicesForGestIpg_WithoutHttpClients_StopsStartUp()
    {
        LoggedHostApplicationBuilder builder = new([], new LoggerConfiguration());
        // With every configuration source cleared there is no HttpClients section, and
        // registration fails with a NullReferenceException instead of going on without a client.
        builder.ApplicationBuilder.Configuration.Sources.Clear();

        Assert.Throws<NullReferenceException>(builder.RegisterServicesForGestIpg);
    }

    [Fact]
    public void ConfigureGestIpg_SetsTesterModeModelsDirectoryAndLegacyProvider()
    {
        using IHost tester = NewHost(new object());
        GestIpgRuntimeSettings settings = tester.Services.GetRequiredService<GestIpgRuntimeSettings>();
        Assert.True(settings.IsRunningAppTesteur);
        // With no ModelsDirectory setting, the models folder is Modeles under the application base
        // directory.
        Assert.Equal(Path.Combine(AppContext.BaseDirectory, "Modeles"), settings.ModelsDirectory!.FullName);
        // ConfigureGestIpg stores the host's service provider in the static
        // NewLordarenDataWorker.ServiceProvider.
        Assert.Same(tester.Services, NewLordarenDataWorker.ServiceProvider);

        string absolute = Path.Combine(Path.GetTempPath(), "Modeles");
        using IHost user = NewHost(null, ("GestIpg:ModelsDirectory", absolute));
        settings = user.Services.GetRequiredService<GestIpgRuntimeSettings>();
        Assert.False(settings.IsRunningAppTesteur);
        // An absolute ModelsDirectory setting is used as given.
        Assert.Equal(absolute, settings.ModelsDirectory!.FullName);

        // A null host is refused with ArgumentNullException.
        Assert.Throws<ArgumentNullException>(() => ConfigureServices.ConfigureGestIpg(null!, null));
    }
}
