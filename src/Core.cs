/*
 * Holds constants and small types shared across Lordaren: the ids of the known databases, the
 * claim type of the user's id, the domains, the office-to-document map, and user and permission
 * records. NewLordarenDataWorker keeps the built host's service provider in a static property so
 * code outside dependency injection can resolve services. That property is null until
 * ConnectDIHost runs, so such code must run after that call.
 */
using GallaTor.Data;

namespace Lordaren.Core.Data
{
    public static class LordarenDatabases
    {
        /// <summary>
        /// Each id is the field's own name, and DBId is a record compared by its Id string, so
        /// DBId("BelterexCpb") built elsewhere equals this field.
        /// </summary>
        public static readonly DBId BelterexCpb = new(nameof(BelterexCpb));
        public static readonly DBId BelterexIpg = new(nameof(BelterexIpg));
        public static readonly DBId BelterexIpg2 = new(nameof(BelterexIpg2));
        public static readonly DBId BelterexPerf = new(nameof(BelterexPerf));
        public static readonly DBId Elevage = new(nameof(Elevage));
        public static readonly DBId InfraElevage = new(nameof(InfraElevage));
        public static readonly DBId EdeNew = new(nameof(EdeNew));
        public static readonly DBId InterServicesNew = new(nameof(InterServicesNew));
    }

    /// <summary>Gives the legacy classes, which are not built by dependency injection, the host's services.</summary>
    public static class NewLordarenDataWorker
    {
        public static IServiceProvider? ServiceProvider { get; private set; }

        /// <summary>
        /// A later call replaces the provider, and nothing here disposes the previous one.
        /// </summary>
        public static void ConnectDIHost(IServiceProvider serviceProvider) => ServiceProvider = serviceProvider;
    }
}

namespace Lordaren.Core.Security
{
    public static class LordarenClaimTypes
    {
        public const string IdUser = "id_user";
    }
}

namespace Lordaren.Core.UI
{
    public enum LordarenDomainEnum
    {
        ELEVAGE,
        FACTURE,
        COMMANDE,
        COTISATION,
    }

    /// <summary>The document type that each office prints.</summary>
    public sealed class LordarenPublipostageDictionary : Dictionary<Lordaren.InterServices.Objets.Organisme, Type>;
}

namespace Lordaren.InterServices.Objets
{
    public sealed record Organisme(string Code)
    {
        /// <summary>
        /// Each call builds a new record, but records compare by Code, so two results for the same
        /// code are equal and hash alike and either one finds the same
        /// LordarenPublipostageDictionary entry.
        /// </summary>
        public static Organisme GetOrganisme(string code) => new(code);
    }
}

namespace Lordaren.Authentication.DTOs
{
    public sealed record UserResponse(int Id, string Login, string Name);

    public sealed record PermissionResponse(string Code);
}

namespace Lordaren.Authentication.Entities
{
    public sealed record User(int Id, string Login, string Name);

    public sealed record Permission(string Code);
}
