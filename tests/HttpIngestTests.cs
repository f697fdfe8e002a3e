/*
 * Tests the full HTTP path of the SDK against the in-memory IngestApi server. xUnit makes a new
 * class instance for each test, so each test starts its own server, and stored traces and events
 * never carry over between tests. Each client is built with AddDravonixMonitoringSdk and uses the
 * server's bound address as its root. That way the real transport, the dispatcher and JSON
 * serialization are all exercised.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Dravonix.Sdk.Core.Errors;
using Dravonix.Sdk.Monitoring;
using Dravonix.Sdk.Monitoring.DependencyInjection;
using Dravonix.Sdk.Monitoring.Models;
using Microsoft.AspNetCore.Builder;
using Microsoft.Extensions.DependencyInjection;
using Xunit;

namespace Dravonix.Sdk.Monitoring.Tests;

/// <summary>The configured overload over HTTP, against the stand-in ingest API on a free port.</summary>
public sealed class HttpIngestTests : IAsyncLifetime
{
    /// <summary>
    /// Port 0 lets the operating system pick a free port. The actual address is known only after
    /// StartAsync, so Urls is read when a client is built, not here.
    /// </summary>
    private readonly WebApplication _server = IngestApi.Build("http://127.0.0.1:0");

    public Task InitializeAsync() => _server.StartAsync();

    public async Task DisposeAsync() => await _server.DisposeAsync();

    private IMonitoringIngestClient Client(string path = "", int batchSize = 100) =>
        new ServiceCollection()
            .AddDravonixMonitoringSdk(o =>
            {
                // Urls.Single expects exactly one bound address. The path suffix lets a test point
                // the client at routes that the server does not map.
                o.BaseUrl = _server.Urls.Single() + path;
                o.TelemetryBatchSize = batchSize;
            })
            .BuildServiceProvider().GetRequiredService<IMonitoringIngestClient>();

    [Fact]
    public async Task Traces_go_out_in_chunks_and_the_results_are_summed()
    {
        var result = await Client(batchSize: 2).IngestTracesAsync(new[]
        {
            new TraceEntry { EventId = "t1", TraceId = "a" },
            new TraceEntry { EventId = "t2", TraceId = "a" },
            new TraceEntry { EventId = "t3" },
        });

        // The two POSTs carry [t1, t2] and [t3]. The server accepts 2 and then 0, and rejects t3
        // for its missing traceId, so the sums are 3 submitted and 2 accepted.
        Assert.Equal((3, 2), (result.Submitted, result.Accepted));
        Assert.Equal(("t3", "INVALID_RECORD"), (result.Rejected.Single().EventId, result.Rejected.Single().Code));
    }

    [Fact]
    public async Task A_repeated_event_id_comes_back_as_a_duplicate_of_the_first()
    {
        var client = Client();
        var first = await client.PublishEventsAsync(new[] { new TelemetryEvent { EventId = "e1", EventType = "signup" } });
        var again = await client.PublishEventsAsync(new[] { new TelemetryEvent { EventId = "e1", EventType = "signup" } });

        Assert.False(first.Events.Single().Duplicate);
        Assert.True(again.Events.Single().Duplicate);
        // The server keys events by EventId and returns the first sequence number for a repeat, so
        // the second call accepts nothing.
        Assert.Equal(first.Events.Single().SequenceNumber, again.Events.Single().SequenceNumber);
        Assert.Equal(0, again.Accepted);
    }

    [Fact]
    public async Task A_path_the_server_does_not_serve_throws_http_404()
    {
        // The root becomes the server address plus /missing/, whose events path is not mapped. The
        // 404 has no JSON code, so the transport reports HTTP_404.
        var error = await Assert.ThrowsAsync<DravonixSdkException>(() => Client("/missing/").PublishEventsAsync(
            new[] { new TelemetryEvent { EventId = "e1", EventType = "signup" } }));

        Assert.Equal("HTTP_404", error.Code);
    }
}
