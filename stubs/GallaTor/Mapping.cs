// Stand-in for the GallaTor framework (no registry serves it): the mapping part, handed on to Mapster.
using System.Collections;
using GallaTor.Hosting;
using GallaTor.Mapping;
using Mapster;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Mapping
{
    public interface IMapper
    {
        T Map<T>(object? source);

        IReadOnlyList<T> MapList<T>(IEnumerable source);
    }

    internal sealed class MapsterMapper(TypeAdapterConfig config) : IMapper
    {
        public T Map<T>(object? source) => source.Adapt<T>(config)!;

        public IReadOnlyList<T> MapList<T>(IEnumerable source) => source.Cast<object>().Select(Map<T>).ToList();
    }
}

namespace GallaTor.Mapping.Startup
{
    public static class MappingStartup
    {
        /// <summary>Registers the mapper with the Mapster registrations found in the matching assemblies.</summary>
        public static IServiceCollection RegisterMapper(this IServiceCollection services, ILoggerFactory loggerFactory, string[] patterns)
        {
            TypeAdapterConfig config = new();
            config.Scan(AssemblyLoader.Load(loggerFactory, patterns));
            return services.AddSingleton<IMapper>(new MapsterMapper(config));
        }
    }
}
