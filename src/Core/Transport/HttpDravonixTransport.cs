/*
 * Turns a DravonixSdkRequest into an HTTP request against the configured root and sends it on one
 * shared HttpClient. It then reads the response body as T, or throws DravonixSdkException when the
 * status is not a success. Bodies are written and responses read with the web JSON defaults, so
 * property names are camelCase and matching ignores case. The base URL is read once, in the
 * constructor.
 */
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dravonix.Sdk.Core.Configuration;
using Dravonix.Sdk.Core.Errors;
using Microsoft.Extensions.Options;

namespace Dravonix.Sdk.Core.Transport;

/// <summary>
/// Sends requests as camelCase JSON to <see cref="DravonixSdkOptions.BaseUrl"/> over one HttpClient.
/// </summary>
public sealed class HttpDravonixTransport : IDravonixTransport
{
    private static readonly JsonSerializerOptions Json = new(JsonSerializerDefaults.Web);

    private readonly HttpClient _http = new();
    private readonly string _baseUrl;

    public HttpDravonixTransport(IOptions<DravonixSdkOptions> options) => _baseUrl = options.Value.BaseUrl.TrimEnd('/');

    public async Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken)
    {
        using var message = new HttpRequestMessage(
            new HttpMethod(request.Method), _baseUrl + "/" + request.Path.TrimStart('/'));
        // The body is serialized by its runtime type, not as object, so the properties of the
        // actual body class, such as the dispatcher's Records, are written.
        if (request.Body is not null)
            message.Content = JsonContent.Create(request.Body, request.Body.GetType(), options: Json);

        using var response = await _http.SendAsync(message, cancellationToken).ConfigureAwait(false);
        // The body is read before the status check so that the JSON of an error response can be
        // passed to ToException.
        var text = await response.Content.ReadAsStringAsync(cancellationToken).ConfigureAwait(false);
        if (!response.IsSuccessStatusCode)
            throw ToException((int)response.StatusCode, text);
        return JsonSerializer.Deserialize<T>(text, Json)!;
    }

    /// <summary>
    /// Takes the code and message of a JSON error body; an empty, non-JSON or other body gives
    /// <c>HTTP_&lt;status&gt;</c>.
    /// </summary>
    private static DravonixSdkException ToException(int status, string text)
    {
        ErrorBody? error = null;
        try
        {
            error = JsonSerializer.Deserialize<ErrorBody>(text, Json);
        }
        catch (JsonException)
        {
        }

        // A 404 with an empty body makes Deserialize throw, which is caught, so the result is
        // HTTP_404. A parsed body with no code also falls back to HTTP_<status> and drops its
        // message. A body with a code but no message gets the status text as its message.
        return string.IsNullOrWhiteSpace(error?.Code)
            ? new DravonixSdkException($"HTTP_{status}", $"The API answered with status {status}.")
            : new DravonixSdkException(error.Code, error.Message ?? $"The API answered with status {status}.");
    }

    private sealed class ErrorBody
    {
        public string? Code { get; set; }
        public string? Message { get; set; }
    }
}
