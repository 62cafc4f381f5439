// Stand-in for the GallaTor framework (no registry serves it): the application and domain parts, the
// start-up error and the FluentValidation and MediatR scans.
using GallaTor.Hosting;
using GallaTor.Net.Http;
using FluentValidation;
using MediatR;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;

namespace GallaTor.Application
{
    /// <summary>An error that stops the application's start-up.</summary>
    public sealed class ApplicationInitException(string message, Exception? innerException = null) : Exception(message, innerException)
    {
        public static void Throw(string message, Exception? innerException = null) => throw new ApplicationInitException(message, innerException);

        /// <summary>Stops start-up with the API's error, naming the start-up step that failed.</summary>
        public static void Throw(ApiError error, string step) => throw new ApplicationInitException($"{step} : {error.Message}", error);
    }
}

namespace GallaTor.Application.Startup
{
    public static class ApplicationStartup
    {
        public static IServiceCollection RegisterFluentValidators(this IServiceCollection services, ILoggerFactory loggerFactory, string[] patterns)
            => services.AddValidatorsFromAssemblies(AssemblyLoader.Load(loggerFactory, patterns));
    }
}

namespace GallaTor.Domain.Startup
{
    /// <summary>Publishes domain events to their MediatR handlers.</summary>
    public sealed class DomainEventDispatcher(IPublisher publisher)
    {
        public Task DispatchAsync(INotification domainEvent, CancellationToken cancellationToken = default) => publisher.Publish(domainEvent, cancellationToken);
    }

    public static class DomainStartup
    {
        public static IServiceCollection RegisterMediatR(this IServiceCollection services, ILoggerFactory loggerFactory, bool registerDomainEventDispatcher, string[] autoUpdateAssemblies)
        {
            services.AddMediatR(c => c.RegisterServicesFromAssemblies(AssemblyLoader.Load(loggerFactory, autoUpdateAssemblies)));
            if (registerDomainEventDispatcher)
            {
                services.AddScoped<DomainEventDispatcher>();
            }

            return services;
        }
    }
}
