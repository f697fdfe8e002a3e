/*
 * Tests the monitoring client with a RecordingTransport in place of HTTP. The transport stores
 * each request and answers every call with the same fixed JSON. The tests check the method and
 * path that the client sends, and how the fixed response maps into result objects. They also check
 * that client-side validation throws DravonixSdkException before any request is recorded. The OTLP
 * URL helpers are tested directly, without a client.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using Dravonix.Sdk.Core.Errors;
using Dravonix.Sdk.Core.Transport;
using Dravonix.Sdk.Monitoring;
using Dravonix.Sdk.Monitoring.DependencyInjection;
using Dravonix.Sdk.Monitoring.Models;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dravonix.Sdk.Monitoring.Tests;

public sealed class TransportClientTests
{
    /// <summary>Records each request and answers with fixed JSON read into T.</summary>
    private sealed class RecordingTransport(string responseJson) : IDravonixTransport
    {
        public List<DravonixSdkRequest> Requests { get; } = new();

        public Task<T> SendAsync<T>(DravonixSdkRequest request, CancellationToken cancellationToken)
        {
            Requests.Add(request);
            // The fixed JSON is deserialized again on every call, so each call returns a new
            // object, and one JSON string can serve any T. Fields missing from the JSON keep their
            // default values.
            return Task.FromResult(JsonSerializer.Deserialize<T>(responseJson, JsonSerializerOptions.Web)!);
        }
    }

    private static IMonitoringIngestClient Client(RecordingTransport transport) =>
        new ServiceCollection().AddDravonixMonitoringSdk(transport)
            .BuildServiceProvider().GetRequiredService<IMonitoringIngestClient>();

    [Fact]
    public async Task Events_go_out_in_one_post_and_acks_come_back()
    {
        // Accepted is 1 while two acks come back, and the second ack has a lower sequence number
        // than the first, so the asserts show that the values come from the response and are not
        // recomputed.
        var transport = new RecordingTransport("""
            {"accepted":1,"events":[{"eventId":"e1","sequenceNumber":7,"timestamp":"2026-01-02T03:04:05Z","duplicate":false},
            {"eventId":"e2","sequenceNumber":3,"timestamp":"2026-01-02T03:04:05Z","duplicate":true}]}
            """);

        var result = await Client(transport).PublishEventsAsync(new[]
        {
            new TelemetryEvent { EventId = "e1", EventType = "signup" },
            new TelemetryEvent { EventId = "e2", EventType = "signup" },
        });

        var request = Assert.Single(transport.Requests);
        // The path has no leading slash; HttpDravonixTransport adds one slash when it joins the
        // path to the root.
        Assert.Equal(("POST", "v1/observability/events"), (request.Method, request.Path));
        Assert.Equal((2, 1), (result.Submitted, result.Accepted));
        Assert.Equal(7, result.Events[0].SequenceNumber);
        Assert.True(result.Events[1].Duplicate);
        // The fixed JSON has no rejected array, yet Rejected is empty rather than null.
        Assert.Empty(result.Rejected);
    }

    /// <summary>
    /// Each row pairs a bad record with the code it should raise. The first has an EventId of only
    /// whitespace. The second has a resource key that differs from the reserved tenant.id only in
    /// case.
    /// </summary>
    public static TheoryData<string, TraceEntry> BadTraces => new()
    {
        { "INVALID_REQUEST", new TraceEntry { EventId = " " } },
        { "TENANT_MISMATCH", new TraceEntry { EventId = "t2", Resource = new() { ["Tenant.Id"] = "x" } } },
    };

    [Theory]
    [MemberData(nameof(BadTraces))]
    public async Task One_bad_trace_record_rejects_the_batch_before_sending(string code, TraceEntry bad)
    {
        var transport = new RecordingTransport("""{"accepted":1}""");
        // The good record comes first. The throw therefore shows that the whole list is checked
        // before any chunk is sent.
        var good = new TraceEntry { EventId = "t1", Resource = new() { ["service.name"] = "api" } };

        var error = await Assert.ThrowsAsync<DravonixSdkException>(
            () => Client(transport).IngestTracesAsync(new[] { good, bad }));

        Assert.Equal(code, error.Code);
        // An empty request list proves that the throw came from the client, not from the
        // transport.
        Assert.Empty(transport.Requests);
    }

    [Fact]
    public async Task An_empty_event_list_or_an_event_without_type_is_invalid()
    {
        var client = Client(new RecordingTransport("{}"));

        var empty = await Assert.ThrowsAsync<DravonixSdkException>(
            () => client.PublishEventsAsync(Array.Empty<TelemetryEvent>()));
        var untyped = await Assert.ThrowsAsync<DravonixSdkException>(
            () => client.PublishEventsAsync(new[] { new TelemetryEvent { EventId = "e1" } }));

        // Both an empty list and an event without an EventType give INVALID_REQUEST.
        Assert.Equal(("INVALID_REQUEST", "INVALID_REQUEST"), (empty.Code, untyped.Code));
    }

    [Fact]
    public void Otlp_urls_have_one_slash_and_need_a_base()
    {
        // A root with a trailing slash and a root without one both give a single slash before
        // v1/otel, and a root of only whitespace throws ArgumentException.
        Assert.Equal("http://h/api/v1/otel/v1/logs", OtlpExportEndpoints.LogsUrl("http://h/api/"));
        Assert.Equal("http://h/api/v1/otel/v1/traces", OtlpExportEndpoints.TracesUrl("http://h/api"));
        Assert.Throws<ArgumentException>(() => OtlpExportEndpoints.LogsUrl(" "));
    }
}
