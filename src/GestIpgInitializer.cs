/*
 * Runs the GestIpg start sequence against the backend API and stores the results in the shared
 * GestIpgRuntimeSettings. InitializeAsync runs four steps in a fixed order: it polls the API
 * health, checks for an application update and applies the start token, logs the user in and loads
 * their permissions, then fetches connection settings for eight databases into IDbSettingsStore.
 * Each step gets its JwtApiClient from NewApiClient. Each step reports failure through
 * ApplicationInitException.Throw, with a message from the localized resources. Every log line
 * written inside InitializeAsync carries the "[Init GestIPG] " TaskInfo prefix.
 */
using System;
using System.IO.Abstractions;
using System.Security.Claims;
using System.Security.Principal;
using System.Text.Json;
using System.Threading.Tasks;
using GallaTor.Application;
using GallaTor.Hosting;
using GallaTor.Cryptography;
using GallaTor.Data;
using GallaTor.Data.SqlServer;
using GallaTor.Domain.Authentication.DTOs;
using GallaTor.Domain.Authorization.StrongIds;
using GallaTor.Domain.Update.DTOs;
using GallaTor.Extensions;
using GallaTor.Net.Http;
using GallaTor.Net.Http.Authentication.Jwt;
using Lordaren.ApiCalls;
using Lordaren.Authentication.DTOs;
using Lordaren.Authentication.Entities;
using Lordaren.Core.Data;
using Lordaren.Core.Security;
using Lordaren.GestIpg.Settings;
using Lordaren.Net.Http;
using GallaTor.Mapping;
using GallaTor.Update;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.Logging;
using Serilog.Context;

namespace Lordaren.Apps.GestIpg.Startup
{
    /// <summary>
    /// Classe qui gère l'initialisation de l'application GestIpg.
    /// </summary>
    /// <remarks>
    /// <para>
    /// L'initialisation de l'application GestIpg, consiste en les étapes suivantes :
    /// </para>
    /// <list type="number">
    ///     <item>
    ///         <term>WaitForApi</term>
    ///         <description>Vérifier si l'API est disponible.</description>
    ///     </item>
    ///     <item>
    ///         <term>CheckForUpdate</term>
    ///         <description>Vérifier la disponibilité d'une mise à jour de l'application GestIpg.</description>
    ///     </item>
    ///     <item>
    ///         <term>InitUser</term>
    ///         <description>Récupère l'utilsateur et ses permissions, depuis le session Windows ou depuis l'application testeur.</description>
    ///     </item>
    ///     <item>
    ///         <term>InitDbStore</term>
    ///         <description>Initialiser le store avec les paramètres de connexions aux bases de données Lordaren.</description>
    ///     </item>
    /// </list>
    /// </remarks>
    public sealed class GestIpgInitializer
    {
        /// <summary>
        /// Used to resolve the API client, the database settings store and the settings, both at
        /// construction and during each step.
        /// </summary>
        private readonly IServiceProvider _serviceProvider;
        private readonly ILogger _logger;
        /// <summary>
        /// The one settings object that CheckForUpdate updates through ApplicationStart and
        /// InitUserAsync updates through SetUser.
        /// </summary>
        private readonly GestIpgRuntimeSettings _settings;
        private readonly IMapper _mapper;
        private readonly LordarenApiCallBuilder _apiCallBuilder;

        /// <summary>
        /// Constructeur du l'Initializer.
        /// </summary>
        public GestIpgInitializer(IServiceProvider serviceProvider, ILogger logger)
        {
            _serviceProvider = serviceProvider;
            _logger = logger;
            // Settings and mapper are resolved with GetService and then marked non-null, while the
            // call builder goes through GetRequiredService.
            _settings = _serviceProvider.GetService<GestIpgRuntimeSettings>()!;
            _mapper = _serviceProvider.GetService<IMapper>()!;
            _apiCallBuilder = _serviceProvider.GetRequiredService<LordarenApiCallBuilder>();
        }

        #region Public Methods

