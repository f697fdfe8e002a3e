// Stand-in for the Dravonix ingest API, which is not to be had here: it keeps what it is sent in
// memory and serves the two paths that the SDK uses, so that the example and the tests can run.
using System.Text.Json;

IngestApi.Build(args.Length > 0 ? args[0] : "http://127.0.0.1:5080").Run();

/// <summary>Builds the stand-in ingest API for a URL; port 0 picks a free port.</summary>
public static class IngestApi
{
    public static WebApplication Build(string url)
    {
        var builder = WebApplication.CreateSlimBuilder();
        builder.WebHost.UseUrls(url);
        var app = builder.Build();
        var traces = new Dictionary<string, JsonElement>();
        var events = new Dictionary<string, (long SequenceNumber, DateTime Timestamp)>();

        app.MapPost("/v1/observability/ingest/traces", (RecordsBody body) =>
        {
            var rejected = new List<object>();
            lock (traces)
            {
                foreach (var record in body.Records)
                {
                    var eventId = record.GetProperty("eventId").GetString()!;
                    if (record.TryGetProperty("traceId", out var traceId) && !string.IsNullOrEmpty(traceId.GetString()))
                        traces[eventId] = record;
                    else
                        rejected.Add(new { eventId, code = "INVALID_RECORD", message = "A trace record needs a traceId." });
                }
            }

            return new { accepted = body.Records.Count - rejected.Count, rejected };
        });

        app.MapPost("/v1/observability/events", (EventsBody body) =>
        {
            var acks = new List<object>();
            var accepted = 0;
            lock (events)
            {
                foreach (var e in body.Events)
                {
                    var duplicate = events.TryGetValue(e.EventId, out var first);
                    if (!duplicate)
                    {
                        events[e.EventId] = first = (events.Count + 1, DateTime.UtcNow);
                        accepted++;
                    }

                    acks.Add(new { e.EventId, first.SequenceNumber, first.Timestamp, duplicate });
                }
            }

            return new { accepted, events = acks, rejected = Array.Empty<object>() };
        });

        return app;
    }

    public sealed record RecordsBody(List<JsonElement> Records);

    public sealed record EventsBody(List<EventIn> Events);

    public sealed record EventIn(string EventId);
}
