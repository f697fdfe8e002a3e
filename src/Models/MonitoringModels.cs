using System;
using System.Collections.Generic;
using Dravonix.Sdk.Core.Ingest;

namespace Dravonix.Sdk.Monitoring.Models;

/// <summary>One trace record for the trace ingest endpoint.</summary>
/// <remarks>
/// The claim-derived tenancy attributes are reserved and must not be supplied by the
/// caller in <see cref="Resource"/>; the SDK rejects reserved keys up front with
/// <c>TENANT_MISMATCH</c>.
/// </remarks>
public sealed class TraceEntry
{
    /// <summary>
    /// Checked by ValidateTraceBatch before anything is sent; null, empty or whitespace rejects the
    /// whole batch.
    /// </summary>
    public string? EventId { get; set; }     // required — idempotency key
    public string? TraceId { get; set; }
    public string? SpanId { get; set; }
    public string? ParentSpanId { get; set; }
    public string? Name { get; set; }
    public DateTime? StartTime { get; set; }
    public DateTime? EndTime { get; set; }
    public Dictionary<string, object>? Attributes { get; set; }
    public Dictionary<string, object>? Resource { get; set; }
}

/// <summary>One product event for the events endpoint.</summary>
public sealed class TelemetryEvent
{
    /// <summary>Callers own event ids (idempotency key).</summary>
    public string? EventId { get; set; }
    /// <summary>
    /// Defaults to empty, which PublishEventsAsync rejects, so every event must set a type.
    /// </summary>
    public string EventType { get; set; } = string.Empty;
    public object? Payload { get; set; }
    public Dictionary<string, object>? Metadata { get; set; }
}

public sealed class EventPublishResult
{
    public string EventId { get; set; } = string.Empty;
    public long SequenceNumber { get; set; }
    public DateTime Timestamp { get; set; }
    public bool Duplicate { get; set; }
}

/// <summary>
/// Submitted is the local count sent; Accepted, Events and Rejected are copied from the response
/// and are empty rather than null when it omits them.
/// </summary>
public sealed class EventPublishBatchResult
{
    public int Submitted { get; internal set; }
    public int Accepted { get; internal set; }
    public IReadOnlyList<EventPublishResult> Events { get; internal set; } = Array.Empty<EventPublishResult>();
    public IReadOnlyList<SdkRejection> Rejected { get; internal set; } = Array.Empty<SdkRejection>();
}