        /// <summary>
        /// Méthode pour lancer l'initialisation.
        /// </summary>
        public async Task InitializeAsync()
        {
            // Pushes a TaskInfo property into the Serilog log context; the output template in
            // RegisterSerilog prints it in front of each message until the block ends.
            using (LogContext.PushProperty("TaskInfo", "[Init GestIPG] "))
            {
                // Allows up to 5 health checks with 5000 ms between them, which is about 25
                // seconds of waiting before start-up gives up.
                await WaitForApi(5000, 5);
                UpdateCheckResponse updateResponse = await CheckForUpdate();
                // Outside tester mode a needed update stops the start: no start token was applied.
                if (updateResponse.NeedsUpdate && !_settings.IsRunningAppTesteur)
                {
                    ApplicationInitException.Throw($"Une mise à jour de l'application <{_settings.Application.Code}> est nécessaire.");
                }
                await InitUserAsync(null);
                await InitDbStore();
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// Polls CheckHealth until it returns null or an empty string, which counts as healthy and
        /// returns at once.
        /// </summary>
        private async Task WaitForApi(int waitDelay, int maxRetries)
        {
            JwtApiClient apiClient = NewApiClient();
            string apiServerFullName = apiClient.ServerInformation.ServerFullName;

            try
            {
                // The counter starts at 0, so the logged attempt number is i + 1: with maxRetries
                // 5 the log shows 1/5 up to 5/5.
                for (int i = 0; i < maxRetries; i++)
                {
                    _logger.LogInformation("Vérification de la disponibilité du service d'API <{apiServerFullName}> (Tentative {i}/{maxRetries}).", apiServerFullName, i + 1, maxRetries);

                    // A non-empty string from CheckHealth is treated as an error message; the loop
                    // then waits and tries again.
                    if (await apiClient.CheckHealth() is string { Length: > 0 } message)
                    {
                        _logger.LogWarning("Un appel vers l'API a échoué : {Message}", message);
                        // Integer division turns 5000 ms into 5 seconds for the log, and a delay
                        // under 1000 ms would be logged as 0.
                        _logger.LogInformation("Attente de {nbSec} secondes avant une nouvelle tentative de reconnexion.", waitDelay / 1000);

                        // The wait also runs after the last failed attempt, before the loop ends
                        // and the not-available error is raised.
                        await Task.Delay(waitDelay);
                        continue;
                    }

                    // No error received from the API, we can leave the method.
                    return;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while polling ends the waiting at once and is wrapped in
                // the ApiServiceFailed message, with the server name as its argument.
                ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.ApiServiceFailed.ToFormatInvariant(apiServerFullName), ex);
            }

            // Reached only when every attempt returned an error message; the server name and the
            // attempt count are passed to the message.
            ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.ApiServiceNotAvailable.ToFormatInvariant(apiServerFullName, maxRetries));
        }


        /// <summary>
        /// The eight databases are registered one after another with a single client. The first
        /// failure skips the rest and is wrapped in InitDbSettingsStoreFailed. InitializeAsync runs
        /// this step after the user login.
        /// </summary>
        private async Task InitDbStore()
        {
            _logger.LogInformation("Configuration de DbSettingsStore");

            try
            {
                IDbSettingsStore dbStore = _serviceProvider.GetRequiredService<IDbSettingsStore>();

                JwtApiClient apiClient = NewApiClient();

                await DbStoreRegisterDB(LordarenDatabases.BelterexCpb, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.BelterexIpg, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.BelterexIpg2, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.BelterexPerf, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.Elevage, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.InfraElevage, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.EdeNew, apiClient, dbStore);
                await DbStoreRegisterDB(LordarenDatabases.InterServicesNew, apiClient, dbStore);
            }
            catch (Exception ex)
            {
                ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.InitDbSettingsStoreFailed, ex);
            }
        }


        /// <summary>
        /// Asks the API for the connection info of one database and stores the returned settings
        /// under the same DBId.
        /// </summary>
        private async Task DbStoreRegisterDB(DBId dbId, JwtApiClient apiClient, IDbSettingsStore dbSettingsStore)
        {
            _logger.LogDebug("DbSettingsStore : Enregistrement de la connexion à la base '{Id}'.", dbId.Id);

            // No onError handler is passed here, unlike the other requests; errors can only
            // surface as exceptions, which InitDbStore catches.
            ApiJsonResponse<SqlServerDBSettings> result = await apiClient.RequestSingleAsync<SqlServerDBSettings>(_apiCallBuilder.Admin.ManageDatabases.GetConnectionInfo(dbId));
            dbSettingsStore.StoreDbSettings(dbId, result.Data);
        }

        /// <summary>
        /// Sends the list of local files to the update service and decrypts the start token it
        /// returns. It returns the response so that InitializeAsync can decide whether to stop.
        /// </summary>
        private async Task<UpdateCheckResponse> CheckForUpdate()
        {
            _logger.LogInformation("Recherche d'une mise à jour de l'application Gest'IPG");

            IDirectoryInfo exeLocation = _settings.Application.ExeInfo.Location;

            // The files are listed from the executable's directory and then mapped to
            // ApplicationFileDto for the request.
            var applicationFiles = UpdateHelper.ListApplicationFiles(exeLocation);

            string appCode = _settings.Application.Code;
            // This fresh id is sent with the request and then used again as the decryption key
            // argument, so the token can only be decrypted together with this same request id.
            Guid requestId = Guid.NewGuid();
            JwtApiClient apiClient = NewApiClient();
            UpdateCheckRequest request = new(appCode, NeedFiles: false, requestId, _mapper.MapList<ApplicationFileDto>(applicationFiles));

            ApiJsonResponse<UpdateCheckResponse> result = await apiClient.RequestSingleAsync<UpdateCheckRequest, UpdateCheckResponse>(_apiCallBuilder.Update.Check(request),
                onError: (ApiError apiError) => ApplicationInitException.Throw(apiError, "CheckUpdate"));

            UpdateCheckResponse updateResponse = result.Data;

            // The early return skips the start token only when an update is needed outside tester
            // mode. In tester mode the token is still processed, even when an update is needed.
            if (updateResponse.NeedsUpdate && !_settings.IsRunningAppTesteur)
            {
                return updateResponse;
            }

            // StartToken is asserted non-null. The token is decrypted into JSON using the
            // application code and the request id.
            string? startTokenJson = CryptoHelper.Decrypt<string, Guid>(updateResponse.StartToken!, appCode, requestId);

            // A null result means the token could not be turned back into JSON, and the start is
            // reported as failed for this application code.
            if (startTokenJson is null)
            {
                ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.InitUpdateTokenFailed.ToFormatInvariant(appCode));
            }

