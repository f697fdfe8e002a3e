/*
 * Builds an ingest client through dependency injection and runs it against an API root taken from
 * the first argument, or a local default. It sends three traces and prints the totals and
 * rejections, then publishes two events and prints each acknowledgement. Last, it prints the OTLP
 * export URLs that are built from the same root.
 */
using System;
using Dravonix.Sdk.Monitoring;
using Dravonix.Sdk.Monitoring.DependencyInjection;
using Dravonix.Sdk.Monitoring.Models;
using Microsoft.Extensions.DependencyInjection;

// Usage: dotnet run --project examples/Ingest -- <API root>
var baseUrl = args.Length > 0 ? args[0] : "http://127.0.0.1:5080";
var client = new ServiceCollection()
    .AddDravonixMonitoringSdk(o =>
    {
        o.BaseUrl = baseUrl;
        // A batch size of 2 splits the three traces into two requests, one of 2 records and one of
        // 1.
        o.TelemetryBatchSize = 2;
    })
    .BuildServiceProvider()
    .GetRequiredService<IMonitoringIngestClient>();

var traces = await client.IngestTracesAsync(new[]
{
    new TraceEntry { EventId = "trace-1", TraceId = "t-100", Name = "GET /orders" },
    new TraceEntry { EventId = "trace-2", TraceId = "t-100", Name = "db query" },
    new TraceEntry { EventId = "trace-3", Name = "no trace id" },
});
Console.WriteLine($"Traces: submitted {traces.Submitted}, accepted {traces.Accepted}");
foreach (var rejection in traces.Rejected)
    Console.WriteLine($"  rejected {rejection.EventId}: {rejection.Code} {rejection.Message}");

// Both events share the id signup-1. The in-memory IngestApi server stores the first one and marks
// the second as a duplicate that has the same sequence number, so 2 are submitted and 1 is
// accepted.
var events = await client.PublishEventsAsync(new[]
{
    new TelemetryEvent { EventId = "signup-1", EventType = "user.signup" },
    new TelemetryEvent { EventId = "signup-1", EventType = "user.signup" },
});
Console.WriteLine($"Events: submitted {events.Submitted}, accepted {events.Accepted}");
foreach (var ack in events.Events)
    Console.WriteLine($"  {ack.EventId}: sequence {ack.SequenceNumber} at {ack.Timestamp:O}{(ack.Duplicate ? " (duplicate)" : "")}");

Console.WriteLine($"OTLP logs:   {OtlpExportEndpoints.LogsUrl(baseUrl)}");
Console.WriteLine($"OTLP traces: {OtlpExportEndpoints.TracesUrl(baseUrl)}");
