/*
 * Adds GestIpg's Serilog sinks to a logger configuration. It writes to the console, to an hourly
 * rolled file in a logs folder next to the executing assembly, and to a local OpenTelemetry
 * collector. All three sinks use the same minimum level and the same output template.
 */
using System.IO.Abstractions;
using System.Reflection;
using Serilog;
using Serilog.Events;

namespace Lordaren.Apps.GestIpg.Startup {
    public static class RegisterSerilog {
        public static void SerilogConfigureForGestIpg(this LoggerConfiguration loggerConfiguration, LogEventLevel minLevel) {
            FileSystem fileSystem = new FileSystem();
            // The log folder is placed beside the assembly that holds this code, not the current
            // working directory, and is created when it does not exist.
            IFileInfo exeFile = fileSystem.FileInfo.New(Assembly.GetExecutingAssembly().Location);
            string logPath = fileSystem.Path.Combine(exeFile.Directory!.FullName, "logs");
            IDirectoryInfo logDir = fileSystem.DirectoryInfo.New(logPath);
            if (!logDir.Exists) {
                logDir.Create();
            }

            string fileName = fileSystem.Path.Combine(logDir.FullName, "log.log");
            const string outputTemplate =
                "[{Timestamp:yyyy-MM-dd HH:mm:ss} {Level:u3}] {TaskInfo}{Message:lj}{NewLine}{Exception}";

            // FromLogContext is required so that the TaskInfo property pushed by
            // GestIpgInitializer fills the template. Because rollOnFileSizeLimit is false, a file
            // that reaches 1 GB stops growing until the next hourly roll. With shared true,
            // several processes can write the same file.
            loggerConfiguration
                .Enrich.FromLogContext()
                .WriteTo.Console(minLevel, outputTemplate)
                .WriteTo.File(
                    fileName,
                    minLevel,
                    outputTemplate,
                    fileSizeLimitBytes: 1024 * 1024 * 1024, // 🔹 Limit to 1GB per file
                    rollingInterval: RollingInterval.Hour,  // 🔹 Roll files hourly
                    retainedFileCountLimit: 5,              // 🔹 Keep last 5 rolled files
                    rollOnFileSizeLimit: false,
                    shared: true
                )
                .WriteTo.OpenTelemetry(
                    endpoint : "http://localhost:4317", 
                    restrictedToMinimumLevel: minLevel);

        }
    }
}
