// Stand-in for the GallaTor framework (no registry serves it): the data part, the store of the
// databases' connection settings.
using GallaTor.Data;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Data
{
    public sealed record DBId(string Id);

    public interface IDbSettingsStore
    {
        IReadOnlyDictionary<DBId, object> DbSettings { get; }

        void StoreDbSettings(DBId dbId, object settings);
    }

    internal sealed class DbSettingsStore : IDbSettingsStore
    {
        private readonly Dictionary<DBId, object> _dbSettings = [];

        public IReadOnlyDictionary<DBId, object> DbSettings => _dbSettings;

        public void StoreDbSettings(DBId dbId, object settings) => _dbSettings[dbId] = settings;
    }
}

namespace GallaTor.Data.Startup
{
    public static class DataStartup
    {
        public static IServiceCollection RegisterDBSettingsStore(this IServiceCollection services) => services.AddSingleton<IDbSettingsStore, DbSettingsStore>();
    }
}

namespace GallaTor.Data.SqlServer
{
    public sealed record SqlServerDBSettings(string Server, string Database);
}
