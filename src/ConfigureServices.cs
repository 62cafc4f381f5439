/*
 * Finishes GestIpg setup on a host that is already built. It pulls every dependency from
 * app.Services, so it must run after the host is built. It fills the shared GestIpgRuntimeSettings
 * with the tester-mode flag and the models directory, then hands the provider to the legacy data
 * classes. It returns the same host so calls can be chained.
 */
using System;
using System.IO.Abstractions;
using Lordaren.Core.Data;
using Lordaren.GestIpg.Settings;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;

namespace Lordaren.Apps.GestIpg.Startup
{
    /// <summary>
    /// Extensions pour enregistrer les configurations et les services spécifiques à GestIPG.
    /// </summary>
    public static class ConfigureServices
    {
        /// <summary>
        /// Méthode d'extension pour préparer l'application GestIpg.
        /// </summary>
        /// <param name="app">L'instance de <see cref="IHost"/> de l'application.</param>
        public static IHost ConfigureGestIpg(this IHost app, object? appTesteurOverrides)
        {
            ArgumentNullException.ThrowIfNull(app);

            ILoggerFactory factory = app.Services.GetRequiredService<ILoggerFactory>();
            ILogger logger = factory.CreateLogger("ConfigureGestIpg");

            IServiceProvider serviceProvider = app.Services;
            IFileSystem fileSystem = serviceProvider.GetRequiredService<IFileSystem>();
            GestIpgSettings gestIpgSettings = serviceProvider.GetRequiredService<IOptions<GestIpgSettings>>().Value;

            logger.LogInformation("Begin GestIpg services configuration.");

            logger.LogInformation("Configuration : GestIPG Runtime Settings");

            GestIpgRuntimeSettings settings = serviceProvider.GetRequiredService<GestIpgRuntimeSettings>();
            // Only null is tested here: any non-null overrides object, whatever it holds, puts the
            // runtime settings into tester mode.
            settings.IsRunningAppTesteur = appTesteurOverrides != null;

            string exeDirectory = settings.Application.ExeInfo.Location.FullName;
            // The configured models path is resolved against the executable's directory. If that
            // path is already rooted, Path.Combine keeps it unchanged.
            settings.ModelsDirectory = fileSystem.DirectoryInfo.New(fileSystem.Path.Combine(exeDirectory, gestIpgSettings.ModelsDirectory));

            logger.LogInformation("Configuration : Connect Legacy Classes to DI");
            NewLordarenDataWorker.ConnectDIHost(serviceProvider);

            logger.LogInformation("Finished GestIpg services configuration.");
            return app;
        }
    }
}
