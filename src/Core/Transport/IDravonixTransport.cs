using System.Threading;
using System.Threading.Tasks;

namespace Dravonix.Sdk.Core.Transport;

/// <summary>One API request.</summary>
public sealed class DravonixSdkRequest
{
    /// <summary>HTTP method, such as <c>POST</c>.</summary>
    public string Method { get; set; } = "GET";

    /// <summary>Path relative to the API root.</summary>
    public string Path { get; set; } = string.Empty;

    /// <summary>Object sent as the JSON body; null sends none.</summary>
    public object? Body { get; set; }
}

/// <summary>Sends requests to the API.</summary>
public interface IDravonixTransport
{
    /// <summary>Sends the request and returns the JSON response read as <typeparamref name="T"/>.</summary>
    Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken);
}
