// Stand-in for the GallaTor framework (no registry serves it): the hosting part, a host builder that
// logs through Serilog from the first registration on, and the assembly scans of the application folder.
using System.Reflection;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Hosting;
using Microsoft.Extensions.Logging;
using Serilog;
using Serilog.Extensions.Logging;

namespace GallaTor.Hosting;

/// <summary>
/// A <see cref="HostApplicationBuilder"/> whose content root is the application folder, with a logger
/// factory that registration can use before the host is built.
/// </summary>
public sealed class LoggedHostApplicationBuilder
{
    public LoggedHostApplicationBuilder(string[] args, LoggerConfiguration loggerConfiguration)
    {
        Serilog.ILogger logger = loggerConfiguration.CreateLogger();
        LoggerFactory = new SerilogLoggerFactory(logger);
        ApplicationBuilder = Host.CreateApplicationBuilder(new HostApplicationBuilderSettings { Args = args, ContentRootPath = AppContext.BaseDirectory });
        ApplicationBuilder.Services.AddSerilog(logger, dispose: true);
    }

    public ILoggerFactory LoggerFactory { get; }

    public HostApplicationBuilder ApplicationBuilder { get; }
}

public enum DIRegisterModeEnum
{
    SINGLETON = ServiceLifetime.Singleton,
    SCOPED = ServiceLifetime.Scoped,
    TRANSIENT = ServiceLifetime.Transient,
}

public static class HostingExtensions
{
    /// <summary>
    /// Registers each concrete class derived from <typeparamref name="T"/> found in the assemblies of the
    /// application folder that match <paramref name="patterns"/>, as itself or as <typeparamref name="T"/>.
    /// </summary>
    public static IServiceCollection RegisterDerivedClassesFrom<T>(this IServiceCollection services, ILoggerFactory loggerFactory, DIRegisterModeEnum mode, bool registerAsSelf, string[] patterns)
    {
        foreach (Type type in AssemblyLoader.Load(loggerFactory, patterns).SelectMany(a => a.GetTypes()).Where(t => !t.IsAbstract && t.IsSubclassOf(typeof(T))))
        {
            services.Add(new ServiceDescriptor(registerAsSelf ? type : typeof(T), type, (ServiceLifetime)mode));
        }

        return services;
    }
}

/// <summary>Loads the assemblies of the application folder whose file names match the patterns.</summary>
internal static class AssemblyLoader
{
    public static Assembly[] Load(ILoggerFactory loggerFactory, string[] patterns)
    {
        Microsoft.Extensions.Logging.ILogger logger = loggerFactory.CreateLogger(nameof(AssemblyLoader));
        string[] files = patterns.SelectMany(p => Directory.GetFiles(AppContext.BaseDirectory, p)).Distinct().ToArray();
        foreach (string file in files)
        {
            logger.LogDebug("Scanning {Assembly}", Path.GetFileName(file));
        }

        return files.Select(Assembly.LoadFrom).ToArray();
    }
}
