/*
 * Fills the host builder's service collection with everything the GestIpg application needs,
 * through one extension method on LoggedHostApplicationBuilder. It reads the GestIpg:Uid value,
 * the GestIpg section and the HttpClients list from configuration. It then registers settings,
 * mapping, validation, MediatR, named HTTP clients and API helpers, followed by UI workers keyed
 * by business domain, loaders, the splash screen and legacy forms. Each step is logged before it
 * runs. Apart from the runtime settings object, nothing is built here: the factory lambdas run
 * only when the container resolves their service.
 */
using GallaTor.Application.Startup;
using GallaTor.Data.Startup;
using GallaTor.Domain.Startup;
using GallaTor.Hosting;
using GallaTor.Mapping.Startup;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Authentication.Jwt;
using Lordaren.ApiCalls;
using Lordaren.Apps.Core.Client.Startup;
using Lordaren.Core.UI;
using Lordaren.Elevage.UIWorkers;
using static Lordaren.Elevage.BasRhinGlobals;
using static Lordaren.Elevage.AlsaceGlobals;
using static Lordaren.Elevage.RegionAlsaceGlobals;
using static Lordaren.Elevage.InterDepAlsaceGlobals;
using Lordaren.Facturation.Editions.Publipostages.BasRhin;
using Lordaren.Facturation.Editions.Publipostages.Alsace;
using Lordaren.Facturation.Editions.Publipostages.RegionAlsace;
using Lordaren.Facturation.Editions.Publipostages.InterDepAlsace;
using Lordaren.Facturation.Editions.Publipostages.GdsAlsace;
using Lordaren.Facturation.Winforms.KryptonToolkit.Forms.CompteTiers;
using Lordaren.Facturation.UIWorkers;
using Lordaren.InterServices.Objets;
using Lordaren.Progs.GestIpg.Common;
using Lordaren.Progs.GestIpg.Wpf.Views;
using Krypton.Toolkit;

using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;


#nullable enable

namespace Lordaren.Apps.GestIpg.Startup;