            // The JSON is deserialized into StartTokenResponse and then mapped to the StartToken
            // domain type before the settings receive it.
            StartTokenResponse? startTokenResponse = JsonSerializer.Deserialize<StartTokenResponse>(startTokenJson!);
            var startToken = _mapper.Map<StartToken>(startTokenResponse);

            _settings.ApplicationStart(startToken);

            return updateResponse;
        }

        /// <summary>
        /// A null or empty userOverride uses the Windows account; any other value is used in its
        /// place. Either name is upper-cased before login.
        /// </summary>
        private async Task InitUserAsync(string? userOverride)
        {
            _logger.LogInformation("Initialisation de l'utilisateur");

            JwtApiClient apiClient = NewApiClient();

            bool isRealUser = string.IsNullOrEmpty(userOverride);
            using WindowsIdentity windowsIdentity = WindowsIdentity.GetCurrent();
            string currentUser = windowsIdentity.Name.ToUpperInvariant();

            if (isRealUser)
            {
                _logger.LogInformation("Current User from Windows session : {currentWinUser}", currentUser);
            }
            else
            {
                currentUser = userOverride!.ToUpperInvariant();
                _logger.LogInformation("Current User from overide : {currentWinUser}", currentUser);
            }

            // Every login sends the same configured AD generic password, so the user name and the
            // application code are the only values that change.
            LoginRequest loginRequest = new(_settings.Application.Code, currentUser, _settings.AdGenericPassword);
            await apiClient.LogInAsync(_apiCallBuilder.Auth.Login(loginRequest),
                onError: (ApiError apiError) => ApplicationInitException.Throw(apiError, "User Login"));

            // Even when the login call reports no error, the client must also say it is logged in
            // before the next steps run.
            if (!apiClient.IsLoggedIn)
            {
                ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.InitUserNotLoggedIn.ToFormatInvariant(currentUser));
            }

            // The user id comes from the IdUser claim of the token the client now holds, not from
            // the login response.
            string? userIdString = apiClient.GetClaim(LordarenClaimTypes.IdUser);
            if (userIdString is null)
            {
                ApplicationInitException.Throw(CA_Apps_GestIpg_Startup.InitUserMissingId.ToFormatInvariant(currentUser));
            }

            // The claim must hold a decimal integer, since int.Parse throws FormatException on any
            // other text.
            UserId userId = new(int.Parse(userIdString!));

            ApiJsonResponse<UserResponse> userResponse = await apiClient.RequestSingleAsync<UserResponse>(_apiCallBuilder.Auth.Users.GetById(userId),
              onError: (ApiError apiError) => ApplicationInitException.Throw(apiError, "GetUserById"));

            var user = _mapper.Map<User>(userResponse.Data);

            // Permissions are limited to this application's id, so the same user may get a
            // different set in another application.
            ApiJsonResponse<System.Collections.Generic.IReadOnlyCollection<PermissionResponse>> response = await apiClient.RequestManyAsync<PermissionResponse>(_apiCallBuilder.Auth.Permissions.GetAllByUserAndApp(userId, _settings.Application.Id),
              onError: (ApiError apiError) => ApplicationInitException.Throw(apiError, "GetUserPermissions"));

            var permissions = _mapper.MapList<Permission>(response.Data);
            // The mapped permissions are added one by one into a new PermissionSet, in the order
            // the API returned them.
            GallaTor.Domain.Authorization.PermissionSet permissionSet = new();
            foreach (Permission permission in permissions)
            {
                permissionSet.Add(permission);
            }

            // The isRealUser flag is stored with the user, so the settings can tell a Windows
            // session apart from an override.
            _settings.SetUser(user, permissionSet, isRealUser);
        }

        /// <summary>
        /// Each caller gets the client that DI returns, with HttpClientName set again to "backend".
        /// Whether that is a new instance depends on how JwtApiClient is registered.
        /// </summary>
        private JwtApiClient NewApiClient()
        {
            var apiClient = _serviceProvider.GetRequiredService<JwtApiClient>();
            apiClient.HttpClientName = "backend";
            return apiClient;
        }

        #endregion
    }
}
