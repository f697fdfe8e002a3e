using System;

namespace Dravonix.Sdk.Monitoring;

/// <summary>
/// OTLP produce paths.
/// </summary>
public static class OtlpExportEndpoints
{
    /// <summary>OTLP logs produce path, relative to the API root.</summary>
    public const string Logs = "v1/otel/v1/logs";
    /// <summary>OTLP traces produce path, relative to the API root.</summary>
    public const string Traces = "v1/otel/v1/traces";

    /// <summary>Absolute OTLP logs URL for the given base URL.</summary>
    public static string LogsUrl(string baseUrl) => Combine(baseUrl, Logs);

    /// <summary>Absolute OTLP traces URL for the given base URL.</summary>
    public static string TracesUrl(string baseUrl) => Combine(baseUrl, Traces);

    private static string Combine(string baseUrl, string path)
    {
        // A null, empty or whitespace base throws instead of producing a relative path.
        ArgumentException.ThrowIfNullOrWhiteSpace(baseUrl);
        // Trailing slashes are trimmed so exactly one separates the parts: "root/" or "root" with
        // Logs both give "root/v1/otel/v1/logs".
        return baseUrl.TrimEnd('/') + "/" + path;
    }
}
