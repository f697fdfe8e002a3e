using System;
using System.Collections.Generic;

namespace Dravonix.Sdk.Core.Ingest;

/// <summary>One record or event that the API rejected, read from the response.</summary>
public sealed class SdkRejection
{
    public string EventId { get; set; } = string.Empty;
    public string Code { get; set; } = string.Empty;
    public string Message { get; set; } = string.Empty;
}

/// <summary>
/// Submitted is the local count sent; Accepted and Rejected are summed from the responses, and
/// Rejected is empty rather than null.
/// </summary>
public sealed class TelemetryIngestResult
{
    public int Submitted { get; internal set; }
    public int Accepted { get; internal set; }
    public IReadOnlyList<SdkRejection> Rejected { get; internal set; } = Array.Empty<SdkRejection>();
}
