/*
 * Starts GestIpg as a console program and reports how it went. It builds a logged host, registers
 * and configures the services, and runs the initializer. It then logs the user, the permission
 * count and the number of stored database settings, and returns 0. If any step throws, it logs a
 * critical error and returns 1.
 */
using GallaTor.Data;
using GallaTor.Hosting;
using Lordaren.Apps.GestIpg.Startup;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog.Events;

namespace Lordaren.Apps.GestIpg;

public static class Program
{
    public static async Task<int> Main(string[] args)
    {
        Serilog.LoggerConfiguration loggerConfiguration = new();
        loggerConfiguration.SerilogConfigureForGestIpg(LogEventLevel.Information);
        LoggedHostApplicationBuilder builder = new(args, loggerConfiguration);
        ILogger logger = builder.LoggerFactory.CreateLogger("GestIpg");
        IHost? app = null;
        try
        {
            builder.RegisterServicesForGestIpg();
            app = builder.ApplicationBuilder.Build();
            app.ConfigureGestIpg(null);
            await new GestIpgInitializer(app.Services, logger).InitializeAsync();

            GestIpgRuntimeSettings settings = app.Services.GetRequiredService<GestIpgRuntimeSettings>();
            // User and Permissions stay null until SetUser is called; if they are still null here,
            // the dereference throws and start-up ends in the catch with code 1.
            logger.LogInformation("GestIpg démarré : utilisateur {Login}, {Permissions} permissions, {Databases} bases de données enregistrées.",
                                  settings.User!.Login, settings.Permissions!.Count, app.Services.GetRequiredService<IDbSettingsStore>().DbSettings.Count);
            return 0;
        }
        catch (Exception ex)
        {
            logger.LogCritical(ex, "Échec du démarrage de GestIpg.");
            return 1;
        }
        finally
        {
            // Runs on success and on failure; app is still null if Build threw, hence the ?.
            app?.Dispose();
        }
    }
}
