// Stand-in for the GallaTor framework (no registry serves it): the API client that signs in with a JWT
// and sends it on every later call.
using System.IdentityModel.Tokens.Jwt;
using System.Net.Http.Headers;
using System.Text;
using System.Text.Json;
using Microsoft.Extensions.DependencyInjection;

namespace GallaTor.Net.Http.Authentication.Jwt;

public sealed record ServerInformation(string ServerFullName);

/// <summary>Calls the API through the named client of <see cref="IHttpClientFactory"/>.</summary>
public sealed class JwtApiClient(IHttpClientFactory httpClientFactory)
{
    private static readonly JsonSerializerOptions JsonOptions = new(JsonSerializerDefaults.Web);

    private string? _token;

    public string HttpClientName { get; set; } = "";

    public ServerInformation ServerInformation => new($"{HttpClientName} {NewHttpClient().BaseAddress}");

    public bool IsLoggedIn => _token is not null;

    public string? GetClaim(string claimType)
        => _token is null ? null : new JwtSecurityTokenHandler().ReadJwtToken(_token).Claims.FirstOrDefault(c => c.Type == claimType)?.Value;

    /// <summary>Null when the API answers healthy, else why it does not.</summary>
    public async Task<string?> CheckHealth()
    {
        try
        {
            using HttpResponseMessage response = await NewHttpClient().GetAsync("health");
            return null;
        }
        catch (Exception ex) when (ex is ApiError or HttpRequestException)
        {
            return ex.Message;
        }
    }

    public async Task LogInAsync(ApiCall call, Action<ApiError>? onError = null)
        => _token = (await SendAsync<object?, string?>(call, onError)).Data;

    public Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TResponse>(ApiCall call, Action<ApiError>? onError = null)
        => SendAsync<object?, TResponse>(call, onError);

    public Task<ApiJsonResponse<TResponse>> RequestSingleAsync<TRequest, TResponse>(ApiCall call, Action<ApiError>? onError = null)
        => SendAsync<TRequest, TResponse>(call, onError);

    public Task<ApiJsonResponse<IReadOnlyCollection<TResponse>>> RequestManyAsync<TResponse>(ApiCall call, Action<ApiError>? onError = null)
        => SendAsync<object?, IReadOnlyCollection<TResponse>>(call, onError);

    /// <summary>A failed call goes to <paramref name="onError"/>, or throws where none is given.</summary>
    private async Task<ApiJsonResponse<TResponse>> SendAsync<TRequest, TResponse>(ApiCall call, Action<ApiError>? onError)
    {
        using HttpRequestMessage request = new(call.Method, call.Route);
        if (call.Body is not null)
        {
            request.Content = new StringContent(JsonSerializer.Serialize((TRequest)call.Body, JsonOptions), Encoding.UTF8, "application/json");
        }

        if (_token is not null)
        {
            request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", _token);
        }

        try
        {
            using HttpResponseMessage response = await NewHttpClient().SendAsync(request);
            return JsonSerializer.Deserialize<ApiJsonResponse<TResponse>>(await response.Content.ReadAsStringAsync(), JsonOptions)!;
        }
        catch (ApiError error) when (onError is not null)
        {
            onError(error);
            return new ApiJsonResponse<TResponse>(default!);
        }
    }

    private HttpClient NewHttpClient() => httpClientFactory.CreateClient(HttpClientName);
}

public static class JwtStartup
{
    /// <summary>One client for the application, so the token of its sign-in serves every later call.</summary>
    public static IServiceCollection RegisterJwtApiClient(this IServiceCollection services)
    {
        services.AddHttpClient();
        return services.AddSingleton<JwtApiClient>();
    }
}
