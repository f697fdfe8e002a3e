/*
 * Validates caller batches of trace records and product events before anything is sent to the
 * ingest service. Trace records are checked for an id and for reserved tenancy keys in Resource,
 * then handed to the batch dispatcher together with the traces path and the maximum batch size.
 * Events are checked, sent in a single POST through the transport, and the response is copied into
 * the public result types, with absent lists replaced by empty ones. Validation failures throw
 * DravonixSdkException with no request made.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Dravonix.Sdk.Core.Errors;
using Dravonix.Sdk.Core.Ingest;
using Dravonix.Sdk.Core.Transport;
using Dravonix.Sdk.Monitoring.Models;

namespace Dravonix.Sdk.Monitoring;

/// <summary>
/// Public ingest SDK — trace records and custom product events. Both paths require a
/// client-supplied id as idempotency key.
/// </summary>
public interface IMonitoringIngestClient
{
    Task<TelemetryIngestResult> IngestTracesAsync(
        IReadOnlyList<TraceEntry> records, CancellationToken cancellationToken = default);

    Task<EventPublishBatchResult> PublishEventsAsync(
        IReadOnlyList<TelemetryEvent> events, CancellationToken cancellationToken = default);
}

public sealed class MonitoringIngestClient : IMonitoringIngestClient
{
    private const string TracesPath = "v1/observability/ingest/traces";
    private const string EventsPath = "v1/observability/events";

    private readonly IDravonixTransport _transport;
    private readonly TelemetryBatchDispatcher _dispatcher;
    /// <summary>
    /// Largest batch passed to the dispatcher; the constructor guarantees it is positive.
    /// </summary>
    private readonly int _maxBatchSize;

    public MonitoringIngestClient(IDravonixTransport transport, TelemetryBatchDispatcher dispatcher, int maxBatchSize)
    {
        _transport = transport ?? throw new ArgumentNullException(nameof(transport));
        _dispatcher = dispatcher ?? throw new ArgumentNullException(nameof(dispatcher));
        if (maxBatchSize <= 0)
            throw new ArgumentOutOfRangeException(nameof(maxBatchSize), "Batch size must be positive.");
        _maxBatchSize = maxBatchSize;
    }

    public async Task<TelemetryIngestResult> IngestTracesAsync(
        IReadOnlyList<TraceEntry> records, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(records);
        // Every record is validated before dispatch, so one bad record fails the whole call and
        // nothing is sent; an empty list passes this check and goes to the dispatcher as is.
        ValidateTraceBatch(records);
        return await _dispatcher.DispatchAsync(
            TracesPath,
            records,
            _maxBatchSize,
            cancellationToken).ConfigureAwait(false);
    }

    public async Task<EventPublishBatchResult> PublishEventsAsync(
        IReadOnlyList<TelemetryEvent> events, CancellationToken cancellationToken = default)
    {
        ArgumentNullException.ThrowIfNull(events);
        // Unlike traces, an empty event list is rejected before sending.
        if (events.Count == 0)
            throw new DravonixSdkException("INVALID_REQUEST", "At least one event is required.");
        foreach (var e in events)
        {
            // A null element, or an id or type that is empty or whitespace only, fails the whole
            // batch.
            if (e is null || string.IsNullOrWhiteSpace(e.EventId) || string.IsNullOrWhiteSpace(e.EventType))
                throw new DravonixSdkException(
                    "INVALID_REQUEST",
                    "Every event requires an eventId (idempotency key) and an eventType.");
        }

        var request = new DravonixSdkRequest
        {
            Method = "POST",
            Path = EventsPath,
            Body = new EventBatchBody(events),
        };

        var response = await _transport.SendAsync<EventBatchResponse>(request, cancellationToken)
            .ConfigureAwait(false);

        // Submitted is the local count and Accepted comes from the response, so the two can
        // differ; missing Events or Rejected lists become empty lists.
        return new EventPublishBatchResult
        {
            Submitted = events.Count,
            Accepted = response.Accepted,
            Events = (response.Events ?? new List<EventAck>()).Select(e => new EventPublishResult
            {
                EventId = e.EventId,
                SequenceNumber = e.SequenceNumber,
                Timestamp = e.Timestamp,
                Duplicate = e.Duplicate,
            }).ToList(),
            Rejected = response.Rejected ?? new List<SdkRejection>(),
        };
    }

    private static void ValidateTraceBatch(IReadOnlyList<TraceEntry> records)
    {
        foreach (var r in records)
        {
            if (r is null || string.IsNullOrWhiteSpace(r.EventId))
                throw new DravonixSdkException(
                    "INVALID_REQUEST",
                    "Every trace record requires a client-supplied eventId (idempotency key).");
            // A non-null result is the reserved key found, and it fails with TENANT_MISMATCH
            // rather than INVALID_REQUEST.
            var reserved = DravonixIngestTenancy.FindReservedKey(r.Resource);
            if (reserved is not null)
                throw new DravonixSdkException(
                    "TENANT_MISMATCH",
                    $"Resource attribute '{reserved}' is reserved for claim-derived tenancy and cannot be caller-supplied.");
        }
    }

    /// <summary>
    /// Request body that holds the caller's event list under an Events property.
    /// </summary>
    private sealed class EventBatchBody
    {
        public EventBatchBody(IReadOnlyList<TelemetryEvent> events) => Events = events;
        public IReadOnlyList<TelemetryEvent> Events { get; }
    }

    /// <summary>
    /// Shape the events response is read into; its lists are nullable because the response may omit
    /// them.
    /// </summary>
    private sealed class EventBatchResponse
    {
        public int Accepted { get; set; }
        public List<EventAck>? Events { get; set; }
        public List<SdkRejection>? Rejected { get; set; }
    }

    /// <summary>
    /// Per-event acknowledgement, copied field by field into EventPublishResult.
    /// </summary>
    private sealed class EventAck
    {
        public string EventId { get; set; } = string.Empty;
        public long SequenceNumber { get; set; }
        public DateTime Timestamp { get; set; }
        public bool Duplicate { get; set; }
    }
}