public static class RegisterServices
{
   /// <summary>
   /// Throws ArgumentNullException for a null builder. Otherwise it only adds service descriptors
   /// and logs, so calling it changes nothing until the host builds its provider.
   /// </summary>
   public static void RegisterServicesForGestIpg(this LoggedHostApplicationBuilder builder)
   {
      ArgumentNullException.ThrowIfNull(builder);

      #region Private variables

      // The builder's own logger factory is used because the DI container does not exist yet and
      // cannot supply one.
      ILoggerFactory loggerFactory = builder.LoggerFactory;
      ILogger logger = loggerFactory.CreateLogger(nameof(RegisterServicesForGestIpg));

      IHostEnvironment hostEnvironment = builder.ApplicationBuilder.Environment;
      ConfigurationManager configuration = builder.ApplicationBuilder.Configuration;

      IServiceCollection services = builder.ApplicationBuilder.Services;
      #endregion

      logger.LogInformation("Begin registering 'GestIpg' services");

      // This service needs to be set up before RegisterDBSettingsStore is called
      logger.LogInformation("Services : Register GestIPG Runtime Settings");
      // GetValue returns null when the GestIpg:Uid key is absent, and that null is passed to
      // GestIpgRuntimeSettings unchanged.
      string? appUid = configuration.GetValue<string?>("GestIpg:Uid");

      GestIpgRuntimeSettings runtimeSettings = new(appUid);
      // The instance created just above is registered as a singleton, so every resolution returns
      // that same object.
      services.AddSingleton(runtimeSettings);
      // Binds GestIpgSettings to the GestIpg section through the options pattern, so consumers
      // read it via IOptions<GestIpgSettings>; an absent section yields an instance with default
      // property values.
      services.Configure<GestIpgSettings>(configuration.GetSection("GestIpg"));
      // Consumers take IFileSystem instead of calling System.IO directly, so another
      // implementation can be substituted in the container.
      services.AddSingleton<System.IO.Abstractions.IFileSystem, System.IO.Abstractions.FileSystem>();

      logger.LogInformation("Services : Register DBSettingsStore");
      services.RegisterDBSettingsStore();

      logger.LogInformation("Services : Adding Mapper Profiles");
      // The same two file-name patterns are passed to the mapper, validator and MediatR
      // registrations, so all three receive the same assembly selection.
      services.RegisterMapper(loggerFactory, new[] { "GallaTor.*.dll", "Lordaren.*.dll" });

      logger.LogInformation("Services : Adding Fluent Validators");
      services.RegisterFluentValidators(loggerFactory, new[] { "GallaTor.*.dll", "Lordaren.*.dll" });

      logger.LogInformation("Services : Adding MediatR");
      services.RegisterMediatR(loggerFactory: loggerFactory, registerDomainEventDispatcher: true, autoUpdateAssemblies: new[] { "GallaTor.*.dll", "Lordaren.*.dll" });

      logger.LogInformation("Services : Add HTTP Message Handlers");
      // AddHttpMessageHandler<T> resolves T from the container each time it builds a handler
      // pipeline, so the handler must be registered, and registered as transient.
      services.AddTransient<ProblemDetailsHttpMessageHandler>();

      logger.LogInformation("Services : Add list of HttpClient");
      IConfigurationSection clientsConfigs = configuration.GetSection("HttpClients");

      // If the HttpClients section is absent, Get returns null and the foreach below throws a
      // NullReferenceException at startup, so the section must be present; an empty list simply
      // registers no clients.
      List<GallaTor.Net.Http.Config.HttpClientInfo> clients = clientsConfigs.Get<List<GallaTor.Net.Http.Config.HttpClientInfo>>()!;
      foreach (var httpClient in clients)
      {
         // Each entry becomes a named client, obtained later through
         // IHttpClientFactory.CreateClient with the same Name.
         services.AddHttpClient(httpClient.Name)
                 .AddHttpMessageHandler<ProblemDetailsHttpMessageHandler>()
                 .ConfigureHttpClient((services, client) =>
                 {
                    // This lambda runs when a client of this name is created, not at registration.
                    // A null BaseUri then throws ArgumentNullException and a malformed one throws
                    // UriFormatException.
                    Uri apiUri = new(httpClient.BaseUri!);
                    client.BaseAddress = new Uri(apiUri, httpClient.GlobalPrefix);
                    // Add parses the value as User-Agent product tokens, so a value that cannot be
                    // parsed throws a FormatException when the client is created.
                    client.DefaultRequestHeaders.Add("User-Agent", httpClient.UserAgent);
                 });
      }

      logger.LogInformation("Services : Adding JwtApiClient");
      services.RegisterJwtApiClient();

      logger.LogInformation("Services : Adding LordarenApiCallBuilder");
      services.RegisterLordarenApiCalls();

      logger.LogInformation("Services : Adding UIWorkers (Elevage)");
      // Workers are keyed by business area, so a screen asks for an interface together with a
      // LordarenDomainEnum value; an area/interface pair not registered here has no worker.
      services.AddKeyedTransient<IEditionMasseUIWorker, EditionMasseElevageUIWorker>(LordarenDomainEnum.ELEVAGE,
                                                                                     (services, obj) => { return new EditionMasseElevageUIWorker(services); });

      services.AddKeyedTransient<IEditionPonctuelleUIWorker, EditionPonctuelleElevageUIWorker>(LordarenDomainEnum.ELEVAGE,
                                                                                              (services, obj) => { return new EditionPonctuelleElevageUIWorker(services); });


      services.AddKeyedTransient<IEditionRelancesUIWorker, EditionRelancesElevageUIWorker>(LordarenDomainEnum.ELEVAGE,
                                                                                          (services, obj) => { return new EditionRelancesElevageUIWorker(services); });

      services.AddKeyedTransient<IEnregistreReponsesUIWorker, EnregistreReponsesElevageUIWorker>(LordarenDomainEnum.ELEVAGE,
                                                                                                (services, obj) => { return new EnregistreReponsesElevageUIWorker(services); });

      services.AddKeyedTransient<IHistoriqueEditionsUIWorker, HistoriqueEditionsElevageUIWorker>(LordarenDomainEnum.ELEVAGE,
                                                                                                (services, obj) => { return new HistoriqueEditionsElevageUIWorker(services); });

      logger.LogInformation("Services : Adding UIWorkers (Facture)");

      // The same interfaces are registered again under FACTURE; the differing keys keep the
      // ELEVAGE and FACTURE workers apart, so neither registration replaces the other.
      services.AddKeyedTransient<IEditionRelancesUIWorker, EditionRelancesFactureUIWorker>(LordarenDomainEnum.FACTURE,
                                                                                           (services, obj) => { return new EditionRelancesFactureUIWorker(services); });

      services.AddKeyedTransient<IEnregistreReponsesUIWorker, EnregistreReponsesFactureUIWorker>(LordarenDomainEnum.FACTURE,
                                                                                                 (services, obj) => { return new EnregistreReponsesFactureUIWorker(services); });

      services.AddKeyedTransient<IHistoriqueEditionsUIWorker, HistoriqueEditionsFactureUIWorker>(LordarenDomainEnum.FACTURE,
                                                                                                 (services, obj) => { return new HistoriqueEditionsFactureUIWorker(services); });

      // This worker is not keyed, so it is resolved without a domain value. Because it is
      // transient, both dictionaries are rebuilt on every resolution.
      services.AddTransient<IEditionFactureUIWorker>(services =>
                                                     {
                                                        // Maps five organisations, each obtained from
                                                        // Organisme.GetOrganisme with one of the statically
                                                        // imported constants, to the letter type used for
                                                        // that organisation's cheque-return mailing.
                                                        var ptreBrDico = new LordarenPublipostageDictionary()
                                                           {
                                                                 { Organisme.GetOrganisme(ServiceElevage67), typeof(LettreRenvoiCheque) },
                                                                 { Organisme.GetOrganisme(ServiceElevageAlsace), typeof(LettreRenvoiChequeAlsace) },
                                                                 { Organisme.GetOrganisme(ServiceElevageCara), typeof(LettreRenvoiChequeRegionAlsace) },
                                                                 { Organisme.GetOrganisme(ServiceElevageCaia), typeof(LettreRenvoiChequeInterDepAlsace) },
                                                                 { Organisme.GetOrganisme(GdsAlsace), typeof(LettreRenvoiChequeGdsAlsace) }
                                                           };

                                                        // Only four organisations get a DetailTitre type:
                                                        // GdsAlsace, present in the previous dictionary, has
                                                        // no entry here.
                                                        var ptreDtTitreDico = new LordarenPublipostageDictionary()
                                                           {
                                                                 { Organisme.GetOrganisme(ServiceElevage67), typeof(Lordaren.Facturation.Editions.Publipostages.BasRhin.DetailTitre) },
                                                                 { Organisme.GetOrganisme(ServiceElevageAlsace), typeof(Lordaren.Facturation.Editions.Publipostages.Alsace.DetailTitre) },
                                                                 { Organisme.GetOrganisme(ServiceElevageCara), typeof(Lordaren.Facturation.Editions.Publipostages.RegionAlsace.DetailTitre) },
                                                                 { Organisme.GetOrganisme(ServiceElevageCaia), typeof(Lordaren.Facturation.Editions.Publipostages.InterDepAlsace.DetailTitre) }
                                                           };

                                                        return new EditionFactureUIWorker(services, ptreBrDico, ptreDtTitreDico);
                                                     });

      logger.LogInformation("Services : Adding UIWorkers (Commande)");

      // Only the history worker exists under COMMANDE, so resolving any other worker interface
      // with that key fails.
      services.AddKeyedTransient<IHistoriqueEditionsUIWorker, HistoriqueEditionsCommandeUIWorker>(LordarenDomainEnum.COMMANDE,
                                                                                                 (services, obj) => { return new HistoriqueEditionsCommandeUIWorker(services); });

      logger.LogInformation("Services : Adding UIWorkers (Cotisation)");

      // The key decides the implementation: IEditionMasseUIWorker resolved with COTISATION yields
      // EditionMasseCotisationElevageUIWorker, while ELEVAGE yields EditionMasseElevageUIWorker.
      services.AddKeyedTransient<IEditionMasseUIWorker, EditionMasseCotisationElevageUIWorker>(LordarenDomainEnum.COTISATION,
                                                                                         (services, obj) => { return new EditionMasseCotisationElevageUIWorker(services); });

      logger.LogInformation("Services : Adding UIWorkers (PrelevementAuto)");

      services.AddTransient<IAdhesionPrelevementAutomatiqueUIWorker>(services =>
                                                                     {
                                                                        // Adhesion letter types cover three organisations;
                                                                        // ServiceElevage67 appears in neither this
                                                                        // dictionary nor the Avenant one below.
                                                                        var dicoAdhesion = new LordarenPublipostageDictionary()
                                                                           {
                                                                                 { Organisme.GetOrganisme(ServiceElevageAlsace), typeof(Lordaren.Facturation.Editions.Publipostages.Alsace.AdhesionPrelevementAutoAlsace) },
                                                                                 { Organisme.GetOrganisme(ServiceElevageCara), typeof(Lordaren.Facturation.Editions.Publipostages.RegionAlsace.AdhesionPrelevementAutoRegionAlsace) },
                                                                                 { Organisme.GetOrganisme(ServiceElevageCaia), typeof(Lordaren.Facturation.Editions.Publipostages.InterDepAlsace.AdhesionPrelevementAutoInterDepAlsace) }
                                                                           };

                                                                        // Avenant letter types cover only two organisations,
                                                                        // so ServiceElevageCaia has an adhesion entry but no
                                                                        // Avenant entry.
                                                                        var dicoAvenant = new LordarenPublipostageDictionary()
                                                                           {
                                                                                 { Organisme.GetOrganisme(ServiceElevageAlsace), typeof(Lordaren.Facturation.Editions.Publipostages.Alsace.AvenantPrelevementAutoAlsace) },
                                                                                 { Organisme.GetOrganisme(ServiceElevageCara), typeof(Lordaren.Facturation.Editions.Publipostages.RegionAlsace.AvenantPrelevementAutoRegionAlsace) }
                                                                           };

                                                                        return new AdhesionPrelAutoElevageUIWorker(services, dicoAdhesion, dicoAvenant);

                                                                     });

      logger.LogInformation("Services : Adding UIWorkers (Boucles)");

      services.AddTransient<IBilanBoucBovinElecUIWorker>(services =>
                                                        {
                                                           // This worker receives one fixed publipostage type
                                                           // rather than a per-organisation dictionary like the
                                                           // workers above.
                                                           return new BilanBoucBovinElecUIWorker(services, typeof(Lordaren.Elevage.Editions.Publipostages.InterDepAlsace.ListeBouclesElectroniques));
                                                        });

      logger.LogInformation("Services : Adding TiersLoader");

      services.AddTransient<ITiersLoader>(services =>
                                          {
                                             // The factory ignores the provider and creates a
                                             // TiersLoader with no dependencies, a new one per
                                             // resolution.
                                             return new TiersLoader();
                                          });

      logger.LogInformation("Services : Adding FormLoader");

      // Registered under the base type, so any consumer asking for BaseMajFormLoader receives an
      // ElevageMajFormLoader.
      services.AddTransient<BaseMajFormLoader>(services =>
                                        {
                                           return new ElevageMajFormLoader(services);
                                        });

      logger.LogInformation("Services : Adding SplashScreen");

      // Registered by its concrete type only, so it must be requested as SplashScreenWpf2013, and
      // each request gets a new instance.
      services.AddTransient<SplashScreenWpf2013>();

      logger.LogInformation("Services : Adding Forms");

      // Forms derived from KryptonForm in assemblies matching Lordaren.Legacy.*.dll are registered
      // as scoped. A form resolved twice in the same IServiceScope is therefore the same instance,
      // while each new scope gets its own.
      services.RegisterDerivedClassesFrom<KryptonForm>(loggerFactory,
                                                       GallaTor.Hosting.DIRegisterModeEnum.SCOPED,
                                                       true,
                                                       new[] { "Lordaren.Legacy.*.dll" });

      logger.LogInformation("Finished registering 'GestIpg' Services");
   }
}
