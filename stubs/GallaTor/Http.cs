// Stand-in for the GallaTor framework (no registry serves it): the HTTP part, API calls, their answers
// and errors, and the configuration of the named HTTP clients.
using System.Text.Json;

namespace GallaTor.Net.Http
{
    public sealed record ApiCall(HttpMethod Method, string Route, object? Body = null);

    public sealed record ApiJsonResponse<T>(T Data);

    /// <summary>A call that the API answered with an error; the message carries the server's words.</summary>
    public sealed class ApiError(string message) : Exception(message);

    /// <summary>Turns an error answer into an <see cref="ApiError"/>, read from its application/problem+json body.</summary>
    public sealed class ProblemDetailsHttpMessageHandler : DelegatingHandler
    {
        protected override async Task<HttpResponseMessage> SendAsync(HttpRequestMessage request, CancellationToken cancellationToken)
        {
            HttpResponseMessage response = await base.SendAsync(request, cancellationToken);
            if (response.IsSuccessStatusCode)
            {
                return response;
            }

            string message = $"{(int)response.StatusCode} {response.ReasonPhrase}";
            if (response.Content?.Headers.ContentType?.MediaType == "application/problem+json")
            {
                JsonElement problem = JsonSerializer.Deserialize<JsonElement>(await response.Content.ReadAsStringAsync());
                message = $"{(int)response.StatusCode} {problem.GetProperty("title").GetString()}";
                if (problem.TryGetProperty("detail", out JsonElement detail))
                {
                    message += $" : {detail.GetString()}";
                }
            }

            response.Dispose();
            throw new ApiError(message);
        }
    }
}

namespace GallaTor.Net.Http.Config
{
    public sealed class HttpClientInfo
    {
        public string Name { get; set; } = "";

        public string? BaseUri { get; set; }

        public string? GlobalPrefix { get; set; }

        public string? UserAgent { get; set; }
    }
}
