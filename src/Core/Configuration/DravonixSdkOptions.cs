namespace Dravonix.Sdk.Core.Configuration;

/// <summary>Settings of the SDK core.</summary>
public sealed class DravonixSdkOptions
{
    /// <summary>The API root; request paths and OTLP paths are relative to it.</summary>
    public string BaseUrl { get; set; } = string.Empty;

    /// <summary>Records per trace ingest request.</summary>
    public int TelemetryBatchSize { get; set; } = 100;
}
