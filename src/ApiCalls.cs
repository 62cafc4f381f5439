/*
 * Describes the backend API's requests as ApiCall values (HTTP method, route and an optional body)
 * and does not send them. LordarenApiCallBuilder exposes one object per route group, and each
 * group holds sub-groups or factory methods, so a caller writes builder.Auth.Users.GetById(id).
 * The groups keep no state beyond their fixed sub-group instances, so the single instance that
 * RegisterLordarenApiCalls adds can be shared by every caller.
 */
using GallaTor.Data;
using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.Update.DTOs;
using GallaTor.Net.Http;
using Lordaren.ApiCalls;
using Lordaren.Net.Http;
using Microsoft.Extensions.DependencyInjection;

namespace Lordaren.ApiCalls
{
    /// <summary>Builds the calls of the Lordaren backend API, grouped as its routes are.</summary>
    public sealed class LordarenApiCallBuilder
    {
        public AdminApiCalls Admin { get; } = new();

        public UpdateApiCalls Update { get; } = new();

        public AuthApiCalls Auth { get; } = new();
    }
}

namespace Lordaren.Net.Http
{
    public sealed class AdminApiCalls
    {
        public ManageDatabasesApiCalls ManageDatabases { get; } = new();
    }

    public sealed class ManageDatabasesApiCalls
    {
        /// <summary>
        /// The id is escaped so that a '/', '?' or space stays inside one path segment; an id "a b"
        /// gives admin/databases/a%20b/connection.
        /// </summary>
        public ApiCall GetConnectionInfo(DBId dbId) => new(HttpMethod.Get, $"admin/databases/{Uri.EscapeDataString(dbId.Id)}/connection");
    }

    public sealed class UpdateApiCalls
    {
        public ApiCall Check(UpdateCheckRequest request) => new(HttpMethod.Post, "update/check", request);
    }

    public sealed class AuthApiCalls
    {
        public UsersApiCalls Users { get; } = new();

        public PermissionsApiCalls Permissions { get; } = new();

        public ApiCall Login(LoginRequest request) => new(HttpMethod.Post, "auth/login", request);
    }

    public sealed class UsersApiCalls
    {
        public ApiCall GetById(UserId userId) => new(HttpMethod.Get, $"auth/users/{userId.Value}");
    }

    public sealed class PermissionsApiCalls
    {
        /// <summary>
        /// Both ids wrap ints, so they go into the route unescaped; UserId 7 and AppId 3 give
        /// auth/permissions/user/7/app/3.
        /// </summary>
        public ApiCall GetAllByUserAndApp(UserId userId, AppId applicationId) => new(HttpMethod.Get, $"auth/permissions/user/{userId.Value}/app/{applicationId.Value}");
    }
}

namespace Lordaren.Apps.Core.Client.Startup
{
    public static class LordarenClientStartup
    {
        public static IServiceCollection RegisterLordarenApiCalls(this IServiceCollection services) => services.AddSingleton<LordarenApiCallBuilder>();
    }
}
